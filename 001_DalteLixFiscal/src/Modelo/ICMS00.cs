/*
 * ICMS group for an item that derives from ICMSBase; every member is a required value, with orig
 * and modBC held as integers.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMS00 : ICMSBase
    {
        public int orig { get; set; }
        public string CST { get; set; }
        public int modBC { get; set; }
        public decimal vBC { get; set; }
        public decimal pICMS { get; set; }
        public decimal vICMS { get; set; }
    }
}
