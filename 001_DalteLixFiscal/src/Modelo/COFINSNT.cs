/*
 * Smallest COFINS group: it derives from COFINSBase and carries only a CST string.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class COFINSNT : COFINSBase
    {
        public string CST { get; set; }
    }
}
