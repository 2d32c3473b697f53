/*
 * Lets the user pick a bin location for StockItem, either by tapping a bin from the coordinator's
 * list or by scanning a barcode whose display name is matched against bin names. An unmatched scan
 * offers to create the bin, adds it to the item's BinItems, reloads the list and selects the new
 * bin. Every selection goes through ItemSelectedCommand, which pops the page and passes a
 * BinItemSelection to BinSelectionActionHandler. IsTargetBinScanned tells the command that a scan
 * has already validated the bin.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.ViewModels.Stock
{
    public class SelectTargetBinsVM : WHListVM<BinItem>, IScanHandler
    {
        IStockItemCoordinator stockItemCoordinator;
        /// <summary>
        /// StockItem must be set before loading, since bins are fetched for it and scans create
        /// bins under its StockItemID.
        /// </summary>
        StockItem stockItem;
        Action<BinItemSelection> binSelectionActionHandler;
        /// <summary>
        /// HandleScan sets this just before executing the command, so the tap check is skipped for
        /// scanned bins.
        /// </summary>
        bool IsTargetBinScanned;
        IStockItemCoordinator StockItemCoordinator
        {
            get
            {
                return stockItemCoordinator;
            }
            set
            {
                if (Equals(stockItemCoordinator, value)) return;
                stockItemCoordinator = value;
                OnPropertyChanged("StockItemCoordinator");
            }
        }

        public StockItem StockItem
        {
            get
            {
                return stockItem;
            }
            set
            {
                if (Equals(stockItem, value)) return;
                stockItem = value;
                OnPropertyChanged("StockItem");
            }
        }

        public Action<BinItemSelection> BinSelectionActionHandler
        {
            get
            {
                return binSelectionActionHandler;
            }
            set
            {
                if (Equals(binSelectionActionHandler, value)) return;
                binSelectionActionHandler = value;
                OnPropertyChanged("BinSelectionActionHandler");
            }
        }

        public override string LoadingMessage
        {
            get { return "Loading Bin Locations"; }
        }

        public SelectTargetBinsVM(
            IWABDataService ds,
            IAsyncLocalRepository repo, 
            IErrorHandler errorHandler, 
            IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            try
            {
                StockItemCoordinator = sic;
            }
            catch (Exception e)
            {
                // Failures are reported through the container-resolved error handler with an empty
                // message instead of being thrown.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
        }

        protected override async Task<IEnumerable<BinItem>> LoadDataInternal()
        {
            try
            {
                return await StockItemCoordinator.GetBins(StockItem, LoadAction);
            }
            catch (Exception e)
            {
                // On failure the error is reported and null is returned instead of a list.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
                return null;
            }
        }


        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Matching is an exact string comparison of bin Name against the barcode's
                // DisplayName; when there are duplicates, the first match wins.
                var filteredList = ListItems.Where(c => c.Name == barcode.DisplayName);
                if (filteredList.Count() == 0)
                {
                    var createOutcome = await RequestYesNo(
                        "Invalid Location",
                        "This item does not have a location at " + barcode.DisplayName + " - Would you like to create it?");

                    // Declining leaves the page open with nothing selected.
                    if (createOutcome)
                    {
                        var binItem = await StockItemCoordinator.CreateBinLocation(StockItem.StockItemID, barcode.DisplayName);

                        // The new bin is appended to the item's BinItems only when that list
                        // exists, and the reload then makes it visible in the list.
                        if(StockItem.BinItems != null)
                            StockItem.BinItems.Add(binItem);

                        await LoadData();

                        IsTargetBinScanned = true;
                        // The object returned by CreateBinLocation is the one selected.
                        ItemSelectedCommand.Execute(binItem);
                    }
                }
                else
                {
                    IsTargetBinScanned = true;
                    ItemSelectedCommand.Execute(filteredList.First());
                }
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command(async item =>
                {
                    //If the action is called from a scan, it means that we ha already validated the bin location
                    if (!IsTargetBinScanned)
                    {
                        // Tapped rows arrive as object and are cast; if the bin's tap handler
                        // refuses, the page stays open and no handler runs.
                        var binItem = (BinItem)item;
                        if (!await binItem.ItemCanTapHandler.CanTapSelection(binItem))
                        {
                            return;
                        }
                    }
                    
                    await PopAsync();
                    // The handler is optional and is skipped when unset.
                    var selection = new BinItemSelection(StockItem, item as BinItem);

                    BinSelectionActionHandler?.Invoke(selection);
                });
            }
        }
    }
}
