using System;
using System.Threading.Tasks;
using DalteLix.Fiscal.Integrador;
using TelsaNo.Models;
using TelsaNo.Utils;

namespace TelsaNo.NFe.Service
{
    /// <summary>
    /// NF-e (model 55): the NFC-e steps of NFCeService run with model 55, its own series and
    /// numbering, no QR code, and the NF-e DANFE, which the printer picks from the model.
    /// </summary>
    public static class NFeService
    {
        /// <summary>
        /// An NF-e needs its recipient, so the order's CPF/CNPJ must be valid.
        /// </summary>
        public static async Task<RetornoM> EmitirNFe(Entregas pedido, bool consumidorFinal = false, bool opCombustivel = false, bool outrassaidas = false)
        {
            if (!Validadores.ValidarCPFCNPJ(pedido.CPFCNPJ))
                throw new ArgumentException("A NF-e exige o CPF/CNPJ do destinatário.\nConfira essa informação com o cliente e tente novamente!");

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
