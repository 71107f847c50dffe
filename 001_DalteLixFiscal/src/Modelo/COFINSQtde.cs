/*
 * COFINS group that derives from COFINSBase, with a CST string and a quantity, a rate and a value
 * as required decimals.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class COFINSQtde : COFINSBase
    {
        public string CST { get; set; }
        public decimal qBCProd { get; set; }
        public decimal vAliqProd { get; set; }
        public decimal vCOFINS { get; set; }
    }
}
