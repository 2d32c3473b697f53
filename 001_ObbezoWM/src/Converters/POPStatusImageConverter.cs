/*
 * Maps a POPOrderReturn.ReceiveStatus to a MaterialIcons glyph string: Partial becomes FileOutline
 * and Complete becomes FileCheckOutline.
 */
using System;
using System.Globalization;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.POP;
using Xamarin.Forms;

namespace Obbezo.WM.Converters
{
    public class POPStatusImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, a value of another type, or any other status falls through to the empty
            // string.
            if ((value != null) && (value is POPOrderReturn.ReceiveStatus))
            {
                var val = (POPOrderReturn.ReceiveStatus) value;

                switch (val)
                {
                    case POPOrderReturn.ReceiveStatus.Partial:
                        return MaterialIcons.FileOutline;
                    case POPOrderReturn.ReceiveStatus.Complete:
                        return MaterialIcons.FileCheckOutline;
                }
            }

            return "";
        }

        /// <summary>
        /// An icon cannot be turned back into a status, so this always returns an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
