/*
 * PIS variant with a string CST and nullable base, rate, quantity and amount fields. vPIS is
 * stored as given and is not computed from the other fields.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class PISOutr : PIS
    {
        public string CST { get; set; }

        public decimal? vBC { get; set; }

        public decimal? pPIS { get; set; }

        public decimal? qBCProd { get; set; }

        public decimal? vAliqProd { get; set; }

        public decimal? vPIS { get; set; }
    }
}
