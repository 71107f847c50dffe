namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// Abstract base for the ICMS groups, so an item can hold any of them.
    /// </summary>
    public abstract class ICMSBase
    {
        protected ICMSBase()
        {
        }
    }
}
