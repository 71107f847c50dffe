using System.Threading.Tasks;
using DalteLix.Fiscal.Integrador;
using TelsaNo.Models;

namespace TelsaNo.NFe.Service
{
    /// <summary>
    /// NF-e (model 55): the NFC-e steps of NFCeService run with model 55, its own series and
    /// numbering, no QR code, and the NF-e DANFE, which the printer picks from the model.
    /// </summary>
    public static class NFeService
    {
        public static async Task<RetornoM> EmitirNFe(Entregas pedido, bool consumidorFinal = false, bool opCombustivel = false, bool outrassaidas = false)
        {
            return await NFCeService.EmitirNFe(pedido, consumidorFinal, opCombustivel, outrassaidas, 55);
        }

        public static Task<int> ImprimirSegundaVia(long nNF, int serie)
        {
            return NFCeService.ImprimirSegundaVia(nNF, serie, 55);
        }

        public static Task<bool> CancelarNFe(long nNF, int serie)
        {
            return NFCeService.CancelarNFe(nNF, serie, 55);
        }

        public static Task<int> ConsultarUltimoNumeroEmitidoInvoicy(int serie, int modelo)
        {
            return NFCeService.ConsultarUltimoNumeroEmitidoInvoicy(serie, modelo.ToString());
        }
    }
}
