/*
 * Request and reply shapes for a payment-order web API. Property names are in snake_case, so
 * default JSON serialization uses them as field names unchanged. ShipayModel itself is empty. The
 * token model keeps access and refresh tokens with the time they were recorded. The auth models
 * carry keys, and the order request carries buyer, items, reference, total and wallet. The reply,
 * cancel and status models report status as WalletsStatusEnum.
 */
using System;
using System.Collections.Generic;
using TelsaNo.Enum;

namespace TelsaNo.Models
{
    public class ShipayModel
    {
        public ShipayModel()
        {
        }
    }

    public class ShipayTokenModel
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        /// <summary>
        /// Set by whoever stores the token; no expiry is computed in this model.
        /// </summary>
        public DateTime DataToken { get; set; }
    }

    public class ShipayAuthModel
    {
        public string access_key { get; set; }
        public string client_id { get; set; }
        public string secret_key { get; set; }
    }

    public class NewOrderModel
    {
        public NewOrderCompradorModel buyer { get; set; }
        public List<NewOrderItemsModel> items { get; set; }
        public string order_ref { get; set; }
        /// <summary>
        /// Set on its own; nothing here derives it from items, so two items of 2 × 5.00 and 1 ×
        /// 3.50 still need total set to 13.50 by the caller.
        /// </summary>
        public decimal total { get; set; }
        /// <summary>
        /// Plain string, not WalletsEnum, so any text can be sent.
        /// </summary>
        public string wallet { get; set; }
        
    }

    public class NewOrderItemsModel
    {

        public string item_title { get; set; }
        public decimal quantity { get; set; }
        public decimal unit_price { get; set; }
    }

    public class NewOrderReturn
    {
        public string deep_link { get; set; }
        public string order_id { get; set; }
        public string qr_code { get; set; }
        public string qr_code_text { get; set; }
        /// <summary>
        /// The same status enum is used by the cancel reply and the status query below.
        /// </summary>
        public WalletEnum.WalletsStatusEnum status { get; set; }
        public string pix_dict_key { get; set; }
        public string pix_psp { get; set; }
    }

    public class CancelOrderShipayReturn
    {
        public string order_id { get; set; }
        public WalletEnum.WalletsStatusEnum status { get; set; }
    }

    public class NewOrderStatusModel
    {
        public DateTime created_at { get; set; }
        public string external_id { get; set; }
        public List<NewOrderItemsModel> items { get; set; }
        public string order_id { get; set; }
        public double paid_amount { get; set; }
        public WalletEnum.WalletsStatusEnum status { get; set; }
        public double total_order { get; set; }
        public DateTime updated_at { get; set; }
        public string wallet { get; set; }
    }

    public class ShipayPreCadastroPdvModel
    {
        public string customer_email { get; set; }
        public string customer_name { get; set; }
        public string store_city { get; set; }
        public string store_cnpj_cpf { get; set; }
        public string store_name { get; set; }
        /// <summary>
        /// Array of point-of-sale names sent in one pre-registration.
        /// </summary>
        public string[] store_pos_names { get; set; }
        public string store_postal_code { get; set; }
        public string store_state { get; set; }
        public string store_street { get; set; }
        public bool terms_accepted { get; set; }
        public string user_email { get; set; }
        public string user_full_name { get; set; }
        public string user_password { get; set; }
        public string user_phone { get; set; }
    }

    public class ShipayPdvAuthModel
    {
        public string access_key { get; set; }
        public string pos_product_id { get; set; }


    }
}
