/*
 * Bindable title holder; every assignment raises a Titulo change notification, even when the value
 * is unchanged.
 */
using AppTeste.Models;
using Xamarin.Forms;

namespace TelsaNo.Models
{
    public class AlterarTitulo : BaseINotify
    {
        private string _titulo;


        public string Titulo { get => _titulo;
            set {
     
                    _titulo = value;
                OnPropertyChanged("Titulo");
            }
        }
    }
}
