/*
 * Simples Nacional style group deriving from ICMSBase, keyed by a CSOSN string with two required
 * credit amounts.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class ICMSSN101 : ICMSBase
    {
        public int orig { get; set; }
        public string CSOSN { get; set; }
        public decimal pCredSN { get; set; }
        public decimal vCredICMSSN { get; set; }
    }
}
