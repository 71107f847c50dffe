using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace TelsaNo.Utils.Converters
{
    /// <summary>
    /// Shows an amount as "12,50" and reads the typed text back as its digits, a whole number of
    /// cents (1250), turned into the amount (12.50).
    /// </summary>
    public class NumberToDecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDecimal(value ?? 0m).ToString("N2", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var digitos = new string((value as string ?? "").Where(char.IsDigit).ToArray());
            return string.IsNullOrEmpty(digitos) ? 0m : decimal.Parse(digitos, CultureInfo.InvariantCulture) / 100;
        }
    }
}
