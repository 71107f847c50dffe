/*
 * ICMS group that derives from ICMSBase and has three Dif amounts, all nullable, so it can carry
 * only orig and CST.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS53 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public decimal? qBCMonoDif { get; set; }
        public decimal? adRemICMSDif { get; set; }
        public decimal? vICMSMonoDif { get; set; }
    }
}
