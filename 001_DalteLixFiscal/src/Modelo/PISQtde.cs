/*
 * PIS group that derives from PIS; it holds a quantity, a rate per unit and a value, all required.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class PISQtde : PIS
    {
        public string CST { get; set; }
        public decimal qBCProd { get; set; }
        public decimal vAliqProd { get; set; }
        public decimal vPIS { get; set; }
    }
}
