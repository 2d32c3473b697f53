/*
 * Lists the stock on one wave put-away transfer and lets the user open a transfer page for a
 * chosen group. Rows come from the data service for the current TransferModel. They are grouped
 * into BinItemSelectionGroup entries and shown through ListItems, whose filter FilterList rebuilds
 * from EnquiryMode, PickFilter and FilterText. A group can be chosen by a tap or by scanning a
 * stock item barcode, and both paths lead to StockItemSelected. That method acts only in
 * AllocationTransferProductRecall mode. Messages on "PutAwayListRefresh" and "TransferRefresh"
 * reload the list, so TransferModel must be set before any load runs.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Factories;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Base list view model with search over grouped bin selections; it also takes barcode scans
    /// through IScanHandler.
    /// </summary>
    public class WavePutAwayItemsListVM : Base.WHListWithSearchVM<BinItemSelectionGroup>, IScanHandler
    {
        /// <summary>
        /// Set once from the constructor argument; HandleScan uses it to look up stock items that
        /// are not in the list.
        /// </summary>
        private IStockItemCoordinator _stockItemCoordinator;
        private string _BinName;
        private IStockItemCoordinator StockItemCoordinator
        {
            get
            {
                return _stockItemCoordinator;
            }
            set
            {
                if (Equals(_stockItemCoordinator, value) == false)
                {
                    _stockItemCoordinator = value;
                    OnPropertyChanged(nameof(StockItemCoordinator));
                }
            }
        }
        public string BinName
        {
            get
            {
                return _BinName;
            }
            set
            {
                if (string.Equals(_BinName, value, System.StringComparison.Ordinal))
                    return;
                _BinName = value;
                OnPropertyChanged(nameof(BinName));
            }
        }

        /// <summary>
        /// Bin the stock is moving to.
        /// </summary>
        private string _destinationBinName;

        public string DestinationBinName
        {
            get
            {
                return _destinationBinName;
            }
            set
            {
                if (string.Equals(_destinationBinName, value, System.StringComparison.Ordinal))
                    return;
                _destinationBinName = value;
                OnPropertyChanged(nameof(DestinationBinName));
            }
        }

        /// <summary>
        /// Transfer whose items are listed; LoadDataInternal and AddTransfer read its ID, number
        /// and model without a null check.
        /// </summary>
        private TransferModel _TransferModel;
        public TransferModel TransferModel
        {
            get
            {
                return _TransferModel;
            }
            set
            {
                if (Equals(_TransferModel, value) == false)
                {
                    _TransferModel = value;
                    OnPropertyChanged(nameof(TransferModel));
                }
            }
        }

        /// <summary>
        /// Starts true, so the filter stays visible if the "ReceivePOsIntoBin" setting is never
        /// found.
        /// </summary>
        private bool _ItemsPassedInspectionFilterVisible = true;
        /// <summary>
        /// Selections that RefreshRequested prunes when an item is reported as moved.
        /// </summary>
        private List<BinItemSelection> _binItemSelections;

        public List<BinItemSelection> BinItemSelections
        {
            get
            {
                return _binItemSelections;
            }
            set
            {
                if (Equals(_binItemSelections, value) == true)
                    return;
                _binItemSelections = value;
                OnPropertyChanged(nameof(BinItemSelections));
            }
        }

        /// <summary>
        /// Name of the inspection bin, read from the "InspectionRequiredBin" setting on each load,
        /// with "InspectionReq" when the setting is absent.
        /// </summary>
        private string _inspctionRequiredBin;
        private string InspectionRequiredBin
        {
            get
            {
                return _inspctionRequiredBin;
            }
            set
            {
                if (string.Equals(_inspctionRequiredBin, value, System.StringComparison.Ordinal))
                    return;
                _inspctionRequiredBin = value;
                OnPropertyChanged(nameof(InspectionRequiredBin));
            }
        }

        public bool ItemsPassedInspectionFilterVisible
        {
            get
            {
                return _ItemsPassedInspectionFilterVisible;
            }
            set
            {
                if (_ItemsPassedInspectionFilterVisible == value)
                    return;
                _ItemsPassedInspectionFilterVisible = value;
                // InspectionRequiredIconVisible only mirrors this flag and has no field of its
                // own, so its change must be raised here for bound views to refresh.
                OnPropertyChanged(nameof(InspectionRequiredIconVisible));
                OnPropertyChanged(nameof(ItemsPassedInspectionFilterVisible));
            }
        }
        public bool InspectionRequiredIconVisible
        {
            get
            {
                return ItemsPassedInspectionFilterVisible;
            }
        }
        StockListReason _enquiryMode;

        public StockListReason EnquiryMode
        {
            get
            {
                return _enquiryMode;
            }
            set
            {
                if (_enquiryMode == value)
                    return;
                _enquiryMode = value;
                OnPropertyChanged(nameof(EnquiryMode));
            }
        }
        /// <summary>
        /// sic is kept for barcode lookups. The quantity filter set here shows only groups with
        /// QuantityRequested above zero. FilterList calls ClearFilter and builds a new predicate,
        /// and that predicate does not include this quantity check.
        /// </summary>
        public WavePutAwayItemsListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            this.StockItemCoordinator = sic;
            // Filtering
            ListItems.Filter(c => c.QuantityRequested > 0);

            //listen to when the PropertyChanged event changes => call FilterList
            base.PropertyChanged += PutAwayStockGroupedVM_PropertyChanged;

            #region Event Binding
            // The payload is the BinItemSelection to drop before reloading, or any other object
            // for a plain reload.
            AddSubscription("PutAwayListRefresh", lst =>
            {
                RefreshRequested(lst);
            });
            AddSubscription("TransferRefresh", service =>
            {
                TransferRefreshRequested(service);
            });
            #endregion
        }

        /// <summary>
        /// Only a PickFilter change refilters from here; other property names pass through
        /// untouched.
        /// </summary>
        private void PutAwayStockGroupedVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PickFilter))
            {
                FilterList();
            }
        }
        /// <summary>
        /// Builds a new command on every get; tapping a group sends its Selections list to
        /// StockItemSelected with no barcode.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                {
                    return new Command<BinItemSelectionGroup>(async item =>
                    {
                        await StockItemSelected(item.Selections);

                    });
                }
            }
        }

        /// <summary>
        /// These display strings serve as choice-dialog items and as keys in enumOptions, so each
        /// pair must stay identical.
        /// </summary>
        private const string PASSED_INSPECTION = "Passed Inspection";
        private const string INSPECTION_REQUIRED = "Inspection Required";
        private const string NO_FILTER = "All";

        public enum PickFilters : int
        {
            All,
            PassedInspection,
            InspectionRequired
        }

        PickFilters _PickFilter;

        public PickFilters PickFilter
        {
            get
            {
                return _PickFilter;
            }
            set
            {
                if (_PickFilter == value)
                    return;
                _PickFilter = value;
                // InspectionFilterText is computed from PickFilter, so its change is raised
                // alongside.
                OnPropertyChanged(nameof(InspectionFilterText));
                OnPropertyChanged(nameof(PickFilter));
            }
        }
        /// <summary>
        /// Turns the text the user picked in a choice dialog back into a filter value. The keys are
        /// the same constants used as dialog items.
        /// </summary>
        private Dictionary<string, PickFilters> enumOptions = new Dictionary<string, PickFilters>()
        {
            {PASSED_INSPECTION, PickFilters.PassedInspection},
            {INSPECTION_REQUIRED, PickFilters.InspectionRequired},
            {NO_FILTER, PickFilters.All}
        };
        public string InspectionFilterText
        {
            get
            {
                switch (PickFilter)
                {
                    case PickFilters.PassedInspection:
                        return PASSED_INSPECTION;
                    case PickFilters.InspectionRequired:
                        return INSPECTION_REQUIRED;
                    case PickFilters.All:
                    default:
                        return NO_FILTER;
                }
            }
        }
        public ICommand ChangeInspectionFilterCommand
        {
            get
            {
                {
                    // Opens a blocking choice with the three filter texts. A result that is not a
                    // key, such as the cancel text, leaves PickFilter as it was; a match sets
                    // PickFilter, which triggers FilterList through the PropertyChanged handler.
                    return new Command(() =>
                    {
                        MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                        {
                            Title = "Filter stock:",
                            Items = new[] { PASSED_INSPECTION, INSPECTION_REQUIRED, NO_FILTER },
                            Cancel = "Cancel",
                            OnCompleted = (result) =>
                            {
                                if (enumOptions.ContainsKey(result))
                                {
                                    PickFilter = enumOptions[result];
                                }
                            }
                        });
                    });
                }
            }
        }

        public override string LoadingMessage
        {
            get { return "Getting Stock Records"; }
        }

        private List<BinItemSelectionGroup> _freeTextItems;
        public List<BinItemSelectionGroup> FreeTextItems
        {
            get
            {
                return _freeTextItems;
            }
            set
            {
                if (Equals(_freeTextItems, value) == true)
                    return;
                _freeTextItems = value;
                OnPropertyChanged(nameof(FreeTextItems));
            }
        }

        /// <summary>
        /// Starts from an always-true predicate and ANDs one clause per active condition, then
        /// compiles it into a single filter. In PutAway mode, a group whose stock item needs
        /// inspection on receipt stays visible only if one of its selections sits in a bin with
        /// BinPriority 7. PickFilter then keeps either inspection-bin groups or non-inspection
        /// groups, and any FilterText is matched through each group's SearchFunction.
        /// </summary>
        protected override void FilterList()
        {
            ListItems.ClearFilter();
            System.Linq.Expressions.Expression<Func<BinItemSelectionGroup, bool>> newPred = PredicateBuilder.True<BinItemSelectionGroup>();


            if (EnquiryMode == StockListReason.PutAway)
            {
                newPred = newPred.And(c => c.StockItem.InspectionRequiredWhenReceive == false || (c.StockItem.InspectionRequiredWhenReceive == true && c.Selections.Any(a => a.BinItem.BinPriority == 7)));
            }
            if (PickFilter == PickFilters.InspectionRequired)
            {
                newPred = newPred.And(c => c.InspectionRequiredBin == true);
            }
            if (PickFilter == PickFilters.PassedInspection)
            {
                newPred = newPred.And(c => c.InspectionRequiredBin == false);
            }
            if (!string.IsNullOrEmpty(FilterText))
            {
                newPred = newPred.And(c => c.SearchFunction(c, FilterText));
            }
            ListItems.Filter(newPred.Compile());
        }

        protected override async Task<IEnumerable<BinItemSelectionGroup>> LoadDataInternal()
        {
            // ItemsPassedInspectionFilterVisible becomes true only when the receive bin named in
            // settings equals BinName, for example "GOODSIN" against BinName "GOODSIN". A missing
            // setting leaves the flag as it was.
            Setting ReceivePOsIntoBin = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ReceivePOsIntoBin");
            if (ReceivePOsIntoBin != null)
            {
                ItemsPassedInspectionFilterVisible = ReceivePOsIntoBin.Value == BinName ? true : false;
            }
            ReceivePOsIntoBin = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "InspectionRequiredBin");
            InspectionRequiredBin = ReceivePOsIntoBin != null ? ReceivePOsIntoBin.Value : "InspectionReq";

            // Fetches the transfer's stock rows by transfer ID; this throws if TransferModel is
            // still null.
            var tempData = await DataService.GetStockForWavePutAway(TransferModel.ObbezoWABTransferID, false);
            // One group per distinct combination of stock item, transfer item, bin name,
            // inspection-bin flag and package number. Two rows that differ only in PackageNumber
            // therefore appear as two groups, and each group gets its list of rows.
            IEnumerable<BinItemSelectionGroup> stockItemsWithQuantities
                = tempData.GroupBy(c => new { StockItemID = c.StockItemID, ObbezoWABTransferItemID = c.ObbezoWABTransferItemID, BinName = c.BinItem.Name, InspectionRequiredBin = c.InspectionRequiredBin, PackageNumber = c.PackageNumber })
                .Select(c => new BinItemSelectionGroup(c.ToList()));

            if(this.FreeTextItems != null)
            {
                var stockItemsWithQtyAndFreeText = stockItemsWithQuantities.Concat(FreeTextItems);
            }
            return stockItemsWithQuantities;

        }


        /// <summary>
        /// Precondition: stockToPutAway is non-empty, since First() is called on it. In any mode
        /// other than AllocationTransferProductRecall the method does nothing. A lone selection
        /// whose allocation type is "BOM" is refused with an error alert. Otherwise the factory
        /// builds a transfer page from the selections, source bin, optional barcode, the first
        /// selection's target bin, the transfer and the mode, and that page is pushed.
        /// </summary>
        async Task StockItemSelected(List<BinItemSelection> stockToPutAway, Barcode barcode = null)
        {
            //Put Away List
            if (EnquiryMode == StockListReason.AllocationTransferProductRecall)
            {
                if (stockToPutAway.Count == 1 && stockToPutAway.First().Allocation?.Type == "BOM")
                {
                    RequestAlert("Allocated", $"Allocation type '{stockToPutAway.First().Allocation.Type}' cannot be moved.", "OK", WMSoundPlayer.Sounds.Error);
                }
                else
                {
                    var page = await AppContainer.Container.Resolve<TransferStockPageFactory>().GetPage(stockToPutAway, BinName, barcode, stockToPutAway.First().TargetBinName, TransferModel, EnquiryMode);
                    await this.PushAsync(page);
                }
            }

        }

        /// <summary>
        /// Handles only stock item barcodes, matching them to groups by StockItemID. Any exception,
        /// including the one for other barcode types, goes to ErrorHandler instead of propagating
        /// to the scanner.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.StockItemWIthVersion:
                        // Lazy query, re-run by each Count() and First() below.
                        var Lines = ListItems.Where(c => c.StockItemID == barcode.ForeignID);
                        if (Lines.Count() == 0)
                        {
                            // No group matched, so the item is looked up only to choose between
                            // "not in this bin" and "unknown barcode" messages.
                            StockItem stockItem = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);
                            if (stockItem != null)
                                RequestAlert("Invalid", $"There is no '{stockItem.ItemName}' recorded in this bin.", "Ok", WMSoundPlayer.Sounds.Error);
                            else
                                RequestAlert("Invalid", $"No Stock Item with barcode '{barcode.ForeignID}' found.", "Ok", WMSoundPlayer.Sounds.Error);
                        }
                        else if (Lines.Count() == 1)
                        {
                            await StockItemSelected(Lines.First().Selections, barcode);
                        }
                        else if (Lines.Count() > 0)
                        {
                            // Several groups share the item, so the user picks by inspection
                            // state. Example: groups with InspectionRequiredBin false and true;
                            // choosing "Passed Inspection" sorts ascending, putting false first,
                            // while "Inspection Required" sorts descending to put true first. The
                            // first group's selections are then used.
                            MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                            {
                                Title = "Select item that:",
                                Items = new[] { PASSED_INSPECTION, INSPECTION_REQUIRED },
                                Cancel = "Cancel",
                                OnCompleted = async (result) =>
                                {
                                    if (enumOptions.ContainsKey(result))
                                    {
                                        if (enumOptions[result] == PickFilters.PassedInspection)
                                            await StockItemSelected(Lines.OrderBy(o => o.InspectionRequiredBin).First().Selections, barcode);
                                        else
                                            await StockItemSelected(Lines.OrderByDescending(o => o.InspectionRequiredBin).First().Selections, barcode);
                                    }
                                }
                            });
                        }
                        break;
                    default:
                        // Thrown into the catch below, so the user sees the message through the
                        // error handler.
                        throw new DontLogWithAppCenterException("The barcode " + barcode.Value + " was not recognised as a Stock Item.");

                }

            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        public ICommand AddTransferCommand
        {
            get
            {
                {
                    // Errors from AddTransfer are passed to a handler resolved from the container.
                    return new Command(async () =>
                    {
                        try
                        {
                            await AddTransfer();
                        }
                        catch (Exception ex)
                        {
                            (AppContainer.Container.Resolve<IErrorHandler>()).HandleError(ex);
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Opens advanced stock selection to add stock to this transfer, with the receive bin from
        /// settings as its bin. A missing "ReceivePOsIntoBin" setting is treated as data still
        /// loading and only shows an alert.
        /// </summary>
        private async Task AddTransfer()
        {
            try
            {
                var bin = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ReceivePOsIntoBin");
                if (bin == null)
                    MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert()
                    {
                        Message = "Application data loading incomplete, please try again after data has loaded.",
                        Cancel = "OK",
                        Title = "Error"
                    });
                else
                    await PushAsync(new SelectStockAdvanced(bin.Value, TransferModel.TransferNumber, StockListReason.AllocationTransferProductRecall, null, TransferModel));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// When the payload is a BinItemSelection, every entry in BinItemSelections with the same
        /// PackageNumber, ItemCode and AllocationID is removed. The matches are copied with ToList
        /// first because removing from the list while enumerating it would throw. The list is then
        /// reloaded in every case.
        /// </summary>
        private async void RefreshRequested(object itemToRemove)
        {
            if (itemToRemove != null && itemToRemove.GetType() == typeof(BinItemSelection) && BinItemSelections != null && BinItemSelections.Any(a => a.PackageNumber == ((BinItemSelection)itemToRemove).PackageNumber && a.ItemCode == ((BinItemSelection)itemToRemove).ItemCode && a.AllocationID == ((BinItemSelection)itemToRemove).AllocationID))
            {
                foreach (var Selection in BinItemSelections.Where(w => w.PackageNumber == ((BinItemSelection)itemToRemove).PackageNumber && w.ItemCode == ((BinItemSelection)itemToRemove).ItemCode && w.AllocationID == ((BinItemSelection)itemToRemove).AllocationID).ToList())
                {
                    BinItemSelections.Remove(Selection);
                }
            }
            await LoadData(true);
        }
        /// <summary>
        /// The payload is ignored; any "TransferRefresh" message forces a full reload.
        /// </summary>
        private async void TransferRefreshRequested(object service)
        {
            await LoadData(true);
        }
    }
}
