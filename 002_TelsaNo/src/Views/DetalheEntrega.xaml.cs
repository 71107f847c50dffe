/*
 * Shows one delivery's details on a compiled XAML page whose bindings read the delivery passed to
 * its constructor.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelsaNo.Models;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalheEntrega : ContentPage
    {
        public Entregas xEntrega = new Entregas();
        public DetalheEntrega(Entregas entrega)
        {
            InitializeComponent();
            
            // Bindings declared in this page's XAML resolve against this object's properties.
            BindingContext = entrega;
        }
    }
}
