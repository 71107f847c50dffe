/*
 * Persists the logged-in user's session data locally and updates a user's status or plate on the
 * server. SalvarDadosLogin copies fields of Global into a UsuarioLogado, stores it as JSON under
 * the xUsuariov2 key of Application.Current.Properties and saves. AlterarStatus and AlterarPlaca
 * each send a PUT with an empty body and report whether the server answered with success.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelsaNo.Models;
using Xamarin.Forms;

namespace TelsaNo.ViewModel
{
    public class UsuarioVM
    {
        public UsuarioVM() { }
        #region " SalvarUsuario "
        /// <summary>
        /// Because this method is async void, the caller cannot await the save or catch the
        /// rethrown exception; an error surfaces on the synchronization context instead.
        /// </summary>
        public async void SalvarDadosLogin()
        {
            try
            {
                UsuarioLogado _usuario = new UsuarioLogado
                {
                    IdUsuario = Models.Global.IdUsuario,
                    Logado = Models.Global.Logado,
                    NomeEmpresa = Models.Global.NomeEmpresa,
                    NomeUsuario = Models.Global.NomeUsuario,
                    OffLine = Models.Global.OffLine,
                    TipoEmpresa = Models.Global.TipoEmpresa,
                    CodEmpresa = Models.Global.CodEmpresa,
                    CodUsuario = Models.Global.CodUsuario,
                    Senha = Models.Global.Senha,
                    Mensagem = Models.Global.Mensagem,
                    Foto = Models.Global.Foto,
                    ExigePlaca = Models.Global.ExigePlacaEntregador,
                    Placa = Models.Global.Placa,
                    CodFilial = Models.Global.CodFilial,
                    AtivarModoOffLine = Models.Global.AtivarModoOffLine,
                    VersaoAPP = Models.Global.VersaoAPP,
                };

                string _dadosSerializados = JsonConvert.SerializeObject(_usuario);

                // Properties.Add throws on an existing key, so the old entry is removed first;
                // SavePropertiesAsync then writes the dictionary to storage so it survives a
                // restart.
                if (Application.Current.Properties.ContainsKey("xUsuariov2"))
                    Application.Current.Properties.Remove("xUsuariov2");
                Application.Current.Properties.Add("xUsuariov2", _dadosSerializados);
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        public async Task<bool> AlterarStatus(int id, int status)
        {
            HttpResponseMessage result = null;

            try
            {
                // With no connection this throws ArgumentException rather than returning false, so
                // result is never null when the final line reads it.
                if (!new Utils.Utils().IsConected()) throw new ArgumentException("Verifique sua conexão com a internet!");

                using (HttpClient _cliente = new HttpClient())
                {
                    string _uri = Models.Global.Uri + string.Format("usuarios/alterarstatus/{0}/{1}", id, status);
                    var content = new StringContent("", Encoding.UTF8, "application/json");
                    result = await _cliente.PutAsync(_uri, content);
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Any status outside 200 to 299 returns false; network failures throw from PutAsync
            // and propagate.
            return result.IsSuccessStatusCode;
        }

        public async Task<bool> AlterarPlaca(int id, string placa)
        {
            HttpResponseMessage result = null;

            try
            {
                if (!new Utils.Utils().IsConected()) throw new ArgumentException("Verifique sua conexão com a internet!");

                using (HttpClient _cliente = new HttpClient())
                {
                    // Placa goes into the path as given: id 5 and plate ABC1D23 give
                    // usuarios/placa/5/ABC1D23, and a slash in the plate would add a path segment.
                    string _uri = Models.Global.Uri + string.Format("usuarios/placa/{0}/{1}", id, placa);
                    var content = new StringContent("", Encoding.UTF8, "application/json");
                    result = await _cliente.PutAsync(_uri, content);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result.IsSuccessStatusCode;
        }

    }
}
