/*
 * Sends the fiscal data of issued receipts to the server and reads it back by company and order.
 * ExportarDadosFiscais converts each CupomModel into a DadosFiscaisModel and posts it through
 * InsertDadosFiscais. Only when the post succeeds does it mark the receipt as synchronized in the
 * local database. Connectivity is checked through Utils.Utils, and no progress dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using TelsaNo.Utils;

namespace TelsaNo.NFCe.Service
{
    public class DadosFiscaisService
    {
        public DadosFiscaisService()
        {

        }

        /// <summary>
        /// Stamps the record with the current branch before sending. A non-success HTTP status
        /// yields false rather than an exception, since PostAsync does not throw on status codes.
        /// Missing connectivity and transport errors do throw.
        /// </summary>
        public async Task<bool> InsertDadosFiscais(DadosFiscaisModel dadosfiscais)
        {
            dadosfiscais.Empresa = Global.CodFilial;
            try
            {
                if (!new Utils.Utils().IsConected())
                {
                    throw new System.ArgumentException("Verifique sua conexão com a internet!");
                }
                using (HttpClient _cliente = new HttpClient())
                {
                    string url = Global.Uri + "dadosfiscais";
                    StringContent conteudo = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(dadosfiscais), Encoding.UTF8, "application/json");
                    var retorno = await _cliente.PostAsync(url, conteudo);
                    return retorno.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Receipts are posted one at a time in list order. If any post throws, the loop stops:
        /// receipts before it are already marked synchronized, and later ones are left as they
        /// were.
        /// </summary>
        public async Task ExportarDadosFiscais(List<CupomModel> cupons, string tipoDoc = "NFCe")
        {
            try
            {
                foreach (CupomModel NCupom in cupons)
                {
                    DadosFiscaisModel dados = new DadosFiscaisModel();

                    dados.Empresa = Global.CodFilial;
                    // The order number is kept as text on the receipt, and Convert.ToInt32 throws
                    // FormatException when it is not numeric.
                    dados.Pedido = Convert.ToInt32(NCupom.Pedido);
                    dados.DataEmissao = NCupom.DataEmissao;
                    dados.DataAutorizacao = NCupom.DataAutorizacao;
                    dados.Sincronizado = false;
                    dados.TipoDoc = tipoDoc;
                    dados.TipoEnvio = NCupom.TipoEmissao;
                    dados.WS2 = NCupom.NFCeWS2;
                    dados.Protocolo = NCupom.Protocolo;
                    dados.Cancelada = NCupom.Cancelado;
                    dados.Chave = NCupom.Chave;
                    dados.Numero = NCupom.Numero;
                    dados.Serie = NCupom.Serie;
                    dados.Modelo = NCupom.Modelo;

                    var result = await new DadosFiscaisService().InsertDadosFiscais(dados);

                    // On a false result the local receipt stays unsynchronized and the loop moves
                    // on to the next one.
                    if (result == true)
                    {
                        await App.Database.SincronizarCupom(dados.Numero, dados.Modelo, dados.Serie, true);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the other methods, the company code is used as passed rather than taken from
        /// Global. A non-success status makes GetStringAsync throw.
        /// </summary>
        public async Task<DadosFiscaisModel> GetDadosFiscaisPorNumeroPedido(int codempresa, int codpedido)
        {
            DadosFiscaisModel dadosfiscais = null;
            try
            {
                if (!new Utils.Utils().IsConected())
                {
                    throw new System.ArgumentException("Verifique sua conexão com a internet!");
                }
                using (HttpClient _cliente = new HttpClient())
                {
                    string url = Global.Uri + $"dadosfiscais/get/fiscal/Empresa/{codempresa}/Pedido/{codpedido}";
                    var retorno = await _cliente.GetStringAsync(url);
                    dadosfiscais = Newtonsoft.Json.JsonConvert.DeserializeObject<DadosFiscaisModel>(retorno);
                }
                return dadosfiscais;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
