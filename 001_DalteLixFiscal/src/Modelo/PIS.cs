/*
 * Empty abstract base for the PIS variants PISNT and PISOutr. Its constructor is protected.
 */
namespace DalteLix.Fiscal.Modelo
{
    public abstract class PIS
    {
        protected PIS()
        {
        }
    }
}
