/*
 * Confirms the despatch of a picked sales order. It prepares the pick list and reads settings,
 * prints outstanding labels, asks for a courier, collects identification numbers for traceable
 * kits, and posts the despatch lines to the data service. LoadDataInternal subscribes to each
 * item's property changes so the label commands re-evaluate when quantities change. OnConfirm
 * stores SelectedCourier and AdditionalInfoForDespatch and builds the kit requests before handing
 * off to ValidateDespatchOrder. InternalOnConfirm reads those same fields when it despatches, then
 * reloads, moves a van packer to the next order, or closes the page and broadcasts the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Acr.UserDialogs;
using FormsToolkit;
using SQLite;

using Autofac;

using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Stock;
using System.Threading.Tasks;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Stock;
using System.ComponentModel;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using Obbezo.WM.Classses;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Objects.SOP.Requests;

using static Obbezo.WM.Classses.WMSoundPlayer;
using System.Data.Common;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Courier;

namespace Obbezo.WM.ViewModels.SOP
{
    public partial class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        #region Commands

        #region LabelCommands

        private async Task OnPrintLabels()
        {
            try
            {
                // An item qualifies when it is flagged for labels, has at least one label, and has
                // fewer labels printed than picked; e.g. QuantitySelected 5 with
                // PrintedLabelQuantity 2 qualifies.
                var labelsRequired = ListItems.Where(c => c.PrintLabels && c.Labels.Count > 0 && c.PrintedLabelQuantity < c.QuantitySelected);

                // The query is deferred, so Count() enumerates it here and the Select below
                // enumerates it again.
                if (labelsRequired.Count() == 0)
                {
                    RequestAlert(PRINT_LABELS, ("No items require labels."), ("OK"), Sounds.Attention);
                    return;
                }


                // If the setting is missing, PrinterName is left null in every request.
                Setting DefaultUserLabelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == ("DefaultUserLabelPrinter"));

                // With SingleLabel, Quantity is one label per distinct identification number (IDs
                // A, A, B give 2). Otherwise it is the floored outstanding quantity: 5 - 2 gives
                // 3, and 4.5 - 2 floors to 2. OverrideLabel can use First() because the filter
                // required Labels.Count > 0.
                var printRequests = labelsRequired.Select(c => new Models.Objects.Stock.Requests.PrintLabelRequest()
                {
                    Description = c.Code,
                    Detail = c.Description,
                    IsTraceable = c.IsTraceable,
                    TraceableType = c.StockItem?.TraceableType ?? default(Models.Stock.TraceableType),
                    ForeignID = c.ForeignID,
                    Quantity = c.SingleLabel ? (c.TraceableItems.GroupBy(g => g.IdentificationNo).Count()) : (int)Math.Floor(c.QuantitySelected - c.PrintedLabelQuantity),
                    QuantityMultiple = (int)Math.Floor(c.QuantitySelected - c.PrintedLabelQuantity),
                    StockItemCode = c.StockItem?.ItemCode ?? "",
                    CustomerID = this.DespatchSOPVM.SOPOrderReturn.CustomerID,
                    WarehouseID = Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                    Labels = c.Labels,
                    Serials = c.TraceableItems?.Select(d => new Models.Objects.Stock.Requests.PrintLabelRequest.LabelTraceInfo()
                    {
                        IdentificationNo = d.IdentificationNo,
                        Quantity = d.QuantitySelected,
                        TraceableType = d.TraceableTypeEnum
                    }).ToList(),
                    IsLabelRequiredPerBatch = c.StockItem?.IsLabelRequiredPerBatch ?? false,
                    OverrideLabel = c.Labels.First(),
                    Source = PrintLabelRequest.SourceType.POP,
                    PrinterName = DefaultUserLabelPrinter?.Value
                }).ToList();

                // The callback marks every list item, not only those sent for printing, as printed
                // up to the ceiling of its picked quantity (4.5 becomes 5). This takes them out of
                // the filter above on the next print.
                await PushAsync(new ConfirmLabelPrinting(printRequests, () => { foreach (PickListItem item in ListItems) item.PrintedLabelQuantity = (int)Math.Ceiling(item.QuantitySelected); }));
            }
            catch (Exception ex)
            {
                // Errors are reported through ErrorHandler and not rethrown, so the command
                // completes normally.
                ErrorHandler.HandleError(ex);
            }
        }

        #endregion

        #endregion

        #region Methods

        protected override async Task<IEnumerable<PickListItem>> LoadDataInternal()
        {
            // This task is not awaited, so ExpectedSerials is set whenever the fetch finishes,
            // possibly after this method has returned the list.
            if (!DespatchSOPVM.IsWavePick)
            { 
                DataService.GetSerialsForSOPDespatchConfirmation(DespatchSOPVM.SOPOrderReturn).ContinueWith(c => ExpectedSerials = c.Result);
            }
            else
            {
                // Set this if this is the version for sales order as wave picking...
                bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowDespatchSalesOrderWave"))?.Value, out bool allowDespatchSalesOrderWave);
                // TryParse leaves the flag false when the setting is absent or unparsable.
                AllowDespatchSalesOrderWave = allowDespatchSalesOrderWave;
            }

            foreach (PickListItem item in DespatchSOPVM.PickListItems)
            {
                // Don't need to prompt for serials here
                if (item.StockItem != null)
                {
                    item.StockItem.RecordNosOnGoodsReceived = true;
                }

                if (DespatchSOPVM.HasSOPLabels)
                {
                    // Unsubscribing first keeps repeated loads from attaching the handler twice to
                    // the same item.
                    item.PropertyChanged -= PickListItem_PropertyChanged;
                    item.PropertyChanged += PickListItem_PropertyChanged;
                }
                // The value is discarded, so this line only evaluates the property getter.
                _ = DespatchSOPVM.AllowConfirmationSkip;
                // Hidden items stay in the returned list and are only flagged.
                if (HideForeignIDs.Contains(item.ForeignID))
                { item.Hide = true; }
            }

            // Bin names are sorted, blanks are dropped and duplicates removed; e.g. B, A, "", A
            // gives A, B.
            BinLocations = DespatchSOPVM.PickListItems.OrderBy(o => o.BinName).Where(w => !String.IsNullOrEmpty(w.BinName)).Select(s => s.BinName).Distinct().ToList();

            // Like the settings around it, a missing or non-boolean value counts as false.
            bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableMoveToButtonOnSOPDespatch"))?.Value, out bool moveTo);
            EnableMoveToButtonOnSOPDespatch = moveTo;

            bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowPrintPackingList"))?.Value, out bool allowPrintPackingList);
            AllowPrintPackingList = allowPrintPackingList;

            // The list is ordered by item code, independently of the bin ordering above.
            return DespatchSOPVM.PickListItems.OrderBy(o => o.ItemCode);
        }

        private void PickListItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the three properties that decide label eligibility raise change notices for the
            // two print-availability properties.
            if (e.PropertyName == nameof(PickListItem.PrintedLabelQuantity) || e.PropertyName == nameof(PickListItem.QuantitySelected) || e.PropertyName == nameof(PickListItem.PrintLabels))
            {
                OnPropertyChanged(nameof(CanPrintLabels));
                OnPropertyChanged(nameof(CanPrintAllLabels));
            }
        }

        private async Task OnConfirm(bool despatchAllPicked)
        {
            try
            {
                // Couriers come from the local store. "No Courier" is added only to the names
                // offered for choice, not to Couriers.
                var Couriers = new List<Courier>();
                var courierList = await LocalRepo.QueryList<Courier>();
                Couriers = courierList.Select(s => s).ToList();
                var courierNames = Couriers.Select(s => s.Description).ToList();
                // A courier already on the order skips the selection prompt.
                SelectedCourier = DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc;

                /*
                 * First Check if the Calling instance is wishing to add a Courier to the SalesOrder
                 * 
                */
                if (Couriers.Count > 0)
                {
                    courierNames.Add("No Courier");
                    // The completion source turns the callback-based prompt and modal page into
                    // one awaitable result; false ends the confirmation.
                    var _t = new TaskCompletionSource<bool>();
                    if (string.IsNullOrEmpty(SelectedCourier))
                    {
                        // Any choice other than cancel is stored, including "No Courier".
                        // Cancelling stores the first courier's description but still ends the
                        // confirmation.
                        MessagingService.Current.SendMessage<MessagingServiceChoice>("DisplayBlockingQuestion", new MessagingServiceChoice
                        {
                            Title = "Select Courier",
                            Cancel = CANCEL,
                            Items = courierNames.ToArray(),
                            OnCompleted = item =>
                            {
                                if(item != CANCEL)
                                {
                                    SelectedCourier = item;
                                    _t.TrySetResult(true);

                                }
                                else
                                {
                                    SelectedCourier = Couriers.First().Description;
                                    _t.TrySetResult(false);
                                }
                            }
                        });
                    }
                    else
                    {
                        // For a courier known locally, a modal options page collects additional
                        // despatch information. The flow continues only if its callback ran before
                        // the page disappeared; otherwise the await below stays pending.
                        if (Couriers.Any(a => a.Description == SelectedCourier))
                        {
                            bool Proceed = false;
                            var renleLinCourierOptions = new RenlelinCourierOptions(additionalInfo =>
                            {
                                AdditionalInfoForDespatch = additionalInfo;
                                Proceed = true;
                            });
                            renleLinCourierOptions.Disappearing += (sender, e) =>
                            {
                                if (Proceed == true)
                                    _t.TrySetResult(true);
                            };
                            await PushModalAsync(renleLinCourierOptions);
                        }
                        else
                        {
                            // A courier name not in the local list continues with no extra
                            // options.
                            _t.TrySetResult(true);
                        }
                    }

                    if ((await _t.Task) == false)
                    {
                        return;
                    }

                }

                //Get list of kits to update
                var traceKits = from a in DespatchLines
                                where a.KitID > 0 && a.KitTraceableType != 0
                                group a by new { a.KitID, a.KitStockItemID, a.KitTraceableType, a.KitFinishedItemQuantity } into groupedByKit
                                select new TraceableKitRequest()
                                {
                                    ObbezoKitID = groupedByKit.Key.KitID,
                                    TraceableItems = new List<TraceableItem>(),
                                    StockItemID = groupedByKit.Key.KitStockItemID,
                                    TraceableType = groupedByKit.Key.KitTraceableType,
                                    Quantity = groupedByKit.Key.KitFinishedItemQuantity
                                };


                // Despatch lines with a kit ID above zero and a non-zero kit traceable type are
                // grouped into one request per kit; e.g. three lines sharing kit 7 and the same
                // item, type and quantity give one request. Materialising the list lets the loop
                // fill each TraceableItems list.
                List<TraceableKitRequest> TraceableKits = traceKits.ToList();
                for (int i = 0; i < TraceableKits.Count; i++)
                {
                    // A temporary receive item carries the kit's stock item and quantity so that
                    // EnsureSerials can prompt for its identification numbers.
                    var stockItem = await StockItemCoordinator.GetStockItem(TraceableKits[i].StockItemID, LoadAction);
                    ReceiveListItem oReceiveListItem = new ReceiveListItem(); //needed for ensureserials
                    oReceiveListItem.StockItem = stockItem;
                    oReceiveListItem.QuantitySelected = TraceableKits[i].Quantity;

                    await oReceiveListItem.EnsureSerials(SerialsRequiredArgs.Action.Receive, $"Please enter identification number for kit '{stockItem.ItemCode}'");
                    TraceableKits[i].TraceableItems.AddRange(oReceiveListItem.TraceableItems.ToList());
                    if (!(stockItem.AutoGenerateNo) && TraceableKits[i].TraceableItems.Count == 0)
                    {
                        RequestAlert("Kit", $"An identification number must be entered to book in the kit '{stockItem.ItemCode}'", ("OK"), Sounds.Attention);
                        return;
                    }
                }

                // Validation and despatch continue under the busy indicator with the courier list
                // and completed kit requests.
                await LoadAction(async () =>
                {
                    await ValidateDespatchOrder(despatchAllPicked, Couriers, TraceableKits);
                }, "Despatching Sales Order", null);

            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        #region BoxSelectionDespatchSupport

        /// <summary>
        /// Entry point from box selection. It unpacks the request and reports errors through the
        /// container-resolved handler, because InternalOnConfirm rethrows.
        /// </summary>
        public async Task BoxSelectionDespatchButtonFunc(BoxSelectionDespatchRequest BoxSelectionDespatchRequest)
        {
            try
            {
                await InternalOnConfirm(BoxSelectionDespatchRequest.IsDespatchAllPicked, BoxSelectionDespatchRequest.Boxes, BoxSelectionDespatchRequest.TraceableKits);
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }


        public async Task InternalOnConfirm(bool despatchAllPicked, List<ShippingContainer> Boxes, List<TraceableKitRequest> TraceableKits)
        {
            DespatchResult result = null;
            try
            {

                await LoadAction(async () =>
                {
                    // The box count is 0 when no boxes are given, and the despatch is stamped with
                    // the device's local time.
                    result = await DataService.DespatchSOPLines(DespatchLines, despatchAllPicked, DateTime.Now, Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID, Boxes, Boxes == null ? 0 : Boxes.Count(), SelectedCourier, TraceableKits, AdditionalInfoForDespatch);
                }, "Despatching Sales Order");

                // Set before the result is checked, so even a failed attempt counts as processed.
                DespatchSOPVM.SomethingProcessed = true;
                // Anything other than Success or SuccessWithWarning is a failure. A van packer
                // moves to the next order, or clears the lock and leaves when none remain;
                // otherwise the current order reloads. The failure path returns early, so
                // "SOPDespatched" is not sent.
                if (!(result.Result == SuccessResult.Success || result.Result == SuccessResult.SuccessWithWarning))
                {
                    RequestAlert("Error", result.Message, "OK", Sounds.Error);

                    if (DespatchSOPVM.IsVanPacker)
                    {
                        var nextSalesOrder = await DataService.GetVanPackerNextSalesOrder(DespatchSOPVM.SOPOrderReturn.ObbezoWABVanPickLineID);
                        DespatchSOPVM.SOPOrderReturn = nextSalesOrder;
                        if (DespatchSOPVM.SOPOrderReturn != null)
                        {
                            DespatchSOPVM.SOPInfoVM.SOPOrderReturnID = DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID;
                            await DespatchSOPVM.LoadData(true);
                        }
                        else
                        {
                            await DataService.ClearUserLock();
                            await PopAsync();
                            MessagingCenter.Send(new object(), "VanPicksListRefresh");
                        }
                    }
                    else
                    {
                        await DespatchSOPVM.LoadData(true);
                    }
                    return;
                }
                else
                {
                    // A warning still counts as a successful despatch, with its message shown
                    // first.
                    if (result.Result == SuccessResult.SuccessWithWarning)
                    {
                        RequestAlert("Warning", result.Message, "OK", Sounds.Warning);
                    }

                    MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "SOP " + DespatchSOPVM.SOPOrderReturn.DocumentNo + " Despatched", 3));

                    // When a van packer has another order, it loads in place and returns early, so
                    // the page stays open and the lock is not cleared.
                    if (DespatchSOPVM.IsVanPacker)
                    {
                        var nextSalesOrder = await DataService.GetVanPackerNextSalesOrder(DespatchSOPVM.SOPOrderReturn.ObbezoWABVanPickLineID);
                        DespatchSOPVM.SOPOrderReturn = nextSalesOrder;
                        if (DespatchSOPVM.SOPOrderReturn != null)
                        {
                            DespatchSOPVM.SOPInfoVM.SOPOrderReturnID = DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID;
                            await DespatchSOPVM.LoadData(true);
                            return;
                        }
                        else
                        {
                            MessagingCenter.Send(new object(), "VanPicksListRefresh");
                        }
                    }

                    // Reached by a non-van-packer, or by a van packer with no next order, before
                    // the page closes.
                    await DataService.ClearUserLock();
                }

                await PopAsync();

                // Sent only after a successful despatch that closed the page.
                MessagingCenter.Send(new object(), "SOPDespatched");

                // The despatch result itself is the message payload when kits were built or
                // disassembled.
                if (result.BuildKitRequests != null)
                {
                    MessagingCenter.Send<object>(result, "KitBuiltOrDisassembled");
                }
            }
            catch
            {
                // Rethrowing keeps the original stack and leaves error reporting to the caller.
                throw;
            }
        }

        #endregion

        private async Task OnPrintPackingList()
        {
            try
            {
                await LoadAction(async () =>
                {
                    // The packing list is printed for the current order and the user's warehouse
                    // under a busy indicator; errors go to ErrorHandler.
                    await DataService.PrintPackingList(DespatchSOPVM.SOPOrderReturn, Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID);
                }, "Printing Packing List");
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        #endregion

    }
}
