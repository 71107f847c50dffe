/*
 * ICMS group that derives from ICMSBase; every amount is nullable, so each retention or
 * effective-value block can be left out on its own.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS60 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public decimal? vBCSTRet { get; set; }
        public decimal? vICMSSTRet { get; set; }
        public decimal? pST { get; set; }
        public decimal? vICMSSubstituto { get; set; }
        public decimal? vBCFCPSTRet { get; set; }
        public decimal? pFCPSTRet { get; set; }
        public decimal? vFCPSTRet { get; set; }
        /// <summary>
        /// The Efet block is a separate set of four nullable values, independent of the Ret values
        /// above.
        /// </summary>
        public decimal? pRedBCEfet { get; set; }
        public decimal? vBCEfet { get; set; }
        public decimal? pICMSEfet { get; set; }
        public decimal? vICMSEfet { get; set; }
    }
}
