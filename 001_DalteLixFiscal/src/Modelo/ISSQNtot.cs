/*
 * Totals for ISSQN. Every amount is nullable, so a total that was never set stays null rather than
 * zero. dCompet is kept as a plain string and is never parsed as a date.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ISSQNtot
    {
        public decimal? vServ { get; set; }
        public decimal? vBC { get; set; }
        public decimal? vISS { get; set; }
        public decimal? vPIS { get; set; }
        public decimal? vCOFINS { get; set; }
        public string dCompet { get; set; }
        public decimal? vDeducao { get; set; }
        public decimal? vOutro { get; set; }
        public decimal? vDescIncond { get; set; }
        public decimal? vDescCond { get; set; }
        public decimal? vISSRet { get; set; }
        public int? cRegTrib { get; set; }
    }
}
