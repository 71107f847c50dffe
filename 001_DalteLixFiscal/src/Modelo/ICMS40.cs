/*
 * ICMS group that derives from ICMSBase; besides orig and CST, it holds only the optional Deson
 * pair.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS40 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public int? motDesICMS { get; set; }
    }
}
