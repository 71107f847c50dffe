using AppTeste.Models;
using System;

namespace TelsaNo.Models
{
    /// <summary>
    /// Amount for one payment method, bound to an input field.
    /// </summary>
    public class MeioPagtoValores:BaseINotify
    {
        private decimal _valor;

        public string Descricao { get; set; }
        public decimal Valor { get => _valor;
            set {
                // The amount is kept as given; typed cents are turned into it by
                // NumberToDecimalConverter.
                _valor = value;
                    OnPropertyChanged("Valor");
            }
        }

    }
}
