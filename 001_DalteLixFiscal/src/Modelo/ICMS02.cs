/*
 * ICMS group that derives from ICMSBase; only qBCMono is nullable, while adRemICMS and vICMSMono
 * always carry a value.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS02 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public decimal? qBCMono { get; set; }
        public decimal adRemICMS { get; set; }
        public decimal vICMSMono { get; set; }
    }
}
