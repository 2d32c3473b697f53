/*
 * Shows the stock records held in one bin, keeps only those with a positive requested quantity,
 * and opens a transfer page for a record chosen by tap or by scanning a stock barcode. Configure
 * must run first: it sets the bin name, seeds the list and stores the barcode that tapped items
 * carry. LoadDataInternal calls the data service only when the list is empty. Taps and scans both
 * end in BinItemSelected, which refuses "Stock" and "BOM" allocations before pushing the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;
using Obbezo.WM.ViewModels.Base;

namespace Obbezo.WM.ViewModels.Stock
{
    public class TransferStockAllocationsVM : WHListWithSearchVM<BinItemSelection> , IScanHandler
    {
        /// <summary>
        /// Read only by LoadDataInternal, and only when the list has no items to reuse.
        /// </summary>
        private string BinName;
        private Barcode barcodeObject;
        private IStockItemCoordinator stockItemCoordinator;

        public Barcode BarcodeObject
        {
            get { return barcodeObject; }
            set
            {
                // Setting the same barcode again, or null twice, raises no PropertyChanged.
                if (Equals(barcodeObject, value))
                {
                    return;
                }
                barcodeObject = value; OnPropertyChanged(nameof(BarcodeObject));
            }
        }
        private IStockItemCoordinator StockItemCoordinator
        {
            get { return stockItemCoordinator; }
            set
            {
                if (Equals(stockItemCoordinator, value))
                {
                    return;
                }
                stockItemCoordinator = value; OnPropertyChanged(nameof(StockItemCoordinator));
            }
        }

        public TransferStockAllocationsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, 
            IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            StockItemCoordinator = sic; 
        }

        /// <summary>
        /// Replaces the list contents, then hides rows whose QuantityRequested is zero or less, the
        /// same rule FilterList applies.
        /// </summary>
        public void Configure(List<BinItemSelection> oBinItemSelections, string binName, Barcode barcode)
        {
            BinName = binName;
            ListItems.Reset(oBinItemSelections);

            ListItems.Filter(c => c.QuantityRequested > 0);
            // Stored so that taps, which carry no barcode of their own, still pass one to the
            // transfer page.
            BarcodeObject = barcode;
        }

        public override ICommand ItemSelectedCommand
        {
            // A new Command is built on every get. Each tapped item is paired with the stored
            // BarcodeObject, not with a scanned one.
            get { return new Command<BinItemSelection>(async item =>
            {
                await BinItemSelected(item, BarcodeObject);
            });}
        }

        public override string LoadingMessage
        {
            get { return "Getting Stock Records"; }
        }

        protected override async Task<IEnumerable<BinItemSelection>> LoadDataInternal()
        {
            var list = ListItems as IEnumerable<BinItemSelection>;

            // When the list already holds items, they are reused. Only an empty list makes the
            // data service fetch the bin's stock by BinName.
            if (ListItems.Count == 0)
                list = await DataService.GetStockInBinsWithName(BinName, false, ShippingContainerType.Any);

            // Rows sharing an item code are ordered by allocation date. A null Allocation gives a
            // null key, which the default comparer sorts first.
            return list.OrderBy(c => c.StockItem.ItemCode).ThenBy(c => c.Allocation?.Date);
        }

        protected override void FilterList()
        {
            ListItems.Filter(c => c.QuantityRequested > 0);
        }

        private async Task BinItemSelected(BinItemSelection stockToPutAway, Barcode barcode)
        {
            var allocationId = stockToPutAway.AllocationID;
            // A null Allocation passes this check, so unallocated stock is always allowed through.
            // Only the types "Stock" and "BOM" are stopped, with an error alert.
            if (stockToPutAway.Allocation?.Type == "Stock" || stockToPutAway.Allocation?.Type == "BOM")
            {
                RequestAlert("Allocated", $"Allocation type '{stockToPutAway.Allocation.Type}' cannot be moved.",
                    "OK", WMSoundPlayer.Sounds.Error);
                return;
            }

            var page = new TransferStock(stockToPutAway, "Putting Stock Away", barcode);
            await PushAsync(page);
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.StockUnique:
                    {
                        // Lazy query, so Count and First each re-run the match of the scanned
                        // ForeignID against StockItemID.
                        var binItems = ListItems.Where(c => c.StockItemID == barcode.ForeignID);

                        if (binItems.Count() == 0)
                        {
                            // With no match in the bin, the item is looked up so the alert can
                            // tell "not in this bin" apart from "unknown barcode".
                            var stockData = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);
                            if (stockData != null)
                            {
                                RequestAlert("Invalid", $"There is no '{stockData.ItemName}' recorded in this bin.",
                                    "Ok", WMSoundPlayer.Sounds.Error);

                                return;
                            }
                            else
                            {
                                RequestAlert("Invalid", $"No Stock Item with barcode '{barcode.ForeignID}' found.",
                                    "Ok", WMSoundPlayer.Sounds.Error);

                                return;
                            }
                        }

                        if (binItems.Count() > 0)
                        {
                            // When several rows share the item, the first in the list's current
                            // order is opened.
                            await BinItemSelected(binItems.First(), barcode);
                        }
                        
                        break;
                    }
                    default:
                        // Any other barcode type throws here. The catch hands it to ErrorHandler,
                        // along with any failure from the lookup or navigation.
                        throw new Exception("The barcode was not recognised as a Stock Item.");
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }
    }

    
}
