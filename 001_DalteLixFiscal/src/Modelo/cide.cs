/*
 * Three nullable CIDE amounts. vCIDE is stored as given and is not derived from the quantity and
 * the rate.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class cide
    {
        public decimal? qBCProd { get; set; }
        public decimal? vAliqProd { get; set; }
        public decimal? vCIDE { get; set; }
    }
}
