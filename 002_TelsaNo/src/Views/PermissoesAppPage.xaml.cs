/*
 * Modal page that asks for location permission and links to a privacy policy. The allow button
 * stores the awaited permission result in Global.PermissaoLocalizacaoOK, then closes this modal.
 * The policy button chooses a page by package name and opens it in the system browser. Both
 * handlers push a PageErro modal with the exception message on failure.
 */
using System;
using TelsaNo.Models;
using TelsaNo.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermissoesAppPage : ContentPage
    {
        public PermissoesAppPage()
        {
            InitializeComponent();
        }

        private async void btPermitir_Clicked(object sender, EventArgs e)
        {
            try
            {
                Global.PermissaoLocalizacaoOK = await new Utils.Utils().RequestPermissionsLocation();
                
                // Pops only after the request finishes, so the flag is already set when this modal
                // closes.
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {

                // If the request or the pop throws, this page stays open and the error page is
                // pushed on top.
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }

        }

        private async void btPoliticaPrivacidade_Clicked(object sender, EventArgs e)
        {
            try
            {
                string url = "";
                // One package name gets its own policy page; any other package opens the default
                // one.
                if (AppInfo.PackageName == "br.com.clienteexemplo.entregas")
                {
                    url = "https://cliente.example/politica-de-privacidade/";
                }
                else
                {
                    url = "https://fornecedor.example/politica-de-privacidade.html";
                }


                await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {

                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
    }
}
