using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obbezo.WM.Converters
{
    /// <summary>
    /// Shows an int? as text; text that is no whole number goes back as null.
    /// </summary>
    public class StringToNullableIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return int.TryParse(value as string, out int result) ? result : (int?)null;
        }
    }
}
