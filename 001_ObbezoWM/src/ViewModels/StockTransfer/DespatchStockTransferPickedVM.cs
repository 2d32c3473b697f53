/*
 * Drives the picked or packed stage of a stock transfer despatch, working on pick list lines owned
 * by a parent DespatchStockTransferVM. The parent's ShowPackedList flag picks the stage: it sets
 * which bins FilterList shows, which serial set is loaded and which checks run. Scans raise
 * selected quantities or add serials to lines. Despatch runs from the actions menu through
 * OnConfirm, then ValidateDespatch (dialogs awaited through a TaskCompletionSource), then an
 * optional signature page, and ends in OnSubmitSignatureAction. That last step sends the lines to
 * the data service, clears the user lock, pops the page and broadcasts "StockTransferDespatched".
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Infrastructure;
using Obbezo.WM.Views.Stock;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class DespatchStockTransferPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        #region Consts
        /// <summary>
        /// Menu labels for ActionPickedItems. They also serve as dictionary keys, so the label the
        /// user picks maps straight back to its command.
        /// </summary>
        private const string DESPATCH_SELECTED = "Despatch Selected Items";
        private const string DESPATCH_ALL_PICKED = "Despatch All Picked Items";
        private const string DESPATCH_ALL_PACKED = "Despatch All Packed Items";
        private const string CANCEL = "Cancel";
        #endregion Consts

        #region Fields
        /// <summary>
        /// The parent view model supplies PickListItems, StockTransfer and ShowPackedList. Almost
        /// every computed member here reads it, so it must be set before any of them is used.
        /// </summary>
        private DespatchStockTransferVM despatchStockTransferVM;
        /// <summary>
        /// Set in OnConfirm and read later in OnSubmitSignatureAction. The signature page calls
        /// back with no arguments, so the all-lines choice has to survive here between the two
        /// calls.
        /// </summary>
        private bool IsDespatchAllPicked = false;
        #endregion Fields

        #region Properties
        public DespatchStockTransferVM DespatchStockTransferVM
        {
            get { return despatchStockTransferVM; }
            // Every derived flag and command reads the parent, so replacing it raises change
            // notifications for all of them. Assigning an instance that is already equal by Equals
            // does nothing.
            set
            {
                if (Equals(despatchStockTransferVM, value))
                    return;
                despatchStockTransferVM = value;
                OnPropertyChanged("AreAllItemsPicked");
                OnPropertyChanged("AreAllItemsPacked");
                OnPropertyChanged("AreAllPickedItemsConfirmed");
                OnPropertyChanged("ConfirmCommand");
                OnPropertyChanged("ActionPickedItems");
                OnPropertyChanged("AreAllPackedItemsConfirmed");
                OnPropertyChanged("LoadingMessage");
                OnPropertyChanged("DespatchStockTransferVM");
            }
        }

        /// <summary>
        /// Lines with a positive requested quantity, re-queried from ListItems on each access.
        /// Changes made to lines before a read are always reflected.
        /// </summary>
        private IEnumerable<PickListItem> DespatchLines => ListItems.Where(c => c.QuantityRequested > 0).ToList();
        private IEnumerable<PickListItem> InvalidLines => ListItems.Where(c => c.QuantityRequested != 0);

        /// <summary>
        /// True when no outstanding line sits outside a pick bin. Example: one line with
        /// QuantityRequested 3 in a non-pick bin makes it false. This reads the parent's full list,
        /// not the filtered ListItems.
        /// </summary>
        private bool AreAllItemsPicked => !DespatchStockTransferVM.PickListItems.Any(c => c.QuantityRequested > 0 && !PickingTools.IsAPickBin(c.BinItem.Name));
        /// <summary>
        /// Same rule as AreAllItemsPicked, but it tests for pack bins.
        /// </summary>
        private bool AreAllItemsPacked => !DespatchStockTransferVM.PickListItems.Any(c => c.QuantityRequested > 0 && !PickingTools.IsAPackBin(c.BinItem.Name));
        /// <summary>
        /// True when every pick-bin line is fully selected. Example: a pick-bin line with requested
        /// 5 and selected 4 makes it false.
        /// </summary>
        private bool AreAllPickedItemsConfirmed => !DespatchStockTransferVM.PickListItems.Any(c => c.QuantityRequested > c.QuantitySelected && PickingTools.IsAPickBin(c.BinItem.Name));
        /// <summary>
        /// Same rule as AreAllPickedItemsConfirmed, but only pack-bin lines count.
        /// </summary>
        private bool AreAllPackedItemsConfirmed => !DespatchStockTransferVM.PickListItems.Any(c => c.QuantityRequested > c.QuantitySelected && PickingTools.IsAPackBin(c.BinItem.Name));
        /// <summary>
        /// Serials the service reports for the current stage, replaced on each load. It starts
        /// empty, so serial scans made before a load match nothing.
        /// </summary>
        private IEnumerable<TraceableItemCollection> ExpectedSerials = new List<TraceableItemCollection>();
        /// <summary>
        /// True when any line flagged for labels has printed fewer labels than its selected
        /// quantity. OnPrintLabels uses the same test to choose its lines.
        /// </summary>
        private bool CanPrintLabels => ListItems.Any(c => c.PrintLabels && c.PrintedLabelQuantity < c.QuantitySelected);

        /// <summary>
        /// Set to true when a despatch returns an error. Notification fires only when the value
        /// actually changes.
        /// </summary>
        private bool hasPrintedWarningBeenShown = false;
        public bool HasPrintedWarningBeenShown
        {
            get { return hasPrintedWarningBeenShown; }
            set
            {
                if (hasPrintedWarningBeenShown == value)
                    return;
                hasPrintedWarningBeenShown = value;
                OnPropertyChanged("HasPrintedWarningBeenShown");
            }
        }
        public override string LoadingMessage
        {
            get
            {
                // The text follows the current stage, so it is re-raised whenever the parent is
                // replaced.
                if (!DespatchStockTransferVM.ShowPackedList)
                    return "Loading Picked Lines";
                else
                    return "Loading Packed Lines";
            }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// The property setter is used, not the field, so bindings get their notifications.
        /// Failures go to the error handler resolved from the container.
        /// </summary>
        public DespatchStockTransferPickedVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, DespatchStockTransferVM despatchStockTransferVM)
            : base(ds, repo, errorHandler)
        {
            try
            {
                DespatchStockTransferVM = despatchStockTransferVM;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion Constructor

        #region Command
        /// <summary>
        /// A new command is built on each get. The menu lists only commands whose CanExecute
        /// passes, and the "all" entry is labelled by stage. If neither command qualifies, no menu
        /// is shown.
        /// </summary>
        public ICommand ActionPickedItems => new NoOverlapCommand(new Command(() =>
        {
            try
            {
                var actions = new Dictionary<string, ICommand>();

                if (ConfirmCommand.CanExecute(null))
                    actions.Add(DESPATCH_SELECTED, ConfirmCommand);
                if (ConfirmAllCommand.CanExecute(null))
                {
                    if (DespatchStockTransferVM.ShowPackedList)
                        actions.Add(DESPATCH_ALL_PACKED, ConfirmAllCommand);
                    else
                        actions.Add(DESPATCH_ALL_PICKED, ConfirmAllCommand);
                }

                if (actions.Count > 0)
                    MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                    {
                        Items = actions.Keys.ToArray(),
                        Title = "Actions",
                        Cancel = CANCEL,
                        OnCompleted = (result) =>
                        {
                            // Cancel, or any text that is not a key, runs nothing.
                            if (actions.Keys.Contains(result))
                                actions[result].Execute(null);
                        }
                    });
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }));

        /// <summary>
        /// Passing true makes ValidateDespatch skip the serial check and the confirmation warning.
        /// OnConfirm then sets each despatch line's selected quantity to its requested quantity.
        /// </summary>
        public ICommand ConfirmAllCommand => new RelayCommand(async () =>
        {
            await OnConfirm(true);
        }, () => { return true; }, this);

        /// <summary>
        /// Enabled only when every line in the current stage's bins is fully selected.
        /// </summary>
        public ICommand ConfirmCommand => new RelayCommand(async () =>
        {
            await OnConfirm();
        }, () => { return DespatchStockTransferVM.ShowPackedList ? AreAllPackedItemsConfirmed : AreAllPickedItemsConfirmed; }, this);
        #endregion Command

        #region Overrides
        /// <summary>
        /// Shows lines with a positive requested quantity that sit in pack bins or pick bins,
        /// depending on the stage. These are the same lines the AreAllItemsPicked/Packed checks
        /// look at.
        /// </summary>
        protected override void FilterList()
        {
            try
            {
                if (DespatchStockTransferVM.ShowPackedList)
                    ListItems.Filter(c => c.QuantityRequested > 0 && PickingTools.IsAPackBin(c.BinItem.Name));
                else
                    ListItems.Filter(c => c.QuantityRequested > 0 && PickingTools.IsAPickBin(c.BinItem.Name));
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        /// <summary>
        /// Tapping a line does nothing; quantities change through scans and the line's own
        /// commands.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command(() =>
        {
            //Do nothing;
        });

        /// <summary>
        /// Counts as unsaved when any despatch line has a selected quantity or at least one
        /// traceable item.
        /// </summary>
        protected override bool HasUnsavedChanged => DespatchLines.Where(c => c.QuantitySelected > 0 || c.TraceableItems.Count > 0).Count() > 0;
        #endregion Overrides

        #region Interface Methods
        /// <summary>
        /// Every thrown error, including the rejection of location barcodes, ends in the error
        /// handler, so callers of the scan never see an exception.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.Location:
                        throw new DontLogWithAppCenterException("Please scan a serial or item barcode.");
                    case BarcodeType.StockItem:
                    case BarcodeType.Complex:
                        // A line that can still take quantity is preferred. With two lines for the
                        // same item where the first is full, the second is chosen, so lines across
                        // bins fill in turn.
                        var match = ListItems.Where(c => c.StockItem?.StockItemID == barcode.ForeignID && c.CanIncreaseQuantity);

                        // Falling back to any line for the item lets the over-scan alert below
                        // fire instead of a "not on list" error.
                        if (!match.Any())
                            match = ListItems.Where(c => c.StockItem?.StockItemID == barcode.ForeignID);

                        if (!match.Any())
                            throw new DontLogWithAppCenterException($"Stock Item with barcode {barcode.Value} is not on the list for despatch.");

                        // An over-scan is reported as an alert and the method returns, leaving
                        // quantities unchanged.
                        if (!match.First().IncreaseQuantityCommand.CanExecute(null))
                        {
                            RequestAlert("Not Required", "Too many items have been scanned, please check the quantity.", "OK", WMSoundPlayer.Sounds.Attention);
                            return;
                        }

                        //The Barcode is a Complex Traceable, convert to a Serial.
                        if(barcode.Type == BarcodeType.Complex)
                            await match.First().AddComplexTraceableToStockQuantityRecord(barcode, false);

                        // A complex barcode has already been turned into a traceable record above,
                        // so the increase runs after that conversion.
                        match.First().IncreaseQuantityCommand.Execute(barcode);
                        break;
                    case BarcodeType.TraceableItem:
                    case BarcodeType.StockBatchSerialNumber:
                        // The scanned value is first found in the expected serials. That
                        // collection's string ForeignID is then compared with each line's
                        // ForeignID.ToString() to find the working line.
                        var matchExpectation = ExpectedSerials.Where(c => c.TraceableItems.Where(d => d.IdentificationNo == barcode.Value).Count() > 0);
                        if (matchExpectation.Count() == 0)
                            throw new DontLogWithAppCenterException($"No Picked Items found with serial {barcode.Value}.");
                        var matchInWork = ListItems.Where(c => c.ForeignID.ToString() == matchExpectation.First().ForeignID);
                        if (matchInWork.Count() == 0)
                            throw new DontLogWithAppCenterException($"No Picked Items found with serial {barcode.Value}");
                        var itemScannedAgainst = matchInWork.First();
                        // Only serial-type items reject a value already on the line. Other
                        // traceable types skip this check, so the same number can be added again.
                        var outstandingTraceMatch = itemScannedAgainst.TraceableItems.Where(c => c.IdentificationNo == barcode.Value);
                        if (itemScannedAgainst.StockItem.TraceableType == TraceableType.Serial && outstandingTraceMatch.Count() > 0)
                            throw new Exception($"Serial Number {barcode.Value} has already been selected for despatch.");
                        await itemScannedAgainst.TryAddSerial(new TraceableItem()
                        {
                            TraceableTypeEnum = itemScannedAgainst.StockItem.TraceableType,
                            IdentificationNo = barcode.Value,
                            QuantitySelected = 1
                        }, true);
                        break;
                    default:
                        throw new DontLogWithAppCenterException("Barcode not recognised");
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// The parent reloads first, so the base refresh, and with it LoadDataInternal, gets the
        /// parent's fresh PickListItems.
        /// </summary>
        protected override async Task BeforeRefresh()
        {
            try
            {
                await DespatchStockTransferVM.LoadData(false);
                await base.BeforeRefresh();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Enabled by CanPrintLabels. PickListItem_PropertyChanged re-raises that flag when
        /// quantities or label flags change.
        /// </summary>
        public ICommand PrintLabelsCommand => new RelayCommand(OnPrintLabels, (nothing) => { return CanPrintLabels; }, this);
        private async void OnPrintLabels(object nothing)
        {
            try
            {
                // Uses the same test as CanPrintLabels. The alert covers a call made after the
                // state changed.
                var labelsRequired = ListItems.Where(c => c.PrintLabels && c.PrintedLabelQuantity < c.QuantitySelected);
                if (labelsRequired.Count() == 0)
                {
                    RequestAlert("Error", "No items require labels.", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }

                // The default printer setting may be missing. PrinterName is then null.
                Setting DefaultUserLabelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter", false);

                // One request per line. Quantity is the floor of selected minus printed: selected
                // 5.5 with 2 printed gives 3 labels. Labels.First() throws when a line has no
                // labels, and that error reaches the handler below.
                var printRequest = labelsRequired.Select(c => new PrintLabelRequest()
                {
                    Description = c.StockItem?.ItemCode,
                    Detail = c.StockItem?.ItemName,
                    IsTraceable = c.IsTraceable,
                    TraceableType = c.StockItem?.TraceableType ?? TraceableType.None,
                    Serials = c.TraceableItems.Select(d => new PrintLabelRequest.LabelTraceInfo()
                    {
                        IdentificationNo = d.IdentificationNo,
                        Quantity = d.QuantitySelected,
                        TraceableType = d.TraceableTypeEnum
                    }).ToList(),
                    ForeignID = c.ForeignID,
                    Quantity = (int)System.Math.Floor(c.QuantitySelected - c.PrintedLabelQuantity),
                    StockItemCode = c.StockItem?.ItemCode ?? "",
                    WarehouseID = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                    Labels = c.Labels,
                    IsLabelRequiredPerBatch = c.StockItem?.IsLabelRequiredPerBatch ?? false,
                    OverrideLabel = c.Labels.First(),//We can assume one label here as there is only one stock item allowed per bin
                                                     //Source items for this printing option should always be selected from more than one bin               
                    Source = PrintLabelRequest.SourceType.StockTransfer,
                    PrinterName = DefaultUserLabelPrinter?.Value
                }).ToList();

                //Push confirm printing to get the rest of the labels printed.
                await PushAsync(new ConfirmLabelPrinting(printRequest, () =>
                {
                    //Update Labels print quantities.
                    foreach (var item in ListItems)
                    {
                        // Runs once printing is confirmed and covers every list item, not only
                        // those in the request. A selected quantity of 2.5 records 3 printed.
                        item.PrintedLabelQuantity = (int)System.Math.Ceiling(item.QuantitySelected);
                    }

                }));
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        #endregion Interface Methods

        #region Private Methods
        /// <summary>
        /// Loads the expected serials for the current stage, then returns the parent's lines.
        /// Returns null when anything fails.
        /// </summary>
        protected async override Task<IEnumerable<PickListItem>> LoadDataInternal()
        {
            try
            {
                if (DespatchStockTransferVM.ShowPackedList)
                    ExpectedSerials = await DataService.GetStockTransferAvailableSerials(DespatchStockTransferVM.StockTransfer, "Packed");
                else
                    ExpectedSerials = await DataService.GetStockTransferAvailableSerials(DespatchStockTransferVM.StockTransfer, "Picked");
                foreach (var item in DespatchStockTransferVM.PickListItems)
                {
                    // Removing the handler before adding it keeps exactly one subscription per
                    // line across repeated loads.
                    item.PropertyChanged -= PickListItem_PropertyChanged;
                    item.PropertyChanged += PickListItem_PropertyChanged;
                }
                // Only AreAllItemsPicked is re-raised here. The other flags are refreshed by the
                // parent setter or the item handler.
                OnPropertyChanged("AreAllItemsPicked");
                return DespatchStockTransferVM.PickListItems;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                return null;
            }
        }

        /// <summary>
        /// Turns changes inside a line into notifications for the view model's own flags.
        /// </summary>
        private void PickListItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Any of these three fields can change whether labels are still owed.
                if (e.PropertyName == PickListItem.FIELD_PrintedLabelQuantity ||
                    e.PropertyName == PickListItem.FIELD_QuantitySelected ||
                    e.PropertyName == PickListItem.FIELD_PrintLabels)
                {
                    OnPropertyChanged("CanPrintLabels");
                }

                // Only a change to selected quantity can alter pick confirmation.
                if(e.PropertyName == PickListItem.FIELD_QuantitySelected)
                {
                    OnPropertyChanged("AreAllPickedItemsConfirmed");
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private async Task OnConfirm(bool despatchAllPicked = false)
        {
            try
            {
                // Nothing changes unless validation and the user's answer both return true.
                if (await ValidateDespatch(despatchAllPicked))
                {
                    // Quantities are filled before despatch, so DespatchLines, read later, carries
                    // full quantities.
                    if (despatchAllPicked)
                        foreach (var match in DespatchLines)
                            match.QuantitySelected = match.QuantityRequested;

                    IsDespatchAllPicked = despatchAllPicked;
                    // The setting is read by blocking on the task. TryParse leaves false when the
                    // setting is absent or not a boolean, so no signature is asked for by default.
                    var signatureRequired = LocalRepo.SingleOrDefault<Setting>(s => s.Key == "SignAtStockTransferDespatch", false).Result;
                    bool shouldSign;
                    bool.TryParse(signatureRequired?.Value, out shouldSign);
                    // Both paths end in OnSubmitSignatureAction; the signature page receives it as
                    // its completion callback.
                    if (shouldSign)
                        await PushAsync(new SignaturePage(OnSubmitSignatureAction, DespatchStockTransferVM.StockTransfer));
                    else
                        OnSubmitSignatureAction();
                }
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        private async Task<bool> ValidateDespatch(bool DespatchAllPickedOrPacked = false)
        {
            try
            {
                //Validity Checks
                //One Or Items selected
                var actionDescriptor = "Pick";
                // Pick-stage defaults, swapped for pack-stage values when the packed list is
                // shown.
                var allActionItemsDescriptor = AreAllItemsPicked;
                var remainingActionQuantityDescriptor = AreAllPickedItemsConfirmed;

                if (DespatchStockTransferVM.ShowPackedList)
                {
                    actionDescriptor = "Pack";
                    allActionItemsDescriptor = AreAllItemsPacked;
                    remainingActionQuantityDescriptor = AreAllPackedItemsConfirmed;
                }

                if (!DespatchAllPickedOrPacked)
                {
                    // Serial counts are only checked for a selected-items despatch. An all-lines
                    // despatch overwrites quantities anyway.
                    if (DespatchLines.Any(c => c.InvalidSerials))
                    {
                        var firstInvalid = DespatchLines.Where(w => w.InvalidSerials).FirstOrDefault();
                        if (firstInvalid != null)
                        {
                            var indexOfFirstInvalid = DespatchLines.IndexOf(firstInvalid) + 1;
                            RequestAlert("Stock Transfer Despatch Error", $"Serial Number quantity does not match selected quantity for item {firstInvalid.ItemCode} at line {indexOfFirstInvalid.ToString("0")}.", "OK", WMSoundPlayer.Sounds.Attention);
                        }
                        else
                            RequestAlert("Stock Transfer Despatch Error", $"Serial Number quantity does not match selected quantity for one or more line(s).", "OK", WMSoundPlayer.Sounds.Attention);
                        return false;
                    }

                }


                // Bridges the callback-based dialogs to one awaitable bool. Only the first
                // TrySetResult takes effect.
                TaskCompletionSource<bool> proceedTaskCompletion = new TaskCompletionSource<bool>();

                // Checks run in order. With no lines, the result is false and no dialog is shown.
                // Lines outside the stage's bins bring a part-despatch warning. Stage lines not
                // fully selected bring a warning, but only for a selected-items despatch.
                // Otherwise a plain confirmation is shown.
                if (DespatchLines.Count() == 0)
                {
                    RequestAlert("Error", $"No {actionDescriptor} Items Selected", "OK", WMSoundPlayer.Sounds.Attention);
                    proceedTaskCompletion.TrySetResult(false);
                }
                else if (!allActionItemsDescriptor)
                {
                    MessagingService.Current.SendMessage<MessagingServiceQuestion>("DisplayQuestion", new MessagingServiceQuestion()
                    {
                        Title = "Warning",
                        Question = $"Not all lines are fully {actionDescriptor.ToLower()}ed, are you sure you want to part-despatch this transfer?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = (proceed) =>
                        {
                            proceedTaskCompletion.TrySetResult(proceed);
                        }
                    });
                }
                else if (!remainingActionQuantityDescriptor && !DespatchAllPickedOrPacked)
                {
                    MessagingService.Current.SendMessage<MessagingServiceQuestion>("DisplayQuestion", new MessagingServiceQuestion()
                    {
                        Title = "Warning",
                        Question = $"Not all {actionDescriptor.ToLower()}ed lines are fully confirmed for despatch, are you sure you want to part-despatch this transfer?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = (proceed) =>
                        {
                            proceedTaskCompletion.TrySetResult(proceed);
                        }
                    });
                }
                else
                {
                    MessagingService.Current.SendMessage<MessagingServiceQuestion>("DisplayQuestion", new MessagingServiceQuestion()
                    {
                        Title = "Confirm",
                        Question = $"Would you like to despatch this transfer?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = (proceed) =>
                        {
                            proceedTaskCompletion.TrySetResult(proceed);
                        }
                    });
                }
                return await proceedTaskCompletion.Task;
            }
            catch { throw; }
        }

        /// <summary>
        /// Public and parameterless so SignaturePage can invoke it. The work runs inside LoadAction
        /// with the despatching text.
        /// </summary>
        public async void OnSubmitSignatureAction()
        {
            try
            {
                await LoadAction(async () =>
                {
                    DespatchResult result = null;
                    // DespatchLines is re-read here, so the quantities OnConfirm filled in are the
                    // ones sent.
                    result = await DataService.DespatchStockTransferLines(DespatchLines, IsDespatchAllPicked, DespatchStockTransferVM.StockTransfer);
                    // On error the user is alerted, the flag is set and the parent reloads with
                    // true. The page then leaves by the same route as on success.
                    if (result.Result == Models.Classes.Enums.SuccessResult.Error)
                    {
                        RequestAlert("Error", result.Message, "OK", WMSoundPlayer.Sounds.Error);
                        HasPrintedWarningBeenShown = true;
                        await DespatchStockTransferVM.LoadData(true);
                        // Releasing the lock, popping the page and broadcasting are marshalled to
                        // the main thread. Listeners of "StockTransferDespatched" fire after the
                        // pop.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await DataService.ClearUserLock();
                                await PopAsync();
                                MessagingCenter.Send<object>(new object(), "StockTransferDespatched");
                            }
                            catch (Exception ex)
                            {
                                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                            }
                        });
                    }
                    else
                    {
                        // Success shows a toast naming the transfer reference, then leaves the
                        // page the same way as the error path.
                        MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "Stock Transfer " + DespatchStockTransferVM.StockTransfer.Reference + " Despatched", 3));
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await DataService.ClearUserLock();
                                await PopAsync();
                                MessagingCenter.Send<object>(new object(), "StockTransferDespatched");
                            }
                            catch (Exception ex)
                            {
                                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                            }
                        });
                    }
                }, "Despatching Stock Transfer");     
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }         
        }
        #endregion
    }
}
