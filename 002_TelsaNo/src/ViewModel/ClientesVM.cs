/*
 * Fetches customers and customer price lists from the mobile API at Global.UriMobileApi or, for
 * the two searches when pesquisaOffline is true, from App.Database. It also downloads customers
 * and prices changed since a given time. Each online path first checks connectivity and throws
 * ArgumentException when there is none, then uses a new HttpClient for one GET and deserializes
 * the JSON body with Newtonsoft.Json. Only PesquisarClientes and PesquisarPrecosCliente show a
 * wait dialog, and each hides it in a finally. Every catch rethrows, so errors reach the caller
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelsaNo.Models;
using TelsaNo.Utils;

namespace TelsaNo.ViewModel
{
    public class ClientesVM
    {
        public ClientesVM()
        {
        }

        /// <summary>
        /// Returns the customers of empresa that match conteudo. The offline path passes the same
        /// two values to App.Database and skips both the connectivity check and the dialog.
        /// </summary>
        public async Task<List<ClientesModel>> PesquisarClientes(int empresa, string conteudo, bool pesquisaOffline = false)
        {
            List<ClientesModel> result = null;

            try
            {
                if(pesquisaOffline == false)
                {
                    if (new Utils.Utils().IsConected() == false)
                        throw new ArgumentException("Verifique sua conexão com a internet!");

                    new ServicosViewModel().ShowDialog("Pesquisando Clientes. Aguarde ...");

                    using (HttpClient _cliente = new HttpClient())
                    {
                        // With empresa 3 and conteudo "ana", the request goes to
                        // api/clientes/pesquisar/?empresa=3&texto=ana under the base address.
                        // conteudo is inserted as given.
                        string strUri = string.Format(Global.UriMobileApi + "api/clientes/pesquisar/?empresa={0}&texto={1}", empresa, conteudo);
                        result = (JsonConvert.DeserializeObject<List<ClientesModel>>(await _cliente.GetStringAsync(strUri)));
                    }
                }
                else
                    result = await App.Database.GetClientesLocal(empresa, conteudo);

                return result;

            }
            catch(Exception)
            {
                throw;
            }
            finally
            {
                // Runs on every path, including the offline one and a failed connectivity check,
                // so HideDialog is called even when ShowDialog was not.
                new ServicosViewModel().HideDialog();
            }
        }
        /// <summary>
        /// Like the client search, failures are passed on to the caller, so "no prices" and
        /// "request failed" do not look the same.
        /// </summary>
        public async Task<List<ClientesPreco>> PesquisarPrecosCliente(int empresa, int CodCliente, bool pesquisaOffline = false)
        {
            // The initial empty list is always replaced before return, either by the deserialized
            // body online or by the local lookup offline.
            List<ClientesPreco> precos = new List<ClientesPreco>();

            try
            {
                // Offline, only CodCliente is passed to the local lookup. empresa is used by the
                // online request alone.
                if (pesquisaOffline == false)
                {
                    if (new Utils.Utils().IsConected() == false)
                        throw new ArgumentException("Verifique sua conexão com a internet!");

                    new ServicosViewModel().ShowDialog("Buscando Preços. Aguarde ...");

                    using (HttpClient _cliente = new HttpClient())
                    {
                        // The path carries company and customer, so empresa 3 and CodCliente 40
                        // give api/precos/get/3/40.
                        string strUri = string.Format(Global.UriMobileApi + "api/precos/get/{0}/{1}", empresa, CodCliente);
                        precos = (JsonConvert.DeserializeObject<List<ClientesPreco>>(await _cliente.GetStringAsync(strUri)));
                    }

                }
                else
                    precos = await App.Database.GetClientesPrecosLocal(CodCliente);


                return precos;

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
        /// <summary>
        /// Returns one page of the company's price records changed since dataHora, selected by skip
        /// and take. It shows no dialog, so it has no finally.
        /// </summary>
        public async Task<List<ClientesPreco>> PesquisarClientePrecoPorDataAtualizacao(int empresa, string dataHora, int skip = 0, int take = 500)
        {
            List<ClientesPreco> precos = new List<ClientesPreco>();

            try
            {
               if (new Utils.Utils().IsConected() == false)
                        throw new ArgumentException("Verifique sua conexão com a internet!");

                    using (HttpClient _cliente = new HttpClient())
                    {
                        // For the second page of 500, skip 500 and take 500 give
                        // .../skip/500/take/500. dataHora is placed in the path as given.
                        string strUri = string.Format(Global.UriMobileApi + "api/precos/get/todos/{0}/{1}/skip/{2}/take/{3}", empresa, dataHora, skip, take);
                        precos = (JsonConvert.DeserializeObject<List<ClientesPreco>>(await _cliente.GetStringAsync(strUri)));
                    }                

                return precos;

            }
            catch (Exception)
            {
                // Errors are passed on, so a paging loop does not read them as the last page.
                throw;
            }
        }
        /// <summary>
        /// The customer file of the company changed since dataHora (yyyyMMddTHHmmss); the file is
        /// whole, so skip and take are not sent.
        /// </summary>
        public async Task<List<ClientesModel>> PesquisarClientePorDataAtualizacao(int empresa, string dataHora, int skip = 0, int take = 500)
        {
            // Replaced by the deserialized body. A JSON body of null makes the method return null
            // rather than an empty list.
            List<ClientesModel> listaDownload = new List<ClientesModel>();

            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                using (HttpClient _cliente = new HttpClient())
                {
                    string strUri = string.Format(Global.UriMobileApi + "Download/cliente/arquivo/json?empresa={0}&data={1}", empresa, dataHora);
                    listaDownload = (JsonConvert.DeserializeObject<List<ClientesModel>>(await _cliente.GetStringAsync(strUri)));
                }

                return listaDownload;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same request as the method above. Errors are rethrown.
        /// </summary>
        public async Task<List<ClientesModel>> DownloadClientePorDataAtualizacao(int empresa, string dataHora)
        {
            List<ClientesModel> listaDownload = new List<ClientesModel>();

            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                using (HttpClient _cliente = new HttpClient())
                {
                    string strUri = string.Format(Global.UriMobileApi + "Download/cliente/arquivo/json?empresa={0}&data={1}", empresa, dataHora);
                    listaDownload = (JsonConvert.DeserializeObject<List<ClientesModel>>(await _cliente.GetStringAsync(strUri)));
                }

                return listaDownload;

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
