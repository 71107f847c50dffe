/*
 * PIS variant that carries only a CST code. Unlike the int CST of the IPI classes, this one is a
 * string.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class PISNT : PIS
    {
        public string CST { get; set; }
    }
}
