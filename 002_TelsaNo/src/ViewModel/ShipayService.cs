using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelsaNo.Enum;
using TelsaNo.Models;

namespace TelsaNo.ViewModel
{
    /// <summary>
    /// Wallet (PIX, AME, PicPay, Mercado Pago) orders through Shipay at Global.ShiPayEndPoint. The
    /// branch's credentials come from the company API; the token is kept in Global.ShipayToken.
    /// </summary>
    public class ShipayService
    {
        /// <summary>
        /// One order for the delivery: the PIX part of a split payment, else the whole value, in
        /// the wallet named by FormaPagto (pix when it names none).
        /// </summary>
        public NewOrderModel PrepararNovoPedido(Entregas entrega)
        {
            var total = (decimal)entrega.Valor;
            if (!string.IsNullOrEmpty(entrega.MeioPagamento))
            {
                var pix = JsonConvert.DeserializeObject<List<MeioPagtoValores>>(entrega.MeioPagamento)?.FirstOrDefault(x => x.Descricao?.ToUpper() == "PIX");
                if (pix != null)
                    total = pix.Valor;
            }

            var wallet = System.Enum.TryParse(entrega.FormaPagto, true, out WalletEnum.WalletsEnum carteira) ? carteira : WalletEnum.WalletsEnum.pix;

            return new NewOrderModel
            {
                buyer = new NewOrderCompradorModel { name = entrega.RetornaRazaoSocial, cpf_cnpj = entrega.CPFCNPJ, email = entrega.Email, phone = entrega.Telefone },
                items = new List<NewOrderItemsModel> { new NewOrderItemsModel { item_title = entrega.Produtos, quantity = 1, unit_price = total } },
                order_ref = entrega.Nota.ToString(),
                total = total,
                wallet = wallet.ToString()
            };
        }

        public async Task<NewOrderReturn> PostNewOrderShipay(NewOrderModel order, int codFilial)
        {
            try
            {
                if (!new Utils.Utils().IsConected())
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                new ServicosViewModel().ShowDialog("Gerando QR Code. Aguarde...");

                using (HttpClient _cliente = new HttpClient())
                {
                    var config = JsonConvert.DeserializeObject<RennonorPayConfigModel>(await _cliente.GetStringAsync(Global.Uri + "rennonorpayconfig/" + codFilial));
                    if (config == null)
                        throw new ArgumentException("Pagamento digital não configurado para a empresa " + codFilial + ".\nEntre em contato com a " + Global.NomeEmpresaWhiteLabel + ".");

                    var auth = new ShipayAuthModel { access_key = config.RennonorPayAccessKey, client_id = config.RennonorPayClientId, secret_key = config.RennonorPaySecretKey };
                    var retornoAuth = await _cliente.PostAsync(Global.ShiPayEndPoint + "pdvauth", new StringContent(JsonConvert.SerializeObject(auth), Encoding.UTF8, "application/json"));
                    if (!retornoAuth.IsSuccessStatusCode)
                        throw new ArgumentException("Não foi possível autenticar no pagamento digital (" + (int)retornoAuth.StatusCode + ").\nVerifique as credenciais da empresa " + codFilial + ".");

                    Global.ShipayToken = JsonConvert.DeserializeObject<ShipayTokenModel>(await retornoAuth.Content.ReadAsStringAsync());
                    Global.ShipayToken.DataToken = DateTime.Now;
                    Global.ShipayConfigurado = true;

                    _cliente.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.ShipayToken.access_token);
                    var retorno = await _cliente.PostAsync(Global.ShiPayEndPoint + "order", new StringContent(JsonConvert.SerializeObject(order), Encoding.UTF8, "application/json"));
                    if (!retorno.IsSuccessStatusCode)
                        throw new ArgumentException("Não foi possível gerar o pedido de pagamento (" + (int)retorno.StatusCode + ").\n" + await retorno.Content.ReadAsStringAsync());

                    return JsonConvert.DeserializeObject<NewOrderReturn>(await retorno.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                new ServicosViewModel().HideDialog();
            }
        }

        public async Task<WalletEnum.WalletsStatusEnum> GetStatusOrder(string orderId)
        {
            try
            {
                if (!new Utils.Utils().IsConected())
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                using (HttpClient _cliente = new HttpClient())
                {
                    _cliente.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.ShipayToken?.access_token);
                    var status = JsonConvert.DeserializeObject<NewOrderStatusModel>(await _cliente.GetStringAsync(Global.ShiPayEndPoint + "order/" + orderId));
                    return status.status;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<CancelOrderShipayReturn> DeleteOrderShipay(string orderId, bool exibirDialogo)
        {
            try
            {
                if (!new Utils.Utils().IsConected())
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                if (exibirDialogo)
                    new ServicosViewModel().ShowDialog("Cancelando pedido. Aguarde...");

                using (HttpClient _cliente = new HttpClient())
                {
                    _cliente.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.ShipayToken?.access_token);
                    var retorno = await _cliente.DeleteAsync(Global.ShiPayEndPoint + "order/" + orderId);
                    if (!retorno.IsSuccessStatusCode)
                        throw new ArgumentException("Não foi possível cancelar o pedido de pagamento (" + (int)retorno.StatusCode + ").");

                    return JsonConvert.DeserializeObject<CancelOrderShipayReturn>(await retorno.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (exibirDialogo)
                    new ServicosViewModel().HideDialog();
            }
        }
    }
}
