/*
 * Shows one stock item across three tabs, with the item's code appended to the page title and the
 * tab icons read from application resources. The item comes from StaticSettings.StockItem, which
 * supplies both the title and the code and store passed to the move pages. A single
 * GetProStockItemsTask reloads the item when the refresh image is clicked, or when the page
 * reappears after its first showing. Every load and navigation catches its exception and shows it
 * as an error toast. A scanned code is only written into the entry field.
 */
using FFImageLoading;
using Xamarin.Forms;
using Obbezo.WM.Classses;
using Xamarin.Forms.Xaml;
using System;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockItemEnquiry : TabbedPage, IScanHandler
    {
        #region Private Feilds
        /// <summary>
        /// Created once in the constructor and reused by both reload paths, so every reload goes
        /// through this one instance.
        /// </summary>
        private GetProStockItemsTask mStockItemEnqTask;
        /// <summary>
        /// Stays false until the first OnAppearing, so the first showing skips the reload; later
        /// appearances, such as returning from a pushed page, reload the item.
        /// </summary>
        private bool mIsLoad;
        #endregion

        #region Constructors
        public StockItemEnquiry()
        {
            InitializeComponent();
            // If the XAML title is "Stock Item" and the code is "ABC123", the title becomes "Stock
            // Item : ABC123".
            Title = Title + " : " + StaticSettings.StockItem.StockItemCode;
            SetImage();

            mStockItemEnqTask = new GetProStockItemsTask();
        }
        #endregion

        #region Page Actions

        /// <summary>
        /// This is an async void override, so nothing awaits it; load errors must be caught here or
        /// they would escape unhandled.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnResume
            if (mIsLoad)
            {
                try
                {
                    // Set before the await and cleared in finally, so the busy state ends whether
                    // the load succeeds or throws.
                    IsBusy = true;
                    // We are ok to run again.

                    await mStockItemEnqTask.LoadStockItemAsync();
                }
                catch (Exception ex)
                {
                    Toasts.Forms.Plugin.Abstractions.ToastNotification.ToastError(AppResources.TitleErrorDuringRequest, ex.Message, Helpers.TimingHelper.TOAST_DURATION);
                }
                finally
                {
                    IsBusy = false;
                }
            }
            else
                mIsLoad = true;
        }
        #endregion

        #region IScanHandler Implementation

        /// <summary>
        /// Only copies the scanned text into the entry; no lookup or reload is started here.
        /// </summary>
        public void ScanForResult(string result)
        {
            EntryStockItemCode.Text = result;
        }

        #endregion

        #region TopBar

        private async void DL_MoveStock_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The initializer sets the code and store before the page is pushed, so the new
                // page has them when it first appears.
                MoveStock thisMoveStock = new Views.Stock.MoveStock
                {
                    StockItemCode = StaticSettings.StockItem.StockItemCode,
                    StoreCode = StaticSettings.StockItem.StoreCode
                };

                await Navigation.PushAsync(thisMoveStock);
            }
            catch (Exception ex)
            {
                Toasts.Forms.Plugin.Abstractions.ToastNotification.ToastError(AppResources.TitleErrorDuringRequest, ex.Message, Helpers.TimingHelper.TOAST_DURATION);
            }
        }

        private async void DL_MoveProganda_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Same pattern as the move-stock handler, using the same item code and store.
                MoveStockProgenda thisMoveStock = new Views.Stock.MoveStockProgenda
                {
                    StockItemCode = StaticSettings.StockItem.StockItemCode,
                    StoreCode = StaticSettings.StockItem.StoreCode
                };

                await Navigation.PushAsync(thisMoveStock);
            }
            catch (Exception ex)
            {
                Toasts.Forms.Plugin.Abstractions.ToastNotification.ToastError(AppResources.TitleErrorDuringRequest, ex.Message, Helpers.TimingHelper.TOAST_DURATION);
            }
        }

        private async void DL_StockInformation_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushAsync(new StockItemInfo());
            }
            catch (Exception ex)
            {
                Toasts.Forms.Plugin.Abstractions.ToastNotification.ToastError(AppResources.TitleErrorDuringRequest, ex.Message, Helpers.TimingHelper.TOAST_DURATION);
            }
        }

        #endregion

        /// <summary>
        /// An index of -1 leaves a Picker with no selected item.
        /// </summary>
        private void Reset()
        {
            EntryStockItemCode.Text = string.Empty;
            PickerStoreCode.SelectedIndex = -1;
            PickerBins.SelectedIndex = -1;
        }

        /// <summary>
        /// Runs the same load as OnAppearing, but on every click and without the first-appearance
        /// check.
        /// </summary>
        private async void ImageRefreshStoreAndBins_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                await mStockItemEnqTask.LoadStockItemAsync();
            }
            catch (Exception ex)
            {
                Toasts.Forms.Plugin.Abstractions.ToastNotification.ToastError(AppResources.TitleErrorDuringRequest, ex.Message, Helpers.TimingHelper.TOAST_DURATION);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region Page Methods
        /// <summary>
        /// Each tab gets both Icon and IconImageSource set to the same source, and each hard cast
        /// fails with an exception if the resource is not a FileImageSource.
        /// </summary>
        private void SetImage()
        {
            //Set the image while as you can't use FFImageLoading XAML Tags Inside a TabbedPage
            FileImageSource _source = (FileImageSource)Application.Current.Resources["SameProduct"];

            product_tab.Icon = _source;
            product_tab.IconImageSource = _source;
            

            _source = (FileImageSource)Application.Current.Resources["OtherLocation"];
         
            bins_tab.Icon = _source;
            bins_tab.IconImageSource = _source;
         
            _source = (FileImageSource)Application.Current.Resources["SimilarProducts"];
          
            similar_tab.Icon = _source;
            similar_tab.IconImageSource = _source;
        }
        #endregion

    }

}
