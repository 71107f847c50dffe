/*
 * Pairs a record Id with the NovoEntregador code to assign it to.
 */
namespace TelsaNo.Models
{
    public class TransferirEntrega
    {
        public int Id { get; set; }
        public int NovoEntregador { get; set; }
    }
}
