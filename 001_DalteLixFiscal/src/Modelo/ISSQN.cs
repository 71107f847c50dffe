/*
 * Per-item ISSQN data. The non-nullable fields vBC, vAliq, vISSQN, cMunFG, indISS and indIncentivo
 * default to zero when unset. The nullable fields stay null until they are assigned. Nothing is
 * computed here: vISSQN is stored exactly as given.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ISSQN
    {
        public decimal vBC { get; set; }
        public decimal vAliq { get; set; }
        public decimal vISSQN { get; set; }
        public long cMunFG { get; set; }
        public string cListServ { get; set; }
        public decimal? vDeducao { get; set; }
        public decimal? vOutro { get; set; }
        public decimal? vDescIncond { get; set; }
        public decimal? vDescCond { get; set; }
        public decimal? vISSRet { get; set; }
        public int indISS { get; set; }
        public string cServico { get; set; }
        public long? cMun { get; set; }
        public int? cPais { get; set; }
        public string nProcesso { get; set; }
        public int indIncentivo { get; set; }
    }
}
