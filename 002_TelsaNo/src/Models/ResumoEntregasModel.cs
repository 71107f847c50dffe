/*
 * One row pairing a product name with a quantity held as a double.
 */
namespace TelsaNo.Models
{
    public class ResumoEntregasModel
    {
        public string Produto { get; set; }
        public double Qtde { get; set; }
    }
}
