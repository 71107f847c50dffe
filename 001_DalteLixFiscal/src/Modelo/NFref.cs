/*
 * Reference to another document; each of the four members is a separate alternative, and the class
 * does nothing to check that only one is set.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class NFref
    {
        public string refNFe { get; set; }
        public refNF refNF { get; set; }
        public refNFP refNFP { get; set; }
        public refECF refECF { get; set; }
    }
}
