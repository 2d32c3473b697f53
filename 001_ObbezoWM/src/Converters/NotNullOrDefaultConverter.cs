using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obbezo.WM.Converters
{
    /// <summary>
    /// True when the value is set: not null, not an empty string and not its type's default.
    /// </summary>
    public class NotNullOrDefaultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value is string s && s.Length == 0)
                return false;
            var type = value.GetType();
            return !type.IsValueType || !value.Equals(Activator.CreateInstance(type));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
