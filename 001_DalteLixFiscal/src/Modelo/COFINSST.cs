/*
 * Amounts-only group that does not derive from COFINSBase; imposto holds it in its own COFINSST
 * member, beside the COFINS variant.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class COFINSST
    {
        public decimal vBC { get; set; }
        public decimal pCOFINS { get; set; }
        public decimal qBCProd { get; set; }
        public decimal vAliqProd { get; set; }
        public decimal vCOFINS { get; set; }
    }
}
