/*
 * A field-name and text pair for one observation.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class obsCont
    {
        public string xCampo { get; set; }
        public string xTexto { get; set; }
    }
}
