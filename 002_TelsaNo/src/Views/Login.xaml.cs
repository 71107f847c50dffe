/*
 * Runs the login screen. When it appears, it refills the code, greeting and password from a saved
 * login and the secure store. When the user taps access, it checks the seven-character code,
 * fetches the user record for that company and user, and compares the password. On a match it
 * fills the Global state, stores the password, sends the record back with device details, saves
 * the login data and replaces the main page. Turning the save switch off deletes the saved login.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Essentials;
using System.Text;
using System.Collections.Generic;

using TelsaNo.Models;
using TelsaNo.ViewModel;
using TelsaNo.Utils;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage {
        /// <summary>
        /// Shown when a login attempt starts and hidden in that attempt's finally block.
        /// </summary>
        public ServicosViewModel Loading = new ServicosViewModel ();

        /// <summary>
        /// One client serves both the GET in Acessar_Clicked and the PUT in AtualizarIdOneSignal.
        /// </summary>
        HttpClient _cliente = new HttpClient ();

        /// <summary>
        /// Holds the record from the last GET. AtualizarIdOneSignal serializes it, so it must be
        /// filled before that call.
        /// </summary>
        Usuarios Result = new Usuarios ();

        /// <summary>
        /// Device details are captured once in the constructor and copied into Result before the
        /// PUT.
        /// </summary>
        string _versaoAPP = "";
        string _modelo = "";
        string _so = "";
        string _versao = "";

        public Login () {
            InitializeComponent ();

            lblNomeEmpresa.Text = Global.NomeEmpresaWhiteLabel;

            VersionTracking.Track ();

            _versaoAPP = Global.VersaoAPP;

            lblVersao.Text = _versaoAPP;

            _so = Xamarin.Essentials.DeviceInfo.Platform.ToString ();
            _modelo = Xamarin.Essentials.DeviceInfo.Model;
            _versao = Xamarin.Essentials.DeviceInfo.VersionString;
        }

        protected async override void OnAppearing () {


            if (Application.Current.Properties.ContainsKey ("xUsuariov2")) {
                UsuarioLogado loginsalvo = JsonConvert.DeserializeObject<UsuarioLogado> (Application.Current.Properties["xUsuariov2"] as string);

                vUsuario.Text = "Olá " + loginsalvo.NomeUsuario.ToUpper ();
                // Pads the parts to rebuild the code, e.g. company 12 and user 5 give "0012" +
                // "005" = "0012005". That is seven characters, which passes the length check in
                // Acessar_Clicked.
                vCodigo.Text = loginsalvo.CodEmpresa.ToString ("D4") + loginsalvo.CodUsuario.ToString ("D3");
                vSenha.Text = await Xamarin.Essentials.SecureStorage.GetAsync ("xSenha");

                // Switching on raises SalvarDados_Toggled with Value true, and that handler does
                // nothing for true.
                SalvarDados.IsToggled = true;

                Global.Mensagem = loginsalvo.Mensagem;
                Global.Foto = loginsalvo.Foto;
                Global.ExigePlacaEntregador = loginsalvo.ExigePlaca;
                Global.Placa = loginsalvo.Placa;
                Global.AtivarModoOffLine = loginsalvo.AtivarModoOffLine;
            }



        }

        async private void Acessar_Clicked (object sender, EventArgs e) {
            // The code must be exactly seven characters: four for the company, then three for the
            // user.
            if (String.IsNullOrWhiteSpace (vCodigo.Text) || vCodigo.Text.Length != 7) {
                await DisplayAlert ("Ooops!", "Informe um código válido e tente novamente.", "OK");
                return;
            }

            if (String.IsNullOrWhiteSpace (vSenha.Text)) {
                await DisplayAlert ("Ooops!", "Informe a senha e tente novamente.", "OK");
                return;
            }

            // Clears these flags on every attempt, before any network call.
            Global.PlacaConfirmada = false;
            Global.InformacoesFiscaisChecadas = false;
            Global.UsuarioHabilitadoFiscal = false;

            Loading.ShowDialog("Aguarde");
            try {

                // Throwing here sends the message to the general catch, which shows it.
                if (new Utils.Utils ().IsConected () == false) {
                    throw new ArgumentException ("Verifique sua conexão com a internet!");
                }

                // For "0012005" this gives company 12 and user 5. Non-digit characters make
                // Convert throw, and the general catch shows that error.
                Global.CodEmpresa = Convert.ToInt16 (vCodigo.Text.Substring (0, 4).ToString ());
                Global.CodUsuario = Convert.ToInt16 (vCodigo.Text.Substring (4, 3).ToString ());

                // The URL uses the unpadded numbers, e.g. ".../usuarios/12/5".
                var uriVerificacao = Global.Uri + "usuarios/" + Global.CodEmpresa.ToString () + "/" + Global.CodUsuario.ToString ();
                var resultado = await _cliente.GetStringAsync (uriVerificacao);
                Result = JsonConvert.DeserializeObject<Usuarios> (resultado);



                // If the record is null, no message is shown and only the finally block hides the
                // dialog.
                if (Result != null) {
                    if (Result.Senha == vSenha.Text) {
                        Result.OffLine = false;
                        Global.OffLine = false;

                        Global.NomeEmpresa = Result.NomeEmpresa;
                        Global.NomeUsuario = Result.Nome;
                        Global.Senha = vSenha.Text;
                        await Xamarin.Essentials.SecureStorage.SetAsync ("xSenha", vSenha.Text);
                        Global.TipoEmpresa = Result.Tipo;
                        Global.Alteracao = 0;
                        Global.IdUsuario = Result.Id;
                        Global.Logado = true;
                        Global.Mensagem = Result.Mensagem;
                        Global.Foto = Result.Foto;
                        Global.CodFilial = Result.CodFilial;
                        Global.Placa = Result.Placa;

                        // The whole Result object is the PUT body, so these fields must be set
                        // before AtualizarIdOneSignal runs.
                        Result.IdOneSignal = Global.IdOneSignal;
                        Result.VersaoAPP = _versaoAPP;
                        Result.Modelo = _modelo;
                        Result.Versao = _versao;
                        Result.So = _so;

                        // Errors inside this call are shown by its own catch, so the login still
                        // goes on to the main page.
                        await AtualizarIdOneSignal ();

                        new UsuarioVM ().SalvarDadosLogin ();

                        // Replaces the root page instead of pushing one, so the login page is no
                        // longer on a navigation stack.
                        Application.Current.MainPage = new NavigationPage (new MainPageView ());

                    } else {
                        Loading.HideDialog();

                        await DisplayAlert ("Ooops!", "Código ou Senha incorretos!", "Ok");
                    }
                }

            } catch (HttpRequestException r) {
                // Shows this one HResult as wrong credentials. Any other HTTP error shows the
                // exception's message.
                if (r.HResult.Equals (-2146233088)) {
                    await DisplayAlert ("Ooops!", "Código ou Senha incorretos!", "OK");
                    return;
                } else {
                    await DisplayAlert ("Ooops!", r.Message, "Ok");
                    return;
                }
            } catch (Exception ex) {
                await DisplayAlert ("Ooops!", ex.Message, "Ok");
                return;
            } finally {
                Loading.HideDialog();
            }

        }

        /// <summary>
        /// Only switching off has an effect here. Switching on stores nothing in this handler.
        /// </summary>
        private void SalvarDados_Toggled (object sender, ToggledEventArgs e) {
            if (!e.Value) {
                if (Application.Current.Properties.ContainsKey ("xUsuariov2")) {
                    Application.Current.Properties.Remove ("xUsuariov2");

                    Application.Current.SavePropertiesAsync ();
                }
            }
        }

        async private Task AtualizarIdOneSignal () {

            try {

                // Sends a PUT to Usuarios/{Id} with Result as UTF-8 JSON. The response is not
                // read.
                var _UriParametros = Global.Uri + "Usuarios/" + Result.Id.ToString ();
                var postValue = new StringContent (JsonConvert.SerializeObject (Result), Encoding.UTF8, "application/json");
                await _cliente.PutAsync (_UriParametros, postValue);

            } catch (Exception ex) {
                await DisplayAlert ("Ooops!", ex.Message, "Ok");
            }
        }
    }
}
