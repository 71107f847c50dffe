/*
 * Searches clients by typed text, lists them sorted by name, and when one is picked loads its
 * prices and broadcasts it through MessagingCenter under "searchCliente" before closing the modal
 * page. The back button sends the same message with a null client so subscribers are told nothing
 * was chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelsaNo.Models;
using TelsaNo.ViewModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PesquisarCliente : ContentPage
    {
        List<ClientesModel> _clientes = new List<ClientesModel>();

        public PesquisarCliente()
        {
            InitializeComponent();

            BindingContext = _clientes;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await Task.Delay(1000);
            sbPesquisar.Focus();
        }

        async void sbPesquisar_SearchButtonPressed(object sender, System.EventArgs e)
        {
            try
            {

                if (string.IsNullOrEmpty(sbPesquisar.Text))
                    return;

                // Empty text returns silently, while one to three characters raise an
                // ArgumentException whose message the catch shows in an alert.
                if (sbPesquisar.Text.Length < 4)
                    throw new ArgumentException("Informe pelo menos 4 Caracteres e tente novamente!");

                _clientes = await new ClientesVM().PesquisarClientes(Global.CodEmpresa, sbPesquisar.Text, Global.AtivarModoOffLine);

                // Only the list view gets the name-ordered copy; _clientes keeps the service's
                // order and supplies the header count.
                lvClientes.ItemsSource = _clientes.ToList().OrderBy(x => x.Nome);

                lbtHeader.Text = string.Format("Encontramos {0} cliente(s).", _clientes.Count);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Ooops", ex.Message, "OK");
            }
        }

        private void sbPesquisar_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        async void lvClientes_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e == null)
                    return;

                var cli = e.SelectedItem as ClientesModel;

                var precos = await new ClientesVM().PesquisarPrecosCliente(Global.CodEmpresa, cli.Codigo, Global.AtivarModoOffLine);

                cli.Precos = precos;

                // A postal code under eight characters, such as "1234", becomes eight zeros.
                if (cli.Cep.Count() < 8)
                    cli.Cep = "00000000";

                // Subscribers must register for sender type EnderecoCliente and argument type
                // ClientesModel to receive this.
                MessagingCenter.Send(new EnderecoCliente(), "searchCliente", cli);

                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // A failed lookup or send shows an error page and leaves this page open.
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        async void bntVoltar_Clicked(object sender, EventArgs e)
        {
            // The cast keeps the argument type ClientesModel so the same subscription receives the
            // null.
            MessagingCenter.Send(new EnderecoCliente(), "searchCliente", (ClientesModel)null);

            await Navigation.PopModalAsync();
        }
    }
}
