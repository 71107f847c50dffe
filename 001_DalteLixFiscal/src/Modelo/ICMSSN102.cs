/*
 * Minimal CSOSN group deriving from ICMSBase: only orig and CSOSN.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMSSN102 : ICMSBase
    {
        public int orig { get; set; }
        public string CSOSN { get; set; }
    }
}
