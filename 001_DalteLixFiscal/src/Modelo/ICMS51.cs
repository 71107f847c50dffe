/*
 * ICMS group that derives from ICMSBase; apart from orig, CST and modBC, every amount is nullable,
 * so a partly filled group is possible.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS51 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public int modBC { get; set; }
        public decimal? pRedBC { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pICMS { get; set; }
        /// <summary>
        /// vICMSOp, pDif, vICMSDif and vICMS sit side by side, and nothing here computes one of
        /// them from the others.
        /// </summary>
        public decimal? vICMSOp { get; set; }
        public decimal? pDif { get; set; }
        public decimal? vICMSDif { get; set; }
        public decimal? vICMS { get; set; }
    }
}
