/*
 * The same field-name and text pair as obsCont, declared as a separate type.
 */
namespace DalteLix.Fiscal.Modelo
{
    public class obsFisco
    {
        public string xCampo { get; set; }
        public string xTexto { get; set; }
    }
}
