/*
 * Vehicle data: three strings, with the same members as reboque.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class veicTransp
    {
        public string placa { get; set; }
        public string UF { get; set; }
        public string RNTC { get; set; }
    }
}
