/*
 * Amounts-only group that does not derive from PIS; imposto holds it separately in PISST.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class PISST
    {
        public decimal vBC { get; set; }
        public decimal pPIS { get; set; }
        public decimal qBCProd { get; set; }
        public decimal vAliqProd { get; set; }
        public decimal vPIS { get; set; }
    }
}
