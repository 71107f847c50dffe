/*
 * Shows an error page whose icon, title and message come from constructor arguments, with buttons
 * that close the modal or turn on the shared offline flag.
 */
using System;
using TelsaNo.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageErro : ContentPage
    {
        /// <summary>
        /// With no arguments, the page shows the generic retry message, icoerro.png and the title
        /// Ooops.
        /// </summary>
        public PageErro(string mensagem = "Ocorreu um erro no processamento.\nTente novamente.", string ico = "icoerro.png", string titulo = "Ooops")
        {
            // Must run first, because it creates imgTipo, lblTitulo and lblMensagem from the XAML.
            InitializeComponent();
            imgTipo.Source = ico;
            lblTitulo.Text = titulo;
            lblMensagem.Text = mensagem;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {

        }

        void btErroClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        void btAtivaOffLine_Clicked(object sender, System.EventArgs e)
        {
            // Only sets the flag and leaves this page open.
            Global.AtivarModoOffLine = true;
        }
    }
}
