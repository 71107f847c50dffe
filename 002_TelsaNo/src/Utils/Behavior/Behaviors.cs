using System.Linq;
using Xamarin.Forms;

namespace TelsaNo.Utils.Behavior
{
    /// <summary>
    /// Rewrites an entry's text as its digits laid into a pattern where '#' takes one digit, e.g.
    /// "39400000" with "#####-###" gives "39400-000". Literals appear only when a digit follows.
    /// </summary>
    static class Mascara
    {
        public static string Digitos(string texto, int maximo)
        {
            return new string((texto ?? "").Where(char.IsDigit).Take(maximo).ToArray());
        }

        public static string Formatar(string digitos, string padrao)
        {
            var texto = "";
            var i = 0;
            foreach (var c in padrao)
            {
                if (i == digitos.Length)
                    break;
                texto += c == '#' ? digitos[i++] : c;
            }
            return texto;
        }

        public static void Aplicar(Entry entry, string texto)
        {
            if (entry.Text != texto)
                entry.Text = texto;
        }
    }

    /// <summary>
    /// Masks a phone as "(38) 1234-1234", or "(38) 91234-1234" with 11 digits.
    /// </summary>
    public class PhoneBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var digitos = Mascara.Digitos(e.NewTextValue, 11);
            Mascara.Aplicar((Entry)sender, Mascara.Formatar(digitos, digitos.Length > 10 ? "(##) #####-####" : "(##) ####-####"));
        }
    }

    /// <summary>
    /// Masks a date as dd/MM/yyyy, e.g. "04091985" becomes "04/09/1985".
    /// </summary>
    public class DateBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Mascara.Aplicar((Entry)sender, Mascara.Formatar(Mascara.Digitos(e.NewTextValue, 8), "##/##/####"));
        }
    }

    /// <summary>
    /// Masks a postal code as "39400-000" (8 digits at most).
    /// </summary>
    public class CepBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Mascara.Aplicar((Entry)sender, Mascara.Formatar(Mascara.Digitos(e.NewTextValue, 8), "#####-###"));
        }
    }

    /// <summary>
    /// Masks money as typed cents in the device culture: "1", "12", "1250" show as "0,01", "0,12",
    /// "12,50", which Convert.ToDouble reads back as the amount.
    /// </summary>
    public class MoneyBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var digitos = Mascara.Digitos(e.NewTextValue, 15);
            Mascara.Aplicar((Entry)sender, digitos.Length == 0 ? "" : (decimal.Parse(digitos) / 100).ToString("N2"));
        }
    }
}
