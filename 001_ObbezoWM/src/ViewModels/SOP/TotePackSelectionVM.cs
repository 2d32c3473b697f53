/*
 * Lists the sales orders linked to a scanned tote or location, filters them, and opens the
 * despatch page for the chosen order. HandleScan either treats a location barcode as the tote or
 * tries the scan as a document number, and otherwise as a tote. Setting CurrentToteNumber and
 * calling LoadData reloads the list, and LoadDataInternal fetches and sorts it. FilterList
 * combines search text with the state returned by the SOPFilter modal. Message subscriptions
 * reload the list after despatch or refresh events and start kit label printing after a kit build.
 * Two app settings, read once at construction, decide how selection and unmatched scans behave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;
using Obbezo.WM.Models.Objects.Kitting.Requests;
using System.Linq.Expressions;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.SOP;

namespace Obbezo.WM.ViewModels.SOP
{
    public class TotePackSelectionVM : WHListWithSearchVM<SOPOrderReturn>, IScanHandler
    {
        /// <summary>
        /// The setter compares ordinally and returns early on an equal value, so PropertyChanged is
        /// raised only on a real change; the other properties below follow the same pattern.
        /// </summary>
        private string sopSelectionTitle = "Select SOP";
        public string SOPSelectionTitle
        {
            get => sopSelectionTitle;

            set
            {
                if (string.Equals(sopSelectionTitle, value, StringComparison.Ordinal))
                    return;

                sopSelectionTitle = value;
                OnPropertyChanged(nameof(SOPSelectionTitle));
            }
        }

        /// <summary>
        /// The tote or location code passed to GetSalesOrdersToDespatchByTote. HandleScan sets it
        /// from a location barcode's DisplayName, and SelectSOPByDocNo sets it from a scanned value
        /// that matched no order.
        /// </summary>
        string currentToteNumber;
        public string CurrentToteNumber
        {
            get => currentToteNumber;

            set
            {
                if (string.Equals(currentToteNumber, value, StringComparison.Ordinal))
                    return;

                currentToteNumber = value;
                OnPropertyChanged(nameof(CurrentToteNumber));
            }
        }

        /// <summary>
        /// When true, selecting an order that another user is already picking shows an alert
        /// instead of opening it. It is set only in the constructor.
        /// </summary>
        bool restrictMultipleUsersSelectingSO;
        private bool RestrictMultipleUsersSelectingSO
        {
            get => restrictMultipleUsersSelectingSO;

            set
            {
                if (restrictMultipleUsersSelectingSO == value)
                    return;

                restrictMultipleUsersSelectingSO = value;
                OnPropertyChanged(nameof(RestrictMultipleUsersSelectingSO));
            }
        }

        /// <summary>
        /// When true, a scanned document number missing from the loaded list is looked up on the
        /// server and opened even though it is not linked to the current tote.
        /// </summary>
        bool allowPickingUnallocatedSalesOrders;
        private bool AllowPickingUnallocatedSalesOrders
        {
            get => allowPickingUnallocatedSalesOrders;

            set
            {
                if (allowPickingUnallocatedSalesOrders == value)
                    return;

                allowPickingUnallocatedSalesOrders = value;
                OnPropertyChanged(nameof(AllowPickingUnallocatedSalesOrders));
            }
        }

        public bool IsFilterShown => true;

        /// <summary>
        /// Exceptions here go to the error handler resolved from the container, not the injected
        /// one. The settings are read by blocking on .Result, so the constructor waits for the
        /// local repository.
        /// </summary>
        public TotePackSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
: base(ds, repo, errorHandler)
        {
            try
            {
                PropertyChanged += SOPSelectionVM_PropertyChanged;

                AddSubscription("SOPDespatched", async service =>
                {
                    await LoadData();
                });

                AddSubscription("SalesOrdersListRefresh", async service =>
                {
                    await LoadData();
                });

                // The published object is cast with as, so a payload that is not a DespatchResult
                // arrives as null. The async void call is not awaited, so the subscription returns
                // before printing finishes.
                AddSubscription("KitBuiltOrDisassembled", async despatchResult =>
                {
                    SOPPrintKitLabels(ds, despatchResult as DespatchResult);
                });

                //Get app setting RestrictMultipleUsersSelectingSO
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(c => c.Key == "RestrictMultipleUsersSelectingSO", false).Result?.Value, out bool result);
                // bool.TryParse leaves result false when the setting is missing, has a null value
                // or holds anything other than true or false, ignoring case. The restriction is
                // therefore off by default.
                RestrictMultipleUsersSelectingSO = result;

                //Get app setting AllowPickingUnallocatedSalesOrders
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AllowPickingUnallocatedSalesOrders", false).Result?.Value, out bool result1);
                AllowPickingUnallocatedSalesOrders = result1;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Holds the last filter state returned by the SOPFilter modal. It stays null until the
        /// user applies a filter, and until then FilterList applies only the search text.
        /// </summary>
        private SOPFilterVM sOPFilterVM;

        /// <summary>
        /// Each get builds a new Command. The modal receives the current filter state, and its
        /// callback stores the returned state and reapplies the filter at once.
        /// </summary>
        public System.Windows.Input.ICommand ChangePickingFilterCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var modal = new SOPFilter(sOPFilterVM, false, x =>
                    {
                        sOPFilterVM = x;
                        FilterList();
                    });
                    await PushModalAsync(modal);
                });
            }
        }

        private void SOPSelectionVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        protected override void FilterList()
        {
            // The predicate starts as always-true, and each active condition is ANDed on, so with
            // no conditions every loaded order stays visible.
            Expression<Func<Models.SOP.SOPOrderReturn, bool>> predicate = PredicateBuilder.True<Models.SOP.SOPOrderReturn>();
            
            if (!string.IsNullOrEmpty(FilterText))
            {
                predicate = predicate.And(c => c.SearchFunction(c, FilterText));
            }

            if (sOPFilterVM != null)
            {
                // PackRequired keeps orders whose PickState is exactly Packed, and PickRequired
                // keeps states that sort before Packed. Any other pick filter adds no condition.
                if (sOPFilterVM.PickFilter == SOPFilterVM.PickFilters.PackRequired)
                {
                    predicate = predicate.And(c => c.PickState == PickStates.Packed);
                }
                else
                if (sOPFilterVM.PickFilter == SOPFilterVM.PickFilters.PickRequired)
                {
                    predicate = predicate.And(c => c.PickState < PickStates.Packed);
                }

                if (sOPFilterVM.TodayOnly)
                {
                    // The window runs from midnight today up to midnight tomorrow, so an order
                    // promised at exactly the start of tomorrow does not count as today.
                    predicate = predicate.And(c =>
                        c.PromisedDates.Any(d => d >= DateTime.Today && d < DateTime.Today.AddDays(1))
                    || (c.HeaderPromisedDate >= DateTime.Today && c.HeaderPromisedDate < DateTime.Today.AddDays(1))
                    );
                }
                else if (sOPFilterVM.ComingWeekOrOverdueOnly)
                {
                    // There is no lower bound, so overdue dates also pass. If today is the 10th,
                    // the limit is midnight starting the 17th, and a time later on the 17th is
                    // excluded. A null HeaderPromisedDate makes the lifted comparison false.
                    predicate = predicate.And(c =>
                        c.PromisedDates.Any(d => d <= DateTime.Today.AddDays(7))
                    || c.HeaderPromisedDate <= DateTime.Today.AddDays(7)
                    );
                }
                else if (sOPFilterVM.SOPSelectedDate != null)
                {
                    // Dates must be equal including the time part. A null header date becomes
                    // DateTime.MinValue, so it matches only if the selected date is that value.
                    predicate = predicate.And(c => c.PromisedDates.Any(d => d == sOPFilterVM.SOPSelectedDate) || c.HeaderPromisedDate.GetValueOrDefault() == sOPFilterVM.SOPSelectedDate.Value);
                }


                //Analysis codes
                if (sOPFilterVM.SOPAnalysisCodes.Any(a => !string.IsNullOrEmpty(a.Value)))
                {
                    // Each analysis code with a non-empty value adds one condition. The condition
                    // reads the order property named by AnalysisCode through reflection and
                    // compares it as a string. The foreach variable is captured fresh per
                    // iteration, so each lambda keeps its own code.
                    foreach (var AnalysisCode in sOPFilterVM.SOPAnalysisCodes.Where(a => !string.IsNullOrEmpty(a.Value)))
                    {
                        predicate = predicate.And(c => Convert.ToString(c.GetType().GetProperty(AnalysisCode.AnalysisCode).GetValue(c)) == AnalysisCode.Value);
                    }
                }

                if (!string.IsNullOrEmpty(sOPFilterVM.SelectedPriority))
                {
                    predicate = predicate.And(c => c.Priority == sOPFilterVM.SelectedPriority);
                }

                if (!string.IsNullOrEmpty(sOPFilterVM.SelectedCountryCode))
                {
                    // Only the first two characters of the selected country code are compared, so
                    // a selection of GBR matches orders with CountryCode GB.
                    predicate = predicate.And(c => c.CountryCode == sOPFilterVM.SelectedCountryCode.Substring(0, 2));
                }
            }

            // The combined predicate is compiled once per call and applied to the whole list.
            ListItems.Filter(predicate.Compile());
        }

        public override string LoadingMessage => "Loading Sales Orders";

        /// <summary>
        /// Fetches the orders for the user's warehouse and CurrentToteNumber. On any exception the
        /// error is handled and null is returned.
        /// </summary>
        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {
            try
            {
                var ds = DataService;
                var userLogin = await AppContext.Instance.GetCurrentUserLogin();

                var result = await ds.GetSalesOrdersToDespatchByTote(userLogin.WarehouseID, CurrentToteNumber);
                // Orders are sorted by EarliestDate, then orders with a non-empty Priority come
                // before those with an empty string (false sorts before true), then by Priority.
                // For three orders on one date with priorities 2, empty and 1, the result is 1, 2,
                // empty. A null Priority is not equal to string.Empty, so it stays in the first
                // group.
                IEnumerable<SOPOrderReturn> returnResult = result.OrderBy(c => c.EarliestDate).ThenBy(c => c.Priority == string.Empty).ThenBy(c => c.Priority);
                return returnResult;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Person and stock item scans are rejected with an alert. All five location types
                // are treated as a tote. Any other barcode type is tried as a sales order document
                // number.
                switch (barcode.Type)
                {
                    case BarcodeType.PersonBarcode:
                    case BarcodeType.StockItem:
                        this.RequestAlert("Invalid Selection", "Please scan a SOP Document Number or Tote number.", "OK", Classses.WMSoundPlayer.Sounds.Error);
                        break;
                    case BarcodeType.PhysicalLocation:
                    case BarcodeType.VirtualLocation:
                    case BarcodeType.PickfaceLocation:
                    case BarcodeType.RackLocation:
                    case BarcodeType.Location:
                        // The tote is taken from DisplayName rather than Value.
                        CurrentToteNumber = barcode.DisplayName;
                        await LoadData();
                        break;
                    default:
                        await SelectSOPByDocNo(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Resolves a scanned value in three steps. It first looks for an exact DocumentNo match in
        /// the loaded list. If the setting allows, it then asks the server for an order not linked
        /// to the tote. Otherwise it treats the value as a tote number and reloads. A scan of T100
        /// that matches no order therefore becomes the new tote.
        /// </summary>
        private async Task SelectSOPByDocNo(string value)
        {
            var sopItem = this.ListItems.FirstOrDefault(c => c.DocumentNo == value);

            if (sopItem != null)
            {
                this.ItemSelectedCommand.Execute(sopItem);
                return;
            }

            if (AllowPickingUnallocatedSalesOrders)
            {
                var ds = DataService;
                var docNo = value;
                var userLogin = await AppContext.Instance.GetCurrentUserLogin();
                var sopOrderNotLinkedToTote = await ds.CheckSalesOrderExists(docNo, userLogin.WarehouseID);

                if (sopOrderNotLinkedToTote != null)
                {
                    await PushAsync(new DespatchSOP(sopOrderNotLinkedToTote));
                    return;
                }
            }
            CurrentToteNumber = value;
            await LoadData();

        }

        /// <summary>
        /// Each get builds a new Command. The case-insensitive comparison of BeingPickedBy with the
        /// current username decides whether another user holds the order.
        /// </summary>
        public override System.Windows.Input.ICommand ItemSelectedCommand => new Command<SOPOrderReturn>(async item =>
        {
            // The warning about several totes is only informational, and selection continues
            // afterwards.
            if (item.BoxNumbers.Count() > 1)
            {
                this.RequestAlert("Pack Sales Order", "Please note that there is more than one tote for sales order " + item.DocumentNo, "OK", Classses.WMSoundPlayer.Sounds.Attention);

            }

            if (string.IsNullOrEmpty(item.BeingPickedBy))
            {
                //Continue
                await PushAsync(new DespatchSOP(item));
            }
            else
            {
                // Comparison uses ToLower on both sides, so usernames differing only in case count
                // as the same user.
                if (item.BeingPickedBy.ToLower() != AppContext.Instance.CurrentUserLogin.Username.ToLower())
                {
                    if (this.RestrictMultipleUsersSelectingSO)
                    {
                        this.RequestAlert("Pick In Progress", item.BeingPickedBy + " is already picking order " + item.DocumentNo, "OK", Classses.WMSoundPlayer.Sounds.Attention);
                    }
                    else
                    {
                        //Continue as the app setting does not restrict picking
                        await PushAsync(new DespatchSOP(item));
                    }
                }
                else
                {
                    //Request to Pick same SO again
                    await PushAsync(new DespatchSOP(item));
                }
            }
        });

        /// <summary>
        /// Because the method is async void, callers cannot await it, so every error is caught and
        /// handled here. For each build-kit request it fetches the stock item, picks the matching
        /// Kit_Scan_Out label definitions, and shows a confirmation page. It waits for that page to
        /// finish before handling the next request.
        /// </summary>
        public async void SOPPrintKitLabels(IWABDataService ds, DespatchResult result)
        {
            try
            {
                var buildKitRequests = result.BuildKitRequests;
                // When BuildKitRequests is null, nothing is printed and no page is shown.
                if (result.BuildKitRequests != null)
                {
                    foreach (var thisBuildKitRequest in buildKitRequests)
                    {
                        var sItem = await ds.GetStockItem(thisBuildKitRequest.StockItemID);
                        var stockItem = sItem;
                        // Label definitions are reloaded from the local repository on each request
                        // by blocking on .Result.
                        var allLabels = LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.Kit_Scan_Out).Result;
                        var labelTarget = LabelTools.GetLabelTarget(stockItem);

                        // Zero in ProductGroupID or StockItemID means the label applies to any
                        // group or item; sorting by StockItemID, then ProductGroupID, descending
                        // puts the more specific definitions first.
                        List<LabelDefinition> LabelDefinitions = allLabels.Where(c =>
                        (c.ProductGroupID == 0 || c.ProductGroupID == stockItem?.ProductGroupID)
                        && (c.StockItemID == 0 || c.StockItemID == stockItem?.StockItemID)
                        && c.Target == labelTarget
                        )
                            .OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();

                        // If no definition matches the item, that kit request is skipped without
                        // any prompt.
                        if (LabelDefinitions.Any())
                        {
                            // The completion source is completed either by the confirm callback or
                            // by the page disappearing. TrySetResult ignores whichever signal
                            // arrives second.
                            var tcs = new TaskCompletionSource<bool>();

                            var printerSettings = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");

                            // Traceable items print a quantity of 1; otherwise QuantitySelected is
                            // cast to int, so 3.7 becomes 3. OverrideLabel is the first, most
                            // specific definition. PrinterName is null when no default printer
                            // setting exists, and each request gets a new SessionGuid.
                            PrintLabelRequest printRequest = new PrintLabelRequest()
                            {
                                Description = stockItem?.ItemCode,
                                Detail = stockItem?.ItemName,

                                IsTraceable = stockItem?.IsTraceable ?? false,
                                TraceableType = stockItem?.TraceableType ?? TraceableType.FullPallet,

                                Serials = thisBuildKitRequest.TraceableItems?.Select(d => new PrintLabelRequest.LabelTraceInfo
                                {
                                    IdentificationNo = d.IdentificationNo,
                                    Quantity = d.QuantitySelected,
                                    TraceableType = d.TraceableTypeEnum,
                                    UseByDate = d.UseByDate,
                                    SellByDate = d.SellByDate,
                                    TraceItemBatchAttributes = d.TraceItemBatchAttributes,
                                })
                                .ToList(),
                                ForeignID = thisBuildKitRequest.KitID,
                                Quantity = stockItem?.IsTraceable ?? false ? 1 : (int)thisBuildKitRequest.QuantitySelected,
                                QuantityMultiple = 1,
                                StockItemCode = stockItem?.ItemCode ?? "",
                                WarehouseID = AppContext.Instance.CurrentUserLogin.WarehouseID,
                                Source = PrintLabelRequest.SourceType.StockItem,
                                Labels = LabelDefinitions,
                                IsLabelRequiredPerBatch = stockItem?.IsLabelRequiredPerBatch ?? false,
                                OverrideLabel = LabelDefinitions.First(),
                                SessionGuid = Guid.NewGuid().ToString(),
                                PrinterName = printerSettings?.Value
                            };

                            ConfirmLabelPrinting confirmLabelPrinting = new ConfirmLabelPrinting(printRequest, () =>
                            {
                                tcs.TrySetResult(true);
                            });

                            confirmLabelPrinting.Disappearing += (s, e) =>
                            {
                                tcs.TrySetResult(true);
                            };

                            await PushAsync(confirmLabelPrinting);

                            // Awaiting here keeps the confirmation pages from stacking, so kit
                            // requests are shown one at a time in order.
                            await tcs.Task;
                        }
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }
    }
}
