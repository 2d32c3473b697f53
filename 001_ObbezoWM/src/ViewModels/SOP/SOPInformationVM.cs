/*
 * Shows the header details of one sales order as label/value rows on a despatch screen's
 * information tab, and offers actions to add lines to that order, print box labels and run a van
 * check. LoadDataInternal fetches the order once through the data service, caches it in
 * SOPOrderReturnInfo, turns it into rows and drops rows with empty values. OnPrintSOBoxLabels
 * reads that cached order, so it needs LoadDataInternal to have run first. The constructor reads
 * local settings to set HideTab and IsAllowAddSOPLine. Adding lines goes from
 * AddSalesOrderLineCommand to a bin selection page, whose callback PickAction posts one request
 * per selected item and then broadcasts a refresh.
 */
using FormsToolkit;
using Newtonsoft.Json;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Web;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.SOP;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Essentials;
using Obbezo.WM.Classses;
using StorageEverywhere.Abstractions;
using Obbezo.WM.ViewModels.Stock;

namespace Obbezo.WM.ViewModels.SOP
{
    /// <summary>
    /// Supplies InfoTabHelper rows to the WHListVM base through LoadDataInternal; the parent
    /// DespatchSOPVM provides the van packer flag, the cached picking flag and the to-pick list
    /// that the quantity row is summed from.
    /// </summary>
    public class SOPInformationVM : WHListVM<InfoTabHelper>
    {
        /// <summary>
        /// Used both as the menu label and as the dictionary key that the chosen result is matched
        /// against in ActionPrintSOPLabels.
        /// </summary>
        private const string PRINT_SOBoxLABELS = "Print SO Box Labels";
        private const string CANCEL = "Cancel";

        #region Public Methods 
        /// <summary>
        /// Autofac delegate factory: its parameters match the constructor's last three, and the
        /// container fills in the data service, repository and error handler.
        /// </summary>
        public delegate SOPInformationVM Factory(long salesOrderID, bool isWavePick, DespatchSOPVM despatchSOPVM);
        #endregion

