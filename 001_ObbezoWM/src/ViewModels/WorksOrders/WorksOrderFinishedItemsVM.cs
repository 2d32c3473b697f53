/*
 * Lists a works order's finished items and drives booking them in. Selecting an item, by tap or by
 * scanning a stock item barcode, first checks the booking permission and the issue rule. It then
 * fetches the item's full details from the data service, fills the shared Request builder and
 * pushes an AddStock page with BookAction as its callback. BookAction checks the quantity against
 * the expected amount, posts the booking and, if label definitions match, shows a label printing
 * page and waits for it to close. It then sends a refresh message, shows a toast and pops two
 * pages. The Request builder persists while the same item is reselected, and is replaced after a
 * successful booking or when a different item is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Xamarin.Forms;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.Objects.WorksOrders.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.Views.Stock;
using Obbezo.WM.ViewModels.Base;

using Xamarin.Essentials;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class WorksOrderFinishedItemsVM : WHListVM<WorksOrderFinishedItem>
    {
        /// <summary>
        /// Reused across selections of the same finished item, so traceable items and values
        /// entered earlier survive reopening that item; the command and BookAction replace it with
        /// a new builder.
        /// </summary>
        public PostWOFinishedItemRequestBuilder Request { get; set; } = new PostWOFinishedItemRequestBuilder();
        /// <summary>
        /// Read inside the ItemSelectedCommand getter, so the setter re-notifies that command to
        /// make bound views fetch it again under the new permission.
        /// </summary>
        private bool AccessWOPBooking
        {
            get => _AccessWOPBooking;
            set
            {
                if (_AccessWOPBooking == value)
                    return;

                _AccessWOPBooking = value;
                OnPropertyChanged("ItemSelectedCommand");
                OnPropertyChanged("AccessWOPBooking");
            }
        }
        private bool _AccessWOPBooking = false;

        public ActionWorksOrderVM ActionWorksOrderVM
        {
            get => _ActionWorksOrderVM;
            set
            {
                if (Equals(_ActionWorksOrderVM, value))
                    return;

                _ActionWorksOrderVM = value;
                // The ItemSelectedCommand getter reads this view model's Allocated and Picked
                // lists, so a new instance must re-raise that command as well.
                OnPropertyChanged("ItemSelectedCommand");
                OnPropertyChanged("ActionWorksOrderVM");
            }
        }
        private ActionWorksOrderVM _ActionWorksOrderVM;

        public WorksOrderFinishedItem FinishedItem
        {
            get => _FinishedItem;
            set
            {
                if (Equals(_FinishedItem, value))
                    return;

                _FinishedItem = value;
                OnPropertyChanged();
            }
        }
        private WorksOrderFinishedItem _FinishedItem;

        public WorksOrderFinishedItemsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler,
            ActionWorksOrderVM actionWorksOrderVM)
            : base(ds, repo, errorHandler)
        {
            ActionWorksOrderVM = actionWorksOrderVM;
            // Defaults to true, so booking is permitted unless the preference has been stored as
            // false.
            AccessWOPBooking = Preferences.Get("AccessWOPBooking", true);
        }

        /// <summary>
        /// Callback handed to the AddStock page; returns null when the booking is abandoned or an
        /// exception is handled, and a new AddStockActionResult on success.
        /// </summary>
        public async Task<AddStockActionResult> BookAction(PostAddStockRequestBuilder Request)
        {
            try
            {
                // The chosen bin is recorded on the finished item before the quantity checks, so
                // it stays set even if the booking is abandoned below.
                FinishedItem.BinItemID = Request.BinItem.BinItemID;

                // Example: expected 10 and selected 12 asks for confirmation on a continuous order
                // and stops with an alert otherwise; selecting exactly 10 passes with no prompt.
                if (Request.QuantitySelected > Request.ExpectedQuantity)
                {
                    if (ActionWorksOrderVM.WorksOrder.IsContinuous)
                    {
                        var cont = await BookInHigherQuantity();
                        if (!cont)
                            return null;
                    }
                    else
                    {
                        RequestAlert("Book In", "The quantity selected is greater than the quantity expected on the works order." + Environment.NewLine + Environment.NewLine + "You can not proceed as the works order is not 'continuous'.", "OK", WMSoundPlayer.Sounds.Attention);
                        return null;
                    }
                }

                await LoadAction(async () =>
                {
                    // Casts the incoming builder to the works order builder type so it can build
                    // the request bound to this finished item's ID.
                    var wofRequest = (Request as PostWOFinishedItemRequestBuilder).CreateRequest(FinishedItem.WorksOrderFinishedItemID);
                    var res = await DataService.PostBookWorksOrderFinishedItems(wofRequest);
                    // Awaited inside the lambda, so the lambda only completes after any label
                    // printing page has been closed.
                    await PrintWOLabel(wofRequest, res);
                }, "Booking Works Order Items");

                // The sender is a plain object, so a subscriber must register with sender type
                // object to receive this message.
                MessagingCenter.Send(new object(), "WorksOrderFinishedItems");

                MessagingService.Current.SendMessage<ToastRequest>(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", "Works Order Items Booked Successfully", 3));

                await PopAsync();
                await PopAsync();

                // Reset only on success; a cancelled or failed booking keeps the entered values
                // for a retry.
                this.Request = new PostWOFinishedItemRequestBuilder();

                return new AddStockActionResult();
            }
            catch (Exception exc) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc); return null; }
        }

        /// <summary>
        /// Shows a label printing page only when at least one label definition matches the stock
        /// item; otherwise it returns without waiting.
        /// </summary>
        private async Task PrintWOLabel(PostWOFinishedItemRequest postWOFinishedItemRequest, WOBookInResult wOBookInResult)
        {

            // Blocks synchronously on the repository query through Result.
            var placedLabels = LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.WOFinishedItemBookIn).Result;
            var labelTarget = LabelTools.GetLabelTarget(FinishedItem.StockItem);
            // Definitions with ID 0 act as wildcards for product group or stock item; ordering by
            // StockItemID, then ProductGroupID, puts the most specific match first, and that one
            // becomes OverrideLabel.
            var LabelDefinitions = placedLabels.Where(c => (c.ProductGroupID == 0 || c.ProductGroupID == FinishedItem.StockItem?.ProductGroupID) &&
                                                            (c.StockItemID == 0 || c.StockItemID == FinishedItem.StockItem?.StockItemID) &&
                                                            (c.Target == labelTarget || c.Target == LabelTarget.StockItem || c.Target == LabelTarget.Auto))
                                                .OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();
            if (LabelDefinitions.Any())
            {
                // Completed either by the page's onComplete callback or by the page disappearing;
                // TrySetResult ignores the second call, so whichever happens first releases the
                // wait.
                var tcs = new TaskCompletionSource<bool>();
                // When no default printer setting exists, PrinterName is left null.
                var labelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");

                // Traceable items print with quantity 1 and carry per-serial details in Serials;
                // otherwise the selected quantity is cast to int, so 4.7 becomes 4.
                var confirmLabelPrinting = new ConfirmLabelPrinting(new PrintLabelRequest
                {
                    Description = FinishedItem.StockItem?.ItemCode,
                    Detail = FinishedItem.StockItem?.ItemName,
                    IsTraceable = FinishedItem.StockItem?.IsTraceable ?? false,
                    TraceableType = FinishedItem.StockItem?.TraceableType ?? TraceableType.NoTraceableType,
                    Serials = postWOFinishedItemRequest.TraceableItems.Select(d => new PrintLabelRequest.LabelTraceInfo
                    {
                        IdentificationNo = d.IdentificationNo,
                        Quantity = d.QuantitySelected,
                        TraceableType = d.TraceableTypeEnum,
                        UseByDate = d.UseByDate,
                        SellByDate = d.SellByDate,
                        TraceItemBatchAttributes = d.TraceItemBatchAttributes
                    }).ToList(),
                    ForeignID = wOBookInResult.SiWorksOrderFinishedItemTranID,
                    Quantity = FinishedItem.StockItem?.IsTraceable ?? false ? 1 : (int)postWOFinishedItemRequest.QuantitySelected,
                    QuantityMultiple = 1,
                    StockItemCode = FinishedItem.StockItem?.ItemCode ?? "",
                    WarehouseID = AppContext.Instance.CurrentUserLogin.WarehouseID,
                    Source = PrintLabelRequest.SourceType.WorksOrderFinishedItemLabel,
                    Labels = LabelDefinitions,
                    IsLabelRequiredPerBatch = FinishedItem.StockItem?.IsLabelRequiredPerBatch ?? false,
                    OverrideLabel = LabelDefinitions.First(),
                    SessionGuid = wOBookInResult.SessionGuid,
                    PrinterName = labelPrinter?.Value
                }, onComplete: () => tcs.TrySetResult(true));

                confirmLabelPrinting.Disappearing += (s, e) => tcs.TrySetResult(true);

                await PushAsync(confirmLabelPrinting);

                await tcs.Task;
            }
        }

        public override string LoadingMessage => "Loading Works Order Finished Items";

        /// <summary>
        /// Accepts only stock item barcodes; the first list row whose stock item ID matches the
        /// barcode's ForeignID goes through the same command as a tap.
        /// </summary>
        public async Task HandleScan(Barcode Barcode)
        {
            if (Barcode.Type == BarcodeType.StockItem)
            {
                var items = ListItems.Where(c => c.StockItem?.StockItemID == Barcode.ForeignID);

                if (items == null || items.Count() == 0)
                {
                    RequestAlert("Book In", $"Stock item with barcode {Barcode.Value} is not on the list of items to book in.", "OK", WMSoundPlayer.Sounds.Error);
                }
                else
                {
                    ItemSelectedCommand.Execute(items.First());
                }
            }
            else
            {
                RequestAlert("Book In", "Please scan a serial or item barcode.", "OK",WMSoundPlayer.Sounds.Error);
            }
        }

        /// <summary>
        /// Evaluated on every read: alerts are raised and null is returned when booking is not
        /// allowed, otherwise a new command is created each time.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                if (!AccessWOPBooking)
                {
                    RequestAlert("Book", "You do not have permission to book in a finished item.", "OK",WMSoundPlayer.Sounds.None);
                    return null;
                }
                bool AllowBookingBeforeIssue;
                // Read synchronously through Result; a missing or unparsable value leaves
                // TryParse's output false, so booking before issue is blocked by default.
                var BookingBeforeIssueSetting = LocalRepo.SingleOrDefault<Setting>(s => s.Key == "MfgIsAllowBookinBeforeIssue").Result?.Value;
                bool.TryParse(BookingBeforeIssueSetting, out AllowBookingBeforeIssue);

                if (!AllowBookingBeforeIssue)
                {

                    // Any remaining allocated or picked component line means the components have
                    // not all been issued.
                    if (ActionWorksOrderVM.Allocated.ListItems.Count != 0 || ActionWorksOrderVM.Picked.ListItems.Count != 0)
                    {
                        RequestAlert("Book", "Unable to book as not all items have been issued.", "OK", WMSoundPlayer.Sounds.Attention);
                        return null;
                    }
                }

                return new Command<WorksOrderFinishedItem>(async (item) =>
                {
                    try
                    {

                        // Choosing a different item discards the previous builder, while
                        // reselecting the same item keeps its entries.
                        if (!Equals(FinishedItem, item))
                            Request = new PostWOFinishedItemRequestBuilder();
                        FinishedItem = item;
                        // Full details such as component traceable items and the reduce or remove
                        // flags come from the data service, not from the list row.
                        WorksOrderFinishedItem oWorksOrderFinishedItem = await DataService.GetWorksOrderFinishedStockItem(item.SiWorksOrderID, item.StockItemID);

                        // Each prompt appears only when its preference is on and the server flags
                        // the case; answering No ends the selection before any page is pushed.
                        if (Preferences.Get("ReduceLineQuantitiesWhenBooking", false) && oWorksOrderFinishedItem.PotentiallyNeedToReduceLines)
                        {
                            if (!await RequestYesNo("Lines to Reduce", "Some component lines will be reduced to match the issued quantity. " + Environment.NewLine + Environment.NewLine + "Do you want to continue?")) return;
                        }

                        if (Preferences.Get("RemoveUnneededLinesWhenBooking", false) && oWorksOrderFinishedItem.PotentiallyNeedToRemoveLines)
                        {
                            if (!await RequestYesNo("Lines to Remove", "Some component lines will be removed as they have not been issued. " + Environment.NewLine + Environment.NewLine + "Do you want to continue?")) return;
                        }

                        // Batch attribute definitions for the item's product group are attached so
                        // the AddStock page has them.
                        var productGroupBatchAttributes = await LocalRepo.QueryList<ProductGroupBatchAttribute>(c => c.ProductGroupID == oWorksOrderFinishedItem.StockItem.ProductGroupID, false);
                        oWorksOrderFinishedItem.StockItem.ProductGroupBatchAttributes = productGroupBatchAttributes;
                        
                        Request.StockItem = oWorksOrderFinishedItem.StockItem;
                        // The expected quantity comes from the list row's QuantityToBook, which
                        // BookAction later compares with the selected quantity.
                        Request.StockUnitExpectedQuantity = item.QuantityToBook;

                        if (oWorksOrderFinishedItem.IsSetUseByDateOnBookingIn)
                        {
                            Request.DefaultUseByDate = oWorksOrderFinishedItem.DefaultUseByDate;
                        }
                        // Prefilling happens only while the builder has no traceable items, so
                        // entries kept from an earlier visit are not overwritten.
                        if (Request.StockItem.IsTraceable && Request.TraceableItems.Count == 0)
                        {
                            // When the setting is "true" in any letter case and the item is batch
                            // traced, the batch number is generated automatically instead of being
                            // recorded on receipt.
                            if ((await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultBatchNoToWONo"))?.Value?.ToString().ToLower() == "true" && Request.StockItem.TraceableType == TraceableType.Batch)
                            {
                                Request.StockItem.AutoGenerateNo = true;
                                Request.StockItem.RecordNosOnGoodsReceived = false;
                            }
                            else if (oWorksOrderFinishedItem.ComponentTraceableItems != null)
                            {
                                // Each assignment replaces the previous list, so the last
                                // component's traceable items are the ones kept.
                                foreach (var ti in oWorksOrderFinishedItem.ComponentTraceableItems)
                                {
                                    Request.TraceableItems = ti.TraceableItems;
                                }
                            }

                            if (Request.TraceableItems.Count > 0)
                            {
                                Request.SelectFromCurrentItemsList = true;

                                // With use-by dates set on booking, every prefilled traceable item
                                // is given the default use-by date.
                                if (oWorksOrderFinishedItem.IsSetUseByDateOnBookingIn)
                                {
                                    foreach (var ti in Request.TraceableItems)
                                    {
                                        ti.UseByDate = Request.DefaultUseByDate;
                                    }
                                }
                            }
                        }
                        Request.IsIgnoreDefaultBinToUnspecified = true;

                        await PushAsync(new AddStock(AddStockMode.BookInFromWOPPurWOEntry, BookAction, Request));
                    }
                    catch (Exception exc)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc);
                    }
                });
            }
        }
        /// <summary>
        /// Loads nothing of its own; the task yields a null sequence.
        /// </summary>
        protected override Task<IEnumerable<WorksOrderFinishedItem>> LoadDataInternal()
        {
            return Task.FromResult<IEnumerable<WorksOrderFinishedItem>>(null);
        }

        /// <summary>
        /// Turns the callback-based question message into an awaitable result: true when the user
        /// picks Yes, false otherwise.
        /// </summary>
        private async Task<bool> BookInHigherQuantity()
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            MessagingService.Current.SendMessage<MessagingServiceQuestion>(MessageKeys.DisplayQuestion, new MessagingServiceQuestion
            {
                Title = "Book In",
                Question = "Quantity selected is greater than the quantity expected on the works order." + Environment.NewLine + Environment.NewLine + "Do you wish to continue?",
                Positive = "Yes",
                Negative = "No",
                OnCompleted = (result) =>
                {
                    if (result)
                        taskCompletionSource.TrySetResult(true);
                    else
                        taskCompletionSource.TrySetResult(false);
                }
            });

            await taskCompletionSource.Task;

            // The task has already completed by this point, so Result returns the answer without
            // blocking.
            return taskCompletionSource.Task.Result;
        }
    }
}
