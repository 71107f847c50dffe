/*
 * Downloads the fiscal numbering records for the current branch and a given courier. It uses the
 * same connectivity check, progress dialog and rethrow pattern as the other download services, and
 * returns the deserialized JSON list.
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
    public class NumeracaoFiscalService
    {
        public NumeracaoFiscalService()
        {
        }

        public async Task<List<NumeracaoFiscalModel>> GetNumeracaoFiscal(int empresa, int entregador)
        {
            // Only the company argument is overwritten with the branch code; the courier code is
            // used as passed, e.g. branch 5 and courier 12 request nfiscal/5/12.
            empresa = Global.CodFilial;
            List<NumeracaoFiscalModel> Result = new List<NumeracaoFiscalModel>();

            try
            {
                if (!Conectivity.Isconected())
                {
                    throw new System.ArgumentException("Verifique sua conexão com a internet!");
                }
                else
                {
                    ExibirDialog.Show("Verificando Dados Fiscais. Aguarde . . .");
                    using (HttpClient _cliente = new HttpClient())
                    {
                        string url = Global.Uri + $"nfiscal/{empresa}/{entregador}";
                        var retorno = await _cliente.GetStringAsync(url);
                        Result = JsonConvert.DeserializeObject<List<NumeracaoFiscalModel>>(retorno);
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
