/*
 * Drives the receipt of one sales order return on a handheld: it loads the return's lines, lets
 * the user add quantities and serials by scanning or selecting lines, checks them, and posts the
 * receipt. LoadDataInternal fills ReceiptItems from the data service. HandleScan, validation and
 * posting all work on that same list, while the label check and the hide filter read the base
 * class's ListItems. A confirm goes through ValidateSOPReturnReceive, then a yes/no question, then
 * ConfirmReceipt, which either posts at once or first asks for a bin. ConfirmReceiptInternal posts
 * and may post again after the user accepts a prompt from the server. Settings are read from the
 * local repository: one in the constructor and the rest on each load.
 */
using Autofac;
using FormsToolkit;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    /// <summary>
    /// Receives scanned barcodes through HandleScan, as its IScanHandler, and lists the return's
    /// lines as ReceiveListItem rows.
    /// </summary>
    public class ReceiveSOPReturnVM : WHListVM<ReceiveListItem>, IScanHandler
    {
        /// <summary>
        /// These labels are shown as buttons and are also matched as the result strings in the
        /// choice switch, so changing the text changes what gets matched. CONFIRM is reused as the
        /// positive button of the server prompt, and LABELS as an alert title.
        /// </summary>
        private const string CANCEL = "Cancel";
        private const string LABELS = "Print Labels";
        private const string CONFIRM = "Confirm Receipt";

        /// <summary>
        /// Autofac delegate factory: the caller passes the return and the container fills in the
        /// remaining constructor services.
        /// </summary>
        public delegate ReceiveSOPReturnVM Factory(SOPOrderReturn sOPOrderReturn);

        private SOPOrderReturn _SOPOrderReturn;
        /// <summary>
        /// Only the constructor sets this, and every line loaded later is tagged with it and posted
        /// against it.
        /// </summary>
        public SOPOrderReturn SOPOrderReturn
        {
            get => _SOPOrderReturn;
            private set
            {
                if (Equals(_SOPOrderReturn, value))
                    return;
                _SOPOrderReturn = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Working copy of the return's lines. It is replaced as a whole on each load, and scans
        /// change its items in place.
        /// </summary>
        private List<ReceiveListItem> _ReceiptItems;
        /// <summary>
        /// Read once when the view model is built, so a change to the setting later on has no
        /// effect on this instance; HandleScan checks it before any container lookup.
        /// </summary>
        private bool _EnableShippingContainers;
        private List<ReceiveListItem> ReceiptItems
        {
            get => _ReceiptItems;
            set
            {
                if (Equals(_ReceiptItems, value))
                    return;
                _ReceiptItems = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Starts as true, so the first filter hides lines. Setting it raises PropertyChanged, and
        /// the constructor's handler then calls FilterList again.
        /// </summary>
        private bool _HideFullyReceivedLines = true;
        public bool HideFullyReceivedLines
        {
            get => _HideFullyReceivedLines;
            set
            {
                if (_HideFullyReceivedLines == value)
                    return;
                _HideFullyReceivedLines = value;
                OnPropertyChanged();
            }
        }

        private bool _IsDMSAvailable;
        /// <summary>
        /// Set again from the IsDMSAvailable setting at the start of each load.
        /// </summary>
        public bool IsDMSAvailable
        {
            get => _IsDMSAvailable;
            set
            {
                if (_IsDMSAvailable == value)
                    return;
                _IsDMSAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when any line flagged for labels has printed fewer than its selected quantity. For
        /// example, 5 selected and 3 printed gives true. It is the can-execute test of
        /// PrintLabelsCommand.
        /// </summary>
        public bool LabelsToPrint => ListItems.Any(c => c.PrintLabels && c.PrintedLabelQuantity < c.QuantitySelected);

        public override string LoadingMessage
        {
            get { return "Loading Order Return Lines"; }
        }

        /// <summary>
        /// The handler is attached before SOPOrderReturn is set, so that first change also passes
        /// through it, though the handler only reacts to HideFullyReceivedLines. Any failure is
        /// passed to the container's error handler and the object is still built.
        /// </summary>
        public ReceiveSOPReturnVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, SOPOrderReturn sOPOrderReturn) : base(ds, repo, errorHandler)
        {
            try
            {
                PropertyChanged += ReceivePOVM_PropertyChanged;
                SOPOrderReturn = sOPOrderReturn;

                // A missing setting, a null value or text other than true/false leaves showEnabled
                // false, so shipping containers stay off by default.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableShippingContainers").Result?.Value, out var showEnabled);
                _EnableShippingContainers = showEnabled ? true : false;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Only HideFullyReceivedLines causes a re-filter; changes to any other property are
        /// ignored here.
        /// </summary>
        private void ReceivePOVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(HideFullyReceivedLines))
                    FilterList();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// With hiding on, a line stays visible only if it still expects more than zero or is an
        /// Additional line. A normal line with ExpectedQuantity 0 is hidden, but an Additional line
        /// with 0 is kept.
        /// </summary>
        protected override void FilterList()
        {
            try
            {
                if (HideFullyReceivedLines)
                    ListItems.Filter(c => c.ExpectedQuantity > 0 || c.Type == ReceiveListItem.LineType.Additional);
                else
                    ListItems.ClearFilter();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Reads the DMS setting, fetches the lines for this return's ID and prepares them before
        /// they are returned to the base class. On any error it reports the error and returns null.
        /// </summary>
        protected override async Task<IEnumerable<ReceiveListItem>> LoadDataInternal()
        {
            try
            {
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsDMSAvailable").Result?.Value, out var isDmsAvailable);
                IsDMSAvailable = isDmsAvailable;

                ReceiptItems = await DataService.GetSOPReturnLinesAsync(SOPOrderReturn.SOPOrderReturnID);
                // Each line keeps a reference to the return so line-level actions know which
                // return they belong to, and its serials are entered as received.
                foreach (var line in ReceiptItems)
                {
                    line.SelectedReturn = SOPOrderReturn;
                    line.GoodsType = StockQuantityRecord.GoodsTypes.Receipt;
                }

                // When IgnoreEnforcementOnReceive parses as true, RequiresScan is cleared on each
                // line's stock item. Lines with no stock item are skipped. The Select changes the
                // same line objects, and ToList forces that change to run here.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IgnoreEnforcementOnReceive").Result?.Value, out bool showEnabled);
                if (showEnabled)
                    ReceiptItems = ReceiptItems.Select(s => { if (s.StockItem != null) s.StockItem.RequiresScan = false; return s; }).ToList();
                return ReceiptItems;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// A new command is built on each read. When labels can be printed, the user picks between
        /// Confirm and Print Labels. Otherwise it goes straight to confirm with no choice shown.
        /// </summary>
        public ICommand ActionReceiptItems
        {
            get
            {
                try
                {
                    return new Command(async () =>
                    {
                        // Confirm is always offered first; Print Labels is added only in the
                        // branch that asks the user.
                        List<string> Buttons = new List<string>() { CONFIRM };

                        if (PrintLabelsCommand.CanExecute(null))
                        {
                            Buttons.Add(LABELS);

                            MessagingService.Current.SendMessage(MessageKeys.DisplayBlockingQuestion, new MessagingServiceChoice
                            {
                                Title = "Action",
                                Cancel = CANCEL,
                                Items = Buttons.ToArray(),
                                OnCompleted = new Action<string>(result =>
                                {
                                    // CanExecute is checked again when the user answers, because
                                    // quantities or printed counts may have changed while the
                                    // question was open. Cancel and any other result do nothing.
                                    switch (result)
                                    {
                                        case LABELS:
                                            if (PrintLabelsCommand.CanExecute(null))
                                                PrintLabelsCommand.Execute(null);
                                            break;
                                        case CONFIRM:
                                            if (ConfirmCommand.CanExecute(null))
                                                ConfirmCommand.Execute(null);
                                            break;
                                        default:
                                            break;
                                    }
                                })
                            });
                        }
                        else
                        {
                            if (ConfirmCommand.CanExecute(null))
                                ConfirmCommand.Execute(null);
                        }
                    });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Only traceable lines with a non-zero selected quantity open serial amendment; tapping
        /// any other line does nothing.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    return new Command<object>(async (item) =>
                    {
                        // The selected item is cast directly, so the list must hold only
                        // ReceiveListItem rows.
                        ReceiveListItem rli = (ReceiveListItem)item;
                        
                        if (rli.IsTraceable && rli.QuantitySelected != 0)
                        {
                            bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "ShowSerialListOnPick").Result?.Value, out var cnt);
                            await rli.AmendSerials(false);
                        }
                    });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Can-execute is LabelsToPrint, so the command is available only while some flagged line
        /// still has labels left to print.
        /// </summary>
        public ICommand PrintLabelsCommand
        {
            get
            {
                try
                {
                    return new RelayCommand(async () => {
                        await OnPrintLabels();
                    }, () =>
                    {
                        return LabelsToPrint;
                    }, this);
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                try
                {
                    // A new wrapped command is built on each read of the property, so each caller
                    // gets its own instance.
                    return new NoOverlapCommand(new Command(async () => { await OnConfirm(); }));
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }

        private async Task OnPrintLabels()
        {
        }

        /// <summary>
        /// Validation runs first; if it fails, nothing is asked. The method returns once the
        /// question is sent, and the posting runs later in the answer callback. ConfirmCommand
        /// calls it with the default false.
        /// </summary>
        private async Task OnConfirm(bool intoSpecificBin = false)
        {
            try
            {
                if (!await ValidateSOPReturnReceive())
                    return;
                // Any line whose selected quantity is above its expected quantity switches to the
                // over-receive wording. For example, 2 expected and 3 selected gives that wording,
                // while 3 of 3 gives the plain question.
                var message = ReceiptItems.Any(c => c.QuantitySelected > c.ExpectedQuantity && c.QuantitySelected > 0) ? "Some items will be over-received, do you wish to proceed?" : "Would you like to receive these items?";

                MessagingService.Current.SendMessage(MessageKeys.DisplayQuestion, new MessagingServiceQuestion
                {
                    Title = "Confirm",
                    Question = message,
                    Positive = "Yes",
                    Negative = "No",
                    OnCompleted = new Action<bool>(async (proceed) =>
                    {
                        // A "No" answer does nothing. Errors while posting go to the base class's
                        // ErrorHandler, because this callback runs after OnConfirm has returned.
                        if (proceed)
                        {
                            try
                            {
                                await ConfirmReceipt(intoSpecificBin);
                            }
                            catch (Exception ex)
                            {
                                ErrorHandler.HandleError(ex);
                            }
                        }
                    })
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: serials first, then labels. Each
        /// failure shows its own alert and returns false.
        /// </summary>
        private async Task<bool> ValidateSOPReturnReceive()
        {
            try
            {
                if (ReceiptItems.Any(c => c.InvalidSerials))
                {
                    RequestAlert("Validation Error", $"Some items require serial numbers.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
                // Flagged lines must have printed exactly their selected quantity. For example, 4
                // printed for 4 selected passes, and 0 for 0 passes.
                if (ReceiptItems.Any(c => c.PrintLabels && c.PrintedLabelQuantity != c.QuantitySelected))
                {
                    RequestAlert(LABELS, $"Some items require label printing.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return false;
            }
        }

        /// <summary>
        /// Only with intoSpecificBin does it ask for a target bin, and the bin name is passed on as
        /// an override; otherwise it posts with no override.
        /// </summary>
        private async Task ConfirmReceipt(bool intoSpecificBin)
        {
            try
            {
                if (intoSpecificBin)
                {
                    // Counts lines with a stock item and a positive quantity. With more than one,
                    // a single bin picker applies one bin to all of them. With exactly one, a
                    // stock enquiry for that item picks the bin. With none, nothing is posted.
                    var items = ReceiptItems.Where(c => c.StockItemID > 0 && c.QuantitySelected > 0);
                    if (items.Count() > 1)
                        await PushAsync(new SelectSingleBin(async (result) =>
                        {
                            await ConfirmReceiptInternal(result.BinName);
                        }, title: "Select Target Bin", description: "Scan a Bin Location"));
                    else
                    {
                        var item = items.FirstOrDefault();
                        if (item != null)
                            await PushAsync(new StockItemEnquiry(async (binItem) =>
                            {
                                await ConfirmReceiptInternal(binItem.Name);
                                // Tells the enquiry page to close once the receipt has been
                                // posted.
                                return new BinActionResult { CloseForm = true };
                            }, "Confirming Receipt", item.StockItemID));
                    }
                }
                else
                    await ConfirmReceiptInternal();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Runs the post inside LoadAction with a busy message. The loop repeats only when the
        /// server asks for a confirmation and the user accepts. That repeat sends the same lines
        /// again with the duplicate-numbers flag set. For example, a first post returns
        /// ConfirmRequired, the user says yes, and a second post returns Success.
        /// </summary>
        private async Task ConfirmReceiptInternal(string binTargetOverride = "")
        {
            try
            {
                await LoadAction(async () =>
                {
                    try
                    {
                        var isConfirmedAllowDuplicateNumbers = false;
                        bool isTryPost = true;
                        while(isTryPost)
                        {
                            // Cleared before each post, so any outcome other than an accepted
                            // prompt ends the loop.
                            isTryPost = false;
                            ReceiptResult result = await DataService.PostSOPReturnReceipt(SOPOrderReturn, ReceiptItems, binTargetOverride, isConfirmedAllowDuplicateNumbers);
                            switch (result.Result)
                            {
                                case ReceiptResult.SuccessResult.Success:
                                    MessagingService.Current.SendMessage(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", $"SOP Return {SOPOrderReturn.DocumentNo} Received", 3));

                                    // With no bin override the page is closed. With a bin override
                                    // the list is reloaded from the server and the user stays on
                                    // the page.
                                    if (string.IsNullOrEmpty(binTargetOverride))
                                        await PopAsync();
                                    else
                                        await LoadData(true);

                                    // Sent with a plain new object as the sender, after either the
                                    // page close or the reload.
                                    MessagingCenter.Send(new object(), "SOPReturned");
                                    break;
                                // The question shown is the message text from the server's
                                // response. Declining leaves isTryPost false, so nothing more is
                                // posted.
                                case ReceiptResult.SuccessResult.ConfirmRequired:
                                    if(await DisplayClass.PromptQuestion(result.ConfirmRequiredExceptionMessage, CONFIRM))
                                    {
                                        isConfirmedAllowDuplicateNumbers = true;
                                        isTryPost = true;
                                    }
                                    
                                    
                                    break;
                                case ReceiptResult.SuccessResult.PartialReceipt:
                                    // The list is reloaded so it shows what the server accepted;
                                    // the user can then receive the rest.
                                    RequestAlert("Partial Receipt", "Some items did could not be received, refreshing the list.", "Ok", WMSoundPlayer.Sounds.Error);
                                    await LoadData(true);
                                    break;
                                // Nothing is reloaded here, so the user's quantities stay as they
                                // were for another try.
                                case ReceiptResult.SuccessResult.NoReceipt:
                                    RequestAlert("Error", "No items were received.", "Ok", WMSoundPlayer.Sounds.Error);
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                }, "Receiving SOP Order Return");
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Handles a scan according to its barcode type. Container types add a whole container's
        /// quantity. Item barcodes add to a matching line. Location, NotCompleted and Credit
        /// barcodes are rejected. All other types are ignored without any message.
        /// </summary>
        public async Task HandleScan(Barcode Barcode)
        {
            try
            {
                switch (Barcode.Type)
                {
                    case BarcodeType.Pallet:
                    case BarcodeType.Container:
                    case BarcodeType.Box:
                    case BarcodeType.Bag:
                    case BarcodeType.Tote:
                    case BarcodeType.Vehicle:
                        {
                            if (_EnableShippingContainers)
                            {
                                // Subtracts Bag's value from the scanned type to get the container
                                // type, so Bag becomes 0 and the other container types map by
                                // their distance from Bag. Only the first record returned is used
                                // for the item, quantity and traceable number.
                                var result = await (new Obbezo.WM.Models.Web.RestService()).GetShippingContainerDetails(Barcode.DisplayName, (ShippingContainerType)(Barcode.Type - (int)BarcodeType.Bag));
                                if (result.Count > 0)
                                {
                                    var gotLine = false;

                                    foreach (ReceiveListItem line in ReceiptItems)
                                    {
                                        // see if the item is on the shipping container
                                        if (line.StockItemID == result.First().StockItemID)
                                        {
                                            // ObbezoWABBoxIDs holds the ForeignID of every
                                            // container already counted on this line, so the same
                                            // container scanned twice is rejected instead of
                                            // adding its quantity again.
                                            if (!line.ObbezoWABBoxIDs.Contains(Barcode.ForeignID)) // check the container has not already been scanned on this line
                                            {
                                                //ok we have the item, just need to check the quantity, add Traceable Items as we do it
                                                if (line.QuantitySelected < line.ExpectedQuantity)
                                                {

                                                    // For traceable items the scanned barcode is
                                                    // rewritten as an IJBarcodeFormat barcode. It
                                                    // carries the container's quantity and the first
                                                    // traceable number, as a serial or a batch, so the
                                                    // line's traceable record is built the same way as
                                                    // for an item scan.
                                                    if (line.StockItem.TraceableType != TraceableType.None) // We have complex items, build a dodgy barcode to do this.
                                                    {
                                                        Barcode.Type = BarcodeType.IJBarcodeFormat;
                                                        Barcode.BarCodeQuantity = result.First().QuantitySelected;
                                                        switch (line.StockItem.TraceableType)
                                                        {
                                                            case TraceableType.SerialNumber:
                                                                Barcode.BarCodeSerialNumber = result.First().TraceableItems.First().IdentificationNo;
                                                                Barcode.BarCodeBatchSerialNumber = Barcode.BarCodeSerialNumber;
                                                                break;
                                                            case TraceableType.BatchNumber:
                                                                Barcode.BarCodeBatchNumber = result.First().TraceableItems.First().IdentificationNo;
                                                                Barcode.BarCodeBatchSerialNumber = Barcode.BarCodeBatchNumber;
                                                                break;
                                                        }
                                                        // The quantity is saved first and set afterwards, so
                                                        // after the traceable add it ends at the old value
                                                        // plus the container quantity. For example, 2
                                                        // selected and a container of 3 gives 5.
                                                        var oldQuantity = line.QuantitySelected;
                                                        await line.AddComplexTraceableToStockQuantityRecord(Barcode);
                                                        line.QuantitySelected = oldQuantity + result.First().QuantitySelected; // Add for each serial - ok we are scanning the serial itself so only one!
                                                    }
                                                    else
                                                    {
                                                        // The only check is that one more unit is still
                                                        // expected, and the full container quantity is then
                                                        // added. For example, 4 of 5 selected and a
                                                        // container of 3 gives 7.
                                                        line.QuantitySelected = line.QuantitySelected + result.First().QuantitySelected;
                                                    }
                                                    line.ObbezoWABBoxIDs.Add(Barcode.ForeignID); // add barcode from the shipping container to prevent scanning all the barcode from the same container
                                                    gotLine = true;
                                                }
                                            }
                                            else
                                            {
                                                gotLine = true;
                                                RequestAlert("Invalid Entry", $"Shipping Container '{Barcode.Value}' has already been scanned.", "OK", WMSoundPlayer.Sounds.Error);
                                            }
                                        }
                                    }
                                    // The alert shows when no line matched the item, or when every
                                    // matching line already had its expected quantity.
                                    if (gotLine == false) RequestAlert("Invalid Entry", $"Item '{result.First().ItemCode}' is not required or quantity exceeds expected. .", "OK", WMSoundPlayer.Sounds.Error);
                                }
                                else
                                {
                                    RequestAlert("Invalid Entry", $"The barcode '{Barcode.Value}' was not recognised as a Shipping Container.", "OK", WMSoundPlayer.Sounds.Error);
                                }
                            }
                            else
                            {
                                RequestAlert("Invalid Entry", $"Shipping containers are not enabled, this barcode type is not recognised.", "OK", WMSoundPlayer.Sounds.Error);
                            }
                            break;
                        }
                    case BarcodeType.GS1128:
                    case BarcodeType.IJBarcodeFormat:
                    case BarcodeType.StockItem:
                        // Lines are matched on the barcode's ForeignID as the stock item ID. The
                        // first matching line still short of its expected quantity is chosen; if
                        // none is short, the first matching line takes the extra. For example,
                        // with lines at 2/2 and 1/3, the second line is chosen.
                        var List = ReceiptItems.Where(w => w.StockItemID == Barcode.ForeignID).ToList();
                        ReceiveListItem rli = null;
                        if (List.Count > 0)
                        {
                            var remainingQuantityItems = List.Where(c => c.ExpectedQuantity > c.QuantitySelected);
                            if (remainingQuantityItems.Count() > 0)
                                rli = remainingQuantityItems.First();
                            else
                                rli = List.First();
                        }
                        if (rli != null)
                        {
                            await rli.AddComplexTraceableToStockQuantityRecord(Barcode);
                            // The barcode is passed to the increase command after its traceable
                            // details have been recorded on the line.
                            rli.IncreaseQuantityCommand.Execute(Barcode);

                            WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                        }
                        else
                        {
                            // The item code is looked up locally only to build the message, and it
                            // is left blank when the item is unknown. The exception is caught
                            // below and passed to the error handler.
                            var stockItemCode = (await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == Barcode.ForeignID))?.ItemCode;
                            throw new DontLogWithAppCenterException($"Stock Item '{stockItemCode}' not found on this order.");
                        }
                        SetSelectedItem(rli);
                        break;
                    case BarcodeType.Location:
                        // Bin scans are not accepted on this screen and are reported through the
                        // same catch.
                        throw new DontLogWithAppCenterException($"Location {Barcode.DisplayName} is not a valid selection."); 
                    case BarcodeType.NotCompleted: 
                    case BarcodeType.Credit: 
                        RequestAlert("Not Recognised", $"Barcode '{Barcode.DisplayName}' not recognised for this order return.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                    default:
                        return;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// The media plugin is initialised before the camera checks. The photo is saved to the
        /// album, compressed at quality 92 and can be cropped. A null file means no photo was
        /// returned, and then nothing is uploaded. Otherwise the image stream is sent against this
        /// return and a toast confirms it.
        /// </summary>
        public ICommand ActionPhoto
        {
            get
            {
                try
                {
                    return new Command(async () =>
                    {
                        try
                        {
                            await CrossMedia.Current.Initialize();

                            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                            {
                                RequestAlert("Error", "No media options are available.", "OK", WMSoundPlayer.Sounds.Error);
                                return;
                            }
                            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                SaveToAlbum = true,
                                CompressionQuality = 92,
                                AllowCropping =true,
                                Directory = "Obbezo Barcoding",
                            });

                            if (file == null)
                            {
                                return;
                            }

                            await DataService.AddSOPReturnImage(SOPOrderReturn, file.GetStream());
                            MessagingService.Current.SendMessage(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Photo Added", $"SOP Return photo added", 3));
                        }
                        catch (Exception ex)
                        {
                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }
    }
}
