/*
 * Drives the inspection screen for one stock item, where the user passes or fails a request's
 * serials or quantities. Setup merges the incoming selections into one parent selection and wires
 * up the commands. It also reads the receipt bin that passed stock goes to. Scans then set the
 * bin, add traceable items or go to the serial selector, and may auto-confirm. Passing or failing
 * can first collect analysis codes and, when failing, a non-conformance record and a target bin.
 * Afterwards it posts the result, pops the screen and broadcasts a put-away list refresh.
 */
using Autofac;
using FormsToolkit;
using MvvmHelpers;
using NdefLibrary.Ndef;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.NonConformance;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class InspectItemVM : WHNavigationViewModel, IScanHandler
    {
        #region private variables

        /// <summary>
        /// The merged parent selection built in Setup; every scan, validation and confirm step
        /// reads and changes this one object.
        /// </summary>
        private BinItemSelection _BinItemSelection;

        /// <summary>
        /// Text shown for the bin, set only through ValidateBin, so it is either the bin item's
        /// name or the scan prompt.
        /// </summary>
        private string _BinName;
        /// <summary>
        /// Receipt bin name read from the ReceivePOsIntoBin setting in Setup and sent with every
        /// pass.
        /// </summary>
        private string _PassBinName;
        /// <summary>
        /// Gate for CheckAutoConfirm; while false, matching quantities never trigger a pass.
        /// </summary>
        private bool _AutoConfirm;
        /// <summary>
        /// The next three fields hold the fail destination used to prefill the bin picker.
        /// ConfirmFail fills them from settings or the user's login warehouse, and a bin picked in
        /// ActionConfirmFail overwrites them.
        /// </summary>
        private string _DefaultBinName;
        private long _DefaultWarehouseID;
        private string _DefaultWarehouseName;

        /// <summary>
        /// Created in Setup only for traceable items or when the stock item is unknown; HandleScan
        /// passes barcodes it does not recognise to it.
        /// </summary>
        private SelectSerialsVM _SelectSerialsVM;

        private ICommand _ConfirmPassCommand;
        private ICommand _ConfirmFailCommand;
        private ICommand _BinTapCommand;
        private ICommand _DescriptionTapCommand;

        #endregion private variables

        #region public properties

        /// <summary>
        /// Only this class can replace the selection, and the change notification refreshes views
        /// bound to the whole object.
        /// </summary>
        public BinItemSelection BinItemSelection
        {
            get
            {
                return _BinItemSelection;
            }
            private set
            {
                if (Equals(_BinItemSelection, value))
                    return;

                _BinItemSelection = value;
                OnPropertyChanged();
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
                if (string.Equals(_BinName, value, StringComparison.Ordinal))
                    return;

                _BinName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The private properties below still raise change notifications, but nothing outside this
        /// class can set them.
        /// </summary>
        private string PassBinName
        {
            get
            {
                return _PassBinName;
            }
            set
            {
                if (string.Equals(_PassBinName, value, StringComparison.Ordinal))
                    return;

                _PassBinName = value;
                OnPropertyChanged();
            }
        }

        private bool AutoConfirm
        {
            get
            {
                return _AutoConfirm;
            }
            set
            {
                if (_AutoConfirm == value)
                    return;

                _AutoConfirm = value;
                OnPropertyChanged();
            }
        }

        private string DefaultBinName
        {
            get
            {
                return _DefaultBinName;
            }
            set
            {
                if (string.Equals(_DefaultBinName, value, StringComparison.Ordinal))
                    return;

                _DefaultBinName = value;
                OnPropertyChanged();
            }
        }

        private long DefaultWarehouseID
        {
            get
            {
                return _DefaultWarehouseID;
            }
            set
            {
                if (_DefaultWarehouseID == value)
                    return;

                _DefaultWarehouseID = value;
                OnPropertyChanged();
            }
        }

        private string DefaultWarehouseName
        {
            get
            {
                return _DefaultWarehouseName;
            }
            set
            {
                if (string.Equals(_DefaultWarehouseName, value, StringComparison.Ordinal))
                    return;

                _DefaultWarehouseName = value;
                OnPropertyChanged();
            }
        }

        public SelectSerialsVM SelectSerialsVM
        {
            get
            {
                return _SelectSerialsVM;
            }
            private set
            {
                if (Equals(_SelectSerialsVM, value))
                    return;

                _SelectSerialsVM = value;
                OnPropertyChanged();
            }
        }
        #endregion public properties

        #region ICommands

        public ICommand ConfirmPassCommand
        {
            get
            {
                return _ConfirmPassCommand;
            }
            set
            {
                if (Equals(_ConfirmPassCommand, value))
                    return;

                _ConfirmPassCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ConfirmFailCommand
        {
            get
            {
                return _ConfirmFailCommand;
            }
            set
            {
                if (Equals(_ConfirmFailCommand, value))
                    return;

                _ConfirmFailCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand BinTapCommand
        {
            get
            {
                return _BinTapCommand;
            }
            set
            {
                if (Equals(_BinTapCommand, value))
                    return;

                _BinTapCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DescriptionTapCommand
        {
            get
            {
                return _DescriptionTapCommand;
            }
            set
            {
                if (Equals(_DescriptionTapCommand, value))
                    return;

                _DescriptionTapCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion ICommands

        #region constructors

        /// <summary>
        /// The constructor only passes the services to the base class; Setup must run before any
        /// command, scan or confirm method, because they all read BinItemSelection.
        /// </summary>
        public InspectItemVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        #endregion constructors

        #region Methods

        //BinItemSelections: This is the list of items to be inspected. The inspection process works over all serials
        //                   for a single request.
        //
        public void Setup(List<BinItemSelection> BinItemSelections)
        {
            try
            {
                // The setting is read by blocking on the task, so Setup stays synchronous for its
                // caller.
                var rbin = LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ReceivePOsIntoBin").Result;

                // A missing or empty receipt bin throws. The catch below handles it quietly, so
                // nothing after this line runs and neither the selection nor the commands are set.
                if (rbin == null || string.IsNullOrEmpty(rbin.Value))
                {
                    throw new Exception("No receipt bin selected. Please configure in Barcoding Settings in Sage.");
                }

                PassBinName = rbin.Value;

                // First throws on an empty list, and that also ends up in the catch; the first
                // entry supplies the stock item and bin shown for the whole inspection.
                BinItemSelection first = BinItemSelections.Select(s => s).First();

                // Builds one parent selection over all incoming entries. Each child gets the stock
                // item, bin item, traceable items, requested quantity and allocation fields of its
                // source. The parent's totals are sums: entries with 3 and 2 selected, and 5 and 4
                // requested, give 5 selected and 9 requested.
                var list = new BinItemSelection
                {
                    BinItem = first?.BinItem,
                    StockItem = first?.StockItem,
                    ChildBinItemSelections = BinItemSelections.Select(bis => new BinItemSelection(bis.StockItem, bis.BinItem, bis.TraceableItems)
                    {
                        StockUnitQuantityRequested = bis.StockUnitQuantityRequested,
                        Allocation = bis.Allocation,
                        AllocationID = bis.AllocationID

                    }).ToList(),
                    QuantitySelected = BinItemSelections.Sum(d => d.QuantitySelected),
                    StockUnitQuantityRequested = BinItemSelections.Sum(d => d.StockUnitQuantityRequested)
                };

                BinItemSelection = list;

                // Non-traceable items of a known stock item need no serial selector; a null stock
                // item still gets one, so unrecognised scans have somewhere to go.
                if (BinItemSelection.StockItem == null || BinItemSelection.StockItem.TraceableType != TraceableType.None)
                {
                    SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>()(BinItemSelection, true);
                }

                // Both commands can run only while the selection exists and has a positive
                // selected quantity. ValidateAtConfirm also checks this through
                // ConfirmPassCommand, for pass and fail alike.
                ConfirmPassCommand = new RelayCommand(async () => await TryConfirmPass(true), () => BinItemSelection != null && BinItemSelection.QuantitySelected > 0, BinItemSelection);
                ConfirmFailCommand = new RelayCommand(async () => await TryConfirmFail(), () => BinItemSelection != null && BinItemSelection.QuantitySelected > 0, BinItemSelection);

                DescriptionTapCommand = new RelayCommand(() =>
                {
                    // Tapping the description shows the full item code and name in an alert, with
                    // no sound.
                    RequestAlert(BinItemSelection.ItemCode, BinItemSelection.ItemName, "OK", WMSoundPlayer.Sounds.None);
                });

                // Sets the bin text right away, so the screen shows either the first entry's bin
                // or the scan prompt.
                ValidateBin();

                // Removing the handler first means a selection never has the handler attached
                // twice, even if Setup runs again.
                BinItemSelection.PropertyChanged -= OPickListItem_PropertyChanged;
                BinItemSelection.PropertyChanged += OPickListItem_PropertyChanged;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        /// <summary>
        /// Serial list changes can complete the request, so each one re-checks auto-confirm; this
        /// is an event handler, so errors are handled here rather than passed on.
        /// </summary>
        private async void OPickListItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "SerialList")
                {
                    await CheckAutoConfirm();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        /// <summary>
        /// Scans go three ways: location barcodes set the bin, complex and macro-serial barcodes
        /// add the current item, and anything else goes to the serial selector. Every exception,
        /// including the one for an unknown barcode, goes to the error handler quietly.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.Location:

                        // When a bin is already set, scanning another location only offers to
                        // confirm the current inspection as a pass. The scanned bin is not applied
                        // in that path.
                        if (BinItemSelection.BinItem != null) //if a line is being worked on, then we require confirmation upon scanning a new bin location
                        {
                            var msg = new MessagingServiceQuestion
                            {
                                Title = "Warning",
                                Question = "You've scanned location " + barcode.DisplayName + ", would you like to confirm your current inspection and continue?",
                                Positive = "Yes",
                                Negative = "No",
                                OnCompleted = async (confirm) =>
                                {
                                    // CanExecute is checked again when the answer arrives, because
                                    // the quantity may have changed while the question was open.
                                    if (confirm && ConfirmPassCommand.CanExecute(null))
                                    {
                                        ConfirmPassCommand.Execute(null);
                                    }
                                }
                            };
                            MessagingService.Current.SendMessage("DisplayQuestion", msg);
                        }
                        else
                        {
                            // Only bins that already hold this stock item can be chosen, and the
                            // scanned name must match a bin name exactly.
                            var binItems = await DataService.GetBinItems(BinItemSelection.StockItemID, 0);

                            var selectedBin = binItems.Where(l => l.Name == barcode.DisplayName).FirstOrDefault();

                            if (selectedBin == null)
                            {
                                RequestAlert("Bin", "This stock item does not exist in bin " + barcode.DisplayName + ".", "OK", WMSoundPlayer.Sounds.Attention);
                            }
                            else
                            {
                                BinItemSelection.BinItem = selectedBin;

                                ValidateBin();
                            }
                        }
                        break;

                    case BarcodeType.Complex:
                    case BarcodeType.MacroSerial:
                        // The barcode's foreign ID must equal the current stock item's ID; any
                        // other item, or a selection with no stock item, goes to the error branch.
                        if (barcode.ForeignID == BinItemSelection.StockItem?.StockItemID)
                        {
                            // A false CanExecute on the increase command means the request has no
                            // room left, so the item is rejected rather than added.
                            if (BinItemSelection.IncreaseQuantityCommand.CanExecute(null))
                            {
                                // The traceable record is added before the quantity goes up, and
                                // auto-confirm is checked only after both steps, when the quantity
                                // can first reach the requested amount.
                                await BinItemSelection.AddComplexTraceableToStockQuantityRecord(barcode, false); //optimistically adds the item to the request
                                BinItemSelection.IncreaseQuantityCommand.Execute(barcode);
                                await CheckAutoConfirm();
                            }
                            else //if we can't then there is no room in the request for the item
                            {
                                RequestAlert("Error", "The scanned item is not required.", "OK", WMSoundPlayer.Sounds.Error);
                            }
                        }
                        else //generic processing
                        {
                            // The local item lookup only shapes the message, telling an item that
                            // belongs to a different line apart from one not found at all.
                            var scannedStockItem = await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == barcode.ForeignID);

                            if (scannedStockItem != null)
                            {
                                RequestAlert("Error", "Item " + scannedStockItem.ItemCode + " is not currently being picked, please pick Item " + BinItemSelection.StockItem?.ItemCode, "Ok", WMSoundPlayer.Sounds.Error);
                            }
                            else
                            {
                                RequestAlert("Error", "Item not recognised, please pick Item " + BinItemSelection.StockItem?.ItemCode, "Ok", WMSoundPlayer.Sounds.Error);
                            }
                        }
                        break;

                    default:
                        if (SelectSerialsVM != null)
                        {
                            await SelectSerialsVM.HandleScan(barcode);
                        }
                        else
                        {
                            // This exception is caught just below, so an unrecognised barcode
                            // reaches the error handler quietly.
                            throw new DontLogWithAppCenterException("Barcode not recognised");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        /// <summary>
        /// Does nothing at zero selected quantity; otherwise it runs the change-quantity command
        /// with no argument and then tries to auto-confirm.
        /// </summary>
        public async Task TriggerAutoConfirm()
        {
            try
            {
                if (BinItemSelection.QuantitySelected > 0)
                {
                    BinItemSelection.ChangeQuantityCommand.Execute(null);

                    await CheckAutoConfirm();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        /// <summary>
        /// Asks before moving the selection to another bin. Callers get CloseForm true if the user
        /// agrees, false if they decline, and null if anything throws, so they must handle all
        /// three.
        /// </summary>
        public async Task<BinActionResult> BinChanged(BinItem oBinItem)
        {
            try
            {
                if (await RequestYesNo("Change Bin", "Do you want to change the pick bin to " + oBinItem.Name + "?"))
                {
                    BinItemSelection.BinItem = oBinItem;

                    ValidateBin();

                    return new BinActionResult { CloseForm = true }; ;
                }
                else
                {
                    return new BinActionResult { CloseForm = false }; ;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
                return null;
            }
        }
        /// <summary>
        /// Confirms automatically only when auto-confirm is on and the selected quantity equals the
        /// requested one, for example 4 of 4. It passes false so that failed validation shows no
        /// alerts.
        /// </summary>
        private async Task CheckAutoConfirm()
        {
            try
            {
                if (AutoConfirm && BinItemSelection.QuantitySelected == BinItemSelection.QuantityRequested)
                {
                    await TryConfirmPass(false);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        /// <summary>
        /// Failing always shows validation messages, because it is only started by the user.
        /// </summary>
        private async Task TryConfirmFail()
        {
            try
            {
                var retval = ValidateAtConfirm(true);

                if (retval)
                {
                    // A non-empty NCUserID setting sends the user through the non-conformance page
                    // first, which gets ConfirmFail as its callback; without it the fail goes
                    // ahead at once.
                    var type = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "NCUserID");

                    if (!string.IsNullOrEmpty(type?.Value))
                    {
                        var nc = new Views.NonConformance.NonConformance(BinItemSelection.StockItemID, "Non conformance: " + BinItemSelection.ItemCode, "StockItem", async () => await ConfirmFail());
                        await PushAsync(nc);
                    }
                    else
                    {
                        await ConfirmFail();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        private async Task ConfirmFail()
        {
            List<AnalysisCodeMapping> analysisCodeMapping = null;
            try
            {
                // A stored API version of 48 or more loads stock analysis codes from the server.
                // Version 47 or below, or no stored version (the default 0), gives an empty list
                // and skips the codes page.
                var versionNumber = Preferences.Get("SoftAPIVersionNumber", 0);

                if (versionNumber > 47)
                {
                    await LoadAction(async () =>
                    {
                        try
                        {
                            analysisCodeMapping = (await DataService.GetInspectionStockAnalysisCodes("Stock Tran")).ToList();
                        }
                        catch (Exception e)
                        {
                            ErrorHandler.HandleError(e, quietly: true);
                        }
                    }, "Loading Stock Analysis Codes");
                }
                //Older API versions have no analysis codes.
                else
                {
                    analysisCodeMapping = new List<AnalysisCodeMapping>();
                }

                // A warehouse ID setting that parses as a number, such as "12", sets the fail
                // warehouse with its named setting. An empty or non-numeric value falls back to
                // the logged-in user's warehouse ID and name.
                var failBinWarehouseID = LocalRepo.SingleOrDefault<Setting>(s => s.Key == "InspectionFailedWarehouseID").Result?.Value;

                if (long.TryParse(failBinWarehouseID, out long wid))
                {
                    DefaultWarehouseID = wid;
                    var sDefaultWarehouseName = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "InspectionFailedWarehouseName");
                    DefaultWarehouseName = sDefaultWarehouseName?.Value;
                }
                else
                {
                    DefaultWarehouseID = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID;
                    DefaultWarehouseName = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseName;
                }

                // The fail bin name is read whichever branch chose the warehouse; it may be null
                // when the setting is absent.
                var sDefaultBinName = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "InspectionFailedBinName");

                DefaultBinName = sDefaultBinName?.Value;

                // With no codes to collect, the fail goes on directly. Otherwise the codes page is
                // pushed, and its callback continues the fail with the values the user entered.
                if (analysisCodeMapping.Count() == 0)
                {
                    await ActionConfirmFail(BinItemSelection, analysisCodeMapping);
                }
                else
                {
                    await PushAsync(new AnalysisCodesList(analysisCodeMapping, BinItemSelection, "Fail Inspection", false,
                        async (BinItemSelection, AnalysisCodeMapping) =>
                        {
                            await ActionConfirmFail(BinItemSelection, AnalysisCodeMapping);
                        }));
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        private async Task ActionConfirmFail(BinItemSelection BinItemSelection, List<AnalysisCodeMapping> AnalysisCodeMapping)
        {
            try
            {
                // bool.TryParse ignores case, so "True" or "true" turns on the bin prompt; any
                // other value, or no setting, fails the stock with target bin 0.
                var isInspectionPromptForFailedBin = LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsInspectionPromptForFailedBin").Result?.Value;

                if (bool.TryParse(isInspectionPromptForFailedBin, out bool retval) && retval == true)
                {
                    // The picker opens prefilled with the fail defaults for this stock item. A
                    // picked destination replaces those defaults for the rest of this screen's
                    // life, and cancelling, which gives null, still goes on with target bin 0.
                    await PushAsync(new SelectSingleBin(async (resultBinAndShippingContainerDestination) =>
                    {
                        if (resultBinAndShippingContainerDestination != null)
                        {
                            DefaultWarehouseID = resultBinAndShippingContainerDestination.WarehouseID;
                            DefaultWarehouseName = resultBinAndShippingContainerDestination.WarehouseName;
                            DefaultBinName = resultBinAndShippingContainerDestination.BinName;

                            ActionConfirmFail_Post(BinItemSelection, AnalysisCodeMapping, resultBinAndShippingContainerDestination.BinItemID);
                        }
                        else
                        {
                            ActionConfirmFail_Post(BinItemSelection, AnalysisCodeMapping, 0);
                        }
                    }, false, true, true, BinItemSelection.StockItemID, DefaultBinName, DefaultWarehouseID, DefaultWarehouseName, "Select Target Bin", "Scan a Bin Location"));
                }
                else
                {
                    ActionConfirmFail_Post(BinItemSelection, AnalysisCodeMapping, 0);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        /// <summary>
        /// This method is async void, so its callers keep going at once and do not wait for the
        /// fail to post.
        /// </summary>
        private async void ActionConfirmFail_Post(BinItemSelection BinItemSelection, List<AnalysisCodeMapping> AnalysisCodeMapping, long TargetBinItemID)
        {
            try
            {
                await LoadAction(async () =>
                {

                    try
                    {
                        // The target bin is stored on the selection before the call, because
                        // FailInspectedStock takes the target from the selection itself.
                        BinItemSelection.TargetBinItemID = TargetBinItemID;

                        // Anything that throws from here on is handled quietly inside the loading
                        // action, so a failed server call skips the pops, the toast and the list
                        // refresh.
                        await DataService.FailInspectedStock(BinItemSelection, AnalysisCodeMapping);
                        // An extra pop is made only when codes were collected, matching the case
                        // where ConfirmFail pushed the codes page.
                        if (AnalysisCodeMapping.Count > 0)
                        {
                            await PopAsync();
                        }
                        MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "Item " + BinItemSelection.ItemCode + " failed inspection", 3));

                        // Only codes the user filled in go into the posted message; values
                        // "Damaged", "" and "Wet" give "Inspection failed - Damaged - Wet".
                        var analysisCodeMappingnString = AnalysisCodeMapping.Where(w => !string.IsNullOrEmpty(w.Value)).ToList();

                        if (analysisCodeMappingnString.Count > 0)
                        {
                            var message = "Inspection failed";

                            foreach (var item in analysisCodeMappingnString)
                            {
                                message += " - " + item.Value;
                            }

                            // Messages are cut to their first 512 characters before posting.
                            if (message.Length > 512) //crop long messages
                            {
                                message = message.Substring(0, 512);
                            }

                            // The note is posted against the selection's bin name and stock item,
                            // through the same bin-scan-failure call that the pass path uses.
                            await DataService.PostBinScanFailure(BinItemSelection.BinName, message, "Bin", BinItemSelection.StockItemID);
                        }
                        WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                        // This pop leaves the inspection screen, and the message that follows
                        // tells listeners to reload the put-away list.
                        await PopAsync();
                        MessagingCenter.Send(new object(), "PutAwayListRefresh");

                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e, quietly: true);
                    }
                }, "Failing Item");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// showMessages is true when the user starts the pass and false for auto-confirm, where a
        /// failed check returns quietly.
        /// </summary>
        private async Task TryConfirmPass(bool showMessages)
        {
            List<AnalysisCodeMapping> analysisCodeMapping = null;
            try
            {
                if (ValidateAtConfirm(showMessages))
                {
                    var versionNumber = Preferences.Get("SoftAPIVersionNumber", 0);

                    // Uses the same version check as ConfirmFail: 48 or more loads codes, and
                    // older or unset versions get an empty list.
                    if (versionNumber > 47)
                    {

                        await LoadAction(async () =>
                                {
                                    try
                                    {
                                        analysisCodeMapping = (await DataService.GetInspectionStockAnalysisCodes("Stock Tran")).ToList();
                                    }
                                    catch (Exception e)
                                    {
                                        ErrorHandler.HandleError(e, quietly: true);
                                    }
                                }, "Loading Stock Analysis Codes");
                    }
                    //Older API versions have no analysis codes.
                    else
                    {
                        analysisCodeMapping = new List<AnalysisCodeMapping>();
                    }

                    // With no codes to collect, the pass runs directly. Otherwise the codes page
                    // is pushed, and its callback runs the pass with the user's values.
                    if (analysisCodeMapping.Count() == 0)
                    {
                        await ActionConfirmPass(BinItemSelection, analysisCodeMapping);
                    }
                    else
                    {
                        await PushAsync(new AnalysisCodesList(analysisCodeMapping, BinItemSelection, "Pass Inspection", false,
                          async (BinItemSelection, AnalysisCodeMapping) =>
                          {
                              await ActionConfirmPass(BinItemSelection, AnalysisCodeMapping);

                          }));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        private async Task ActionConfirmPass(BinItemSelection BinItemSelection, List<AnalysisCodeMapping> AnalysisCodeMapping)
        {
            try
            {
                await LoadAction(async () =>
                {
                    try
                    {
                        // The pass sends the stock to PassBinName, the receipt bin read in Setup.
                        await DataService.PassInspectedStock(BinItemSelection, PassBinName, AnalysisCodeMapping);
                        // Pops the codes page first, and only when codes were collected, since
                        // that page is pushed only in that case.
                        if (AnalysisCodeMapping.Count > 0)
                        {
                            await PopAsync();
                        }
                        MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "Item " + BinItemSelection.ItemCode + " passed inspection", 3));

                        // Builds "Inspection passed - value - value" from the non-empty code
                        // values, cuts it to 512 characters and posts it against the bin and stock
                        // item, as the fail path does.
                        var analysisCodeMappingnString = AnalysisCodeMapping.Where(w => !string.IsNullOrEmpty(w.Value)).ToList();

                        if (analysisCodeMappingnString.Count > 0)
                        {
                            var message = "Inspection passed";

                            foreach (var item in analysisCodeMappingnString)
                            {
                                message += " - " + item.Value;
                            }

                            if (message.Length > 512) //crop long messages
                            {
                                message = message.Substring(0, 512);
                            }

                            await DataService.PostBinScanFailure(BinItemSelection.BinName, message, "Bin", BinItemSelection.StockItemID);
                        }

                        WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                        // The last pop leaves the inspection screen; the refresh message follows
                        // it so list views can reload.
                        await PopAsync();
                        MessagingCenter.Send(new object(), "PutAwayListRefresh");
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e, quietly: true);
                    }
                }, "Passing Item");
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, quietly: true);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: a zero selected quantity fails
        /// silently even when showMessages is true. Serial counts that do not match the quantity,
        /// and an unset bin, only show alerts when asked.
        /// </summary>
        private bool ValidateAtConfirm(bool showMessages)
        {
            try
            {
                if (!ConfirmPassCommand.CanExecute(null))
                    return false;

                if (BinItemSelection.InvalidSerials)
                {
                    if (showMessages)
                        RequestAlert("Validation Error", "Serial Number quantity does not match selected quantity.", "OK", WMSoundPlayer.Sounds.Attention);

                    return false;
                }

                if (BinItemSelection.BinItem == null)
                {
                    if (showMessages)
                        RequestAlert("Validation Error", "The bin has not been set.", "OK", WMSoundPlayer.Sounds.Attention);

                    return false;
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The bin text shows the bin item's name, or "SCAN BIN" while no bin is set; call it after
        /// every change to the selection's bin so the display stays in step.
        /// </summary>
        private void ValidateBin()
        {
            try
            {
                BinName = BinItemSelection.BinItem == null
                    ? "SCAN BIN"
                    : BinItemSelection.BinItem.Name;
            }
            catch
            {
                throw;
            }
        }

        #endregion Methods
    }
}
