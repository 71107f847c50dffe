/*
 * Trailer data: three strings.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class reboque
    {
        public string placa { get; set; }
        public string UF { get; set; }
        public string RNTC { get; set; }
    }
}
