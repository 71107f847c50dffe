/*
 * Lets the user choose how a delivery is paid, using two tabs: a traditional one and a digital
 * one. The constructor stores the delivery it is given and passes that same object to both tab
 * pages.
 */
using TelsaNo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeiosPagamentoView : TabbedPage
    {
        private Entregas _entrega;
        public MeiosPagamentoView(Entregas entrega)
        {
            InitializeComponent();
            _entrega = entrega;
            Title = "Meio de Pagamento";

            // Added first, so the traditional tab comes first in the tab bar.
            this.Children.Add(new FormaPagto(_entrega)
            {
                Title = "Tradicional",
                IconImageSource = "icocheck.png"
            });

            this.Children.Add(new RennonorPayView(_entrega)
            {
                Title = "Digital",
                IconImageSource = "icocheck.png",                
            });



        }
    }
}
