/*
 * Lists the stock held in one bin, grouped into selectable lines, and sends the user on to
 * transfer, inspection, enquiry or shipping-container pages for the line they tap or scan.
 * LoadDataInternal reads local settings and either reuses the BinItemSelections passed in or
 * fetches stock from the data service. It then groups the rows: plainly when no shipping container
 * type is selected, or by package and container otherwise. FilterList narrows the loaded groups by
 * enquiry mode, pick filter and search text. The PropertyChanged handler re-filters or reloads
 * when those inputs change, and messaging subscriptions edit BinItemSelections and reload after
 * changes made on other pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Microsoft.AppCenter.Crashes;
using MvvmHelpers;
using Obbezo.WM.Classses;
using Obbezo.WM.Factories;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Stock.Requests;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Serves as the scan handler through HandleScan and as the shipping-container chooser through
    /// HandleShippingContainer. Both act on the grouped rows that the base list class holds in
    /// ListItems.
    /// </summary>
    public class TransferStockGroupedVM : WHListWithSearchVM<BinItemSelectionGroup>, IScanHandler, IShippingContainer
    {
        /// <summary>
        /// These labels are shown as choices in blocking questions and compared by exact string
        /// equality against the chosen result, so changing the text changes both the option shown
        /// and the match.
        /// </summary>
        const string INSPECTION_REQUIRED = "Inspection Required";
        const string NO_FILTER = "All";
        const string CANCEL = "Cancel";
        const string CONFIRM_ALL_STOCK_IN_BIN = "Transfer All Stock In Bin";
        /// <summary>
        /// Starts true and is only set false by the PropertyChanged handler, when EnquiryMode
        /// becomes PutAwayList.
        /// </summary>
        private bool showShippingContainerIcon = true;

        public bool ShowShippingContainerIcon
        {
            get { return showShippingContainerIcon; }
            set
            {
                if (showShippingContainerIcon == value)
                    return;

                showShippingContainerIcon = value;
                OnPropertyChanged();
            }
        }

        #region[Constructor]

        /// <summary>
        /// Every setup step runs inside one try block, so a failure at any step skips the steps
        /// after it and the error goes to the resolved error handler.
        /// </summary>
        public TransferStockGroupedVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            try
            {
                this.StockItemCoordinator = sic;

                // Hides groups with nothing requested. FilterList clears this filter and builds a
                // new predicate without the QuantityRequested test, so the filter only lasts until
                // the first FilterList call.
                ListItems.Filter(c => c.QuantityRequested > 0);

                // Handlers are attached before the shipping container type is set below, so that
                // assignment already raises PropertyChanged through this handler, which ignores
                // that property name.
                this.PropertyChanged += PutAwayStockGroupedVM_PropertyChanged;
                AddSubscription("PutAwayListRefresh", PutAway_RefreshList);
                AddSubscription("WorksOrderUnIssued", WorksOrderUnIssued);

                // Blocks on the repository call with .Result. The stored text must be an exact
                // ShippingContainerType name, because Enum.Parse throws otherwise and the catch
                // below then skips the BinStocktakeComplete subscription. UpdateSetting writes
                // this same key when the user picks a container type.
                Setting shippingContainerTypeSetting = repo.SingleOrDefault<Setting>(c => c.Key == "LastSelectedShippingContainerTypeOnTransfer").Result;
                if (shippingContainerTypeSetting != null)
                    this.SelectedShippingContainerType = (ShippingContainerType)Enum.Parse(typeof(ShippingContainerType), shippingContainerTypeSetting?.Value);
                else
                    this.SelectedShippingContainerType = ShippingContainerType.None;

                // A completed bin stocktake elsewhere triggers a full reload of this list.
                AddSubscription("BinStocktakeComplete", (service) => BinStocktakeComplete(service));
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        }


        #endregion

        #region[Properties]


        /// <summary>
        /// Supplies the stock item and bin lookups used when a stock barcode is scanned or a
        /// shipping container is built.
        /// </summary>
        IStockItemCoordinator stockItemCoordinator;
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

        string binName;
        /// <summary>
        /// Changing the bin also notifies the two inspection flags, because both compare BinName
        /// with the configured receive-into bin.
        /// </summary>
        public string BinName
        {
            get { return binName; }
            set
            {
                if (string.Equals(binName, value, StringComparison.Ordinal))
                    return;

                binName = value;
                OnPropertyChanged(nameof(ItemsPassedInspectionFilterVisible));
                OnPropertyChanged(nameof(InspectionRequiredIconVisible));
                OnPropertyChanged();
            }
        }

        string destinationBinName;
        /// <summary>
        /// Notifies TransferAllIsVisible, which is only true when the destination is
        /// "Picked:Transfer".
        /// </summary>
        public string DestinationBinName
        {
            get { return destinationBinName; }
            set
            {
                if (string.Equals(destinationBinName, value, StringComparison.Ordinal))
                    return;

                destinationBinName = value;
                OnPropertyChanged(nameof(TransferAllIsVisible));
                OnPropertyChanged();
            }
        }


        TransferModel transferModel;
        public TransferModel TransferModel
        {
            get { return transferModel; }
            set
            {
                if (Equals(transferModel, value))
                    return;

                transferModel = value;
                OnPropertyChanged();
            }
        }

        List<BinItemSelection> binItemSelections;
        /// <summary>
        /// When this list is non-empty, LoadDataInternal groups these rows instead of querying the
        /// data service. The PutAwayListRefresh and WorksOrderUnIssued handlers remove or edit its
        /// entries in place before reloading.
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

        string inspectionRequiredBin;
        /// <summary>
        /// Filled by LoadDataInternal from the "InspectionRequiredBin" setting, or "InspectionReq"
        /// when that setting is missing. In container mode a merged selection is flagged when its
        /// bin name equals this value.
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
        /// True only when the current bin is the receive-into bin from the "ReceivePOsIntoBin"
        /// setting and no shipping container type is selected. RECEIVE_INTO_BIN stays unset until
        /// LoadDataInternal has read that setting.
        /// </summary>
        public bool ItemsPassedInspectionFilterVisible =>  RECEIVE_INTO_BIN == BinName && SelectedShippingContainerType == ShippingContainerType.None;

        /// <summary>
        /// Needs StockItem mode and a stored "SoftAPIVersionNumber" preference above 46. With no
        /// stored preference the value defaults to 0, so the filter stays hidden.
        /// </summary>
        public bool HideBinsWithZeroStockFilterVisible => EnquiryMode == StockListReason.StockItem && Preferences.Get("SoftAPIVersionNumber", 0) > 46;

        /// <summary>
        /// Whether to hide the bins with zero stock or not.
        /// </summary>
        private bool hideBinsWithZeroStock = true;
        public bool HideBinsWithZeroStock
        {
            get => hideBinsWithZeroStock;
            set
            {
                if (hideBinsWithZeroStock == value)
                    return;

                // The PropertyChanged handler reloads the list from the data service whenever this
                // value changes, and the value is passed through as the service's zero-stock
                // argument.
                hideBinsWithZeroStock = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Always the plus icon, whatever container type is selected.
        /// </summary>
        public string SelectedShippingContainerTypeIcon => MaterialIcons.Plus;
        
        public bool ShippingContainerOptionsAvailable => SelectedShippingContainerType != ShippingContainerType.None;

        public bool InspectionRequiredIconVisible => ItemsPassedInspectionFilterVisible;

        private StockListReason enquiryMode;
        /// <summary>
        /// Drives which page a selected line opens, whether the transfer is posted as a job issue,
        /// and which extra filter FilterList applies. It also notifies the two visibility flags
        /// that depend on it.
        /// </summary>
        public StockListReason EnquiryMode
        {
            get { return enquiryMode; }
            set
            {
                if (enquiryMode == value)
                    return;

                enquiryMode = value;
                OnPropertyChanged(nameof(HideBinsWithZeroStockFilterVisible));
                OnPropertyChanged(nameof(TransferAllIsVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: with EnquiryMode TransferList and DestinationBinName "Picked:Transfer" this is
        /// true. With the same destination in StockItem mode it is false.
        /// </summary>
        public bool TransferAllIsVisible => (EnquiryMode == StockListReason.JobOut || EnquiryMode == StockListReason.TransferList) && DestinationBinName == "Picked:Transfer";


        private bool isDynamicStockTakeAllowed;
        public bool IsDynamicStockTakeAllowed
        {
            get => isDynamicStockTakeAllowed;
            set
            {
                if (isDynamicStockTakeAllowed == value)
                    return;

                isDynamicStockTakeAllowed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Appended unchanged to the grouped result, so these groups skip the grouping step but are
        /// still sorted by ItemCode and filtered by FilterList.
        /// </summary>
        List<BinItemSelectionGroup> freeTextItems;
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
        /// Starts as a generic label and is replaced by the bin name on load: either BinName, or
        /// the single passed-in selection's bin. The same text is a filter and scan choice and is
        /// compared against the chosen result.
        /// </summary>
        string putAwayBin = "Putaway / Goods In";
        /// <summary>
        /// Read from the "ReceivePOsIntoBin" setting on each load. If that setting is missing it
        /// keeps its previous value.
        /// </summary>
        private string RECEIVE_INTO_BIN;

        /// <summary>
        /// Passes a ShippingContainerType value to Enum.GetName for the plural enum, which resolves
        /// by underlying number. The plural enum's members must therefore line up numerically with
        /// ShippingContainerType, or the name is null and the text ends after "Create ".
        /// </summary>
        private string CreatePalletsForSingleItem => "Create " + Enum.GetName(typeof(ShippingContainerTypePlural), this.SelectedShippingContainerType) + " for single item";

        private string CreateMultipleEmptyPallets => "Create empty " + Enum.GetName(typeof(ShippingContainerTypePlural), this.SelectedShippingContainerType);

        ShippingContainerType selectedShippingContainerType = ShippingContainerType.None;
        /// <summary>
        /// Changing the type notifies every derived flag and label. A reload is still needed to
        /// regroup the rows, and HandleShippingContainer performs it.
        /// </summary>
        private ShippingContainerType SelectedShippingContainerType
        {
            get => selectedShippingContainerType;

            set
            {
                if (selectedShippingContainerType == value)
                    return;
                
                selectedShippingContainerType = value;
                OnPropertyChanged(nameof(ItemsPassedInspectionFilterVisible));
                OnPropertyChanged(nameof(InspectionRequiredIconVisible));
                OnPropertyChanged(nameof(ShippingContainerOptionsAvailable));
                OnPropertyChanged(nameof(CreatePalletsForSingleItem));
                OnPropertyChanged(nameof(CreateMultipleEmptyPallets));
                OnPropertyChanged(nameof(IsShippingContainerTypeSelected));
                OnPropertyChanged();
            }
        }

        public bool IsShippingContainerTypeSelected => SelectedShippingContainerType != ShippingContainerType.None;

        /// <summary>
        /// All applies no bin filter, PutAwayBin keeps groups not flagged for inspection, and
        /// InspectionRequiredBin keeps only flagged groups.
        /// </summary>
        public enum PickFilters
        {
            All,
            PutAwayBin,
            InspectionRequiredBin
        }

        PickFilters pickFilter;
        /// <summary>
        /// The PropertyChanged handler calls FilterList after each change, and the filter command
        /// is notified so a bound control gets a fresh command instance.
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
                OnPropertyChanged(nameof(ChangeInspectionFilterCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Maps the current filter to the same labels offered by ChangeInspectionFilterCommand.
        /// PutAwayBin shows the current putAwayBin text.
        /// </summary>
        public string InspectionFilterText =>
           PickFilter == PickFilters.PutAwayBin ? putAwayBin : PickFilter == PickFilters.InspectionRequiredBin ? INSPECTION_REQUIRED : NO_FILTER;


        #endregion

        public override string LoadingMessage => "Getting Stock Records";

        #region[Methods]

        /// <summary>
        /// Reacts to this object's own property changes. A filter change re-filters in memory, a
        /// zero-stock toggle reloads from the service, and switching to PutAwayList hides the
        /// shipping container icon.
        /// </summary>
        private void PutAwayStockGroupedVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(PickFilter):
                        FilterList();
                        break;
                    case nameof(EnquiryMode):
                        if (EnquiryMode == StockListReason.PutAwayList)
                            this.ShowShippingContainerIcon = false;
                        break;
                    case nameof(HideBinsWithZeroStock):
                        LoadData(true);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        }

        /// <summary>
        /// Returns true unconditionally, so OnConfirmAllStockInBin always goes on to the pick-up.
        /// </summary>
        private async Task<bool> ValidateStockTransferToPickUp()
        {
            return true;            
        }

        /// <summary>
        /// Reads three settings, picks its source rows, groups them by container mode, appends
        /// free-text groups and sorts by item code. On any exception the error is reported and null
        /// is returned.
        /// </summary>
        protected override async Task<IEnumerable<BinItemSelectionGroup>> LoadDataInternal()
        {
            try
            {
                Setting recieveIntoBin = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ReceivePOsIntoBin");

                if (recieveIntoBin != null)
                {
                    RECEIVE_INTO_BIN = recieveIntoBin.Value;
                    OnPropertyChanged(nameof(ItemsPassedInspectionFilterVisible));
                }
                
                Setting inspectionRequired = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "InspectionRequiredBin");
                // The fallback name also applies when the setting exists, because only a null row
                // triggers it.
                InspectionRequiredBin = inspectionRequired != null ? inspectionRequired.Value : "InspectionReq";

                Setting dynamicStocktake = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AccessDynamicStocktake");
                // A missing row or text that is not "true" or "false" leaves b false, so dynamic
                // stocktake is off by default.
                bool.TryParse(dynamicStocktake?.Value, out var b);
                IsDynamicStockTakeAllowed = b;

                List<Models.Stock.BinItemSelection> StockInBin = null;
                // && binds tighter than ||, so GoodsInList mode always uses the passed-in
                // selections, and other modes use them only when there is at least one. A single
                // passed-in selection also renames the put-away option to its bin.
                if (this.BinItemSelections != null && this.BinItemSelections.Count > 0 || EnquiryMode == StockListReason.GoodsInList)
                {
                    StockInBin = this.BinItemSelections;
                    if (this.BinItemSelections.Count == 1)
                        putAwayBin = this.BinItemSelections[0].BinName;
                }
                else
                {
                    // The second argument tells the service whether this is a transfer list. The
                    // selected container type and the zero-stock flag are passed straight through.
                    StockInBin = await DataService.GetStockInBinsWithName(BinName, EnquiryMode == StockListReason.TransferList, this.SelectedShippingContainerType, HideBinsWithZeroStock);
                    putAwayBin = BinName;
                }

                IEnumerable<BinItemSelectionGroup> list = null;

                if (SelectedShippingContainerType == ShippingContainerType.None)
                {
                    // Example: two rows for the same stock item, bin, inspection flag, package
                    // number and works order line form one group. A third row that differs only by
                    // works order line becomes its own group.
                    list = StockInBin
                        .GroupBy(c => new { c.StockItemID, c.BinItem.Name, c.InspectionRequiredBin, c.PackageNumber, c.WorksOrderLineID })
                        .Select(c =>
                        {
                            return new BinItemSelectionGroup(c.ToList());
                        });
                }
                else
                {
                    // Merges rows that share package, box reference, bin, container type, item,
                    // bin item, inspection flag and allocation into one selection. Quantities
                    // requested and selected are summed, and traceable items from every row are
                    // combined. Example: rows requesting 2 and 3 of one item in one package merge
                    // into a selection requesting 5.
                    IEnumerable<BinItemSelection> BinItemSelections = StockInBin.GroupBy(bis => new { bis.PackageID, bis.PackageNumber, bis.BoxSecondReference, bis.BinName, bis.ShippingContainerType, bis.StockItemID, bis.BinItemID, bis.InspectionRequiredBin, bis.AllocationID })
                        .Select(bisgrouped =>
                        {
                            BinItemSelection bin = new BinItemSelection(bisgrouped.FirstOrDefault().StockItem, bisgrouped.FirstOrDefault().BinItem, bisgrouped.SelectMany(s => s.TraceableItems))
                            {
                                ShippingContainerType = bisgrouped.Key.ShippingContainerType,
                                StockUnitQuantityRequested = bisgrouped.Sum(s => s.StockUnitQuantityRequested),
                                QuantitySelected = bisgrouped.Sum(s => s.QuantitySelected),
                                InspectionRequiredBin = InspectionRequiredBin == bisgrouped.Key.BinName ? true : false,
                                PackageNumber = bisgrouped.Key.PackageNumber,
                                BoxSecondReference = bisgrouped.Key.BoxSecondReference,
                                PackageID = bisgrouped.Key.PackageID,
                                AllocationID = bisgrouped.Key.AllocationID
                            };
                            return bin;
                        });

                    // Outer grouping is by bin name, inspection flag and package number; each
                    // group collects the merged selections whose item, package and bin match one
                    // of its members.
                    list = StockInBin
                    .GroupBy(c => new { c.BinItem.Name, c.InspectionRequiredBin, c.PackageNumber })
                    .Select(c =>
                    {
                        return new ShippingContainerBinItemSelectionGroup(BinItemSelections.Where(w => c.Any(a => a.StockItemID == w.StockItemID && a.PackageNumber == w.PackageNumber && a.BinName == w.BinName)).ToList(), this.SelectedShippingContainerType);
                    });
                }

                // Free-text groups are added after grouping, so they never merge with stock rows.
                if (FreeTextItems != null)
                    list = list.Concat(FreeTextItems);

                // Shows the active container type as a two-second info toast on each load in
                // container mode.
                if (SelectedShippingContainerType != ShippingContainerType.None)
                    MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Info, "Information", "Shipping container type '" + SelectedShippingContainerType.ToString() + "'", 2));

                // Both branches build lazy LINQ queries, so grouping and construction of the
                // groups happen when the caller enumerates this sorted result.
                return list.OrderBy(c => c.ItemCode);
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
                // The caller receives null instead of a list after a failure.
                return null;
            }
        }

        protected override void FilterList()
        {
            try
            {
                // Clears any earlier filter, including the constructor's quantity filter, then
                // starts from an always-true predicate that each condition narrows with And.
                ListItems.ClearFilter();
                Expression<Func<BinItemSelectionGroup, bool>> listFilter = PredicateBuilder.True<BinItemSelectionGroup>();

                if (EnquiryMode == StockListReason.InspectionRequired)
                {
                    // In InspectionRequired mode a group stays if its item needs no inspection on
                    // receipt, or if at least one of its selections sits in a bin with BinPriority
                    // 7.
                    listFilter = listFilter.And(c => !c.StockItem.InspectionRequiredWhenReceive || (c.StockItem.InspectionRequiredWhenReceive && c.Selections.Any(a => a.BinItem.BinPriority == 7)));
                }

                if (PickFilter == PickFilters.InspectionRequiredBin)
                    listFilter = listFilter.And(c => c.InspectionRequiredBin);

                if (PickFilter == PickFilters.PutAwayBin)
                    listFilter = listFilter.And(c => !c.InspectionRequiredBin);

                // Each group's own SearchFunction decides whether it matches the search text.
                if (!String.IsNullOrEmpty(this.FilterText))
                    listFilter = listFilter.And(c => c.SearchFunction(c, this.FilterText));

                // The expression is compiled into a delegate once per FilterList call and applied
                // to every group.
                ListItems.Filter(listFilter.Compile());
            }
            catch
            {

                throw;
            }
        }

        #endregion


        #region [Commands]

        /// <summary>
        /// Hands the tapped group's selections to StockItemSelected, with no barcode, so routing
        /// follows the same rules as a single-line scan.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command<BinItemSelectionGroup>(
            async (item) =>
            {
                try
                {
                    await StockItemSelected(item.Selections);
                }
                catch (Exception p)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
                }
            });

        /// <summary>
        /// Offers the transfer-all option only when its command can run. When no options are added,
        /// the question shows only Cancel.
        /// </summary>
        public virtual ICommand SelectAllToTransferCommand => new Command(async () =>
        {
            try
            {
                List<string> listOptions = new List<string>();

                if (ConfirmAllStockInBinCommand.CanExecute(null))
                {
                    listOptions.Add(CONFIRM_ALL_STOCK_IN_BIN);
                }
                
                MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                {
                    Title = "Action",
                    Cancel = CANCEL,
                    Items = listOptions.ToArray(),
                    OnCompleted = result =>
                    {
                        // CanExecute is checked again because the answer arrives later, after the
                        // question closes.
                        if (result == CONFIRM_ALL_STOCK_IN_BIN && ConfirmAllStockInBinCommand.CanExecute(null))
                            ConfirmAllStockInBinCommand.Execute(null);
                    }
                });

            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        });

        /// <summary>
        /// A new RelayCommand is built on every read of this property. Its CanExecute always
        /// returns true.
        /// </summary>
        public ICommand ConfirmAllStockInBinCommand => new RelayCommand(async () =>
        {
            await OnConfirmAllStockInBin();
        },
        () =>
        {
            return true;
        }, this);

        private async Task OnConfirmAllStockInBin()
        {
            try
            {
                if (!(await ValidateStockTransferToPickUp()))
                    return;


                // Posts every listed line to the "Picked:Transfer" bin.
                await ConfirmPickUpAllItemsInBin("Picked:Transfer");

            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        }

        /// <summary>
        /// Builds one receipt item per group in ListItems, posts them all in a single request, and
        /// handles the three outcome codes. An empty override is the default target.
        /// </summary>
        private async Task ConfirmPickUpAllItemsInBin(string binTargetOverride = "")
        {
            try
            {
                await LoadAction(async () =>
                {
                    PostTransferStockRequest.StockTransferType thisStockTransferType = PostTransferStockRequest.StockTransferType.transfer;

                    // In TransferList mode the lines are posted as a job issue; in all other modes
                    // they are posted as a plain transfer.
                    if (EnquiryMode == StockListReason.TransferList)
                        thisStockTransferType = PostTransferStockRequest.StockTransferType.JobIssue;

                    Models.Objects.Transfer.Requests.TransferReceiptRequest request = new Models.Objects.Transfer.Requests.TransferReceiptRequest();
                    // Each group sends its first selection's bin item as the source and the sum of
                    // all its selections' requested quantities. Example: selections requesting 3
                    // and 2 post a quantity of 5 from the first one's bin.
                    request.ReceiptItems = ListItems.Select(bisg =>
                    {
                        Models.Objects.Transfer.Requests.TransferReceiptItem item = new Models.Objects.Transfer.Requests.TransferReceiptItem();
                        item.PostTransferStockRequest = new PostTransferStockRequest()
                        {
                            FromBin = new BinSelectionRequest()
                            {
                                BinItemID = bisg.Selections.FirstOrDefault().BinItemID,
                                Quantity = bisg.Selections.Select(s => s.QuantityRequested).Sum()
                            },
                            ToBin = binTargetOverride,
                            Type = thisStockTransferType,
                            TransferNumber = TransferModel?.TransferNumber,
                            ReasonForTransfer = EnquiryMode
                        };
                        return item;
                    }).ToList();
                    // The data service returns one result code for the whole batch.
                    ReceiptResult transferResult = await DataService.PickUpAllItemsInBin(request);

                    // On full success the page closes and other lists are told to refresh through
                    // "TransferListRefresh". A partial result reloads this list so that only the
                    // remaining stock shows.
                    if (transferResult.Result == ReceiptResult.SuccessResult.SuccessCompleted)
                    {
                        MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "Items added to transfer", 3));
                        await PopAsync();
                        MessagingCenter.Send<object>(new object(), "TransferListRefresh");
                    }
                    else if (transferResult.Result == ReceiptResult.SuccessResult.SuccessPartial)
                    {
                        RequestAlert("Partial Receipt", "Some items did could not be picked up, refreshing the list.", "Ok", WMSoundPlayer.Sounds.Error);
                        await LoadData(true);
                    }
                    else if (transferResult.Result == ReceiptResult.SuccessResult.Insuccessful)
                    {
                        RequestAlert("Error", "No items were picked up.", "Ok", WMSoundPlayer.Sounds.Error);
                    }
                }, "Receiving Stock Transfer");
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        }

        /// <summary>
        /// Assigned as the TransferStock page's check before a transfer. A traceable item with more
        /// than one traceable entry is rejected with a warning, and everything else passes.
        /// </summary>
        protected async Task<bool> TransferAction(BinItemSelection item)
        {
            try
            {
                if (item.IsTraceable && item.TraceableItems.Count > 1)
                {
                    RequestAlert("Validation", "Only one batch can be selected", "OK", WMSoundPlayer.Sounds.Warning);
                    return await Task.FromResult(false);
                }
                return await Task.FromResult(true);
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
                return false;
            }
        }

        /// <summary>
        /// Opens a scan page for choosing an item to pack. A stock barcode leads to a TransferStock
        /// page for the current bin, and a successful transfer goes on to the suggested pallet list
        /// for the selected container type.
        /// </summary>
        public ICommand AddShippingContainerCommand => new Command(
           async () =>
           {
               try
               {
                   StockAndLocationEnquiry page = new StockAndLocationEnquiry(async (barcode) =>
                   {
                       try
                       {
                           switch (barcode.Type)
                           {
                               case BarcodeType.LegacyBarcode:
                               case BarcodeType.StockItem:
                                   // Both lookups run through LoadAction. The bin is matched to
                                   // BinName ignoring case, and the requested quantity starts at
                                   // all of that bin's stock.
                                   StockItem StockItem = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);

                                   List<BinItem> list = (await StockItemCoordinator.GetBins(StockItem, LoadAction)).ToList();
                                   BinItem bin = list.Where(b => b.Name.ToLower() == BinName.ToLower()).FirstOrDefault();

                                   // Uses the StockListReason.Unknown reason and BinName as the
                                   // source. Barcode types other than stock and legacy barcodes
                                   // fall through and do nothing.
                                   TransferStock TransferStock = new TransferStock(new BinItemSelection(StockItem, bin) { StockUnitQuantityRequested = (decimal)bin.QuantityInStock }, "Picking Item", barcode, BinName, null, StockListReason.Unknown);

                                   TransferStock.ShowSelectedBin = false;
                                   TransferStock.TransferAction = TransferAction;

                                   // After a successful transfer the pallet list is pushed, and
                                   // the last StockAndLocationEnquiry in the navigation stack is
                                   // removed, so going back skips the scan page.
                                   TransferStock.successCallback = async (binItemSelection) =>
                                   {
                                       SuggestedPalletList SuggestedPalletList = new SuggestedPalletList(binItemSelection, this.SelectedShippingContainerType);
                                       await PushAsync(SuggestedPalletList);

                                       StockAndLocationEnquiry returnPage = this.NavigationStack.Where(w => w.GetType() == typeof(StockAndLocationEnquiry)).LastOrDefault() as StockAndLocationEnquiry;

                                       if (returnPage != null)
                                           RemovePage(returnPage);
                                   };

                                   await PushAsync(TransferStock);

                                   break;
                               default:
                                   break;
                           }
                       }
                       catch (Exception p)
                       {
                           AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
                       }
                   }, false, false, false);

                   // The title names the currently selected container type.
                   page.Title = string.Format("Select Item for {0}", this.SelectedShippingContainerType.ToString());
                   await PushAsync(page);
               }
               catch (Exception p)
               {
                   AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
               }
           });

        /// <summary>
        /// Any result other than the two filter labels, Cancel included, sets the filter to All.
        /// </summary>
        public ICommand ChangeInspectionFilterCommand => new Command(
            () =>
            {
                try
                {
                    MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                    {
                        Title = "Filter by bin:",
                        Items = new string[] { putAwayBin, INSPECTION_REQUIRED, NO_FILTER },
                        Cancel = CANCEL,
                        OnCompleted = (result) =>
                        {
                            if (result == putAwayBin)
                                PickFilter = PickFilters.PutAwayBin;
                            else if (result == INSPECTION_REQUIRED)
                                PickFilter = PickFilters.InspectionRequiredBin;
                            else
                                PickFilter = PickFilters.All;
                        }
                    });
                }
                catch (Exception p)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
                }
            });

        /// <summary>
        /// Routes selected rows by EnquiryMode. StockItem mode opens an enquiry for the first row's
        /// item, InspectionRequired opens inspection, and other modes go to transfer or container
        /// pages.
        /// </summary>
        private async Task StockItemSelected(List<BinItemSelection> stockToPutAway, Barcode barcode = null)
        {
            try
            {
                switch (EnquiryMode)
                {
                    case StockListReason.StockItem:
                        await PushAsync(new StockItemEnquiry(stockToPutAway.First().StockItemID));
                        break;
                    case StockListReason.InspectionRequired:
                        await PushAsync(new InspectItem(stockToPutAway));
                        break;
         
                    default:
                        // Only blocks when exactly one row is selected and its allocation type is
                        // "BOM". Several rows pass even if some have that allocation.
                        if (stockToPutAway.Count == 1 && stockToPutAway.First().Allocation?.Type == "BOM")
                        {
                            RequestAlert("Allocated", "Allocation type '" + stockToPutAway.First().Allocation.Type + "' cannot be moved.", "OK", WMSoundPlayer.Sounds.Error);
                            break;
                        }
                        
                        // With no container type the factory builds the transfer page. A container
                        // in TransferList mode also uses the factory, after first setting each
                        // row's requested quantity to its selected quantity. Any other container
                        // case opens the container contents page, flagged for GoodsInList mode.
                        if (SelectedShippingContainerType == ShippingContainerType.None)
                        {
                            Page TransferStock = await AppContainer.Container.Resolve<TransferStockPageFactory>().GetPage(stockToPutAway, BinName, barcode, DestinationBinName, TransferModel, EnquiryMode);
                            await PushAsync(TransferStock);
                        }
                        else if (EnquiryMode == StockListReason.TransferList)
                        {
                            foreach (BinItemSelection selection in stockToPutAway)
                                selection.StockUnitQuantityRequested = selection.StockUnitQuantitySelected;

                            Page transferPage = await AppContainer.Container.Resolve<TransferStockPageFactory>().GetPage(stockToPutAway, BinName, barcode, DestinationBinName, TransferModel, EnquiryMode);
                            await PushAsync(transferPage);
                        }
                        else
                            await PushAsync(new ShippingContainerContents(stockToPutAway, SelectedShippingContainerType, BinName, EnquiryMode == StockListReason.GoodsInList, null));
                        break;
                }
            }
            catch
            {

                throw;
            }
        }


        #endregion

        /// <summary>
        /// Matches a scanned barcode to loaded groups. Stock barcodes match by item ID when no
        /// container type is set and by container barcode otherwise. Bin, pallet, box and lot
        /// labels match by box number in container mode only. Unrecognised cases throw
        /// DontLogWithAppCenterException, which the catch passes to the error handler.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.LegacyBarcode:
                        if (SelectedShippingContainerType == ShippingContainerType.None)
                        {
                            // Lines is a lazy query over ListItems, so each Count() call below
                            // runs the filter again.
                            IEnumerable<BinItemSelectionGroup> Lines = ListItems.Where(c => c.StockItemID == barcode.ForeignID);

                            // With no match the item is looked up only to word the alert: the
                            // item's name if it exists, otherwise the scanned ID.
                            if (Lines.Count() == 0)
                            {
                                StockItem StockItem = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);
                                if (StockItem != null)
                                    RequestAlert("Invalid", "There is no '" + StockItem.ItemName + "' recorded in this bin.", "Ok", WMSoundPlayer.Sounds.Error);
                                else
                                    RequestAlert("Invalid", string.Format("No Stock Item with barcode '{0}' found.", barcode.ForeignID), "Ok", WMSoundPlayer.Sounds.Error);
                                return;
                            }
                            else if (Lines.Count() == 1)
                            {
                                await StockItemSelected(Lines.First().Selections, barcode);
                            }
                            else if (Lines.Count() > 0)
                            {

                                // When several groups share the item, the user chooses between the
                                // put-away and the inspection-required line.
                                MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                                {
                                    Title = "Select by bin:",
                                    Items = new string[] { putAwayBin, INSPECTION_REQUIRED },
                                    Cancel = CANCEL,
                                    OnCompleted = async (result) =>
                                    {
                                        if (result == putAwayBin)
                                        {
                                            // False sorts before true, so this takes a group not
                                            // flagged for inspection when there is one.
                                            await StockItemSelected(Lines.OrderBy(o => o.InspectionRequiredBin).First().Selections, barcode);
                                        }
                                        else
                                        {
                                            // Descending order puts flagged groups first, so this
                                            // takes an inspection-required group when there is
                                            // one.
                                            await StockItemSelected(Lines.OrderByDescending(o => o.InspectionRequiredBin).First().Selections, barcode);
                                        }
                                    }
                                });

                            }
                        }
                        else if (!String.IsNullOrEmpty(barcode.BarCodeShippingContainer))
                        {
                            // In container mode a stock barcode must carry a shipping container
                            // code, and the first group whose box number equals it is opened. A
                            // stock barcode without such a code throws.
                            IEnumerable<BinItemSelectionGroup> Lines = ListItems.Where(c => c.BoxNumber == barcode.BarCodeShippingContainer);

                            if (Lines.Count() == 0)
                            {
                                RequestAlert("Invalid", "There is no '" + barcode.Value + "' recorded in this bin.", "Ok", WMSoundPlayer.Sounds.Error);
                                return;
                            }
                            else if (Lines.Count() > 0)
                            {
                                await StockItemSelected(Lines.First().Selections, barcode);
                            }
                        }
                        else
                            throw new DontLogWithAppCenterException("The barcode " + barcode.DisplayName + " was not recognised as a " + Enum.GetName(typeof(ShippingContainerType), SelectedShippingContainerType) + ".");
                        break;
                    case BarcodeType.BinLabel:
                    case BarcodeType.ContainerAndBinLabel:
                    case BarcodeType.Pallet:
                    case BarcodeType.Box:
                    case BarcodeType.LotLabel:
                        // These label types are only accepted in container mode, where the
                        // barcode's display name is compared with each group's box number and the
                        // first match is opened.
                        if (SelectedShippingContainerType != ShippingContainerType.None)
                        {
                            IEnumerable<BinItemSelectionGroup> Lines = ListItems.Where(c => c.BoxNumber == barcode.DisplayName);

                            if (Lines.Count() == 0)
                            {
                                RequestAlert("Invalid", "There is no '" + barcode.Value + "' recorded in this bin.", "Ok", WMSoundPlayer.Sounds.Error);
                                return;
                            }
                            else if (Lines.Count() > 0)
                            {
                                await StockItemSelected(Lines.First().Selections, barcode);
                            }
                        }
                        else
                            throw new DontLogWithAppCenterException("The barcode " + barcode.Value + " was not recognised as a Stock Item.");
                        break;
                    default:
                        throw new DontLogWithAppCenterException("The barcode " + barcode.Value + " was not recognised as a Stock Item.");
                }
               
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        }

        /// <summary>
        /// Runs on "PutAwayListRefresh". When the payload's runtime type is exactly
        /// BinItemSelection, matching rows are removed from the passed-in selections, and the list
        /// is then reloaded in every case.
        /// </summary>
        private async void PutAway_RefreshList(object itemToRemove)
        {
            try
            {
                if (itemToRemove != null && itemToRemove.GetType() == typeof(BinItemSelection) && this.BinItemSelections != null)
                {
                    BinItemSelection thisBinItemToRemove = (BinItemSelection)itemToRemove;
                    // A row matches on package number and item code, and on allocation as well
                    // unless the payload's AllocationID is 0, which matches any allocation.
                    // Example: a payload with allocation 0 removes every allocation of that item
                    // in that package.
                    List<BinItemSelection> bisToRemove = BinItemSelections.Where(w => w.PackageNumber == thisBinItemToRemove.PackageNumber && w.ItemCode == thisBinItemToRemove.ItemCode && (w.AllocationID == thisBinItemToRemove.AllocationID || thisBinItemToRemove.AllocationID == 0)).ToList();
                    
                    if (bisToRemove != null)
                    {
                        foreach (BinItemSelection bis in bisToRemove)
                        {
                            this.BinItemSelections.Remove(bis);
                        }
                    }
                }
                await LoadData(true);
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        }

        /// <summary>
        /// Runs on "WorksOrderUnIssued". The payload is cast without a type check, so anything
        /// other than a BinItemSelection throws and reaches the error handler.
        /// </summary>
        private async void WorksOrderUnIssued(object itemToRemove)
        {
            try
            {
                if (itemToRemove != null && this.BinItemSelections != null)
                {
                    BinItemSelection binItemSelectionToRemove = (BinItemSelection)itemToRemove;

                    // The ToList copy lets rows be removed from BinItemSelections while looping.
                    // Rows match on stock item and works order line.
                    foreach (BinItemSelection bis in BinItemSelections.Where(w => w.StockItemID == binItemSelectionToRemove.StockItemID && w.WorksOrderLineID == binItemSelectionToRemove.WorksOrderLineID).ToList())
                    {
                        // A payload requesting 0 removes the matching rows. Otherwise each match
                        // takes the payload's quantity, so a payload requesting 4 sets every match
                        // to 4.
                        if (binItemSelectionToRemove.StockUnitQuantityRequested == 0)
                            this.BinItemSelections.Remove(bis);
                        else
                            bis.StockUnitQuantityRequested = binItemSelectionToRemove.StockUnitQuantityRequested;
                    }

                    // Once no selections remain the page closes, and the reload below still runs
                    // afterwards.
                    if (this.BinItemSelections.Count == 0)
                    {
                        await PopAsync();
                    }
                }
                await LoadData(true);
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        }

        /// <summary>
        /// The payload is ignored; any stocktake completion reloads the list.
        /// </summary>
        private async void BinStocktakeComplete(object service)
        {
            try
            {
                await LoadData(true);
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        }

        /// <summary>
        /// Offers every ShippingContainerType name as a choice. A parsed choice sets the type,
        /// reloads the list so rows regroup for it, and then stores it so the constructor restores
        /// it next time.
        /// </summary>
        public async System.Threading.Tasks.Task HandleShippingContainer()
        {
            try
            {
                MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                {
                    Items = System.Enum.GetNames(typeof(ShippingContainerType)),
                    Title = "",
                    Cancel = CANCEL,
                    OnCompleted = async (result) =>
                    {
                        try
                        {
                            // Cancel and any text that does not parse leave the current type
                            // unchanged.
                            if (result != CANCEL)
                            {
                                if (Enum.TryParse(result, out ShippingContainerType l))
                                {
                                    this.SelectedShippingContainerType = l;
                                    // Raised again by name even though the setter already
                                    // notifies, so listeners also get a change when the same type
                                    // is chosen again.
                                    OnPropertyChanged(nameof(SelectedShippingContainerType));

                                    await LoadData(true);

                                    await UpdateSetting(this.SelectedShippingContainerType);
                                }
                            }
                        }
                        catch (Exception p)
                        {
                            ErrorHandler.HandleError(p);
                        }
                    }
                });
            }
            catch (Exception p)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(p);
            }
        }


        /// <summary>
        /// Inserts or updates the one setting row that the constructor reads, storing the enum's
        /// name so that Enum.Parse can read it back.
        /// </summary>
        private async Task UpdateSetting(ShippingContainerType ShippingContainerType)
        {
            try
            {
                Setting Setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "LastSelectedShippingContainerTypeOnTransfer");

                // No row yet means this is the first time a type has been chosen, so a new row is
                // inserted; otherwise the existing row is updated in place.
                if (Setting == null)
                {
                    Setting = new Setting();
                    Setting.Key = "LastSelectedShippingContainerTypeOnTransfer";
                    Setting.Value = ShippingContainerType.ToString();
                    await LocalRepo.Insert(Setting);
                }
                else
                {
                    Setting.Value = ShippingContainerType.ToString();
                    await LocalRepo.Update(Setting);
                }
            }
            catch
            {

                throw;
            }
        }
    }
}
