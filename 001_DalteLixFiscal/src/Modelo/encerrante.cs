/*
 * Nullable nozzle, pump and tank numbers with start and end readings. The difference between the
 * readings is not computed here.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class encerrante
    {
        public int? nBico { get; set; }
        public int? nBomba { get; set; }
        public int? nTanque { get; set; }
        public decimal? vEncIni { get; set; }
        public decimal? vEncFin { get; set; }
    }
}