        #region Properties
        private DespatchSOPVM _despatchSOPVM;
        /// <summary>
        /// Also raises change notices for IsVanPacker and CachePickingEnabledInd, because both are
        /// read straight from this view model and have no fields of their own.
        /// </summary>
        public DespatchSOPVM DespatchSOPVM
        {
            get { return _despatchSOPVM; }
            set
            {
                if (Equals(_despatchSOPVM, value))
                    return;

                _despatchSOPVM = value;
                OnPropertyChanged("IsVanPacker");
                OnPropertyChanged("CachePickingEnabledInd");
                OnPropertyChanged();
            }
        }
        private bool _hideTab;
        public bool HideTab
        {
            get { return _hideTab; }
            set
            {
                if (_hideTab == value)
                    return;

                _hideTab = value;
                OnPropertyChanged();
            }
        }
        private bool _isAllowAddSOPLine;
        public bool IsAllowAddSOPLine
        {
            get { return _isAllowAddSOPLine; }
            set
            {
                if (_isAllowAddSOPLine == value)
                    return;

                _isAllowAddSOPLine = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// False while no despatch view model is set.
        /// </summary>
        public bool IsVanPacker
        {
            get { return DespatchSOPVM != null && DespatchSOPVM.IsVanPacker; }
        }

        private long _sopOrderReturnID;
        public long SOPOrderReturnID
        {
            get { return _sopOrderReturnID; }
            set
            {
                if (_sopOrderReturnID == value)
                    return;

                _sopOrderReturnID = value;
                OnPropertyChanged();
            }
        }
        private SOPOrderReturnInfo _sopOrderReturnInfo;
        public SOPOrderReturnInfo SOPOrderReturnInfo
        {
            get { return _sopOrderReturnInfo; }
            set
            {
                if (Equals(_sopOrderReturnInfo, value))
                    return;

                _sopOrderReturnInfo = value;
                OnPropertyChanged();
            }
        }
        private decimal _itemsToPick;
        public decimal ItemsToPick
        {
            get { return _itemsToPick; }
            set
            {
                if (decimal.Equals(_itemsToPick, value))
                    return;

                _itemsToPick = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Returns the marker "CP" when the parent has cached picking enabled, and an empty string
        /// otherwise or when there is no parent.
        /// </summary>
        public string CachePickingEnabledInd
        {
            get
            {
                return DespatchSOPVM != null && DespatchSOPVM.EnableCachedPicking ? "CP" : "";
            }
        }
        public override string LoadingMessage { get { return "Loading Sales Order Info"; } }
        public override ICommand ItemSelectedCommand => new Command(() =>
        {
            return;
        });
        #endregion

        #region Constructor
        /// <summary>
        /// Both flags come out of this constructor; any exception goes to the error handler and
        /// leaves whatever was already assigned.
        /// </summary>
        public SOPInformationVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, long salesOrderID, 
            bool isWavePick, DespatchSOPVM despatchSOPVM) : base(ds, repo, errorHandler)
        {
            try
            {
                SOPOrderReturnID = salesOrderID;
                DespatchSOPVM = despatchSOPVM;

                // For wave picks, from either the argument or the parent's IsWavePack, the tab is
                // hidden and adding lines is blocked without reading settings. When isWavePick is
                // false the parent is dereferenced, so it must be non-null here.
                if (isWavePick || despatchSOPVM.IsWavePack)
                {
                    HideTab = true;
                    IsAllowAddSOPLine = false;
                }
                else
                {
                    bool hit;
                    // Blocks on the repository task with .Result. A missing setting gives a null
                    // value, and TryParse on null or on non-boolean text gives false, so by
                    // default the tab is shown.
                    var hitParse = bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "HideInfoTabOnSOPDespatch").Result?.Value, out hit);

                    HideTab = hit;

                    bool aasol;
                    // Same parsing as above, so adding lines is off unless the setting holds text
                    // that parses as true.
                    var aasolParse = bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowAddSOPLine").Result?.Value, out aasol);

                    IsAllowAddSOPLine = aasol;
                }


            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        #endregion

        /// <summary>
        /// Every scan on this tab is rejected with a warning alert; nothing is awaited.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                RequestAlert(Title, "Scan not allowed on this tab.", "OK", WMSoundPlayer.Sounds.Warning);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }


        #region Commands

        /// <summary>
        /// A new RelayCommand is built on each read, and its predicate always allows execution.
        /// </summary>
        public ICommand PrintSOBoxLabelsCommand
        {
            get
            {
                return new RelayCommand(OnPrintSOBoxLabels, nothing => { return true; }, this);
            }
        }

        /// <summary>
        /// Offers only the actions whose CanExecute is true, as a blocking choice. OnCompleted runs
        /// a command only when the returned text is one of the keys, so choosing Cancel or any
        /// other result does nothing.
        /// </summary>
        public ICommand ActionPrintSOPLabels => new Command(() =>
        {
            try
            {
                Dictionary<string, ICommand> actions = new Dictionary<string, ICommand>();

                if (PrintSOBoxLabelsCommand.CanExecute(null))
                    actions.Add(PRINT_SOBoxLABELS, PrintSOBoxLabelsCommand);

                MessagingService.Current.SendMessage(MessageKeys.DisplayBlockingQuestion, new MessagingServiceChoice
                {
                    Items = actions.Keys.ToArray(),
                    Title = "Actions",
                    Cancel = CANCEL,
                    OnCompleted = (result) =>
                    {
                        if (actions.Keys.Contains(result))
                            actions[result].Execute(null);
                    }
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        });

        /// <summary>
        /// Opens the bin and stock selection page with PickAction as its callback; the lines the
        /// user selects come back through PickAction.
        /// </summary>
        public ICommand AddSalesOrderLineCommand => new Command<object>(async (item) =>
        {
            try
            {
                await PushAsync(new BinAndStockSelection(PickAction, true, null, true));
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        });

        public ICommand VanCheckCommand => new Command<object>(async (item) =>
        {
            try
            {
                await PushAsync(new VanUserCheck());
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        });
        #endregion

        #region Methods
        /// <summary>
        /// async void, so failures must be caught here; they cannot reach the caller. The whole
        /// batch runs inside LoadAction with the "Adding To Sales Order" message.
        /// </summary>
        public async void PickAction(List<BinItemSelection> items)
        {
            try
            {
                await LoadAction(async () =>
                {
                    foreach (var item in items)
                    {
                        // One request per selected bin item against this order, tagged as a SOP
                        // picking line with no shipping container. The quantity is in stock units,
                        // and each traceable item becomes a Serial with its own selected quantity.
                        PickItemRequest request = new PickItemRequest
                        {
                            HeaderID = SOPOrderReturnID,
                            HeaderType = PickListItem.PickTypeEnum.SOP,
                            BinItemID = item.BinItemID,
                            WarehouseID = item.WarehouseID,
                            Quantity = item.StockUnitQuantitySelected,
                            StockItemID = item.StockItemID,
                            Type = PickListItem.PickTypeEnum.SOP,
                            LineType = PickListItem.LineTypeEnum.Picking,
                            ShippingContainerType = ShippingContainerType.None,
                            Serials = item.TraceableItems
                            .Select(d => new Serial
                            {
                                IdentificationNo = d.IdentificationNo,
                                QuantitySelected = d.StockUnitQuantitySelected,
                                TraceableBinItemID = d.TraceableBinItemID,
                                TraceableItemID = d.TraceableItemID
                            }).ToList()
                        };

                        // Requests are sent one after another. A failure on one item stops the
                        // later ones, but earlier lines stay added.
                        var response = await DataService.AddSOPLine(request);

                        // Matches regardless of case and surrounding spaces, so a body of "
                        // notAllocated " counts. The warning does not stop the loop, so the
                        // remaining items are still sent.
                        if (!string.IsNullOrEmpty(response.Content) 
                            && response.Content.Trim().ToUpper().Contains("NOTALLOCATED"))
                        {
                            RequestAlert("Add To Sales Order",
                                    "Warning: Stock was not allocated, item is not available for picking.",
                                    "OK", WMSoundPlayer.Sounds.Warning);
                        }
                    }

                    // Sent with a throwaway sender object, so subscribers to SOPDespatchRefresh
                    // must not filter on a particular sender type. The refresh and success toast
                    // run even if some items were not allocated.
                    Xamarin.Forms.MessagingCenter.Send(new object(), MessageKeys.SOPDespatchRefresh);
                    // The toast names only the first item's code, so items is expected to hold at
                    // least one entry.
                    MessagingService.Current.SendMessage(MessageKeys.DisplayToast,
                    new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Item {items[0].ItemCode} added to sales order", 3));               
                    WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                }, "Adding To Sales Order");
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        #endregion

        #region lm
        /// <summary>
        /// Returns null when there is no order id or when an error has been handled, and the row
        /// list otherwise.
        /// </summary>
        protected override async Task<IEnumerable<InfoTabHelper>> LoadDataInternal()
        {
            try
            {
                if (SOPOrderReturnID != 0)
                {
                    // The order is fetched only once per view model. Later reloads reuse the
                    // cached info until SOPOrderReturnInfo is cleared.
                    if (SOPOrderReturnInfo == null)
                    {
                        SOPOrderReturnInfo = await DataService.GetSalesOrderInfo(SOPOrderReturnID);
                    }

                    List<InfoTabHelper> info = new List<InfoTabHelper>();
                    info.Add(new InfoTabHelper("Sales order", SOPOrderReturnInfo.DocumentNo));
                    info.Add(new InfoTabHelper("Customer account number", SOPOrderReturnInfo.CustomerAccNumber));
                    info.Add(new InfoTabHelper("Customer name", SOPOrderReturnInfo.CustomerName));
                    // An empty address is replaced by "As Invoiced", so this row always survives
                    // the empty-value filter below.
                    info.Add(new InfoTabHelper("Delivery address", string.IsNullOrEmpty(SOPOrderReturnInfo.DeliveryAddress)?"As Invoiced":SOPOrderReturnInfo.DeliveryAddress));
                    // Two-digit day, month and year separated by slashes; without a date the value
                    // is empty and the row is dropped.
                    info.Add(new InfoTabHelper("Promised delivery date", SOPOrderReturnInfo.PromisedDeliveryDate.HasValue ? SOPOrderReturnInfo.PromisedDeliveryDate.Value.ToString("dd/MM/yy") : ""));
                    // The labels for the twenty analysis code rows come from the SOPAnalysisCode1
                    // to SOPAnalysisCode20 settings. A missing setting gives a null label, but the
                    // row is still kept if the order has a value for that code.
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode1", false))?.Value, SOPOrderReturnInfo.AnalysisCode1));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode2", false))?.Value, SOPOrderReturnInfo.AnalysisCode2));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode3", false))?.Value, SOPOrderReturnInfo.AnalysisCode3));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode4", false))?.Value, SOPOrderReturnInfo.AnalysisCode4));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode5", false))?.Value, SOPOrderReturnInfo.AnalysisCode5));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode6", false))?.Value, SOPOrderReturnInfo.AnalysisCode6));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode7", false))?.Value, SOPOrderReturnInfo.AnalysisCode7));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode8", false))?.Value, SOPOrderReturnInfo.AnalysisCode8));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode9", false))?.Value, SOPOrderReturnInfo.AnalysisCode9));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode10", false))?.Value, SOPOrderReturnInfo.AnalysisCode10));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode11", false))?.Value, SOPOrderReturnInfo.AnalysisCode11));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode12", false))?.Value, SOPOrderReturnInfo.AnalysisCode12));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode13", false))?.Value, SOPOrderReturnInfo.AnalysisCode13));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode14", false))?.Value, SOPOrderReturnInfo.AnalysisCode14));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode15", false))?.Value, SOPOrderReturnInfo.AnalysisCode15));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode16", false))?.Value, SOPOrderReturnInfo.AnalysisCode16));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode17", false))?.Value, SOPOrderReturnInfo.AnalysisCode17));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode18", false))?.Value, SOPOrderReturnInfo.AnalysisCode18));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode19", false))?.Value, SOPOrderReturnInfo.AnalysisCode19));
                    info.Add(new InfoTabHelper((await LocalRepo.SingleOrDefault<Setting>(l => l.Key == "SOPAnalysisCode20", false))?.Value, SOPOrderReturnInfo.AnalysisCode20));
                    info.Add(new InfoTabHelper("Contact", SOPOrderReturnInfo.Contact));
                    info.Add(new InfoTabHelper("Contact telephone", SOPOrderReturnInfo.TelephoneNo));
                    info.Add(new InfoTabHelper("Contact e-mail", SOPOrderReturnInfo.EmailAddress));
                    // Formats with at least one integer digit and two decimals, for example 1234.5
                    // becomes "1234.50" and 0 becomes "0.00", so this row is never empty.
                    info.Add(new InfoTabHelper("Total net charge", SOPOrderReturnInfo.SubtotalChargesGoodsValue.ToString("#0.00")));

                    // Filters on the value only (Item2), hiding analysis codes and contact details
                    // the order leaves blank.
                    var shownRows = info.Where(l => !string.IsNullOrEmpty(l.Item2)).ToList();

                    // Added after the filter, so it shows even when the sum is 0. It sums
                    // QuantityRequested over the parent's to-pick rows that belong to this order.
                    if (DespatchSOPVM != null)
                        shownRows.Add(new InfoTabHelper("Qty to pick", DespatchSOPVM.ToPickVM.ListItems.Where(x => x.SOPOrderReturnID == SOPOrderReturnID).Sum(s => s.QuantityRequested).ToString()));

                    return shownRows;
                }

                return null;

            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                return null;
            }
        }

        /// <summary>
        /// Builds a single-label request from the cached order, so SOPOrderReturnInfo must already
        /// be loaded; otherwise the null reference goes to the error handler.
        /// </summary>
        private async void OnPrintSOBoxLabels(object nothing)
        {
            try
            {
                // A missing DefaultUserLabelPrinter setting leaves PrinterName null.
                var mccLabelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter", false);
                PrintLabelRequest requestSO = new PrintLabelRequest()
                {
                    Description = SOPOrderReturnInfo.DocumentNo,
                    ForeignID = SOPOrderReturnInfo.SOPOrderReturnID,
                    Quantity = 1,
                    Source = PrintLabelRequest.SourceType.SalesOrder,
                    PrinterName = mccLabelPrinter?.Value,
                    DocumentNo = SOPOrderReturnInfo.DocumentNo,
                    CustomerAccountNo = SOPOrderReturnInfo.CustomerAccountNo,
                    CustomerName = SOPOrderReturnInfo.CustomerName,
                    QtyToPick = ItemsToPick
                };

                // The confirmation page receives the request, a print callback that sends it with
                // the current user's warehouse id, and a cancel callback that does nothing.
                await PushAsync(new ConfirmSOBoxLabelPrinting(requestSO,
                    false, async (item) => await DataService.PrintSOBoxLabels(item, AppContext.Instance.CurrentUserLogin.WarehouseID),
                    () => { return; }));
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        #endregion
    }
}
