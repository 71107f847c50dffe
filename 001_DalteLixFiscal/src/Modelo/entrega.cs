/*
 * Delivery place with its own party identifiers (CNPJ or CPF, name, IE) and a flat address, rather
 * than a nested ender object.
 */
namespace DalteLix.Fiscal.Modelo
{
    /// <summary>
    /// Delivery place; here cMun is held as a string.
    /// </summary>
    public class entrega
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xCpl { get; set; }
        public string xBairro { get; set; }
        /// <summary>
        /// Because cMun is a string, code that copies a long cMun from enderDest must convert it.
        /// </summary>
        public string cMun { get; set; }
        public string xMun { get; set; }
        public string UF { get; set; }
        public string CEP { get; set; }
        /// <summary>
        /// cPais is the only nullable non-string member; every other member is a reference that
        /// stays null when unset.
        /// </summary>
        public int? cPais { get; set; }
        public string xPais { get; set; }
        public string fone { get; set; }
        /// <summary>
        /// email and IE sit in the same flat list as the address fields.
        /// </summary>
        public string email { get; set; }
        public string IE { get; set; }
    }
}
