/*
 * Plain data group that derives from COFINSBase, so imposto.COFINS can hold it; CST is text and
 * its three amounts are required decimals.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class COFINSAliq : COFINSBase
    {
        public string CST { get; set; }
        public decimal vBC { get; set; }
        public decimal pCOFINS { get; set; }
        public decimal vCOFINS { get; set; }
    }
}
