/*
 * Collects shared helpers: accent removal, SMS dispatch through the API, and loading dialogs and
 * toasts through Acr.UserDialogs. The dialog methods act on the single UserDialogs.Instance, so a
 * HideDialog call from a fresh ServicosViewModel hides a loading dialog shown by another instance.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TelsaNo.Models;
using Xamarin.Forms;

namespace TelsaNo.ViewModel
{
    public class ServicosViewModel
    {
        HttpClient _cliente = new HttpClient();
        public ServicosViewModel() { }

        #region " Remove Acento "
        public string RemoverAcento(string texto)
        {
            // Each of the 46 accented characters is replaced by the letter at the same index in
            // semAcentos, so the two strings must stay equal in length. "Ação" becomes "Acao",
            // characters not listed, such as ñ, are kept, and a null texto throws.
            string comAcentos = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç";
            string semAcentos = "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc";

            for (int i = 0; i < comAcentos.Length; i++) texto = texto.Replace(comAcentos[i].ToString(), semAcentos[i].ToString());

            return texto;
        }
        #endregion

        /// <summary>
        /// Only runs when CaminhoPabxSms is set. One POST is sent for each space-separated number
        /// in Telefone, carrying that number and the message. All errors are ignored.
        /// </summary>
        public async Task EnviarSMS(MensagemModel mensagem)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Global.CaminhoPabxSms))
                {
                    char sep = ' ';
                    string[] _telefones = mensagem.Telefone.Split(sep).ToArray();
                    foreach (string tel in _telefones)
                    {
                        if (_telefones.Count() > 0)
                        {
                            using (HttpClient _cliente = new HttpClient())
                            {
                                // Every number is posted to the same company URL; two adjacent
                                // spaces in Telefone produce an empty entry, which is posted as
                                // well.
                                string _uri = Global.Uri + string.Format("empresapermissao/enviarsms/{0}", Global.CodEmpresa);
                                var content = new StringContent(JsonConvert.SerializeObject(new MensagemModel { Telefone = tel, Mensagem = mensagem.Mensagem }), Encoding.UTF8, "application/json");
                                await _cliente.PostAsync(_uri, content);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        #region Dialog
        public void ShowDialog(string msg = "Aguarde") { UserDialogs.Instance.ShowLoading(msg); }

        public void HideDialog() { UserDialogs.Instance.HideLoading(); }

        public void ExibirToast(string msg)
        {
            var toastConfig = new ToastConfig(msg);
            // Toasts stay for 3000 ms on a fixed background colour.
            toastConfig.SetDuration(3000);
            toastConfig.SetBackgroundColor(Color.FromRgb(96, 125, 139));
            UserDialogs.Instance.Toast(toastConfig);
        }
        #endregion

    }
}
