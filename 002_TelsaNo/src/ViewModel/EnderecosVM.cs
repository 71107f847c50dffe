/*
 * Looks up a Brazilian postal code (CEP) at the service under Global.UriViaCep and maps the JSON
 * reply to EnderecosModel. A wait dialog is shown during the call.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelsaNo.Model;
using TelsaNo.Utils;

namespace TelsaNo.ViewModel
{
    public class EnderecosVM
    {
        public EnderecosVM()
        {
            
        }

        //GetEnderecoCep
        public async Task<EnderecosModel> GetEnderecoCep(string cep)
        {
            EnderecosModel endereco = new EnderecosModel();

            // The cep goes into the path as given, giving ws/<cep>/json/ under the base address.
            // The URI is built before the connectivity check.
            string strUri = Models.Global.UriViaCep + "ws/"+cep+"/json/";

            try
            {
                if (new Utils.Utils().IsConected() == false)
                    throw new ArgumentException("Verifique sua conexão com a internet!");

                new ServicosViewModel().ShowDialog("Consultando CEP. Aguarde...");

                using (var httpHandler = new HttpClientHandler())
                {
                    using (HttpClient _cliente = new HttpClient(httpHandler))
                    {
                        endereco = (JsonConvert.DeserializeObject<EnderecosModel>(await _cliente.GetStringAsync(strUri)));
                        return endereco;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Hides the dialog also when the connectivity check or the lookup throws.
                new ServicosViewModel().HideDialog();
            }
        }
    }
}
