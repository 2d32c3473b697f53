/*
 * Lets the user pick, scan, enter, create or label-print the shipping containers for one
 * reference, and hands each chosen container to a caller-supplied callback. Boxes is the list on
 * screen, and _boxesAllBeforeFilterList is the unfiltered snapshot behind it. LoadDataInternal
 * fills the snapshot from Boxes, and FilterList rebuilds Boxes from the snapshot whenever
 * IncludeLabelPrintedFilter changes or a single label is printed. Scans, typed numbers and list
 * taps all end in BoxSelectedAction, and each chosen container is also stored as a Barcode in the
 * local repository. The chosen container type is kept in the local
 * "LastSelectedShippingContainerType" setting and restored when the view model is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.SOP;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Works as a scan handler, so scanned barcodes reach HandleScan while this view model is
    /// active; the list behaviour comes from the WHListVM base class.
    /// </summary>
    public class BoxSelectionVM : WHListVM<ShippingContainer>, IScanHandler
    {
        private BoxForeignType _foreignType;

        public BoxForeignType ForeignType
        {
            get { return _foreignType; }
            set
            {
                if (_foreignType == value)
                    return;
                _foreignType = value;
                OnPropertyChanged(nameof(ForeignType));
            }
        }
        /// <summary>
        /// ForeignID, Reference, StoreID and SOPOrderReturnID are set by the caller and passed
        /// through to the print and box-creation requests below; none of them is changed here.
        /// </summary>
        private long _foreignID;
        private string _reference;
        private string _storeID;
        private long _sopOrderReturnID;
        public long ForeignID
        {
            get { return _foreignID; }
            set
            {
                if (_foreignID == value)
                    return;

                _foreignID = value;
                OnPropertyChanged(nameof(ForeignID));
            }
        }

        public string Reference
        {
            get { return _reference; }
            set
            {
                if (string.Equals(_reference, value, StringComparison.Ordinal))
                    return;

                _reference = value;
                OnPropertyChanged(nameof(Reference));
            }
        }

        public string StoreID
        {
            get { return _storeID; }
            set
            {
                if (string.Equals(_storeID, value, StringComparison.Ordinal))
                    return;

                _storeID = value;
                OnPropertyChanged(nameof(StoreID));
            }
        }

        /// <summary>
        /// Sent with every box creation and label request so the server can tie boxes to the return
        /// order.
        /// </summary>
        public long SOPOrderReturnID
        {
            get { return _sopOrderReturnID; }
            set
            {
                if (_sopOrderReturnID == value)
                    return;

                _sopOrderReturnID = value;
                OnPropertyChanged(nameof(SOPOrderReturnID));
            }
        }

        /// <summary>
        /// Unfiltered snapshot that FilterList reads from. When ShowToteOption is true it is the
        /// same list instance as Boxes, so adding to one adds to the other; the Contains checks
        /// where boxes are added stop duplicates in that case.
        /// </summary>
        public List<ShippingContainer> _boxesAllBeforeFilterList;
        private bool _showToteOption;

        /// <summary>
        /// When false, tote containers are hidden from Boxes and from both type pickers.
        /// </summary>
        public bool ShowToteOption
        {
            get { return _showToteOption; }
            set
            {
                if (_showToteOption == value)
                    return;

                _showToteOption = value;
                // The type list and the picker command both read ShowToteOption, so bindings to
                // them are refreshed here too.
                OnPropertyChanged(nameof(ListOfShippingContainerTypes));
                OnPropertyChanged(nameof(ActionPackageSelection));
                OnPropertyChanged(nameof(ShowToteOption));
            }
        }
        private bool _includeLabelPrintedFilter;

        /// <summary>
        /// False shows only boxes without a printed label; changing it re-runs FilterList through
        /// the PropertyChanged handler wired in the constructor.
        /// </summary>
        public bool IncludeLabelPrintedFilter
        {
            get { return _includeLabelPrintedFilter; }
            set
            {
                if (_includeLabelPrintedFilter == value)
                    return;

                _includeLabelPrintedFilter = value;
                OnPropertyChanged(nameof(IncludeLabelPrintedFilter));
            }
        }
        private int _defaultQuantityForAutoGenerateLabels = 1;

        /// <summary>
        /// Starting quantity placed in the auto-generate label request before the confirmation page
        /// is shown.
        /// </summary>
        public int DefaultQuantityForAutoGenerateLabels
        {
            get { return _defaultQuantityForAutoGenerateLabels; }
            set
            {
                if (_defaultQuantityForAutoGenerateLabels == value)
                    return;

                _defaultQuantityForAutoGenerateLabels = value;

                OnPropertyChanged(nameof(DefaultQuantityForAutoGenerateLabels));
            }
        }

        private List<ShippingContainer> _boxes;
        /// <summary>
        /// Assigning a list also moves SelectedShippingContainerType to the type of the first shown
        /// box.
        /// </summary>
        public List<ShippingContainer> Boxes
        {
            get
            {
                return _boxes;
            }
            set
            {
                // Equals on lists compares references, so assigning the same list again does
                // nothing; callers that change the list in place build a new list to get a
                // refresh.
                if (Equals(_boxes, value))
                    return;

                // With totes allowed, the given list is kept as is, so later changes to Boxes
                // reach the caller's list.
                if (ShowToteOption)
                {
                    if (value?.Count > 0)
                        SelectedShippingContainerType = value[0].ShippingContainerType;

                    _boxes = value;
                    OnPropertyChanged(nameof(PrintBoxLabels));
                    OnPropertyChanged(nameof(Boxes));
                    return;
                }

                //for now supress tote boxes from showing on screen, until the where issues are sorted
                if (value != null)
                {
                    // Example: given [Tote T1, Package P1, Sack S1], the first non-tote box is P1,
                    // so the selected type becomes Package and Boxes becomes the new list [P1,
                    // S1].
                    if (value.Where(w => w.ShippingContainerType != ShippingContainerType.Tote).ToList().Count > 0)
                    {
                        SelectedShippingContainerType = value.Where(w => w.ShippingContainerType != ShippingContainerType.Tote).ToList()[0].ShippingContainerType;
                    }
                }

                // Stores a filtered copy, not the caller's list, so in this branch adding to Boxes
                // does not change the list passed in.
                _boxes = value.Where(w => w.ShippingContainerType != ShippingContainerType.Tote).ToList();

                OnPropertyChanged(nameof(PrintBoxLabels));
                OnPropertyChanged(nameof(Boxes));
            }
        }



        /// <summary>
        /// Callback run for each container the user picks, scans or creates. The await statements
        /// that call it expect it to be assigned, because awaiting the null produced by ?. on an
        /// unset callback throws.
        /// </summary>
        public Func<ShippingContainer, Task> BoxSelectedAction
        {
            get { return _boxSelectedAction; }
            set
            {
                if (Equals(_boxSelectedAction, value))
                    return;

                _boxSelectedAction = value;
                OnPropertyChanged(nameof(BoxSelectedAction));
            }
        }

        /// <summary>
        /// The setter notifies all dependent display properties and then saves the new type to
        /// local settings on a separate task that is not awaited, so the write can finish after the
        /// setter returns.
        /// </summary>
        public ShippingContainerType SelectedShippingContainerType
        {
            get { return selectedShippingContainerType; }
            set
            {
                if (selectedShippingContainerType == value)
                    return;

                selectedShippingContainerType = value;
                OnPropertyChanged(nameof(SelectedShippingContainerTypeName));
                OnPropertyChanged(nameof(PrintBoxLabels));
                OnPropertyChanged(nameof(SelectedShippingContainerTypeNamePlural));
                OnPropertyChanged(nameof(ShippingContainerIcon));
                OnPropertyChanged(nameof(SelectedShippingContainerType));
                // Runs UpdateSetting off the calling thread; its exceptions are caught and sent to
                // the error handler inside UpdateSetting.
                new Task(async () =>
                {
                    await UpdateSetting(value);
                }).Start();
            }
        }

        public string SelectedShippingContainerTypeName => Enum.GetName(typeof(ShippingContainerType), SelectedShippingContainerType);
        /// <summary>
        /// Looks up the member of ShippingContainerTypePlural that has the same numeric value as
        /// the selected type, so the two enums must be kept in the same order.
        /// </summary>
        public string SelectedShippingContainerTypeNamePlural => Enum.GetName(typeof(ShippingContainerTypePlural), SelectedShippingContainerType);

        private bool _isPrintBoxSingleLabelMessaging;

        /// <summary>
        /// Restores the last chosen container type and the single-label messaging flag, then
        /// listens for its own property changes. The repository reads block on .Result, and any
        /// failure goes to the resolved error handler instead of stopping construction.
        /// </summary>
        public BoxSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                // Reads the setting that UpdateSetting writes, keyed by the type's enum name.
                var LocalStorageSettingForLastUsedShippingContainerType = repo.SingleOrDefault<Setting>(c => c.Key == "LastSelectedShippingContainerType").Result;
                if (LocalStorageSettingForLastUsedShippingContainerType != null)
                {
                    // Goes through the property setter, so notifications and a setting write
                    // follow unless the stored value equals the field's current value.
                    SelectedShippingContainerType = (ShippingContainerType)Enum.Parse(typeof(ShippingContainerType), LocalStorageSettingForLastUsedShippingContainerType?.Value);
                }
                else
                {
                    SelectedShippingContainerType = ShippingContainerType.Package;
                }
                // The flag is read from the "PrintBoxSingleLabelMessaging" setting only when
                // ForeignType is SalesOrder at this point; a missing or unparsable value gives
                // false.
                if (ForeignType == BoxForeignType.SalesOrder)
                {
                    IsPrintBoxSingleLabelMessaging = bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "PrintBoxSingleLabelMessaging").Result?.Value, out var result) && result;
                }
                else
                {
                    IsPrintBoxSingleLabelMessaging = false;
                }

                // Subscribed last, after the initial assignments, so only later changes reach the
                // handler.
                PropertyChanged += BoxSelectionVM_PropertyChanged;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Re-filters the list when the label-printed filter is toggled; no other property change
        /// does anything here.
        /// </summary>
        private void BoxSelectionVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(IncludeLabelPrintedFilter))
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
        /// Upserts the "LastSelectedShippingContainerType" setting with the enum name of the given
        /// type: it inserts a new Setting if none exists and otherwise updates the existing one.
        /// </summary>
        private async Task UpdateSetting(ShippingContainerType ShippingContainerType)
        {
            try
            {
                var LocalStorageSettingForLastUsedShippingContainerType = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "LastSelectedShippingContainerType");
                if (LocalStorageSettingForLastUsedShippingContainerType == null)
                {
                    LocalStorageSettingForLastUsedShippingContainerType = new Setting();
                    LocalStorageSettingForLastUsedShippingContainerType.Key = "LastSelectedShippingContainerType";
                    LocalStorageSettingForLastUsedShippingContainerType.Value = ShippingContainerType.ToString();
                    await LocalRepo.Insert(LocalStorageSettingForLastUsedShippingContainerType);
                }
                else
                {
                    LocalStorageSettingForLastUsedShippingContainerType.Value = ShippingContainerType.ToString();
                    await LocalRepo.Update(LocalStorageSettingForLastUsedShippingContainerType);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        /// <summary>
        /// Turns a scanned barcode into a selected container. A number already in Boxes is reused;
        /// any other value is sent to ValidateAndCreateNewBox, and if that returns a container it
        /// is added to Boxes, saved locally and announced. In both cases the container is passed to
        /// BoxSelectedAction and added to the snapshot.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // For a full store barcode, the whole scanned text is used as the box number
                // instead of the parsed value.
                if (barcode.Type == BarcodeType.FullStoreBarcode)
                {
                    barcode.Value = barcode.FullScannedBarcode;
                }
                // Container barcodes are stored with type BarcodeType.Package plus the container
                // type's enum value, so this range admits every type up to and including the tote
                // offset; other barcode types are ignored.
                if (barcode.Type >= 0 && barcode.Type <= BarcodeType.Package + (int)ShippingContainerType.Tote)
                {
                    await LoadAction(async () =>
                    {
                        ShippingContainer nextSO = null;
                        // Matching is by exact Number; if Boxes is null, the ?? false sends the
                        // value to the creation path.
                        if (Boxes?.Select(s => s.Number).Contains(barcode.Value) ?? false)
                        {
                            nextSO = Boxes?.Where(s => s.Number == barcode.Value).FirstOrDefault();
                        }
                        else
                        {
                            // A null result means the value was not accepted as a box, so nothing
                            // is selected and the callback does not run.
                            nextSO = await BarcodeClass.ValidateAndCreateNewBox(Reference, barcode.Value, SelectedShippingContainerType, StoreID, SOPOrderReturnID);
                            if (nextSO == null)
                                return;
                            // The created container is given the currently selected type, which
                            // then sets the barcode type offset stored by
                            // AddPackageBarcodeToLocalStorage.
                            nextSO.ShippingContainerType = SelectedShippingContainerType;
                            FormsToolkit.MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"{Enum.GetName(typeof(ShippingContainerType), SelectedShippingContainerType)} {nextSO.Number} selected", 3));
                            //avois Boxes , add does not fire propety changed
                            var tmpBoxes = Boxes;

                            // Assigning the empty list runs the setter, which keeps either that
                            // list or an empty filtered copy; AddRange and Add then fill whichever
                            // list Boxes now holds.
                            Boxes = new List<ShippingContainer>();
                            Boxes.AddRange(tmpBoxes);
                            Boxes.Add(nextSO);
                            await AddPackageBarcodeToLocalStorage(nextSO);
                            WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                            // Needed because the Add calls above change the list without going
                            // through the setter.
                            OnPropertyChanged(nameof(Boxes));
                        }
                        // Runs for both reused and newly created containers, before the snapshot
                        // update below.
                        await BoxSelectedAction?.Invoke(nextSO);
                        // Kept in the snapshot so FilterList does not drop it; added after the
                        // caller's action, as the snapshot may be the caller's own list.
                        if (_boxesAllBeforeFilterList != null && !_boxesAllBeforeFilterList.Contains(nextSO))
                            _boxesAllBeforeFilterList.Add(nextSO);
                    }, "Selecting box");
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Builds the snapshot that FilterList works from, using the current Boxes instead of a
        /// data service call. On failure the error is handled and null is returned.
        /// </summary>
        protected override async Task<IEnumerable<ShippingContainer>> LoadDataInternal()
        {
            try
            {
                // With totes allowed, the snapshot is Boxes itself; otherwise it is a separate
                // copy without totes.
                if (ShowToteOption)
                    _boxesAllBeforeFilterList = Boxes;
                else
                {
                    _boxesAllBeforeFilterList = Boxes.Where(w => w.ShippingContainerType != ShippingContainerType.Tote).ToList();
                }
                return _boxesAllBeforeFilterList;

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Expects the snapshot to be filled by LoadDataInternal first. Example: with snapshot [A
        /// printed, B unprinted] and the filter off, Boxes becomes [B]; with it on, Boxes becomes
        /// [A, B].
        /// </summary>
        protected override void FilterList()
        {
            try
            {
                // Assigning a new filtered list changes the reference, so the Boxes setter raises
                // the change and the view refreshes.
                if (!IncludeLabelPrintedFilter)
                {
                    Boxes = _boxesAllBeforeFilterList.Where(w => !w.IsLabelPrinted).ToList();
                }
                else
                {
                    Boxes = _boxesAllBeforeFilterList;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Cancel text for both choice prompts; a result equal to it is treated as no choice.
        /// </summary>
        const string CANCEL = "Cancel";
        private Func<ShippingContainer, Task> _boxSelectedAction;
        private ShippingContainerType selectedShippingContainerType;
        /// <summary>
        /// A new Command is built on each read; it offers the container type names in a blocking
        /// choice prompt and applies the picked one.
        /// </summary>
        public ICommand ActionPackageSelection
        {
            get
            {
                return new Command(() =>
                {

                    string[] list;
                    if (ShowToteOption)
                    {
                        // "None" is never offered; "Tote" is offered only when totes are shown.
                        list = Enum.GetNames(typeof(ShippingContainerType)).Where(w => w != "None").ToArray();
                    }
                    else
                    {
                        list = Enum.GetNames(typeof(ShippingContainerType)).Where(w => w != "None" && w != "Tote").ToArray();
                    }

                    MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice
                    {
                        Items = list,
                        Title = "",
                        Cancel = CANCEL,
                        OnCompleted = async result =>
                        {
                            try
                            {
                                if (result != CANCEL)
                                {
                                    // The prompt returns the enum name as text, so it is parsed
                                    // back; text that does not parse is ignored.
                                    if (Enum.TryParse<ShippingContainerType>(result, out var newShippingContainerType))
                                    {
                                        SelectedShippingContainerType = newShippingContainerType;
                                        OnPropertyChanged(nameof(SelectedShippingContainerType));
                                        await UpdateSetting(SelectedShippingContainerType);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorHandler.HandleError(ex);
                            }
                        }
                    });
                });
            }
        }
        public bool AllowShippingContainerTypeSelection => true;
        /// <summary>
        /// Lets the user type a barcode value; the text is resolved into a Barcode by the barcode
        /// service and then goes through HandleScan, so typed and scanned values follow the same
        /// rules.
        /// </summary>
        public ICommand EnterPackageNumber
        {
            get
            {
                return new Command(async () =>
                {
                    string boxValue = await InputControls.InputBox(_Navigation, "Barcode Value", "Enter the text value:", "", "", "", true);
                    if (!string.IsNullOrEmpty(boxValue))
                    {
                        var barcode = await AppContainer.Container.Resolve<IBarcodeService>().Resolve(boxValue, null);
                        Barcode match = barcode;
                        // HandleScan is run on the main thread because it changes Boxes and shows
                        // UI feedback.
                        Device.BeginInvokeOnMainThread(async () => { await HandleScan(match); });
                    }
                });
            }
        }


        public ICommand PrintBoxLabelsCommand
        {
            get
            {
                return new RelayCommand(OnPrintBoxLabels, nothing => true, this);
            }
        }
        /// <summary>
        /// Prints labels for every box currently shown and then closes the page; errors are sent to
        /// the error handler.
        /// </summary>
        private async void OnPrintBoxLabels(object nothing)
        {
            try
            {
                await OnPrintBoxLabelsInternal(Boxes);
                await PopAsync();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        /// <summary>
        /// Sends one label request per given box, each with quantity 1, the selected container type
        /// and the default printer. It then adds any returned label whose Description is not
        /// already a box number as a new box, runs the callback for it and stores its barcode.
        /// Errors inside the load action are handled there; errors while building the request are
        /// rethrown to the caller.
        /// </summary>
        private async Task OnPrintBoxLabelsInternal(List<ShippingContainer> boxesToPrint, bool SuppressSendToPrinter = false)
        {
            try
            {
                // A missing "DefaultUserLabelPrinter" setting gives a null printer name in every
                // label.
                var defaultPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                PrintBoxLabelsRequest oPrintBoxLabelsRequest = new PrintBoxLabelsRequest()
                {
                    BoxLabels = new List<Models.Objects.Stock.Requests.PrintLabelRequest>(),
                    SuppressSendToPrinter = SuppressSendToPrinter
                };
                // An empty list still sends a request, just with no labels.
                foreach (var box in boxesToPrint)
                {
                    var lb = new Models.Objects.Stock.Requests.PrintLabelRequest
                    {
                        Description = box.Number,
                        ForeignID = box.ShippingContainerID,
                        ShippingContainerType = SelectedShippingContainerType,
                        Quantity = 1,
                        Source = Models.Objects.Stock.Requests.PrintLabelRequest.SourceType.SalesOrder,
                        PrinterName = defaultPrinter?.Value,
                        StoreID = StoreID,
                        SOPOrderReturnID = SOPOrderReturnID
                    };
                    oPrintBoxLabelsRequest.BoxLabels.Add(lb);
                }

                // Wrapped in LoadAction with the "Printing Labels" message shown while the request
                // runs.
                await LoadAction(async () =>
                {
                    try
                    {
                        var result = await DataService.PrintBoxLabels(oPrintBoxLabelsRequest);

                        foreach (var PrintLabelRequest in result.BoxLabels)
                        {
                            // Returned labels are matched to boxes by Description against Number,
                            // so only labels for numbers not yet listed create new boxes.
                            if(!Boxes.Any(a => a.Number == PrintLabelRequest.Description))
                            {
                                var oBox = new ShippingContainer()
                                {
                                    ShippingContainerID = PrintLabelRequest.ForeignID,
                                    Number = PrintLabelRequest.Description,
                                    ShippingContainerType = SelectedShippingContainerType
                                };
                                Boxes.Add(oBox);
                                // Called before the snapshot update and the local barcode insert,
                                // in the same order as in HandleScan.
                                await BoxSelectedAction?.Invoke(oBox);
                                if (_boxesAllBeforeFilterList != null && !_boxesAllBeforeFilterList.Contains(oBox))
                                    _boxesAllBeforeFilterList.Add(oBox);
                                var boxBarcode = new Barcode
                                {
                                    DisplayName = oBox.Number,
                                    Value = oBox.Number,
                                    ForeignID = oBox.ShippingContainerID,
                                    Type = BarcodeType.Package + (int)oBox.ShippingContainerType
                                };

                                await LocalRepo.Insert(boxBarcode);
                            }
                            
                        }

                        //avois Boxes , add does not fire propety changed
                        // The same list is rebuilt into a new instance so the reference check in
                        // the setter passes and the view refreshes.
                        var tmpBoxes = Boxes;

                        Boxes = new List<ShippingContainer>();
                        Boxes.AddRange(tmpBoxes);
                        OnPropertyChanged(nameof(Boxes));
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }
                }, "Printing Labels");
            }
            catch
            {
                throw;
            }
        }
        public ICommand AutoGenerateCommand
        {
            get
            {
                return new RelayCommand(OnAutoGenerate, nothing => true, this);
            }
        }

        private async void OnAutoGenerate(object nothing)
        {
            try
            {

                var defaultPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                PrintLabelRequest pr = new PrintLabelRequest()
                {
                    Description = Reference,
                    ForeignID = 0,
                    Quantity = DefaultQuantityForAutoGenerateLabels,
                    Source = Models.Objects.Stock.Requests.PrintLabelRequest.SourceType.SalesOrder,
                    PrinterName = defaultPrinter?.Value,
                    StoreID = StoreID,
                    SOPOrderReturnID = SOPOrderReturnID,
                };
                var BoxesGenerated = new List<ShippingContainer>();

                // BoxesGenerated is shared by both callbacks: the one given a quantity fills it,
                // and the one given SuppressSendToPrinter prints whatever it holds at that time.
                await PushAsync(new ConfirmSOBoxLabelPrinting(pr, true, async item =>
                {
                    await OnPrintBoxLabelsInternal(BoxesGenerated, item.SuppressSendToPrinter);
                }, null, async item =>
                {
                    // Example: a quantity of 3 adds three containers, each numbered with Reference
                    // and with no container ID set.
                    for (int i = 0; i < item.Quantity; i++)
                    {
                        BoxesGenerated.Add(new ShippingContainer() { Number = Reference });
                    }
                }));


            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        public ICommand AutoGenerateNextCommand
        {
            get
            {
                return new RelayCommand(OnAutoGenerateNext, nothing => true, this);
            }
        }
        /// <summary>
        /// Asks ValidateAndCreateNewBox for a box using an empty value instead of a scanned number;
        /// if one comes back, it is selected and stored the same way as a tapped item, and the page
        /// is closed.
        /// </summary>
        private async void OnAutoGenerateNext(object nothing)
        {
            try
            {
                // A null result leaves the page open and does nothing else.
                var nextSO = await BarcodeClass.ValidateAndCreateNewBox(Reference, "", SelectedShippingContainerType, StoreID, SOPOrderReturnID);
                if (nextSO != null)
                {
                    await BoxSelectedAction?.Invoke(nextSO);
                    await AddPackageBarcodeToLocalStorage(nextSO);
                    await PopAsync();
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Prints one label for the tapped box using ForeignID, then marks the box as printed.
        /// </summary>
        public ICommand PrintBoxSingleLabelCommand
        {
            get
            {
                return new Command<ShippingContainer>(async item =>
                {
                    try
                    {
                        // ForeignID is sent together with the box's ID and number, so it must
                        // already be set by the caller.
                        await DataService.PrintBoxSingleLabel(ForeignID, item.ShippingContainerID, item.Number);
                        item.IsLabelPrinted = true;
                        RequestAlert("Print Single Box Label", $"Box {item.Number} label requested.", "OK", WMSoundPlayer.Sounds.Success);
                        // Re-filtering after setting IsLabelPrinted hides the box when printed
                        // boxes are filtered out; the flag is set on the same object held in the
                        // snapshot, so the snapshot sees it too.
                        FilterList();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }
                });
            }
        }


        /// <summary>
        /// A tap on a list item selects that box: the callback runs, its barcode is stored and the
        /// page closes, in that order.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command<ShippingContainer>(async item =>
                {
                    try
                    {
                        await BoxSelectedAction?.Invoke(item);

                        await AddPackageBarcodeToLocalStorage(item);

                        await PopAsync();
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }
        /// <summary>
        /// Stores the container as a local Barcode so later scans of its number resolve to it;
        /// errors are passed to the caller.
        /// </summary>
        private async Task AddPackageBarcodeToLocalStorage(ShippingContainer ShippingContainer)
        {
            try
            {
                // A container type with enum value n is stored as BarcodeType.Package + n, the
                // same encoding used in OnPrintBoxLabelsInternal and accepted by the range check
                // in HandleScan.
                var barcode = new Barcode
                {
                    DisplayName = ShippingContainer.Number,
                    Value = ShippingContainer.Number,
                    ForeignID = ShippingContainer.ShippingContainerID,
                    Type = BarcodeType.Package + (int)ShippingContainer.ShippingContainerType //so the type will be sshipping container type adding then do conversion later 
                };
                await LocalRepo.Insert(barcode);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Raised again whenever Boxes or the selected type changes, so its menu text stays
        /// current. It shows the label menu only when a single package label definition exists
        /// locally, and otherwise shows an alert.
        /// </summary>
        public ICommand PrintBoxLabels
        {
            get
            {
                return new Command(() =>
                {
                    try
                    {
                        // Blocks on the repository query with .Result.
                        if (LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.SinglePackageLabel).Result.Count > 0)
                        {
                            string sAutoGenerate = $"Auto Generate {SelectedShippingContainerTypeName} Labels";
                            // Uses the plural type name when any boxes are listed and the singular
                            // name otherwise.
                            string sPrint = Boxes?.Count > 0 ? $"Print Labels for Current {SelectedShippingContainerTypeNamePlural}" : $"Print Labels for Current {SelectedShippingContainerTypeName}";

                            Dictionary<string, ICommand> actions = new Dictionary<string, ICommand>();
                            // Both commands are built with a predicate that returns true, so here
                            // both menu items are added.
                            if (AutoGenerateCommand.CanExecute(null))
                            {
                                actions.Add(sAutoGenerate, AutoGenerateCommand);
                            }
                            if (PrintBoxLabelsCommand.CanExecute(null))
                            {
                                actions.Add(sPrint, PrintBoxLabelsCommand);
                            }

                            MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice
                            {
                                Items = actions.Keys.ToArray(),
                                Cancel = CANCEL,
                                OnCompleted = result =>
                                {
                                    // Only a result that matches a menu key runs a command; Cancel
                                    // and any other text do nothing.
                                    if (actions.Keys.Contains(result))
                                    {
                                        actions[result].Execute(null);
                                    }
                                }
                            });
                        }
                        else
                        {
                            RequestAlert("Label Definitions Error", "Single Package Label definitions are not setup/enabled, see System Settings.", "OK", WMSoundPlayer.Sounds.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Unlike the picker in ActionPackageSelection, this list still includes "None".
        /// </summary>
        public List<string> ListOfShippingContainerTypes => ShowToteOption ? Enum.GetNames(typeof(ShippingContainerType)).ToList() : Enum.GetNames(typeof(ShippingContainerType)).Where(w => w != "Tote").ToList();

        /// <summary>
        /// Returns the icon for the selected type; None and any unlisted value fall back to the
        /// package icon.
        /// </summary>
        public string ShippingContainerIcon
        {
            get
            {
                switch (SelectedShippingContainerType)
                {
                    case ShippingContainerType.Sack:
                        return MaterialIcons.Sack;
                    case ShippingContainerType.Package:
                        return MaterialIcons.PackageVariant;
                    case ShippingContainerType.Pallet:
                        return MaterialIcons.LayersTriple;
                    case ShippingContainerType.Boat:
                        return MaterialIcons.Ferry;
                    case ShippingContainerType.Trailer:
                        return MaterialIcons.Truck;
                    case ShippingContainerType.Tote:
                        return MaterialIcons.BasketFill;
                    default:
                        return MaterialIcons.PackageVariant;
                }
            }
        }

        /// <summary>
        /// Set once in the constructor from local settings.
        /// </summary>
        public bool IsPrintBoxSingleLabelMessaging
        {
            get
            {
                return _isPrintBoxSingleLabelMessaging;
            }
            set
            {
                if (_isPrintBoxSingleLabelMessaging == value)
                    return;

                _isPrintBoxSingleLabelMessaging = value;

                OnPropertyChanged(nameof(IsPrintBoxSingleLabelMessaging));
            }
        }

        /// <summary>
        /// An empty string is shown as this view model's loading message.
        /// </summary>
        public override string LoadingMessage => "";
    }

}
