/*
 * Shows a read-only profile page, filled once in the constructor from static values in
 * Models.Global (photo, user and company names, access code and branch code); the OK button pops
 * the page off the navigation stack.
 */
using System;
using System.Net.Http;
using TelsaNo.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusDados : ContentPage
    {
        private bool _isBusy;

        public MeusDados()
        {
            InitializeComponent();

            if (!string.IsNullOrEmpty(Models.Global.Foto))
            {
                // With Foto set, the photo comes from RetornaFoto with "api/" removed, and caching
                // is disabled.
                imgFoto.Source = new UriImageSource
                {
                    Uri = new Uri(Models.Global.RetornaFoto .Replace("api/","")),
                    CachingEnabled = false,
                    CacheValidity = TimeSpan.FromDays(5)
                };

            }
            else
            {
                // Without Foto, RetornaFoto is used as-is through ImageSource's implicit string
                // conversion.
                imgFoto.Source = Models.Global.RetornaFoto;
            }            
            // NomeUsuario and NomeEmpresa must be non-null here, or ToUpper throws.
            lblNome.Text = Models.Global.NomeUsuario.ToUpper();
            lblEmpresa.Text = Models.Global.NomeEmpresa.ToUpper();
            // Company code padded to four digits plus user code padded to three, e.g. 12 and 5
            // give "0012005"; wider values are not cut.
            lblCodigoAcesso.Text = Models.Global.CodEmpresa.ToString("D4") + Models.Global.CodUsuario.ToString("D3");
            lblCodigoFilial.Text = Models.Global.CodFilial.ToString();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();           
        }

        async void btOkClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void TapGestureImg_Tapped(object sender, EventArgs e)
        {
            
        }
    }
}
