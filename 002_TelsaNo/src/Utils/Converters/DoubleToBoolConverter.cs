using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelsaNo.Utils.Converters
{
    /// <summary>
    /// True for a value above zero, e.g. to show the change ("Troco") only when there is some.
    /// </summary>
    public class DoubleToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value ?? 0) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
