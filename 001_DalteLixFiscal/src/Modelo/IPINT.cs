/*
 * IPI variant derived from IPIBase that carries only a CST code, held as an int.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class IPINT : IPIBase
    {
        public int CST { get; set; }
    }
}
