/*
 * A value converter that inverts a bool in both directions, so converting and converting back
 * restores the input. A null or non-bool value makes the cast throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Obbezo.WM.Converters
{
    public class NegativeBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
