/*
 * Widest CSOSN group, deriving from ICMSBase; every member except orig and CSOSN is nullable,
 * including the calculation modes.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMSSN900 : ICMSBase
    {
        public int orig { get; set; }
        public string CSOSN { get; set; }
        public int? modBC { get; set; }
        public decimal? vBC { get; set; }
        public decimal? pRedBC { get; set; }
        public decimal? pICMS { get; set; }
        public decimal? vICMS { get; set; }
        public int? modBCST { get; set; }
        public decimal? pMVAST { get; set; }
        public decimal? pRedBCST { get; set; }
        public decimal? vBCST { get; set; }
        public decimal? pICMSST { get; set; }
        public decimal? vICMSST { get; set; }
        /// <summary>
        /// Even the credit pair is optional here, in contrast to ICMSSN101 and ICMSSN201.
        /// </summary>
        public decimal? pCredSN { get; set; }
        public decimal? vCredICMSSN { get; set; }
    }
}
