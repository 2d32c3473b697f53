/*
 * Shows the works orders for the current user's warehouse and starts either normal works order
 * actions or a backflush booking for the chosen order. LoadDataInternal fetches the list using the
 * Backflushing flag, and FilterList narrows it by search text and due date; a change to
 * SelectedDate re-filters through the view model's own PropertyChanged handler. A scan or a tap
 * goes through ItemSelectedCommand. In backflush mode that command builds a finished-item request
 * and opens an AddStock page with BackFlushAction as its callback. BackFlushAction books the
 * backflush, runs label printing, then sends the "WorksOrderFinishedItems" message, and
 * SubscribeToMessages reloads the list on that message.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class WorksOrderListVM : WHListWithSearchVM<WorksOrderBasic>, IScanHandler
    {
        #region Fields

        DateTime? _selectedDate;

        bool _backflushing;
        #endregion
        #region Properties

        IStockItemCoordinator StockCoordinator;

        /// <summary>
        /// Date used to filter the list by due date; null means no date filter. Setting a new value
        /// re-runs FilterList through WorksOrderListVM_PropertyChanged.
        /// </summary>
        public DateTime? SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                // Returning early on an equal value raises no notification, so the list is not
                // filtered again.
                if (_selectedDate == value)
                    return;
                _selectedDate = value;
                OnPropertyChanged(nameof(IsClearDateFilterVisible));
                // This notification is the one the constructor's handler listens for, so it is
                // what applies the new date filter.
                OnPropertyChanged(nameof(SelectedDate));
            }
        }

        /// <summary>
        /// Selects the backflush flow in ItemSelectedCommand and is sent to the server in
        /// LoadDataInternal. Changing it only raises a notification and does not reload the list,
        /// so a reload must follow for the list to match.
        /// </summary>
        public bool Backflushing
        {
            get { return _backflushing; }
            set
            {
                if (_backflushing == value)
                    return;
                _backflushing = value;
                OnPropertyChanged(nameof(Backflushing));
            }
        }

        /// <summary>
        /// True whenever a date filter is set, so the clear-date control shows only when there is
        /// something to clear.
        /// </summary>
        public bool IsClearDateFilterVisible
        {
            get
            {
                return SelectedDate.HasValue ? true : false;
            }
        }


        public override string LoadingMessage => "Loading Works Orders";


        #endregion


        #region Constructors

        /// <summary>
        /// Any exception here is reported through the container's error handler instead of failing
        /// construction.
        /// </summary>
        public WorksOrderListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator stockCoord) : base(ds, repo, errorHandler)
        {
            try
            {
                StockCoordinator = stockCoord;
                // The view model listens to its own notifications so that SelectedDate changes
                // reach FilterList.
                PropertyChanged += WorksOrderListVM_PropertyChanged;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        
		private void WorksOrderListVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
                // Only SelectedDate triggers filtering here; FilterText changes are not handled by
                // this handler.
                if (e.PropertyName == "SelectedDate")
                {
                    FilterList();
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
		}



        /// <summary>
        /// Registers a reload for the "WorksOrderFinishedItems" message, which BackFlushAction
        /// sends after a successful booking. The list then refreshes by calling LoadData(true).
        /// </summary>
        public async void SubscribeToMessages()
        {
            try
            {
                AddSubscription("WorksOrderFinishedItems", async (service) => {
                    await LoadData(true);
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion

        protected override async Task<IEnumerable<WorksOrderBasic>> LoadDataInternal()
        {
            try
            {
                // The current user login is awaited first to get its WarehouseID. The orders are
                // then requested for that warehouse, with the Backflushing flag deciding which set
                // the server returns.
                return await DataService.GetWorksOrdersAsync((await AppContext.Instance.GetCurrentUserLogin()).WarehouseID, Backflushing);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // On failure the error is reported and null is returned instead of a list.
                return null;
            }
        }


        /// <summary>
        /// Builds one predicate from the active filters and applies it to ListItems, or removes
        /// filtering when neither text nor date is set.
        /// </summary>
        protected override void FilterList()
        {
            try
            {
                //search filter and selected filters together in a chain of ExtendedExpressionFilter
                //you can have multiple of the same type for an OR filter, or different types (such as current list filter) for an AND filter
                if (!string.IsNullOrEmpty(FilterText) || SelectedDate != null)
                {
                    // Starting from an always-true predicate lets each active filter be joined
                    // with And, so an item must pass every one.
                    var filter = PredicateBuilder.True<WorksOrderBasic>();

                    if (!string.IsNullOrEmpty(FilterText))
                        filter = filter.And(c => c.SearchFunction(c, FilterText));

                    // The match is exact DateTime equality, time included. An order with no due
                    // date becomes DateTime.MinValue, so it matches no date a user would normally
                    // pick.
                    if (SelectedDate != null)
                        filter = filter.And(c => c.DueDate.GetValueOrDefault() == SelectedDate.Value);

                    // The expression is compiled to a delegate, and ListItems runs it against each
                    // item.
                    ListItems.Filter(filter.Compile());
                }
                else
                {
                    // With no text and no date, the full list is shown again.
                    ListItems.ClearFilter();
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }


        /// <summary>
        /// A new Command is created on each get. It clears the date and re-applies the filters.
        /// </summary>
        public ICommand ClearDateFilterCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        SelectedDate = null;
                        // If a date was set, the setter's notification has already filtered
                        // through the handler. This call also covers the case where the date was
                        // already null and no notification fired.
                        FilterList();
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }


        /// <summary>
        /// Selects a works order from a scanned barcode.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // SSCC and UCC/EAN-128 barcodes cannot be a works order number, so they are
                // refused with an error sound.
                if (barcode.Type == BarcodeType.SSCC || barcode.Type == BarcodeType.UCC_EAN128)
                {
                    RequestAlert("Invalid Selection", "Please scan a works order to select it.", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }


                // WONumber must equal the scanned value exactly. When no item in ListItems
                // matches, the scan is ignored without any message.
                var wo = ListItems.FirstOrDefault(c => c.WONumber == barcode.Value);

                if (wo != null)
                    ItemSelectedCommand.Execute(wo);

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Returns a new command on each get. The chosen item is expected to be a WorksOrderBasic.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    return new Command<object>(new Action<object>(async (object item) =>
                    {
                        try
                        {
                            if (Backflushing)
                            {
                                IEnumerable<WorksOrderFinishedItem> WoFinishedItems = null;
                                // The fetch runs inside LoadAction, so its outcome is carried out
                                // through this source. The result is true when the items arrived,
                                // and false when the error was already reported.
                                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                                await LoadAction(async () =>
                                {
                                    try
                                    {
                                        WoFinishedItems =
                                        await DataService.GetWorksOrderFinishedItemsForBackflush((item as WorksOrderBasic).WorksOrderID);
                                        tcs.TrySetResult(true);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorHandler.HandleError(ex);
                                        tcs.TrySetResult(false);

                                    }

                                }, "Getting Works Order");

                                // When the result is false, nothing is opened and the user stays
                                // on the list.
                                if (await tcs.Task)
                                {
                                    // Only the first finished item is used. If its StockItem is
                                    // missing, the thrown exception reaches the outer catch, which
                                    // reports it.
                                    if (WoFinishedItems.FirstOrDefault().StockItem == null)
                                    {
                                        throw new Exception("Finished goods stock item with ID '" + WoFinishedItems.FirstOrDefault().StockItemID.ToString() + "' not found.");
                                    }
                                    // The request carries the quantity to book, the works order ID
                                    // as ForeignID and the component lines that BackFlushAction
                                    // uses later.
                                    PostWOFinishedItemRequestBuilder Request = new PostWOFinishedItemRequestBuilder
                                    {
                                        StockItem = WoFinishedItems.FirstOrDefault().StockItem,
                                        StockUnitExpectedQuantity = WoFinishedItems.First().QuantityToBook,
                                        ForeignID = (item as WorksOrderBasic).WorksOrderID,
                                        ComponentTraceableItems = WoFinishedItems.First().ComponentTraceableItems
                                    };
                                    // Component lines with BackFlushLineType 2 are shown to the
                                    // user as sub assemblies, and the flow stops before any page
                                    // opens.
                                    if (Request.ComponentTraceableItems.Any(a => a.BackFlushLineType == 2))
                                    {
                                        RequestAlert("Sub Assemblies", "Some component lines are sub assemblies. This is not supported yet. Please modify the works order.", "OK", WMSoundPlayer.Sounds.Attention);
                                        return;
                                    }
                                    // The product group's batch attributes are read from the local
                                    // repository and attached to the stock item before it goes to
                                    // the AddStock page.
                                    var productGroupAttributes = await LocalRepo.QueryList<ProductGroupBatchAttribute>(c => c.ProductGroupID == Request.StockItem.ProductGroupID);
                                    Request.StockItem.ProductGroupBatchAttributes = productGroupAttributes;
                                    // Default traceable numbers are found only for traceable items
                                    // that have none yet.
                                    if (Request.StockItem.IsTraceable && Request.TraceableItems.Count == 0)
                                    {
                                        //get default batch number
                                        var defaultSetting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultBatchNoToWONo");
                                        if (defaultSetting?.Value?.ToString().ToLower() == "true" && Request.StockItem.TraceableType == TraceableType.Batch)
                                        {
                                            Request.StockItem.AutoGenerateNo = true;
                                            Request.StockItem.RecordNosOnGoodsReceived = false;
                                        }
                                        else
                                        {
                                            // Otherwise the finished stock item line is fetched
                                            // from the server so that its component traceable
                                            // items can be offered.
                                            var line = await DataService.GetWorksOrderFinishedStockItem(Request.ForeignID, Request.StockItem.StockItemID);
                                            if (line.ComponentTraceableItems != null)
                                            {
                                                foreach (var comp in line.ComponentTraceableItems)
                                                {
                                                    // Each pass replaces the list instead of adding to
                                                    // it. With components A then B, the request ends up
                                                    // holding B's traceable items.
                                                    Request.TraceableItems = comp.TraceableItems;
                                                }
                                            }
                                        }
                                        if (Request.TraceableItems.Count > 0)
                                        {
                                            // When numbers were found, the user is asked to pick
                                            // from them.
                                            Request.SelectFromCurrentItemsList = true;
                                        }
                                    }


                                    // The label-per-batch and label quantity settings come from
                                    // the same first finished item. BackFlush_PrintLabel uses them
                                    // later.
                                    Request.IsIgnoreDefaultBinToUnspecified = true;
                                    Request.IsLabelRequiredPerBatch = WoFinishedItems.First().IsLabelRequiredPerBatch;
                                    Request.LabelQuantityOnGoodsReceived = WoFinishedItems.First().LabelQuantityOnGoodsReceived;
                                    // AddStock collects the booking details and hands the
                                    // completed request to BackFlushAction.
                                    await PushAsync(new AddStock(AddStockMode.Standard, BackFlushAction, Request));
                                }
                            }
                            else
                            {
                                // Outside backflush mode, the order opens on the ActionWorksOrder
                                // page. The cast gives null if the item is not a WorksOrderBasic.
                                await PushAsync(new ActionWorksOrder(item as Models.WorksOrders.WorksOrderBasic));
                            }
                        }
                        catch (Exception ex)
                        {
                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Books the backflush for a request built in ItemSelectedCommand. It either asks first
        /// which component traceable items to consume or books straight away. Each path prints
        /// labels, shows a toast, pops a page and sends "WorksOrderFinishedItems".
        /// </summary>
        public async Task<AddStockActionResult> BackFlushAction(PostAddStockRequestBuilder Request)
        {
            try
            {
                // A request of any other type makes this cast throw, and the rethrow below passes
                // that to the caller.
                var request = (PostWOFinishedItemRequestBuilder)Request;

                // Every traceable item gets the bin chosen on the AddStock page before booking.
                foreach (TraceableItem stockItem in Request.TraceableItems)
                {
                    stockItem.CurrentBinItem = Request.BinItem;
                }

                AddStockResult addStockResult = null;
                // A null or empty component list takes the direct booking path.
                if (request.ComponentTraceableItems?.Any() ?? false)
                {
                    // TraceableComponentList receives the components and the selected quantity.
                    // Its callback gets the lines the user picked, and these are sent with the
                    // booking.
                    await PushAsync(new TraceableComponentList(request.ComponentTraceableItems, Request.QuantitySelected, async (List<BackFlushTraceableItem> lines) =>
                    {
                        await LoadAction(async () =>
                        {
                            try
                            {
                                AddStockResult response =
                            await DataService.BackflushWorksOrder(Request, lines);
                                addStockResult = response;
                                // Label printing waits until the print page closes, so the toast,
                                // pop and reload message come only after it.
                                await BackFlush_PrintLabel(Request, addStockResult);
                                MessagingService.Current.SendMessage("DisplayToast",
                                   new ToastRequest(ToastRequest.ToastType.Success, "Success", string.Format("Backflush Complete - {0} ({1})", Request.StockItem?.ItemCode, Request.QuantitySelected), 3));
                                await PopAsync();
                                // The message name matches the one SubscribeToMessages subscribes
                                // to, so the list reloads with the new state.
                                MessagingCenter.Send<object>(new object(), "WorksOrderFinishedItems");
                            }
                            catch (Exception ex)
                            {
                                ErrorHandler.HandleError(ex);
                            }
                        }, "Booking Works Order Items");
                        // The callback returns true once LoadAction finishes. A failed booking is
                        // reported through ErrorHandler, not through this value.
                        return true;
                    }));
                }
                else
                {
                    await LoadAction(async () =>
                    {
                        try
                        {
                            Models.Objects.Stock.Responses.AddStockResult response =
                            await DataService.BackflushWorksOrder(Request, null);
                            addStockResult = response;
                            await BackFlush_PrintLabel(Request, addStockResult);
                            MessagingService.Current.SendMessage("DisplayToast",
                                new ToastRequest(ToastRequest.ToastType.Success, "Success", string.Format("Backflush Complete - {0} ({1})", Request.StockItem?.ItemCode, Request.QuantitySelected), 3));
                            await PopAsync();
                            MessagingCenter.Send<object>(new object(), "WorksOrderFinishedItems");
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.HandleError(ex);
                        }
                    }, "Booking Works Order Items");
                }
                // addStockResult is only used inside the callbacks. The returned result has no
                // members set.
                return new AddStockActionResult
                {

                };
            }
            catch
            {
                // Any exception, including a failed cast, reaches the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Offers label printing for a completed backflush and returns only after the print page
        /// has finished or disappeared. If no label definition matches, it returns at once.
        /// </summary>
        private async Task BackFlush_PrintLabel(PostAddStockRequestBuilder postWOFinishedItemRequest, AddStockResult addStockResult)
        {
            // Reading .Result waits for the local query before the definitions are filtered.
            var labelDefinitions = LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.WorksOrderBackFlush).Result;
            // The target comes from the stock item and must equal each definition's Target.
            LabelTarget labelTarget = LabelTools.GetLabelTarget(postWOFinishedItemRequest.StockItem);
            // Candidates need a matching product group and stock item, or 0 on either as a
            // wildcard, and the same target as the item. They are sorted by StockItemID, then
            // ProductGroupID, descending, so specific definitions come before wildcards and
            // OverrideLabel takes the first. For example, group 5 with item 12 sorts ahead of
            // group 0 with item 12, which sorts ahead of group 5 with item 0, then 0 and 0.
            var LabelDefinitions = labelDefinitions.Where(c => (c.ProductGroupID == 0 || c.ProductGroupID == postWOFinishedItemRequest.StockItem?.ProductGroupID) && (c.StockItemID == 0 || c.StockItemID == postWOFinishedItemRequest.StockItem?.StockItemID) && (c.Target == labelTarget)).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();
            // With no candidate definitions, no print page is shown.
            if (LabelDefinitions.Any())
            {
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                // The user's default label printer is passed as the printer name, or null if the
                // setting is absent.
                var defaultprinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                // Quantity is 1 for traceable items, where Serials gives the detail per number.
                // Otherwise it is QuantitySelected cut to a whole number, so 4.7 becomes 4.
                // Serials come from the request's TraceableItems, which BackFlushAction has
                // already given the chosen bin.
                var printPage = new ConfirmLabelPrinting(new PrintLabelRequest
                {
                    Description = postWOFinishedItemRequest.StockItem?.ItemCode,
                    Detail = postWOFinishedItemRequest.StockItem?.ItemName,
                    IsTraceable = postWOFinishedItemRequest.StockItem?.IsTraceable ?? false,
                    TraceableType = postWOFinishedItemRequest.StockItem?.TraceableType ?? TraceableType.NonTraceable,
                    Serials = postWOFinishedItemRequest.TraceableItems.Select(d => new PrintLabelRequest.LabelTraceInfo()
                    {
                        IdentificationNo = d.IdentificationNo,
                        Quantity = d.QuantitySelected,
                        TraceableType = d.TraceableTypeEnum,
                        UseByDate = d.UseByDate,
                        SellByDate = d.SellByDate,
                        TraceItemBatchAttributes = d.TraceItemBatchAttributes
                    }).ToList(),
                    ForeignID = addStockResult.ForeignID,
                    Quantity = (postWOFinishedItemRequest.StockItem?.IsTraceable ?? false) ? 1 : (int)postWOFinishedItemRequest.QuantitySelected,
                    QuantityMultiple = 1,
                    StockItemCode = postWOFinishedItemRequest.StockItem?.ItemCode ?? "",
                    WarehouseID = AppContext.Instance.CurrentUserLogin.WarehouseID,
                    Source = PrintLabelRequest.SourceType.WorksOrder,
                    Labels = LabelDefinitions,
                    IsLabelRequiredPerBatch = postWOFinishedItemRequest.IsLabelRequiredPerBatch,
                    OverrideLabel = LabelDefinitions.First(),
                    SessionGuid = addStockResult.SessionGuid,
                    PrinterName = defaultprinter?.Value,
                    LabelQuantityOnGoodsReceived = postWOFinishedItemRequest.LabelQuantityOnGoodsReceived
                },
                    () =>
                    {
                        // Confirming on the print page completes the wait.
                        tcs.TrySetResult(true);
                    });
                // Closing the page any other way also completes the wait. TrySetResult ignores
                // whichever signal comes second.
                printPage.Disappearing += (s, e) => { tcs.TrySetResult(true); };
                await PushAsync(printPage);

                // The caller does not continue until the print page is done with.
                await tcs.Task;
            }
        }
    }
}
