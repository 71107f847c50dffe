/*
 * Shows one delivery's items: the constructor stores the delivery and shows its customer, and
 * every time the page appears the list is rebuilt through EntregasViewModel.
 */
using System;
using System.Collections.Generic;
using TelsaNo.Models;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProdutosPedidoView : ContentPage
    {
        readonly Models.Entregas _entrega = new Models.Entregas();
        List<Item> _itens = new List<Item>();

        public ProdutosPedidoView(Models.Entregas entrega)
        {
            InitializeComponent();

            _entrega = entrega;

            lblCliente.Text = _entrega.Cliente;
        }

        protected override async void OnAppearing()
        {
            try
            {
                _itens = new EntregasViewModel().MontarListaItem(_entrega);

                // Cleared first so that an empty result leaves no rows from an earlier appearance.
                lvProdutos.ItemsSource = null;

                if (_itens?.Count > 0)
                {
                    lvProdutos.ItemsSource = _itens;
                }

                // Three digits with leading zeros, so 7 items show as "007". A null list leaves
                // the label empty.
                lblQtdeItens.Text = _itens?.Count.ToString().PadLeft(3, '0');

                base.OnAppearing();
            }
            catch (Exception ex)
            {
                // If building the list fails, an error page opens modally.
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        void lvProdutos_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection means a tapped row stays unhighlighted.
            lvProdutos.SelectedItem = null;
        }
    }
}
