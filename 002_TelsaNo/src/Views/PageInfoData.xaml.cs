/*
 * Lets the user pick a start date no more than 60 days back and an end date, then opens
 * ResumoEntregador with both dates and drops this page from the navigation stack; any failure
 * shows PageErro modally instead.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageInfoData : ContentPage
    {
        public PageInfoData()
        {
            InitializeComponent();
            // Uses Now.Date so the limit falls at midnight, 60 days before today.
            dp1.MinimumDate = DateTime.Now.Date.AddDays(-60);

        }
    
        async void btContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                var diaInicial = dp1.Date;
                var diaFinal = dp2.Date;

                var dataInicial = Convert.ToDateTime(dp1.Date);
                var dataFinal = Convert.ToDateTime(dp2.Date);

                // The summary page is pushed before this page is removed, so going back from the
                // summary skips this date picker.
                await Navigation.PushAsync(new ResumoEntregador(dataInicial, dataFinal));
                Navigation.RemovePage(this);

            }
            catch (System.Exception ex)
            {
                // Any error goes to PageErro with the exception's message.
                await Navigation.PushModalAsync(new PageErro(ex.Message, "icoerro.png", "Ooops"));

            }
        }
    }
}
