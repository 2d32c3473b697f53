using System;
using System.Globalization;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Xamarin.Forms;

namespace Obbezo.WM.Converters
{
    public class SOPStatusImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value != null) && (value is PickStates))
            {
                var val = (PickStates) value;

                // Partial uses the same icon as partial receipts and stock transfers.
                switch (val)
                {
                    case PickStates.Picked:
                        return MaterialIcons.FileCheck;
                    case PickStates.Partial:
                        return MaterialIcons.FileOutline;
                    // Unlisted pick states (also Reallocated and OutOfStock, whose icons MaterialIcons lacks) return an empty string, the same as null or a value of
                    // another type.
                    default:
                        return "";
                }
            }

            return "";
        }

        /// <summary>
        /// An icon cannot be mapped back, so this always returns an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
