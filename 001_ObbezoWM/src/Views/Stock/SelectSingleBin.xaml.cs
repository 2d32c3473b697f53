/*
 * Asks for one destination bin. The constructor creates a view model from the container's factory
 * with the caller's return action, then applies the title, description, button and entry options
 * and any default bin or warehouse. Scans, the shipping container action and the icon flag all
 * pass straight through to that view model. The view model hands the chosen bin to the action, and
 * errors go to the app's error handler.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.ViewModels.Issue;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    /// <summary>
    /// Asks for one destination bin (typed, scanned or taken from a shipping container) and hands it
    /// to the caller's action.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSingleBin : ContentPage, IScanHandler, IShippingContainer
    {
        /// <summary>
        /// Set once in the constructor. The scan, icon and shipping container members all depend on
        /// it, so none of them can be used before construction finishes.
        /// </summary>
        SelectSingleBinVM ViewModel;

        /// <summary>
        /// showConfirmation shows the confirm button; doLocationCheck checks the bin against the
        /// item's locations in a warehouse that may be changed; isQuickEntry confirms a typed bin on
        /// the keyboard's enter.
        /// </summary>
        public SelectSingleBin(Action<BinAndShippingContainerDestination> returnAction, bool isQuickEntry = false, bool showConfirmation = true,
            bool doLocationCheck = false, long stockItemID = 0, string defaultBinName = "", long defaultWarehouseID = 0,
            string defaultWarehouseName = "", string title = "Select Bin", string description = "Scan a Bin Location")
        {
            try
            {
                InitializeComponent();
                // The return action goes in through the factory, not a property, so the view model
                // has it from the moment it is created.
                BindingContext = ViewModel = AppContainer.Container.Resolve<SelectSingleBinVM.Factory>()(returnAction);
                Title = title;
                DescriptionLabel.Text = description;
                ConfirmButton.IsVisible = showConfirmation;
                // In quick entry, pressing return in the bin entry runs the same confirm command
                // as the button, so a typed bin can be confirmed without the button showing.
                if (isQuickEntry)
                    BinEntry.ReturnCommand = ViewModel.ConfirmCommand;

                // The location check option only turns on the view model's warehouse change flag;
                // the stock item ID is set next, whatever the flag is.
                ViewModel.IsAllowChangeWarehouse = doLocationCheck;
                ViewModel.StockItemID = stockItemID;
                ViewModel.BinName = defaultBinName;
                // A warehouse ID of 0 means no default, so the view model keeps its own warehouse
                // ID and name. For example, passing 12 with a warehouse name sets both the ID and
                // the name.
                if (defaultWarehouseID != 0)
                {
                    ViewModel.WarehouseID = defaultWarehouseID;
                    ViewModel.WarehouseName = defaultWarehouseName;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Part of IShippingContainer. Reads and writes go to the view model, so the page itself
        /// holds no state for the icon.
        /// </summary>
        public bool ShowShippingContainerIcon
        {
            get { return ViewModel.ShowShippingContainerIcon; }
            set { ViewModel.ShowShippingContainerIcon = value; }
        }

        public async Task HandleShippingContainer()
        {
            try
            {
                await ViewModel.HandleShippingContainer();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
