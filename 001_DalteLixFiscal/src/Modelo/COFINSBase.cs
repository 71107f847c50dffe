namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// Abstract base for the COFINS groups, so an item can hold any of them.
    /// </summary>
    public abstract class COFINSBase
    {
        protected COFINSBase()
        {
        }
    }
}
