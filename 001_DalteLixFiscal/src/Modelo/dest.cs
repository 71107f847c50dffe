/*
 * Recipient data; CNPJ, CPF and idEstrangeiro are separate strings, and nothing here enforces that
 * only one of them is set.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class dest
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string idEstrangeiro { get; set; }
        public string xNome { get; set; }
        public enderDest enderDest { get; set; }
        /// <summary>
        /// indIEDest is a non-nullable int, so it reads as 0 when not set.
        /// </summary>
        public int indIEDest { get; set; }
        public string IE { get; set; }
        public string ISUF { get; set; }
        public string IM { get; set; }
        public string email { get; set; }
    }
}
