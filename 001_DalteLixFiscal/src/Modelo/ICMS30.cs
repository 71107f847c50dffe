/*
 * ICMS group that derives from ICMSBase and has only ST members, with no own-operation base or
 * value; pMVAST, pRedBCST and the Deson pair are nullable.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS30 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public int modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal vBCST { get; set; }
        public decimal pICMSST { get; set; }
        public decimal vICMSST { get; set; }
        public decimal? vICMSDeson { get; set; }
        public int? motDesICMS { get; set; }
    }
}
