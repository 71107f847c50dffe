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
                // A value whose text has no decimal separator is treated as cents. Example: 1250
                // becomes 12.50, while 12.5 is kept as is.
                if (value.ToString().Contains(",") || value.ToString().Contains("."))
                {
                    _valor = value;
                }
                else
                {
                    _valor = value/(decimal)100;
                }
                    OnPropertyChanged("Valor");
            }
        }

    }
}
