/*
 * Downloads the sellable product list for the current branch as JSON. Unlike the other download
 * services, it shows no progress dialog.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using static TelsaNo.NFCe.Service.Util;

namespace TelsaNo.NFCe.Service
{
    public class ProdutoService
    {
        public ProdutoService()
        {
        }

        public async Task<List<ProdutoModel>> GetProdutos(string empresa)
        {
            // The argument is ignored in favor of the branch code from Global.
            empresa = Global.CodFilial.ToString();
            List<ProdutoModel> Result = new List<ProdutoModel>();

            try
            {
                if (!Conectivity.Isconected())
                {
                    throw new System.ArgumentException("Verifique sua conexão com a internet!");
                }
                else
                {
                    using (HttpClient _cliente = new HttpClient())
                    {
                        string url = Global.Uri + "produtovenda/get/" + empresa;
                        // A non-success status makes GetStringAsync throw, and the exception
                        // reaches the caller unchanged.
                        var retorno = await _cliente.GetStringAsync(url);
                        Result = JsonConvert.DeserializeObject<List<ProdutoModel>>(retorno);
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return Result;
        }
    }
}
