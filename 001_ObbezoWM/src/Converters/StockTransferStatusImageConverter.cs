/*
 * Maps a StockTransferModel.PickStatus to a MaterialIcons glyph string: Partial becomes
 * FileOutline and Complete becomes CheckCircle.
 */
using System;
using System.Globalization;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Objects;
using Xamarin.Forms;

namespace Obbezo.WM.Converters
{
    public class StockTransferStatusImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A status not listed in the switch, a null, or a value of another type ends at the
            // empty string below.
            if ((value != null) && (value is StockTransferModel.PickStatus))
            {
                var val = (StockTransferModel.PickStatus) value;

                switch (val)
                {
                    case StockTransferModel.PickStatus.Partial:
                        return MaterialIcons.FileOutline;
                    case StockTransferModel.PickStatus.Complete:
                        return MaterialIcons.CheckCircle;
                }
            }

            return "";
        }

        /// <summary>
        /// This only ever returns an empty string, so a two-way binding never writes a status back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
