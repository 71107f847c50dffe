/*
 * Holds a CNPJ and a CPF as strings. Nothing here requires that only one of them is set.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class autXML
    {
        public autXML()
        {
        }

        public string CNPJ { get; set; }
        public string CPF { get; set; }
    }
}
