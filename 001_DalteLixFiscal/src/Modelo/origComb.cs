/*
 * Origin entry for a fuel product. All three fields are non-nullable and default to zero.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class origComb
    {
        public int indImport { get; set; }
        public int cUFOrig { get; set; }
        public decimal pOrig { get; set; }
    }
}
