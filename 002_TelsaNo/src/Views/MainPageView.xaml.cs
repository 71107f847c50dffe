/*
 * Builds the signed-in user's main screen as two tabs, pending and completed deliveries, and
 * greets the user by first name in the page title.
 */
using System;
using System.Linq;
using TelsaNo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageView : TabbedPage
    {
        public MainPageView()
        {
            InitializeComponent();

            var home = new Entrega
            {
                Title = "PENDENTE",
                IconImageSource = "iconresumo.png"
            };

            // Tabs appear in the order they are added, so the pending tab comes first.
            this.Children.Add(home);
            this.Children.Add(new EntregaRealizadaView
            {
                Title = "REALIZADO",
                IconImageSource = "icocheck.png"
            });
            // Only the text before the first space is kept, so "Ana Maria Souza" gives "Olá Ana".
            Title = $"Olá {Global.NomeUsuario.Split(' ').First()}";

        }
    }
}
