/*
 * Downloads the company record for the current branch. It checks connectivity, shows a progress
 * dialog, issues a GET and deserializes the JSON into a DadosEmpresaModel, hiding the dialog in
 * finally and letting every exception propagate.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.NFCe.Model;
using static TelsaNo.NFCe.Service.Util;

namespace TelsaNo.NFCe.Service
{
    public class DadosEmpresaService
    {
        public DadosEmpresaService()
        {
        }

        public async Task<DadosEmpresaModel> GetDadosEmpresa(string empresa)
        {
            // The argument is overwritten, so the request always uses the branch code from Global.
            empresa = Global.CodFilial.ToString();
            DadosEmpresaModel Result = new DadosEmpresaModel();

            try
            {
                if (!Conectivity.Isconected())
                {
                    throw new System.ArgumentException("Verifique sua conexão com a internet!");
                }
                else
                {
                    ExibirDialog.Show("Atualizando Dados da Empresa. Aguarde . . .");
                    using (HttpClient _cliente = new HttpClient())
                    {
                        // The path ends in a fixed /0 segment after the branch code, e.g. branch 5
                        // requests dadosempresa/5/0 under Global.Uri.
                        string url = Global.Uri + "dadosempresa/" + empresa + "/0";
                        var retorno = await _cliente.GetStringAsync(url);
                        Result = Newtonsoft.Json.JsonConvert.DeserializeObject<DadosEmpresaModel>(retorno);
                    }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                ExibirDialog.Hide();
            }
            return Result;
        }
    }
}
