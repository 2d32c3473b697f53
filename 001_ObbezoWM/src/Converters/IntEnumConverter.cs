using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obbezo.WM.Converters
{
    /// <summary>
    /// An enum value as its number (for a picker's SelectedIndex), and back.
    /// </summary>
    public class IntEnumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum ? System.Convert.ToInt32(value) : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int i ? Enum.ToObject(targetType, i) : null;
        }
    }
}
