/*
 * Fetches the gas brands of one company from the API as a list, showing a loading dialog during
 * the request. A missing connection throws ArgumentException before the dialog is shown, yet the
 * finally still calls HideDialog; request and JSON errors propagate to the caller.
 */
using TelsaNo.Models;
using TelsaNo.Utils;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TelsaNo.ViewModel
{
    public class MarcaGasVM
    {
        public MarcaGasVM() { }

        public async Task<List<MarcaGasModel>> GetMarcasGas(int empresa)
        {
            List<MarcaGasModel> lstMarcaGas = new List<MarcaGasModel>();
            try
            {
                if (!new Utils.Utils().IsConected()) throw new ArgumentException("Verifique sua conexão com a internet!");
                new ServicosViewModel().ShowDialog();

                HttpClient _cliente = new HttpClient();
                string _uri = Global.Uri + string.Format("marcagas/get/empresa/{0}", empresa);
                // A JSON body of null deserializes to null.
                lstMarcaGas = JsonConvert.DeserializeObject<List<MarcaGasModel>>(await _cliente.GetStringAsync(_uri));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                new ServicosViewModel().HideDialog();
            }

            return lstMarcaGas;
        }
    }
}
