/*
 * Brand entry with code, name and priority; UrlImagem is typed object, so its runtime type varies.
 */
namespace TelsaNo.Models
{
    public class MarcaGasModel
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public int Codigo { get; set; }
        public string Marca { get; set; }
        public int Prioridade { get; set; }
        public object UrlImagem { get; set; }
    }
}
