/*
 * Turns a delivery's Pix payment response into a PixTransacao record and posts it to the API.
 * ConverterEntregaEmPixTransacao copies order, key, PSP and QR data from ShipayRetorno and fills
 * the rest with fixed values. PostPixTransacao sends the record and returns the server's version
 * of it.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static TelsaNo.Enum.WalletEnum;
using TelsaNo.Models;
using TelsaNo.Utils;

namespace TelsaNo.ViewModel
{
    public class PixTransacaoVM
    {
        public PixTransacaoVM() { }

        public PixTransacao ConverterEntregaEmPixTransacao(Entregas _entrega) {
            // Each new record starts as a pending pix transaction with Id 0, client code 0 and
            // empty text fields. qr_code passes through ConverterBase64ParaArrayBytes, so text up
            // to its first comma is discarded, and the rest must be valid Base64 or a
            // FormatException is thrown.
            PixTransacao _transacao = new PixTransacao
            {
                Id = 0,
                IdOrdem = _entrega.ShipayRetorno.order_id,
                ChavePixDict = _entrega.ShipayRetorno.pix_dict_key,
                PixPSP = _entrega.ShipayRetorno.pix_psp,
                QRCode = _entrega.ShipayRetorno.qr_code.ConverterBase64ParaArrayBytes(),
                QRCodeTexto = _entrega.ShipayRetorno.qr_code_text,
                Carteira = WalletsEnum.pix.ToString(),
                DataOperacao = DateTime.Now,
                CodigoCliente = 0,
                NumeroPedido = _entrega.Nota,
                Valor = _entrega.Valor,
                Status = WalletsStatusEnum.pending.ToString(),
                CodigoEmpresa = Global.CodEmpresa,
                IdControleRegistro = "",
                WhatsAppEnviado = false,
                Observacao = "",
                Cliente = "",
                Empresa = "",
                OrigemTransacao = "App Entregador"
            };

            return _transacao;
        }

        public async Task<PixTransacao> PostPixTransacao(PixTransacao transacao)
        {
            // Null is returned for a non-success status or an empty body; only a lost connection,
            // transport errors and JSON errors raise exceptions.
            PixTransacao transret = null;
            HttpResponseMessage result = null;

            try
            {
                if (!new Utils.Utils().IsConected()) throw new ArgumentException("Verifique sua conexão com a internet!");

                using (HttpClient _cliente = new HttpClient())
                {
                    string _uri = Global.Uri + "pixtransacao";
                    var content = new StringContent(JsonConvert.SerializeObject(transacao), Encoding.UTF8, "application/json");
                    result = await _cliente.PostAsync(_uri, content);
                    if (result.IsSuccessStatusCode)
                    {
                        var ret = await result.Content.ReadAsStringAsync();
                        if (!string.IsNullOrEmpty(ret))
                        {
                            transret = JsonConvert.DeserializeObject<PixTransacao>(ret);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return transret;
        }
    }

}
