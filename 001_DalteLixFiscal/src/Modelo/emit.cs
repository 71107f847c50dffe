/*
 * Issuer data with its address in enderEmit; CRT is a required int, and the other identifiers are
 * strings.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class emit
    {
        /// <summary>
        /// As strings, CNPJ, IE and CNAE keep any leading zeros.
        /// </summary>
        public string CNPJ { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public enderEmit enderEmit { get; set; }
        public string IE { get; set; }
        public string IEST { get; set; }
        public string IM { get; set; }
        public string CNAE { get; set; }
        public int CRT { get; set; }
    }
}
