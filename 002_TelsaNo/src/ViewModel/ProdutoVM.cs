/*
 * Loads one company's products for sale, either from the API behind a loading dialog or, with
 * pesquisaOffline set, from the local database.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using TelsaNo.Model;
using Newtonsoft.Json;

namespace TelsaNo.ViewModel
{
    public class ProdutoVM
    {
        public ProdutoVM() { }

        public async Task<List<ProdutoVendaModel>> GetProdutos(int empresa, bool pesquisaOffline = false)
        {
            List<ProdutoVendaModel> lstProdutos = new List<ProdutoVendaModel>();
            try
            {
                if (!pesquisaOffline)
                {
                    if (!new Utils.Utils().IsConected()) throw new ArgumentException("Verifique sua conexão com a internet!");
                    new ServicosViewModel().ShowDialog("Buscando Produtos. Aguarde...");

                    using (HttpClient _cliente = new HttpClient())
                    {
                        // For example, empresa 7 requests produtovenda/get/7 under Global.Uri.
                        string _uri = Models.Global.Uri + string.Format("produtovenda/get/{0}", empresa);
                        lstProdutos = JsonConvert.DeserializeObject<List<ProdutoVendaModel>>(await _cliente.GetStringAsync(_uri));
                    }
                }
                else lstProdutos = await App.Database.GetProdutosLocal();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on both paths, so the offline branch also calls HideDialog although it
                // never showed one; a missing connection throws ArgumentException before the
                // dialog appears.
                new ServicosViewModel().HideDialog();
            }

            return lstProdutos;
        }
    }
}
