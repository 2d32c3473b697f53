/*
 * Backs a modal screen that shows one stock item's image. StockCode must be set before LoadData is
 * awaited, since LoadData passes it to the data service and turns any returned bytes into
 * StockImage, whose change notification updates bindings. CloseCommand dismisses the modal.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class ViewStockItemImageVM : WHNavigationViewModel
    {
        string _stockCode;
        ImageSource _stockImage;

        /// <summary>
        /// StockCode
        /// </summary>
        public string StockCode
        {
            get { return _stockCode; }
            set
            {
                // Ordinal comparison means a change only in letter case still counts as a new code
                // and raises a notification.
                if (string.Equals(_stockCode, value, StringComparison.Ordinal)) return;
                _stockCode = value;
                OnPropertyChanged(nameof(StockCode));
            }
        }

        /// <summary>
        /// StockImage
        /// </summary>
        public ImageSource StockImage
        {
            get { return _stockImage; }
            set
            {
                if (Equals(_stockImage, value)) return;
                _stockImage = value;
                OnPropertyChanged(nameof(StockImage));
            }
        }

        public ViewStockItemImageVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {

        }
       
        public async Task LoadData()
        {
            await LoadAction(async () =>
            {
                //Get StockImage
                var image = await DataService.GetStockItemImage(StockCode);
                // A null result leaves any earlier image in place; the factory builds a fresh
                // MemoryStream over the same bytes each time the image is read.
                if (image != null)
                    StockImage = ImageSource.FromStream(() => new MemoryStream(image));
            }, "Loading Image");
        }
        
        public ICommand CloseCommand => new Command(Close);
        private async void Close()
        {
            // Close is async void, so failures are caught here and sent to the error handler
            // rather than escaping to the command.
            try
            {
                await PopModalAsync();
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

    }
}
