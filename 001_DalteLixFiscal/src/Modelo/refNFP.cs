/*
 * Referenced producer note, all strings; CPF and CNPJ are separate, and nothing here forces a
 * choice between them.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class refNFP
    {
        public string cUF { get; set; }
        public string AAMM { get; set; }
        public string CPF { get; set; }
        /// <summary>
        /// IE is kept next to the identifiers, with no validation.
        /// </summary>
        public string CNPJ { get; set; }
        public string IE { get; set; }
        public string mod { get; set; }
        public string serie { get; set; }
        public string nNF { get; set; }
    }
}
