/*
 * Collects optional expiry dates for the `Entregas` delivery given to the constructor, then moves
 * the flow on. The confirm handler first clears both dates, then parses each date whose checkbox
 * is ticked and rejects text that fails to parse or falls before the year 2000. After that it
 * pushes either the fiscal menu or the `Avaliacao` page, depending on the `Global` flags, and
 * removes itself from the stack. Any exception is shown on a modal `PageErro`, and the page stays
 * open.
 */
using System;
using TelsaNo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckList : ContentPage
    {
        Entregas _entrega = null;

        public CheckList(Entregas entrega)
        {
            InitializeComponent();

            _entrega = entrega;
        }

        private async void btConfirmar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Both dates are reset first, so an unticked box saves null, and a failed check
                // leaves both dates cleared on the shared delivery.
                _entrega.DataVencimentoRegistro = null;
                _entrega.DataVencimentoMangueira = null;

                if (chkVenctoRegistro.IsChecked)
                {
                    DateTime result;

                    if (DateTime.TryParse(etrVencimentoRegistro.Text, out result))
                    {
                        _entrega.DataVencimentoRegistro = Convert.ToDateTime(etrVencimentoRegistro.Text);

                        // For example, "01/01/1999" parses, but its year 1999 is below 2000, so it
                        // throws and the `catch` shows the message.
                        if (_entrega.DataVencimentoRegistro.Value.Date.Year < 2000)
                        {
                            throw new ArgumentException("A data de vencimento do Registro deve ser superior ao ano 2000!");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Verifique a Data de Vencimento do Registro e tente novamente!");
                    }

                }

                if (chkVenctoMangueira.IsChecked)
                {
                    DateTime result;

                    if (DateTime.TryParse(etrVencimentoMangueira.Text, out result))
                    {
                        _entrega.DataVencimentoMangueira = Convert.ToDateTime(etrVencimentoMangueira.Text);

                        if (_entrega.DataVencimentoMangueira.Value.Date.Year < 2000)
                        {
                            throw new ArgumentException("A data de vencimento da Mangueira deve ser superior ao ano 2000!");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Verifique a Data de Vencimento da Mangueira e tente novamente!");
                    }
                }

                // If any one of the three fiscal flags is set, the flow goes to the fiscal menu,
                // which is given the delivery and `true`.
                if (Global.UsaBoleto || Global.UsaNFCe || Global.UsaNFe)
                {
                    await Navigation.PushAsync(new TelsaNo.NFCe.View.MenuFiscalView(_entrega,true));
                }
                else
                {
                    await Navigation.PushAsync(new Avaliacao(_entrega));
                }

                // The page is removed after the next page is pushed, so going back skips this
                // checklist.
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the checklist stays on the stack so the
                // user can correct the dates.
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));

                return;
            }       
        }
    }
}
