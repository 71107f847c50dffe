/*
 * ICMS group that derives from ICMSBase, with four required retained and destination amounts and
 * two optional ones; note that CST is a string while orig is an int.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMSST : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public decimal vBCSTRet { get; set; }
        public decimal vICMSSTRet { get; set; }
        public decimal vBCSTDest { get; set; }
        public decimal vICMSSTDest { get; set; }
        public decimal? pST { get; set; }
        public decimal? vICMSSubstituto { get; set; }
    }
}
