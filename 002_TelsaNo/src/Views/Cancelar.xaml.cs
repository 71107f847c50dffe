/*
 * Lets the user cancel a delivery. Each switch records a numeric cancellation reason, and the
 * cancel button sends the delivery back to the server with that reason and a cancelled status. The
 * delivery passed to the constructor is both the page's binding context and the object serialized
 * into the PUT request. On success, the reason, a change type and the delivery id are stored in
 * Global before the page is popped. Any failure is shown on a modal error page instead.
 */
using System;
using System.Net.Http;
using System.Text;
using TelsaNo.Models;
using TelsaNo.Utils;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Cancelar : ContentPage
    {
        private bool _isBusy;
        /// <summary>
        /// Holds the reason from the switch toggled last, 1 to 10. A value of 0 means no reason was
        /// chosen and stops the cancel request.
        /// </summary>
        private int MotivoCancelamento;
        public ServicosViewModel Loading = new ServicosViewModel();
        private readonly HttpClient _cliente = new HttpClient();
        private Entregas _entrega = new Entregas();
        public Cancelar(Entregas Entrega)
        {
            InitializeComponent();
            _entrega = Entrega;
            
            BindingContext = _entrega;
        }

        private void SwitchEndereco_Toggled(object sender, ToggledEventArgs e)
        {
            // Each handler writes its own code when switched on and 0 when switched off, so
            // turning any switch off clears the reason even if another is still on. For example,
            // Cartao on gives 2, then Endereco off gives 0.
            MotivoCancelamento = ((Switch)sender).IsToggled ? 1 : 0;
        }

        private void SwitchCartao_Toggled(object sender, ToggledEventArgs e)
        {
            MotivoCancelamento = ((Switch)sender).IsToggled ? 2 : 0;
        }

        private void SwitchDesistiu_Toggled(object sender, ToggledEventArgs e)
        {
            MotivoCancelamento = ((Switch)sender).IsToggled ? 3 : 0;
        }

        private void SwitchOutros_Toggled(object sender, ToggledEventArgs e)
        {
            MotivoCancelamento = ((Switch)sender).IsToggled ? 4 : 0;
        }

        private async void Cancelar_Clicked(object sender, EventArgs e)
        {
            // Ignores repeated taps while a request is running; the finally block clears the flag.
            if (_isBusy) return;
            _isBusy = true;
            try
            {
                if (MotivoCancelamento.Equals(0)) throw new ArgumentException("Informe o motivo do cancelamento e tente novamente!");

                if (!new Utils.Utils().IsConected()) throw new ArgumentException("Verifique sua conexão com a internet!");
                Loading.ShowDialog("Aguarde");
                // Status 3 and the reason are set on the bound delivery before the request, so
                // they stay set even if the PUT fails.
                _entrega.Status = 3;
                _entrega.MotivoCancelada = MotivoCancelamento;
                var body = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(_entrega), Encoding.UTF8, "application/json");
                var Resp = Models.Global.Uri + "Entregas/" + _entrega.Id.ToString();
                var resposta = await _cliente.PutAsync(Resp, body);
                // Throws on a non-success status, which reaches the catch and shows the error
                // page.
                resposta.EnsureSuccessStatusCode();

                if (resposta != null)
                {
                    // Records the change in Global before leaving the page.
                    Global.Alteracao = MotivoCancelamento;
                    Global.TipoAlteracao = "Cancelamento";
                    Global.IDAlteracao = _entrega.Id;

                    Loading.HideDialog();
                    await Navigation.PopAsync();
                }
                
            }
            catch (Exception a)
            {
                await Navigation.PushModalAsync(new PageErro(a.Message, "icoerro.png", "Ooops"));
            }
            finally
            {
                _isBusy = false;
                // Runs on every path, including validation errors thrown before the dialog was
                // shown.
                Loading.HideDialog();
            }

        }

        private void SwitchEstoque_Toggled(object sender, ToggledEventArgs e)
        {
            // Codes 5 to 10 follow the same on/off rule as the handlers above.
            MotivoCancelamento = ((Switch)sender).IsToggled ? 5 : 0;
        }

        private void SwitchPreco_Toggled(object sender, ToggledEventArgs e)
        {
            MotivoCancelamento = ((Switch)sender).IsToggled ? 6 : 0;
        }

        private void SwitchDivergenciaQtde_Toggled(object sender, ToggledEventArgs e)
        {
            MotivoCancelamento = ((Switch)sender).IsToggled ? 7 : 0;
        }

        private void SwitchTrote_Toggled(object sender, ToggledEventArgs e)
        {
            MotivoCancelamento = ((Switch)sender).IsToggled ? 8 : 0;
        }

        private void SwitchVeicAvariado_Toggled(object sender, ToggledEventArgs e)
        {
            MotivoCancelamento = ((Switch)sender).IsToggled ? 9 : 0;
        }

        private void SwitchRejeitada_Toggled(object sender, ToggledEventArgs e)
        {
            MotivoCancelamento = ((Switch)sender).IsToggled ? 10 : 0;
        }
    }
}
