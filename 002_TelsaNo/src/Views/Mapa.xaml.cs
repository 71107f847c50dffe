/*
 * Content page whose layout comes entirely from its XAML; the constructor only loads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Mapa : ContentPage
	{
        public Mapa()
        {
            InitializeComponent();
        }
	}
}
