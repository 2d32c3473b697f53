/*
 * Shows one stock item on a tabbed page with info, bin locations, on-order and traceables tabs,
 * each bound to its own view model built from an Autofac factory with the item ID. The second
 * constructor opens on the locations tab and passes a bin-selection callback and message to the
 * locations model. Each time the page appears, the info, locations and on-order data load in turn,
 * and then the last tab is retitled or removed to match the item's traceable type. Traceables data
 * loads only when that tab appears. Scans go to the view model of the current tab, and exceptions
 * in each entry point are passed to the resolved IErrorHandler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    /// <summary>
    /// StockItemEnquiry page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockItemEnquiry : TabbedPage, IScanHandler
    {
        /// <summary>
        /// The record selected stockitem
        /// </summary>
        private StockItemInfoVM InfoViewModel;

        /// <summary>
        /// The stockitem bins
        /// </summary>
        private StockItemLocationsVM LocationsViewModel;

        /// <summary>
        /// View model for the on-order tab, bound to stockOnOrderListView.
        /// </summary>
        private StockOnOrderVM StockOnOrderViewModel;

        /// <summary>
        /// View model for the traceables tab; it is also handed to InfoViewModel and is loaded only
        /// when the traceables tab appears.
        /// </summary>
        private StockTraceablesVM StockTraceablesViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="StockItemEnquiry" /> class.
        /// </summary>
        /// <param name="itemID">The itemID.</param>
        public StockItemEnquiry(Int64 itemID)
        {
            try
            {
                this.InitializeComponent();

                // Each view model comes from a factory delegate that takes the item ID; the page
                // and the Info tab share InfoViewModel as their binding context.
                InfoViewModel = AppContainer.Container.Resolve<StockItemInfoVM.Factory>()(itemID);
                BindingContext = InfoViewModel;
                Info.BindingContext = InfoViewModel;

                LocationsViewModel = AppContainer.Container.Resolve<StockItemLocationsVM.Factory>()(itemID);
                Locations.BindingContext = LocationsViewModel;

                StockOnOrderViewModel = AppContainer.Container.Resolve<StockOnOrderVM.Factory>()(itemID);
                stockOnOrderListView.BindingContext = StockOnOrderViewModel;

                StockTraceablesViewModel = AppContainer.Container.Resolve<StockTraceablesVM.Factory>()(itemID);
                stockTraceablesListView.BindingContext = StockTraceablesViewModel;

                // Gives the info model a reference to the same traceables model instance that the
                // traceables list is bound to.
                InfoViewModel.StockTraceablesViewModel = StockTraceablesViewModel;
            }
            catch (Exception ex)
            {
                // If a resolve fails partway, the view models assigned after it stay null, and
                // later calls on them throw into their own catch blocks.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StockItemEnquiry"/> class.
        /// </summary>
        /// <param name="OnBinSelected">The on bin selected.</param>
        /// <param name="actionProcessingMessage">The action processing message.</param>
        /// <param name="itemID">The itemID.</param>
        /// <param name="WarehouseID">Warehouse warehouse.</param>
        public StockItemEnquiry(Func<BinItem, Task<BinActionResult>> OnBinSelected, string actionProcessingMessage,
            Int64 itemID, Int64 WarehouseID = 0)
            : this(itemID)
        {
            // Runs after this(itemID) has built the view models, so LocationsViewModel is set here
            // unless that constructor failed.
            try
            {
                CurrentPage = Locations;

                // WarehouseID defaults to 0 when the caller gives none.
                LocationsViewModel.WarehouseID = WarehouseID;
                LocationsViewModel.BinSelected = OnBinSelected;
                LocationsViewModel.BinSelectedMessage = actionProcessingMessage;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Routes a barcode by the current tab: the Locations tab goes to the locations model, the
        /// StockOnOrder tab ignores it, and any other tab goes to the info model.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                if (CurrentPage == Locations)
                {
                    await LocationsViewModel.HandleScan(barcode);
                }
                else if (CurrentPage == StockOnOrder)
                {
                    //nothing to do
                }
                else
                {
                    await InfoViewModel.HandleScan(barcode);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Called when [appearing]. Overriden to load the data.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                // LoadData is async void and is not awaited, so base.OnAppearing runs once
                // LoadData reaches its first await; LoadData's exceptions are caught inside it,
                // not here.
                LoadData();
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private async void LoadData()
        {
            try
            {
                // The three loads run one after another, each awaited before the next starts.
                await InfoViewModel.LoadData(true);

                await LocationsViewModel.LoadData(true);

                await StockOnOrderViewModel.LoadData(true);

                //from: https://github.com/xamarin/Xamarin.Forms/issues/11061
                var lastPage =
                    Application.Current.MainPage.Navigation.NavigationStack[
                        Application.Current.MainPage.Navigation.NavigationStack.Count - 1];

                // Works on the top page of the main navigation stack, matched by type name, rather
                // than on this instance; if another page is on top, the tab adjustment is skipped.
                if (lastPage.GetType().Name == nameof(StockItemEnquiry))
                {
                    var tabbedPageTyped = lastPage as TabbedPage;

                    if (tabbedPageTyped != null)
                    {
                        if (InfoViewModel.StockItem != null && tabbedPageTyped.Children != null)
                        {
                            // Treats the last child as the traceables tab only while its title is
                            // "Batches"; once it is renamed to "Serials" or removed, later
                            // appearances skip this block.
                            var tabToCheck = tabbedPageTyped.Children[tabbedPageTyped.Children.Count - 1];
                            if (tabToCheck.Title == "Batches")
                            {
                                if (InfoViewModel.StockItem.IsTraceable)
                                {
                                    switch (InfoViewModel.StockItem.TraceableType)
                                    {
                                        case TraceableType.Serial:
                                            tabToCheck.Title = "Serials";
                                            break;

                                        case TraceableType.Batch:
                                            tabToCheck.Title = "Batches";
                                            break;
                                    }

                                    // Loads traceables when this tab first appears; the handler
                                    // unsubscribes itself after a successful load.
                                    tabToCheck.Appearing += StockTraceablesContentPage_Appearing;
                                }
                                else
                                {
                                    // A non-traceable item loses the traceables tab entirely.
                                    tabbedPageTyped.Children.Remove(tabToCheck);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private async void StockTraceablesContentPage_Appearing(object sender, EventArgs e)
        {
            try
            {
                // If this load throws, the unsubscribe below is skipped, so the handler stays
                // attached and tries again on the next appearance.
                await StockTraceablesViewModel.LoadData(true);

                //from: https://github.com/xamarin/Xamarin.Forms/issues/11061
                ((ContentPage)sender).Appearing -= StockTraceablesContentPage_Appearing;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private void LocationViewCell_BindingContextChanged(object sender, EventArgs e)
        {
            try
            {
                var viewCell = (ViewCell)sender;

                // Only cells with more than two context actions are trimmed.
                if (viewCell.ContextActions.Count() > 2)
                {
                    if (!LocationsViewModel.IsAllowChangeBin)
                    {
                        // Index 1 is removed before index 0 so that index 0 still points to the
                        // same action. With actions [A, B, C], no bin change and a non-traceable
                        // item, this gives [A, C] and then [C].
                        viewCell.ContextActions.RemoveAt(1);
                    }

                    //remove the first action if this item is not
                    //traceable
                    if (InfoViewModel.StockItem.TraceableType == TraceableType.None)
                    {
                        viewCell.ContextActions.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
