/*
 * Empty abstract base of IPINT and IPITrib, so either variant can be held through this one type.
 */
namespace DalteLix.Fiscal.Modelo
{
    public abstract class IPIBase
    {
        protected IPIBase()
        {
        }

    }
}
