/*
 * Invoice summary with nullable original, discount and net values. vLiq is stored as given and is
 * not computed from the other two.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class fat
    {
        public string nFat { get; set; }
        public decimal? vOrig { get; set; }
        public decimal? vDesc { get; set; }
        public decimal? vLiq { get; set; }
    }
}
