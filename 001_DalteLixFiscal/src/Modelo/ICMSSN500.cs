/*
 * CSOSN group that derives from ICMSBase and holds four retention amounts, all nullable, so it can
 * carry just orig and CSOSN.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMSSN500 : ICMSBase
    {
        public int orig { get; set; }
        public string CSOSN { get; set; }
        public decimal? vBCSTRet { get; set; }
        public decimal? vICMSSTRet { get; set; }
        public decimal? pST { get; set; }
        public decimal? vICMSSubstituto { get; set; }
    }
}
