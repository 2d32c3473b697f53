/*
 * A view model for the stock in one bin, grouped so the user can scan items to raise quantities,
 * filter by inspection state, and turn the confirmed groups into a put-away wave. LoadDataInternal
 * reads two local settings, then either uses the preset BinItemSelections or fetches the stock for
 * BinName. It groups the selections, appends FreeTextItems and orders the result by item code.
 * FilterList rebuilds the list predicate from EnquiryMode, PickFilter and the base FilterText, and
 * runs again whenever PickFilter changes, through the view model's own PropertyChanged handler.
 * HandleScan routes matching groups to StockItemSelected, and ActionCompleteSelection sends the
 * confirmed groups to DataService.CreatePutAwayWave, then closes the page and broadcasts a refresh
 * message.
 */
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class SelectStockAdvancedVM : WHListWithSearchVM<BinItemSelectionGroup>, IScanHandler
    {
        /// <summary>
        /// Used here only by HandleScan, to look up a scanned item that matches no group in the
        /// list.
        /// </summary>
        private IStockItemCoordinator stockItemCoordinator;

        private IStockItemCoordinator StockItemCoordinator
        {
            get { return stockItemCoordinator; }
            set
            {
                if (Equals(stockItemCoordinator, value))
                    return;

                stockItemCoordinator = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors ItemsPassedInspectionFilterVisible; that setter raises a change for this name
        /// too, so bindings to either property refresh together.
        /// </summary>
        public bool InspectionRequiredIconVisible
        {
            get { return ItemsPassedInspectionFilterVisible; }
        }


        private string binName;

        public string BinName
        {
            get { return binName; }
            set
            {
                if (String.Equals(binName, value, StringComparison.Ordinal))
                    return;

                binName = value;
                OnPropertyChanged();
            }
        }

        private string destinationBinName;

        public string DestinationBinName
        {
            get { return destinationBinName; }
            set
            {
                if (string.Equals(destinationBinName, value, StringComparison.Ordinal))
                    return;

                destinationBinName = value;
                OnPropertyChanged();
            }
        }

        private TransferModel transferModel;

        /// <summary>
        /// The setter also raises a change for ActionCompleteSelection, because that command checks
        /// TransferModel to choose between adding to an existing wave and creating a new one.
        /// </summary>
        public TransferModel TransferModel
        {
            get { return transferModel; }
            set
            {
                if (Equals(transferModel, value))
                    return;

                transferModel = value;
                OnPropertyChanged(nameof(ActionCompleteSelection));
                OnPropertyChanged();
            }
        }

        private List<BinItemSelection> binItemSelections;

        /// <summary>
        /// When this list is non-empty, or in ItemEnquiry mode, LoadDataInternal uses it instead of
        /// fetching from the data service. PutAwayList_Refresh removes entries from it in place,
        /// and that removal raises no property change.
        /// </summary>
        public List<BinItemSelection> BinItemSelections
        {
            get { return binItemSelections; }
            set
            {
                if (Equals(binItemSelections, value))
                    return;

                binItemSelections = value;
                OnPropertyChanged();
            }
        }

        private string inspectionRequiredBin;

        /// <summary>
        /// Set on each load from the "InspectionRequiredBin" setting, falling back to
        /// "InspectionReq" when the setting is missing.
        /// </summary>
        private string InspectionRequiredBin
        {
            get { return inspectionRequiredBin; }
            set
            {
                if (string.Equals(inspectionRequiredBin, value, StringComparison.Ordinal))
                    return;

                inspectionRequiredBin = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as true from its field initializer. LoadDataInternal sets it to whether the
        /// "ReceivePOsIntoBin" setting equals BinName, and leaves it unchanged when that setting
        /// does not exist.
        /// </summary>
        public bool ItemsPassedInspectionFilterVisible
        {
            get { return itemsPassedInspectionFilterVisible; }
            set
            {
                if (itemsPassedInspectionFilterVisible == value)
                    return;

                itemsPassedInspectionFilterVisible = value;
                OnPropertyChanged("InspectionRequiredIconVisible");
                OnPropertyChanged(nameof(ItemsPassedInspectionFilterVisible));
            }
        }

        private StockListReason enquiryMode;

        public StockListReason EnquiryMode
        {
            get { return enquiryMode; }
            set
            {
                if (enquiryMode == value)
                    return;

                enquiryMode = value;
                OnPropertyChanged();
            }
        }

        public enum PickFilters
        {
            All = 0,
            PassedInspection = 1,
            InspectionRequired = 2
        }

        private PickFilters pickFilter;
        private bool itemsPassedInspectionFilterVisible = true;
        /// <summary>
        /// The keys are the same constants shown in both choice dialogs, so the text the user picks
        /// maps back to a filter value. Any other result, such as the cancel text, is not a key and
        /// is ignored by the callers.
        /// </summary>
        private Dictionary<string, PickFilters> enumOptions = new Dictionary<string, PickFilters>
        {
            { PASSED_INSPECTION, PickFilters.PassedInspection },
            { INSPECTION_REQUIRED, PickFilters.InspectionRequired },
            { NO_FILTER, PickFilters.All }
        };
        private List<BinItemSelectionGroup> freeTextItems;
        /// <summary>
        /// Setting a new value raises InspectionFilterText as well; the handler attached in the
        /// constructor reacts to this property's name by calling FilterList.
        /// </summary>
        public PickFilters PickFilter
        {
            get { return pickFilter; }
            set
            {
                if (pickFilter == value)
                    return;

                pickFilter = value;
                OnPropertyChanged(nameof(InspectionFilterText));

                OnPropertyChanged();
            }
        }


        const string PASSED_INSPECTION = "Passed Inspection";
        const string INSPECTION_REQUIRED = "Inspection Required";
        const string NO_FILTER = "All";
        /// <summary>
        /// Returns the label that names the current filter; any value outside the two inspection
        /// filters falls to "All".
        /// </summary>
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
                    default:
                        return NO_FILTER;
                }
            }
        }

        /// <summary>
        /// A new Command is built on every read. It shows a blocking choice of the three filter
        /// labels, and a result that is not in enumOptions leaves PickFilter as it was.
        /// </summary>
        public ICommand ChangeInspectionFilterCommand
        {
            get
            {
                return new Command(() =>
                {
                    MessagingService.Current.SendMessage(MessageKeys.DisplayBlockingQuestion, new MessagingServiceChoice
                    {
                        Title = "Filter stock:",
                        Items = new string[] { PASSED_INSPECTION, INSPECTION_REQUIRED, NO_FILTER },
                        Cancel = "Cancel",
                        OnCompleted = result =>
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


        public override string LoadingMessage
        {
            get { return "Getting Stock Records"; }
        }

        public List<BinItemSelectionGroup> FreeTextItems
        {
            get { return freeTextItems; }
            set
            {
                if (Equals(freeTextItems, value))
                    return;

                freeTextItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The override runs an empty action, so tapping a row changes nothing here; groups are
        /// picked through HandleScan instead.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command(() =>
                {
                });
            }
        }

        /// <summary>
        /// A new command is built on each read. The outer try only covers sending the question; the
        /// work inside each OnCompleted callback runs later and has its own try.
        /// </summary>
        public ICommand ActionCompleteSelection
        {
            get
            {
                return new NoOverlapCommand(
                    new Command(() =>
                {
                    try
                    {
                        if (TransferModel != null)
                        {
                            MessagingService.Current.SendMessage<MessagingServiceQuestion>(MessageKeys.DisplayQuestion, new MessagingServiceQuestion
                            {
                                Title = "Add to Put Away Wave",
                                Question = $"Would you like to add to wave '{TransferModel.TransferNumber}'?",
                                Positive = "Yes",
                                Negative = "No",
                                OnCompleted = async result =>
                                {
                                    if (result)
                                    {
                                        await LoadAction(async () =>
                                        {
                                            try
                                            {
                                                // Only groups the user has confirmed are sent to the
                                                // wave.
                                                var items = ListItems.Where(w => w.IsConfirmed == true);

                                                await DataService.CreatePutAwayWave(items, TransferModel.TransferNumber);

                                                // The page is popped and "TransferRefresh" is sent
                                                // only after the wave call returns. If any step
                                                // throws, the later steps are skipped and the error
                                                // goes to ErrorHandler.
                                                await this.PopAsync();

                                                MessagingCenter.Send(new object(), "TransferRefresh");
                                            }
                                            catch (Exception ex)
                                            {
                                                this.ErrorHandler.HandleError(ex);
                                            }
                                        }, "Creating Wave");
                                    }
                                }
                            });
                        }
                        else
                        {
                            MessagingService.Current.SendMessage<MessagingServiceQuestion>(MessageKeys.DisplayQuestion, new MessagingServiceQuestion
                            {
                                Title = "Create Put Away Wave",
                                Question = "Would you like to create wave?",
                                Positive = "Yes",
                                Negative = "No",
                                OnCompleted = async result =>
                                {
                                    if (result)
                                    {
                                        await LoadAction(async () =>
                                        {
                                            try
                                            {
                                                var items = ListItems.Where(w => w.IsConfirmed == true);

                                                // With no TransferModel, an empty transfer number is
                                                // passed, and the refresh message sent afterwards is
                                                // "TransferListRefresh" rather than
                                                // "TransferRefresh".
                                                await DataService.CreatePutAwayWave(items, "");
                                                await this.PopAsync();

                                                MessagingCenter.Send(new object(), "TransferListRefresh");
                                            }
                                            catch (Exception ex)
                                            {
                                                this.ErrorHandler.HandleError(ex);
                                            }
                                        }, "Creating Wave");
                                    }
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        this.ErrorHandler.HandleError(ex);
                    }
                }));
            }
        }

        /// <summary>
        /// The initial filter keeps groups with QuantityRequested above zero. It lasts only until
        /// the first FilterList call, which clears it and does not re-add that condition. The
        /// constructor also hooks the view model's own PropertyChanged and subscribes to
        /// "PutAwayListRefresh".
        /// </summary>
        public SelectStockAdvancedVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            this.StockItemCoordinator = sic;
            this.ListItems.Filter(c => c.QuantityRequested > 0);
            this.PropertyChanged += PutAwayStockGroupedVM_PropertyChanged;

            this.AddSubscription("PutAwayListRefresh", PutAwayList_Refresh);
        }

        /// <summary>
        /// Refilters only on PickFilter changes; changes to every other property are ignored here.
        /// </summary>
        private void PutAwayStockGroupedVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PickFilter))
            {
                this.FilterList();
            }
        }

        /// <summary>
        /// Clears the current filter and starts from an always-true predicate, then ANDs on each
        /// condition that applies. For example, with PickFilter set to InspectionRequired and
        /// FilterText "abc", a group stays only if InspectionRequiredBin is true and SearchFunction
        /// matches "abc".
        /// </summary>
        protected override void FilterList()
        {
            ListItems.ClearFilter();
            Expression<Func<BinItemSelectionGroup, bool>> pred = PredicateBuilder.True<BinItemSelectionGroup>();

            if (this.EnquiryMode == StockListReason.ScanForInspection)
            {
                // In ScanForInspection mode, a group stays if its stock item needs no inspection
                // on receipt. An item that does need it stays only when at least one of its
                // selections sits in a bin with BinPriority 7.
                pred = pred.And(c => !c.StockItem.InspectionRequiredWhenReceive || (c.StockItem.InspectionRequiredWhenReceive && c.Selections.Any(a => a.BinItem.BinPriority == 7)));
            }

            if (this.PickFilter == PickFilters.InspectionRequired)
            {
                pred = pred.And(c => c.InspectionRequiredBin);
            }

            if (this.PickFilter == PickFilters.PassedInspection)
            {
                pred = pred.And(c => !c.InspectionRequiredBin);
            }

            if (!String.IsNullOrEmpty(this.FilterText))
            {
                // The lambda reads this.FilterText each time it runs, not when the predicate is
                // built.
                pred = pred.And(c => c.SearchFunction(c, this.FilterText));
            }

            // Compiling turns the built expression into a delegate that the list filter can call.
            this.ListItems.Filter(pred.Compile());
        }

        protected override async Task<IEnumerable<BinItemSelectionGroup>> LoadDataInternal()
        {
            // Read before the stock is loaded, so that the filter visibility and the inspection
            // bin are set by the time the list is shown.
            var setting = await this.LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ReceivePOsIntoBin");
            if (setting != null)
            {
                this.ItemsPassedInspectionFilterVisible = setting.Value == this.BinName;
            }

            setting = await this.LocalRepo.SingleOrDefault<Setting>(c => c.Key == "InspectionRequiredBin");
            this.InspectionRequiredBin = (setting == null) ? "InspectionReq" : setting.Value;

            List<BinItemSelection> binItemSelections = null;

            // A preset list takes priority over fetching. In ItemEnquiry mode the preset list is
            // used as it is, whatever its size.
            if ((this.BinItemSelections != null && this.BinItemSelections.Count > 0) || this.EnquiryMode == StockListReason.ItemEnquiry)
            {
                binItemSelections = this.BinItemSelections;
            }
            else
            {
                // The second argument is true only in HandlingUnitEnquiry mode.
                binItemSelections = await this.DataService.GetStockInBinsWithName(this.BinName, EnquiryMode == StockListReason.HandlingUnitEnquiry, ShippingContainerType.GoodsInTote, true);
            }

            // Selections sharing stock item, bin name, inspection flag and package number form one
            // group. For example, two selections of one item in the same bin and package but with
            // different InspectionRequiredBin values end up in two separate groups.
            var pickingItems = binItemSelections
                .GroupBy(c => new { c.StockItemID, c.BinItem.Name, c.InspectionRequiredBin, c.PackageNumber })
                .Select(c => new BinItemSelectionGroup(c.ToList()));

            if (this.FreeTextItems != null)
            {
                // Free-text groups are appended after grouping, so they are never merged with
                // fetched selections.
                pickingItems = pickingItems.Concat(this.FreeTextItems);
            }

            // A group with no StockItem has a null key, and the default string comparer sorts null
            // first.
            return pickingItems.OrderBy(c => c.StockItem?.ItemCode);
        }

        /// <summary>
        /// A group holding exactly one selection whose allocation type is "BOM" is refused with an
        /// error alert. Any other group, including one with several selections, gets its quantity
        /// raised through IncreaseQuantityCommand with the barcode and becomes the selected item.
        /// </summary>
        private async Task StockItemSelected(BinItemSelectionGroup stockToPutAway, Barcode barcode)
        {
            if (stockToPutAway.Selections.Count == 1 && stockToPutAway.Selections.First().Allocation?.Type == "BOM")
            {
                RequestAlert("Allocated", $"Allocation type '{stockToPutAway.Selections.First().Allocation.Type}' cannot be moved.", "OK", WMSoundPlayer.Sounds.Error);
            }
            else
            {
                stockToPutAway.IncreaseQuantityCommand.Execute(barcode);
                this.SetSelectedItem(stockToPutAway);
            }
        }

        /// <summary>
        /// Only StockItem and InternalBarcode scans are handled. Any other barcode type throws
        /// DontLogWithAppCenterException, which the catch below passes to ErrorHandler like any
        /// other failure.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.InternalBarcode:

                        // Lines is a query that is evaluated again on each Count() call and again
                        // inside the dialog callback.
                        IEnumerable<BinItemSelectionGroup> Lines = ListItems.Where(c => c.StockItemID == barcode.ForeignID);

                        if (Lines.Count() == 0)
                        {
                            // The lookup tells apart an unknown barcode and a known item that
                            // simply has no stock in this bin, so each case gets its own message.
                            var stockItem = await StockItemCoordinator.GetStockItem(barcode.ForeignID, this.LoadAction);

                            if (stockItem != null)
                            {
                                this.RequestAlert("Invalid", $"There is no '{stockItem.ItemName}' recorded in this bin.", "Ok", WMSoundPlayer.Sounds.Error);
                            }
                            else
                            {
                                this.RequestAlert("Invalid", $"No Stock Item with barcode '{barcode.ForeignID}' found.", "Ok", WMSoundPlayer.Sounds.Error);
                            }
                        }
                        else if (Lines.Count() == 1)
                        {
                            await StockItemSelected(Lines.First(), barcode);
                        }
                        else if (Lines.Count() > 0)
                        {
                            MessagingService.Current.SendMessage(MessageKeys.DisplayBlockingQuestion, new MessagingServiceChoice
                            {
                                Title = "Select item that:",
                                Items = new string[] { PASSED_INSPECTION, INSPECTION_REQUIRED },
                                Cancel = "Cancel",
                                OnCompleted = async result =>
                                {
                                    if (enumOptions.ContainsKey(result))
                                    {
                                        if (enumOptions[result] == PickFilters.PassedInspection)
                                        {
                                            // Ordering by the flag puts false first, so "Passed
                                            // Inspection" takes a group without the inspection
                                            // flag when one exists. The descending order below
                                            // prefers a flagged group; if every match has the same
                                            // flag, the first match is taken either way.
                                            await StockItemSelected(Lines.OrderBy(o => o.InspectionRequiredBin).First(), barcode);
                                        }
                                        else
                                        {
                                            await StockItemSelected(Lines.OrderByDescending(o => o.InspectionRequiredBin).First(), barcode);
                                        }
                                    }
                                }
                            });
                        }

                        break;
                    default:
                        throw new DontLogWithAppCenterException($"The barcode {barcode.Value} was not recognised as a Stock Item.");
                }
            }
            catch (Exception ex)
            {
                this.ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Acts only when the argument's runtime type is exactly BinItemSelection and a preset list
        /// exists. It removes every entry matching its PackageNumber, ItemCode and AllocationID.
        /// The list reload at the end runs whatever the argument is.
        /// </summary>
        private async void PutAwayList_Refresh(object itemToRemove)
        {
            if (itemToRemove != null && itemToRemove.GetType() == typeof(BinItemSelection) && this.BinItemSelections != null)
            {
                if (this.BinItemSelections.Any(a => a.PackageNumber == ((BinItemSelection)itemToRemove).PackageNumber &&
                   a.ItemCode == ((BinItemSelection)itemToRemove).ItemCode && a.AllocationID == ((BinItemSelection)itemToRemove).AllocationID))
                {
                    // ToList takes a snapshot of the matches first, because removing entries from
                    // a List while enumerating a query over that same list would throw
                    // InvalidOperationException.
                    foreach (var packageToRemove in this.BinItemSelections.Where(w => w.PackageNumber == ((BinItemSelection)itemToRemove).PackageNumber &&
                   w.ItemCode == ((BinItemSelection)itemToRemove).ItemCode && w.AllocationID == ((BinItemSelection)itemToRemove).AllocationID).ToList())
                    {
                        this.BinItemSelections.Remove(packageToRemove);
                    }
                }
            }

            // Reloads the list so the removed selections drop out of the groups; with the list
            // shown earlier, LoadDataInternal keeps using the remaining preset entries only while
            // some are left.
            await this.LoadData(true);
        }
    }
}
