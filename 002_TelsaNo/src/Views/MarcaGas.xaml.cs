/*
 * Lets the user pick a gas brand for the Entregas object passed in, storing the chosen code (or
 * zero) on it, then opens CheckList with that object and removes itself from the navigation stack.
 * Either way forward goes through the same push-then-remove steps, and any exception is shown on a
 * modal PageErro.
 */
using System;
using System.Collections.Generic;
using TelsaNo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarcaGas : ContentPage
    {
        private Entregas _entregas = new Entregas();
        public MarcaGas(Entregas entregas, List<MarcaGasModel> marcasGas)
        {
            InitializeComponent();
            _entregas = entregas;
            lvMarcas.ItemsSource = marcasGas;
        }

        protected override void OnAppearing()
        {
            // Setting the selection to null raises ItemSelected with a null item, which the
            // handler ignores, and lets the same row be tapped again.
            lvMarcas.SelectedItem = null;
        }

        private async void LvMarcas_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem == null)
                    return;

                var detalhe = e.SelectedItem as MarcaGasModel;

                _entregas.MarcaGas = detalhe.Codigo;

                await Navigation.PushAsync(new CheckList(_entregas));
                // Removing this page after the push means back from CheckList skips the brand
                // list.
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }

        private async void btNaoSeAplica_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Zero stands for no brand when the button is used instead of a list row.
                _entregas.MarcaGas = 0;
                await Navigation.PushAsync(new CheckList(_entregas));
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));
            }
        }
    }
}
