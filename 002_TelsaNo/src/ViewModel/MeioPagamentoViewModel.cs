/*
 * Supplies payment methods and prints a generic receipt for a delivery. GetMeioPagamento reads the
 * list from the API or, with pesquisaOffline set, from the local database without any connectivity
 * check. ImprimirReciboGenerico prints only when EmissaoCupomService finds an existing
 * configuration, and otherwise does nothing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Service;

namespace TelsaNo.ViewModel
{
    public class MeioPagamentoViewModel
    {
        public MeioPagamentoViewModel() { }

        public async Task<List<MeioPagamento>> GetMeioPagamento(int empresa, bool pesquisaOffline = false)
        {
            List<MeioPagamento> lstMeioPagamento = new List<MeioPagamento>();

            try
            {
                if (!pesquisaOffline)
                {
                    if (!new Utils.Utils().IsConected())
                        throw new ArgumentException("Verifique sua conexão com a internet!");

                    // The company goes in as a query string: empresa 12 gives
                    // MeioPagamentoes/?empresa=12 appended to Global.Uri.
                    string _uri = Global.Uri + "MeioPagamentoes/?empresa=" + empresa.ToString();

                    HttpClient _cliente = new HttpClient();
                    lstMeioPagamento = JsonConvert.DeserializeObject<List<MeioPagamento>>(await _cliente.GetStringAsync(_uri));
                }
                else
                    lstMeioPagamento = await App.Database.GetMeioPagamentoLocal();
            }
            catch (Exception)
            {
                throw;
            }

            return lstMeioPagamento;
        }

        public async Task ImprimirReciboGenerico(Entregas pedido)
        {
            try
            {
                EmissaoCupomService _cupomService = new EmissaoCupomService();
                if (await _cupomService.VerificaSeJaTemConfiguracao())
                {
                    //Conecta a impressora
                    await DalteLix.Fiscal.Negocio.Impressao.Bluetooth.GerenciaImpressao.ConectarAsync(Global.NomeImpressora, Global.TipoImpressora);
                    // The printer named in Global is connected first and closed last, so every
                    // print call between them goes to that Bluetooth device. The payment form is
                    // printed in upper case, and the timestamp is the moment of printing, not of
                    // the delivery.
                    await DalteLix.Fiscal.Negocio.Impressao.EscPos.ImpressaoEscPos.ImprimirReciboGenericoAsync(
                          pedido.FormaPagto.ToUpper(),
                          pedido.Cliente,
                          pedido.Nota,
                          pedido.Valor,
                          DateTime.Now,
                          pedido.Entregador.ToString()
                    );
                    // Issues a break with argument 2 after the receipt, before the connection is
                    // closed.
                    await DalteLix.Fiscal.Negocio.Impressao.EscPos.ImpressaoEscPos.ImprimirQuebraAsync(2);
                    //Fecha a impressora
                    await DalteLix.Fiscal.Negocio.Impressao.Bluetooth.GerenciaImpressao.FecharAsync();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
