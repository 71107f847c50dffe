/*
 * Declares two nested enums, one listing wallet names and one listing order states.
 * NewOrderReturn, CancelOrderShipayReturn and NewOrderStatusModel type their status with the state
 * enum.
 */
using System;

namespace TelsaNo.Enum
{
    public class WalletEnum
    {
        public enum WalletsEnum
        {
            ame,
            picpay,
            pix,
            mercadopago,
            pagseguro,
            cielo
        }

        public enum WalletsStatusEnum
        {
            pending,
            approved,
            cancelled,
            expired,
            refunded,
            refund_pending
        }
    }
}
