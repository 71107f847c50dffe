/*
 * Closes a delivery once the user taps one of four rating images, which map to ratings 1 to 4.
 * FinalizarEntrega checks connectivity and shows a loading dialog. It captures GPS coordinates
 * into the delivery if required, marks it with status 2 and the rating, and PUTs it as JSON to
 * Global.Uri plus "Entregas/{Id}". On success it writes shared Global fields, may send an SMS,
 * thanks the user and returns to the root page. Any failure is shown in a PageErro modal instead.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelsaNo.Models;
using TelsaNo.Utils;
using TelsaNo.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Avaliacao : ContentPage
    {
        /// <summary>
        /// Recreated on each coordinate capture and passed to GetLocationAsync.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Used only to show and hide the "Aguarde" loading dialog around finalization.
        /// </summary>
        public ServicosViewModel Loading = new ServicosViewModel();
        /// <summary>
        /// Set while FinalizarEntrega runs so repeated taps are ignored until it finishes.
        /// </summary>
        bool _isBusy;
        HttpClient _cliente = new HttpClient();
        private Entregas _entrega = new Entregas();

        /// <summary>
        /// The given delivery replaces the default instance and is later mutated and serialized as
        /// the PUT body.
        /// </summary>
        public Avaliacao (Entregas Entrega)
        {
            InitializeComponent();
            _entrega = Entrega;
        }

        /// <summary>
        /// Returns true at once when the global setting disables capture. Otherwise it asks for a
        /// best-accuracy fix with a 10-second timeout. Each platform failure becomes an
        /// ArgumentException with a user-facing message, which FinalizarEntrega's catch displays.
        /// </summary>
        private async Task<bool> CapturarCoordenadasTerminoEntrega()
        {
            bool coordenadasok = false;
            try
            {
                if (Global.CapturarGeolocalizacaoAoFinalizarPedido == false)
                {
                    return true;
                }

                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                cts = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);

                if (location != null)
                {
                    // ToString uses the current culture, so the decimal separator depends on the
                    // device locale.
                    _entrega.LatitudeEntrega = location.Latitude.ToString();
                    _entrega.LongitudeEntrega = location.Longitude.ToString();
                    coordenadasok = true;
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
                throw new ArgumentException("Ative o GPS e tente novamente!");
            }
            catch (FeatureNotEnabledException)
            {
                // Handle not enabled on device exception
                throw new ArgumentException("Para Finalizar a sua Entrega é necessário que o GPS do celular esteja ativado!\n\nVerifique e tente novamente!");
            }
            catch (PermissionException)
            {
                throw new ArgumentException("Ative o GPS e tente novamente!");
            }
            catch (Exception)
            {
                throw new ArgumentException("Verifique se o seu GPS está ativo e tente novamente!");
            }
            return coordenadasok;
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Each rating image passes its fixed score: 1 here, 2 for imgBom, 3 for imgRuim, 4 for
        /// imgSilencio.
        /// </summary>
        private async void imgOtimo_Tapped(object sender, EventArgs e)
        {
            await FinalizarEntrega(1);
        }

        private async void imgBom_Tapped(object sender, EventArgs e)
        {
            await FinalizarEntrega(2);
        }

        private async void imgRuim_Tapped(object sender, EventArgs e)
        {
            await FinalizarEntrega(3);
        }
        private async void imgSilencio_Tapped(object sender, EventArgs e)
        {
            await FinalizarEntrega(4);
        }

        private async Task FinalizarEntrega(int _avaliacao)
        {
            // Drops a second tap while a finalization is still in progress.
            if (_isBusy)
            {
                return;
            }

            try
            {
                _isBusy = true;

                var _util = new Utils.Utils();

                // Checked before the dialog appears, so a missing connection fails without showing
                // the loading dialog.
                if (_util.IsConected() == false)
                {
                    throw new ArgumentException("Verifique sua conexão com a internet!");
                }

                Loading.ShowDialog("Aguarde");                

                try
                {
                    //Coordenadas de Entrega
                    if (await CapturarCoordenadasTerminoEntrega() == false)
                    {
                        Loading.HideDialog();
                        throw new ArgumentException("Antes de Finalizar a Entrega você precisa ativar GPS!\n\nAtive o GPS e tente novamente.");
                    }
                }
                catch(Exception)
                {
                    throw;
                }

                // Both fields are set before serialization so they travel in the body; for
                // example, rating 2 on delivery Id 15 PUTs to Global.Uri + "Entregas/15".
                _entrega.Status = 2;
                _entrega.Avaliacao = _avaliacao;
                string stringData = JsonConvert.SerializeObject(_entrega);
                HttpContent contentPost = new StringContent(stringData, Encoding.UTF8, "application/json");
                var _uriPut = Global.Uri + "Entregas/" + _entrega.Id.ToString();

                var _resultadoConfirmacao = await _cliente.PutAsync(_uriPut, contentPost);
                // A non-2xx response throws HttpRequestException, which the catch below reports as
                // a connection problem.
                _resultadoConfirmacao.EnsureSuccessStatusCode();

                if (_resultadoConfirmacao != null)
                {
                    //Voltar a Interface
                    Loading.HideDialog();

                    // The default thank-you text is written only when no message is set, and it
                    // stays in Global for later use.
                    if (string.IsNullOrWhiteSpace(Global.Mensagem))
                    {
                        Global.Mensagem = "A " + Global.NomeEmpresa + " agradece sua preferência e confiança. Obrigado.";
                    }

                    // Records the rating, the change type and the delivery id in shared static
                    // state.
                    Global.Alteracao = _avaliacao;
                    Global.TipoAlteracao = "Confirmacao";
                    Global.IDAlteracao = _entrega.Id;

                    //Sms Asterisk
                    if (Global.EnviaSmsEntrega && string.IsNullOrWhiteSpace(Global.CaminhoPabxSms) == false)
                    {
                        MensagemModel novaMensagem = new MensagemModel
                        {
                            Telefone = _entrega.Telefone,
                            Mensagem = Global.Mensagem + " Pedido: " + _entrega.Nota
                        };

                        ServicosViewModel _servico = new ServicosViewModel();
                        await _servico.EnviarSMS(novaMensagem);
                    }

                    await DisplayAlert("A " + Global.NomeEmpresa + " agradece sua participação!", "Obrigado pela preferência.", "Ok");
                    // Awaited after the alert, so navigation happens only once the user dismisses
                    // it.
                    await Navigation.PopToRootAsync();
                }
            }
            catch (HttpRequestException )
            {
                await Navigation.PushModalAsync(new PageErro("Verifique sua conexão com a internet.", "icoerro.png", "Ooops"));
                return;
            }
            catch (Exception e)
            {
                await Navigation.PushModalAsync(new PageErro(e.Message, "icoerro.png", "Ooops"));
                return;
            }
            finally
            {
                // Runs on every path, including the early returns in the catches, so the page
                // never stays busy or covered by the dialog.
                _isBusy = false;
                Loading.HideDialog();
            }
        }
    }
}
