using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obbezo.WM.Converters
{
    /// <summary>
    /// Shows an int? as text, zero as nothing; text that is no whole number goes back as null.
    /// </summary>
    public class StringToNullableIntAndZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null || System.Convert.ToInt32(value) == 0 ? "" : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return int.TryParse(value as string, out int result) ? result : (int?)null;
        }
    }
}
