using System.Linq;
using Xamarin.Forms;

namespace TelsaNo.Utils.Behavior
{
    /// <summary>
    /// An entry mask: at each change the entry's text is rewritten by Mascarar. Formatar lays digits
    /// into a pattern where '#' takes one digit, e.g. "39400000" with "#####-###" gives "39400-000";
    /// literals appear only when a digit follows.
    /// </summary>
    public abstract class Mascara : Behavior<Entry>
    {
        protected abstract string Mascarar(string texto);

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
            var entry = (Entry)sender;
            var texto = Mascarar(e.NewTextValue);
            if (entry.Text != texto)
                entry.Text = texto;
        }

        protected static string Digitos(string texto, int maximo)
        {
            return new string((texto ?? "").Where(char.IsDigit).Take(maximo).ToArray());
        }

        protected static string Formatar(string digitos, string padrao)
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
    }

    /// <summary>
    /// Masks a phone as "(38) 1234-1234", or "(38) 91234-1234" with 11 digits.
    /// </summary>
    public class PhoneBehavior : Mascara
    {
        protected override string Mascarar(string texto)
        {
            var digitos = Digitos(texto, 11);
            return Formatar(digitos, digitos.Length > 10 ? "(##) #####-####" : "(##) ####-####");
        }
    }

    /// <summary>
    /// Masks a date as dd/MM/yyyy, e.g. "04091985" becomes "04/09/1985".
    /// </summary>
    public class DateBehavior : Mascara
    {
        protected override string Mascarar(string texto) => Formatar(Digitos(texto, 8), "##/##/####");
    }

    /// <summary>
    /// Masks a postal code as "39400-000" (8 digits at most).
    /// </summary>
    public class CepBehavior : Mascara
    {
        protected override string Mascarar(string texto) => Formatar(Digitos(texto, 8), "#####-###");
    }

    /// <summary>
    /// Masks money as typed cents in the device culture: "1", "12", "1250" show as "0,01", "0,12",
    /// "12,50", which Convert.ToDouble reads back as the amount.
    /// </summary>
    public class MoneyBehavior : Mascara
    {
        protected override string Mascarar(string texto)
        {
            var digitos = Digitos(texto, 15);
            return digitos.Length == 0 ? "" : (decimal.Parse(digitos) / 100).ToString("N2");
        }
    }
}
