/*
 * Turns a StocktakeBin.StocktakeBinStatus into the CheckCircle glyph only when it is Complete.
 */
using System;
using System.Globalization;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.Converters
{
    public class StocktakeBinStatusImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value != null) && (value is StocktakeBin.StocktakeBinStatus))
            {
                var val = (StocktakeBin.StocktakeBinStatus) value;

                if (val == StocktakeBin.StocktakeBinStatus.Complete)
                    return MaterialIcons.CheckCircle;
            }

            // Any other status, null, or a value of another type gives an empty string.
            return "";
        }

        /// <summary>
        /// This always returns an empty string and never recovers a status.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
