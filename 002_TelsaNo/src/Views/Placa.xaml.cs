/*
 * Modal page for confirming or changing the plate stored in Global.Placa, pre-filled when one
 * exists. Confirming validates the entry, saves a changed plate through UsuarioVM before closing,
 * and marks Global.PlacaConfirmada.
 */
using System;
using TelsaNo.Models;
using TelsaNo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Placa : ContentPage
    {
        public Placa()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            if (!string.IsNullOrEmpty(Global.Placa))
                etrPlaca.Text = Global.Placa;
        }

        async void btConfirmar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Global.ExigePlacaEntregador && string.IsNullOrEmpty(etrPlaca.Text)) throw new ArgumentException("Informe a Placa e tente novamente!");
                // Length is checked only for non-empty text, so a five-character entry like
                // "ABC12" is rejected while an empty entry passes when no plate is required.
                if (!string.IsNullOrEmpty(etrPlaca.Text) && etrPlaca.Text.Length < 6) throw new ArgumentException("Placa incorreta.\nVerifique a Placa e tente novamente!");

                if (etrPlaca.Text != Global.Placa)
                {
                    if (await new UsuarioVM().AlterarPlaca(Global.IdUsuario, etrPlaca.Text))
                    {
                        Global.Placa = etrPlaca.Text;
                        // Persists login data after Global.Placa is updated, so the stored data
                        // carries the new plate.
                        new UsuarioVM().SalvarDadosLogin();
                        await Navigation.PopModalAsync();
                    }
                }
                else
                    await Navigation.PopModalAsync();

                Global.PlacaConfirmada = true;
            }
            catch (Exception ex)
            {
                // Validation messages from the ArgumentExceptions above appear here as the error
                // page's text.
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));                
            }
        }
    }
}
