/*
 * Carrier data held as strings; the address is a single xEnder line, not a structured address.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class transporta
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public string IE { get; set; }
        public string xEnder { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
    }
}
