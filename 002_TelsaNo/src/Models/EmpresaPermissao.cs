/*
 * Per-company switches for app features, plus the CaminhoPabxSms string. Most property names match
 * Global members, such as AppVenda and UsaNFCe, while ExigePlacaAoLogarNoApp has no same-named
 * Global member and pairs by name with nothing there.
 */
namespace TelsaNo.Models
{
    public class EmpresaPermissao
    {
        public int Id { get; set; }
        public int Empresa { get; set; }
        public bool AppVenda { get; set; }
        public bool AppEntrega { get; set; }
        public bool UsaNFCe { get; set; }
        public bool UsaNFe { get; set; }
        public bool UsaBoleto { get; set; }
        public bool VendaExternaEntrega { get; set; }
        public bool EnviaSmsEntrega { get; set; }
        public string CaminhoPabxSms { get; set; }
        public bool UsaRennonorPay { get; set; }
        public bool CapturarGeolocalizacaoAoFinalizarPedido { get; set; }
        public bool PermiteVendaOffLine { get; set; }
        public bool ExigePlacaAoLogarNoApp { get; set; }
        public bool PermiteEntregadorLigarParaCliente { get; set; }
    }
}
