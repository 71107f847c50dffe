/*
 * ICMS group that derives from ICMSBase; pRedBC is required but vBC is nullable, and the Deson
 * pair is optional.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS20 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public int modBC { get; set; }
        public decimal pRedBC { get; set; }
        public decimal? vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
        /// <summary>
        /// vICMSDeson and motDesICMS are both nullable, so they can be left unset together.
        /// </summary>
        public decimal? vICMSDeson { get; set; }
        public int? motDesICMS { get; set; }
    }
}
