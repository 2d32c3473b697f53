/*
 * Gives the partial TransferStockGrouped page a typed ViewModel property that reads and writes its
 * BindingContext.
 */
using FFImageLoading.Forms;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;

namespace Obbezo.WM.Views
{
    public partial class TransferStockGrouped : IScanHandler, IShippingContainer
    {
        #region FIELDS

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Declared with new, so this typed property hides any inherited ViewModel member.
        /// </summary>
        public new TransferStockGroupedVM ViewModel
        {
            // Returns null when BindingContext is unset or holds another type.
            get { return BindingContext as TransferStockGroupedVM; }
            set { BindingContext = value; }
        }

        #endregion
    }
}
