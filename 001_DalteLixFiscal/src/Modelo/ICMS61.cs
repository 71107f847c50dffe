/*
 * ICMS group that derives from ICMSBase; qBCMonoRet is nullable, while the rate and value are
 * required decimals.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS61 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public decimal? qBCMonoRet { get; set; }
        public decimal adRemICMSRet { get; set; }
        public decimal vICMSMonoRet { get; set; }
    }
}
