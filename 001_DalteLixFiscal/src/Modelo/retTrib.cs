/*
 * Retained tax amounts. All are nullable, so an absent value stays null instead of zero. vIRRF and
 * vRetPrev are not derived from their bases here.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class retTrib
    {
        public decimal? vRetPIS { get; set; }
        public decimal? vRetCOFINS { get; set; }
        public decimal? vRetCSLL { get; set; }
        public decimal? vBCIRRF { get; set; }
        public decimal? vIRRF { get; set; }
        public decimal? vBCRetPrev { get; set; }
        public decimal? vRetPrev { get; set; }
    }
}
