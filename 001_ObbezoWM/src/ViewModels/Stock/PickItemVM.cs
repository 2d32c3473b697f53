/*
 * Drives one line of a pick list on a handheld warehouse screen: it holds the line, reads switches
 * from locally stored Setting rows, and decides when the user may pick, print labels, change bin
 * or flag a bin problem. Setup must run before the page shows, because every other member reads
 * PickListItem and the settings it caches. Scans come in through HandleScan and weights through
 * HandleWeight; both change the line's selected quantity, serials or current box, and may end in
 * CheckAutoConfirm. Confirming goes through TryConfirmPick, which validates, runs the caller's
 * BeforePickAction and PickAction delegates, then pops the page and calls SuccessCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using MvvmHelpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Obbezo.WM.Views.SOP;
using SQLite;
using Xamarin.Forms.Xaml;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// View model for picking or packing one PickListItem; it takes barcode input as an
    /// IScanHandler and scale readings as an IWeighingScaleHandler.
    /// </summary>
    public class PickItemVM : WHNavigationViewModel, IScanHandler, IWeighingScaleHandler
    {
        /// <summary>
        /// While true, HandleScan returns at once; it is raised only around the container-change
        /// question, so scans that arrive while that question is open are dropped.
        /// </summary>
        public bool IsHandleScanDisabled;
        /// <summary>
        /// Label definitions for the stock-item or despatch label, filtered and ordered in Setup
        /// and handed to OnConfirmPrintLabel for every source except works orders;
        /// PrintLabelCommandAvailable needs at least one.
        /// </summary>
        private List<LabelDefinition> LabelDefinitions = new List<LabelDefinition>();

        private PickListItem oPickListItem;
        private string binName;
        /// <summary>
        /// Backing value for the private AutoSetPickQuantityToRequiredQuantity property; Setup sets
        /// it from a setting and the stock item, and it steers the start-quantity branch there.
        /// </summary>
        private bool autoSetPickQuantityToRequiredQuantity;
        /// <summary>
        /// Called by TryConfirmPick right after the page is popped, whenever the user went ahead
        /// past the under-pick step.
        /// </summary>
        private Action successCallback;
        /// <summary>
        /// Caller-supplied work that records the pick; TryConfirmPick awaits it inside LoadAction
        /// and treats it as successful only if it does not throw.
        /// </summary>
        private Func<PickListItem, Task> pickAction;
        /// <summary>
        /// Optional caller-supplied gate run before PickAction; returning false skips PickAction
        /// but the page still closes.
        /// </summary>
        private Func<PickListItem, Task<bool>> beforePickAction;
        private bool _autoConfirm;
        private bool _allowAddBarcodeAtPick;
        private bool _fullPickOnly;
        private bool _isAllowQuantityEntry;
        private List<ShippingContainer> _availableContainers;
        private ShippingContainer _fromContainer;
        private ShippingContainer _currentContainer;
        private bool _isEnableSmartPicking;
        private bool _preventPickingFromInspectionBin;
        private bool _preventPickingFromPutAwayBin;
        private bool _preventPickingFromBulkStorageBins;
        private bool _preventPickingFromReturnBins;
        private bool _allowPicking;
        private bool _allocateSerials;
        private SelectSerialsVM selectSerialsVM;
        private bool _hideSalesOrderInfo;
        private bool _isPromptUserToConfirmEmptyBin;
        private string _footerInfoMessageText;
        /// <summary>
        /// Used as the action-sheet label and as the title of the yes/no question in BinChanged.
        /// </summary>
        private const string ChangeBin = "Change Bin";
        private const string FlagBinProblem = "Report Problem";
        /// <summary>
        /// Backing fields for ConfirmPickCommand, BinTapCommand and DescriptionTapCommand, all of
        /// which Setup assigns.
        /// </summary>
        private ICommand cpconfirmPickCommand;
        private ICommand btconfirmPickCommand;
        private ICommand btdescriptionPickCommand;
        private bool showFreeStockFigureForBin;

        /// <summary>
        /// Construction only passes the services to the base class; the object is not usable until
        /// Setup has been called with a line.
        /// </summary>
        public PickItemVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo,
            errorHandler)
        {

        }

        /// <summary>
        /// Wires this view model to one pick line. Order matters: PickListItem is set first because
        /// ValidateBin, TitleText and the settings logic below all read it; commands are created
        /// before ValidateBin; and startQuantity is applied after the settings are loaded, since
        /// the fractional-quantity branch depends on AutoSetPickQuantityToRequiredQuantity.
        /// Settings are read by blocking on .Result, so Setup runs synchronously to the end.
        /// </summary>
        public void Setup(PickListItem oPickListItem, System.Func<PickListItem, Task> pickAction,
            Action successCallback, bool fullPickOnly, decimal startQuantity, bool showUnAssignedTraceables = false,
            Func<PickListItem, Task<bool>> beforePickAction = null)
        {
            // Goes through the private setter, which raises change notifications for every binding
            // that derives from the line.
            PickListItem = oPickListItem;
            PickListItem.ShowUnAssignedTraceables = showUnAssignedTraceables;
            PickListItem.AllowAssigningOfUnAssignedTraceables = true;
            SuccessCallback = successCallback;
            PickAction = pickAction;
            BeforePickAction = beforePickAction;
            FullPickOnly = fullPickOnly;
            if (oPickListItem.StockItem != null)
            {
                // Turned on for every stock item picked through this screen, whatever it was
                // before.
                PickListItem.StockItem.RecordNosOnGoodsReceived = true;
            }

            // A serial picker is created only for bin-based lines whose item is traceable beyond
            // the Basic type; a null StockItem also passes the TraceableType check, because null
            // differs from Basic. HandleScan's default case hands unknown barcodes to this picker
            // when it exists.
            if (oPickListItem.LineType == PickListItem.LineTypeEnum.BinItem && oPickListItem.StockItem?.TraceableType != TraceableType.Basic)
            {
                // Resolves the factory delegate from the Autofac container and builds the picker
                // for this line; the true argument is passed through as it stands.
                SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>()(oPickListItem, true);
            }

            // The confirm button passes showMessages true so validation failures are shown;
            // NoOverlapCommand wraps it so repeated taps don't start overlapping confirms.
            ConfirmPickCommand = new NoOverlapCommand(new RelayCommand(async () => { await TryConfirmPick(true); }));
            DescriptionTapCommand =
                new RelayCommand(() =>
                {
                    RequestAlert(PickListItem.Code, PickListItem.Description, "OK", WMSoundPlayer.Sounds.None);
                });

            // Sets the bin caption, the free-stock flag and the quantity-entry flag from the
            // line's current bin before anything is shown.
            ValidateBin();

            bool tsa;
            // Each switch follows the same pattern: a missing Setting row gives a null Value,
            // bool.TryParse of null yields false, so any absent or unparsable setting counts as
            // off. Values such as "True" or "false" parse case-insensitively.
            bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AutoConfirmPick", false).Result?.Value,
                out tsa);
            this.AutoConfirm = tsa;

            bool tsb;
            bool.TryParse(
                LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowAddBarcodeAtPick", false).Result?.Value,
                out tsb);
            this.AllowAddBarcodeAtPick = tsb;

            bool tsc;
            bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllocateSerials", false).Result?.Value,
                out tsc);
            this.AllocateSerials = tsc;

            bool tsd;
            bool.TryParse(
                LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableSmartPicking", false).Result?.Value,
                out tsd);
            this.IsEnableSmartPicking = tsd;

            bool tse;
            bool.TryParse(
                LocalRepo.SingleOrDefault<Setting>(s => s.Key == "PreventPickingFromInspectionBin", false).Result?.Value,
                out tse);
            this.PreventPickingFromInspectionBin = tse;

            bool tsf;
            bool.TryParse(
                LocalRepo.SingleOrDefault<Setting>(s => s.Key == "PreventPickingFromPutAwayBin", false).Result?.Value,
                out tsf);
            this.PreventPickingFromPutAwayBin = tsf;

            bool tsg;
            bool.TryParse(
                LocalRepo.SingleOrDefault<Setting>(s => s.Key == "PreventPickingFromBulkStorageBins", false).Result
                    ?.Value, out tsg);
            this.PreventPickingFromBulkStorageBins = tsg;

            bool tsh;
            bool.TryParse(
                LocalRepo.SingleOrDefault<Setting>(s => s.Key == "PreventPickingFromReturnBins", false).Result?.Value,
                out tsh);
            this.PreventPickingFromReturnBins = tsh;

            bool tsi;
            bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowPicking", false).Result
                ?.Value, out tsi);
            AllowPicking = tsi;

            bool tsj;
            bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AutoSetPickQuantityToRequiredQuantity", false).Result?.Value, out tsj);
            // Read into the private property; the stock item below can still turn it on.
            AutoSetPickQuantityToRequiredQuantity = tsj;

            bool tsq;
            bool.TryParse(
                LocalRepo.SingleOrDefault<Setting>(s => s.Key == "HideInfoTabOnSOPDespatch", false).Result
                    ?.Value, out tsq);
            this.HideSalesOrderInfo = tsq;

            bool tsr;
            bool.TryParse(
                LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsPromptUserToConfirmEmptyBin", false).Result
                    ?.Value, out tsr);
            this.IsPromptUserToConfirmEmptyBin = tsr;

            // The stock item can only switch this on, never off: setting false and item true gives
            // true, while setting true and item false stays true.
            if ((PickListItem.StockItem?.AutoSetPickQuantityToReqQty ?? false))
            {
                AutoSetPickQuantityToRequiredQuantity = PickListItem.StockItem?.AutoSetPickQuantityToReqQty ?? false;
            }

            if (oPickListItem.StockItem != null)
            {
                // Chooses which override flag marks the item as already scanned: the pack override
                // when the line's bin is a pick bin (the same test that makes TitleText read "Pack
                // Item"), otherwise the pick override. A null flag anywhere in the chain counts as
                // false.
                PickListItem.StockItem.ItemCanTapHandler.AlreadyScanned = (PickingTools.IsAPickBin(PickListItem?.BinItem?.Name) ? PickListItem?.StockItem?.OverrideScanEnforcementForPack : PickListItem?.StockItem?.OverrideScanEnforcementForPick) ?? false;
                if (PickListItem.StockItem.ItemCanTapHandler.AlreadyScanned)
                {
                    // TitleText uses the same IsAPickBin test as the line above, so this branch
                    // picks the same override flag and shows the footer note only when that flag
                    // is true.
                    if (this.TitleText == "Pack Item")
                    {
                        if(PickListItem?.StockItem?.OverrideScanEnforcementForPack == true)
                            FooterInfoMessageText = "Scan enforcement is overridden for this stock item";
                    }
                    else
                    {
                        if(PickListItem?.StockItem?.OverrideScanEnforcementForPick == true)
                            FooterInfoMessageText = "Scan enforcement is overridden for this stock item";
                    }
                }
            }

            // Opens the stock enquiry page with BinChanged as its callback; CanChangeBin is used
            // as the command's can-execute test.
            BinTapCommand = new RelayCommand(async () =>
            {
                await PushAsync(new StockItemEnquiry(BinChanged, "Changing Bin", PickListItem.StockItemID));
            }, () => CanChangeBin);

            // A start quantity of zero or less leaves the selection as it is.
            if (startQuantity > 0)
            {
                // QuantityRequested % 1 is the fractional part, for example 2.5 % 1 = 0.5, so this
                // branch is taken for non-whole requests unless auto-set is on. It simulates a
                // scan of the line's own item, which in HandleScan opens the quantity prompt
                // instead of setting startQuantity directly.
                if (PickListItem.QuantityRequested % 1 > 0 && !AutoSetPickQuantityToRequiredQuantity)
                {
                    #pragma warning disable CS4014 // Fire and forget deliberate
                    Task.Run(async () => await HandleScan(new Barcode()
                    {
                        Type = BarcodeType.StockItem,
                        ForeignID = oPickListItem.StockItem?.StockItemID ?? 0
                    }));
                    #pragma warning restore CS4014 // Fire and forget deliberate
                }
                else
                {
                    // For whole requests, or when auto-set is on, startQuantity becomes the
                    // selection, and CommandsAvailable is refreshed so the confirm controls
                    // reflect it.
                    PickListItem.QuantitySelected = startQuantity;
                    OnPropertyChanged(nameof(CommandsAvailable));
                }
            }


            // Chooses which label context to load: despatch labels when this setting is on, pick
            // labels otherwise; PrintLabelsCommand reads the same setting again when it runs.
            bool.TryParse(
                LocalRepo.SingleOrDefault<Setting>(s => s.Key == "UseSOPDespatchLabelWhenPickingSO", false).Result?.Value,
                out bool UseSOPDespatchLabelWhenPickingSO);
            var LabelDefinitionsTmp = new List<LabelDefinition>();

            if (UseSOPDespatchLabelWhenPickingSO)
            {
                LabelDefinitionsTmp = LocalRepo
                    .QueryList<LabelDefinition>(c => c.Context == LabelContext.Despatch_GoodsOut).Result;
            }
            else
            {
                LabelDefinitionsTmp = LocalRepo
                    .QueryList<LabelDefinition>(c => c.Context == LabelContext.GoodsOut_Pick).Result;
            }

            // Without a stock item LabelDefinitions stays empty, so PrintLabelCommandAvailable
            // stays false.
            if (PickListItem.StockItem != null)
            {
                var labelTarget = LabelTools.GetLabelTarget(PickListItem.StockItem);
                // Keeps definitions that match this item's group and item (0 meaning any) and this
                // item's label target. Sorting by StockItemID, then ProductGroupID, puts the more
                // specific definitions first, and the print request uses the first one.
                LabelDefinitions = LabelDefinitionsTmp.Where(c =>
                    (
                        c.ProductGroupID == 0
                        || c.ProductGroupID == PickListItem.StockItem?.ProductGroupID
                    ) &&
                    (
                        c.StockItemID == 0
                        || c.StockItemID == PickListItem.StockItem?.StockItemID
                    ) &&
                    c.Target == labelTarget
                ).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();
            }
        }

        /// <summary>
        /// OnAppearing and OnDisappearing must be called in pairs; each extra OnAppearing adds
        /// another subscription, and the handler then runs once per subscription for each change.
        /// </summary>
        public void OnAppearing()
        {
            PickListItem.PropertyChanged += OPickListItem_PropertyChanged;
        }
        /// <summary>
        /// Detaches the handler added in OnAppearing so the line no longer drives this view model
        /// while the page is hidden.
        /// </summary>
        public void OnDisappearing()
        {
            PickListItem.PropertyChanged -= OPickListItem_PropertyChanged;
        }

        #region Public Properties

        /// <summary>
        /// The pick line every binding reads. The setter is private and used only by Setup; on a
        /// new value it raises change notifications for each property derived from the line, ending
        /// with PickListItem itself.
        /// </summary>
        public PickListItem PickListItem
        {
            get { return oPickListItem; }
            private set
            {
                if (Equals(oPickListItem, value))
                    return;
                oPickListItem = value;
                OnPropertyChanged(nameof(TitleText));
                OnPropertyChanged(nameof(BinNameFontSize));
                OnPropertyChanged(nameof(DescriptionFontSize));
                OnPropertyChanged(nameof(DescriptionLabelHeightRequest));
                OnPropertyChanged(nameof(PlusMinusButtonSize));
                OnPropertyChanged(nameof(CatchWeightOverPickWarningVisible));
                OnPropertyChanged(nameof(CanChangeBin));
                OnPropertyChanged(nameof(IsRequiresBin));
                OnPropertyChanged(nameof(FlagProblemBinCommand));
                OnPropertyChanged(nameof(ActionBinSelection));
                OnPropertyChanged(nameof(StockImageExists));
                OnPropertyChanged(nameof(HasQuantity));
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(PrintLabelCommandAvailable));
                OnPropertyChanged(nameof(IsPickableLocation));
                OnPropertyChanged(nameof(IsProblemBin));
                OnPropertyChanged(nameof(SalesOrderInfoCommand));
                OnPropertyChanged(nameof(PickListItem));
            }
        }

        /// <summary>
        /// Caption shown for the bin; ValidateBin sets it to the bin name, or to a scan prompt when
        /// no bin is set. Ordinal comparison skips notifications when the text is unchanged.
        /// </summary>
        public string BinName
        {
            get { return binName; }
            set
            {
                if (string.Equals(binName, value, StringComparison.Ordinal))
                    return;
                binName = value;
                OnPropertyChanged(nameof(BinName));
            }
        }

        /// <summary>
        /// "Pack Item" when the line's bin is a pick bin, otherwise "Pick " followed by the sales
        /// order document number, which is empty when the line or number is null.
        /// </summary>
        public string TitleText
        {
            get
            {
                if (PickingTools.IsAPickBin(PickListItem?.BinItem?.Name))
                {
                    return "Pack Item";
                }

                return "Pick " + PickListItem?.SalesOrderDocumentNo;
            }
        }

        /// <summary>
        /// Catch-weight lines use the smaller size, leaving room for the weight controls; without a
        /// line the non-catch-weight size applies.
        /// </summary>
        public double BinNameFontSize => (PickListItem?.CatchWeightEnabled ?? false) ? 20 : 30;

        public double DescriptionFontSize => PickListItem?.CatchWeightEnabled ?? false ? 15 : 15;

        public double DescriptionLabelHeightRequest => PickListItem?.CatchWeightEnabled ?? false ? 80 : 20;

        public double PlusMinusButtonSize => (PickListItem?.CatchWeightEnabled ?? false) ? 60 : 100;

        /// <summary>
        /// Private switch from the AutoSetPickQuantityToRequiredQuantity setting or the stock item;
        /// read only by the start-quantity branch in Setup.
        /// </summary>
        private bool AutoSetPickQuantityToRequiredQuantity
        {
            get => autoSetPickQuantityToRequiredQuantity;
            set
            {
                if (autoSetPickQuantityToRequiredQuantity == value)
                    return;
                autoSetPickQuantityToRequiredQuantity = value;
                OnPropertyChanged(nameof(AutoSetPickQuantityToRequiredQuantity));
            }
        }
        #endregion

        #region Public Delegates

        public Action SuccessCallback
        {
            get { return successCallback; }
            private set
            {
                if (Equals(successCallback, value))
                    return;
                successCallback = value;
                OnPropertyChanged(nameof(SuccessCallback));
            }
        }

        public Func<PickListItem, Task> PickAction
        {
            get { return pickAction; }
            private set
            {
                if (Equals(pickAction, value))
                    return;
                pickAction = value;
                OnPropertyChanged(nameof(PickAction));
            }
        }

        public Func<PickListItem, Task<bool>> BeforePickAction
        {
            get { return beforePickAction; }
            private set
            {
                if (Equals(beforePickAction, value))
                    return;
                beforePickAction = value;
                OnPropertyChanged(nameof(BeforePickAction));
            }
        }

        #endregion

        #region User Behaviour

        private bool AutoConfirm
        {
            get { return _autoConfirm; }
            set
            {
                if (_autoConfirm == value)
                    return;
                _autoConfirm = value;
                OnPropertyChanged(nameof(AutoConfirm));
            }
        }

        private bool AllowAddBarcodeAtPick
        {
            get { return _allowAddBarcodeAtPick; }
            set
            {
                if (_allowAddBarcodeAtPick == value)
                    return;
                _allowAddBarcodeAtPick = value;
                OnPropertyChanged(nameof(AllowAddBarcodeAtPick));
            }
        }

        /// <summary>
        /// Set from Setup's fullPickOnly argument; when true, CommandsAvailable requires the
        /// selected quantity to equal the requested one.
        /// </summary>
        private bool FullPickOnly
        {
            get { return _fullPickOnly; }
            set
            {
                if (_fullPickOnly == value)
                    return;
                _fullPickOnly = value;
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(FullPickOnly));
            }
        }

        public string CatchWeightOverPickWarning => "Note: Over Picking";

        /// <summary>
        /// Shown only for catch-weight lines picked above the requested quantity when that quantity
        /// exceeds 1: requested 2 with 2.3 selected shows it, while requested 1 with 1.2 selected
        /// does not.
        /// </summary>
        public bool CatchWeightOverPickWarningVisible =>
            PickListItem != null && PickListItem.CatchWeightEnabled &&
            PickListItem.QuantitySelected > PickListItem.QuantityRequested &&
            PickListItem.QuantityRequested > 1;

        /// <summary>
        /// Copied from the line's own IsAllowQuantityEntry by ValidateBin and when the line reports
        /// a bin selection change.
        /// </summary>
        public bool IsAllowQuantityEntry
        {
            get { return _isAllowQuantityEntry; }
            set
            {
                if (_isAllowQuantityEntry == value)
                    return;
                _isAllowQuantityEntry = value;
                OnPropertyChanged(nameof(IsAllowQuantityEntry));
            }
        }

        /// <summary>
        /// Containers seen so far in this session. HandleScan adds each new container number once,
        /// and its default case can switch back to one of them by barcode value.
        /// </summary>
        public List<ShippingContainer> AvailableBoxes
        {
            get { return _availableContainers; }
            set
            {
                if (Equals(_availableContainers, value))
                    return;
                _availableContainers = value;
                OnPropertyChanged(nameof(AvailableBoxes));
            }
        }

        /// <summary>
        /// Source container; its setter refreshes FromBoxDescription and FromBoxVisible.
        /// </summary>
        public ShippingContainer FromBox
        {
            get { return _fromContainer; }
            set
            {
                if (Equals(_fromContainer, value))
                    return;
                _fromContainer = value;
                OnPropertyChanged(nameof(FromBoxDescription));
                OnPropertyChanged(nameof(FromBoxVisible));
                OnPropertyChanged(nameof(FromBox));
            }
        }

        /// <summary>
        /// Container the pick goes into. TryConfirmPick copies its ID, number and type onto the
        /// line, or zero, empty and NotAContainer when it is null; RemoveBoxCommand clears it.
        /// </summary>
        public ShippingContainer CurrentBox
        {
            get { return _currentContainer; }
            set
            {
                if (Equals(_currentContainer, value))
                    return;
                _currentContainer = value;
                OnPropertyChanged(nameof(BoxVisible));
                OnPropertyChanged(nameof(CurrentBoxDescription));
                OnPropertyChanged(nameof(CurrentBox));
            }
        }

        /// <summary>
        /// Hidden when there is no box or the box number is null or empty.
        /// </summary>
        public bool BoxVisible => CurrentBox != null && !string.IsNullOrEmpty(CurrentBox.Number);

        /// <summary>
        /// Shows as "type: number"; with no box it renders as ": ".
        /// </summary>
        public string CurrentBoxDescription => $"{CurrentBox?.ShippingContainerType}: {CurrentBox?.Number}";

        public string FromBoxDescription => $"{FromBox?.ShippingContainerType}: {FromBox?.Number}";

        public bool FromBoxVisible => FromBox != null && !string.IsNullOrEmpty(FromBox.Number);

        /// <summary>
        /// The smart-picking switch and the four prevention switches below feed IsPickableLocation,
        /// so each setter also refreshes IsPickableLocation and CommandsAvailable.
        /// </summary>
        bool IsEnableSmartPicking
        {
            get { return _isEnableSmartPicking; }
            set
            {
                if (_isEnableSmartPicking == value)
                    return;
                _isEnableSmartPicking = value;
                OnPropertyChanged(nameof(IsPickableLocation));
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(IsEnableSmartPicking));
            }
        }

        bool PreventPickingFromInspectionBin
        {
            get { return _preventPickingFromInspectionBin; }
            set
            {
                if (_preventPickingFromInspectionBin == value)
                    return;
                _preventPickingFromInspectionBin = value;
                OnPropertyChanged(nameof(IsPickableLocation));
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(PreventPickingFromInspectionBin));
            }
        }

        bool PreventPickingFromPutAwayBin
        {
            get { return _preventPickingFromPutAwayBin; }
            set
            {
                if (_preventPickingFromPutAwayBin == value)
                    return;
                _preventPickingFromPutAwayBin = value;
                OnPropertyChanged(nameof(IsPickableLocation));
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(PreventPickingFromPutAwayBin));
            }
        }

        bool PreventPickingFromBulkStorageBins
        {
            get { return _preventPickingFromBulkStorageBins; }
            set
            {
                if (_preventPickingFromBulkStorageBins == value)
                    return;
                _preventPickingFromBulkStorageBins = value;
                OnPropertyChanged(nameof(IsPickableLocation));
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(PreventPickingFromBulkStorageBins));
            }
        }

        bool PreventPickingFromReturnBins
        {
            get { return _preventPickingFromReturnBins; }
            set
            {
                if (_preventPickingFromReturnBins == value)
                    return;
                _preventPickingFromReturnBins = value;
                OnPropertyChanged(nameof(IsPickableLocation));
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(PreventPickingFromReturnBins));
            }
        }

        /// <summary>
        /// Global switch from the AllowPicking setting; when false, CommandsAvailable is always
        /// false.
        /// </summary>
        private bool AllowPicking
        {
            get => _allowPicking;
            set
            {
                if (_allowPicking == value)
                    return;
                _allowPicking = value;
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(AllowPicking));
            }
        }

        private bool AllocateSerials
        {
            get => _allocateSerials;
            set
            {
                if (_allocateSerials == value)
                    return;
                _allocateSerials = value;
                OnPropertyChanged(nameof(CanChangeBin));
                OnPropertyChanged(nameof(AllocateSerials));
            }
        }

        /// <summary>
        /// Read by BinTapCommand's can-execute test, which also decides whether the bin action
        /// sheet offers "Change Bin".
        /// </summary>
        private bool CanChangeBin
        {
            get
            {
                // With serial allocation on, a traceable line can never change bin from here.
                if (AllocateSerials &&
                    (PickListItem?.IsTraceable ?? false))
                    return false;

                // Otherwise the bin can change only while nothing is selected, for example
                // QuantitySelected 0 allows it and 1 blocks it.
                return !HasQuantity;
            }
        }

        #endregion

        #region Controls

        /// <summary>
        /// Serial picker created in Setup for traceable bin lines; null otherwise.
        /// </summary>
        public SelectSerialsVM SelectSerialsVM
        {
            get { return selectSerialsVM; }
            private set
            {
                if (Equals(selectSerialsVM, value))
                    return;
                selectSerialsVM = value;
                OnPropertyChanged(nameof(SelectSerialsVM));
            }
        }

        #endregion

        #region View Bindings

        /// <summary>
        /// True for bin-based lines whose bin is not a pick bin; a line with no bin yet counts as
        /// needing one.
        /// </summary>
        public bool IsRequiresBin => PickListItem?.LineType == Models.Stock.PickListItem.LineTypeEnum.BinItem &&
                                     !PickingTools.IsAPickBin(PickListItem?.BinItem?.Name);

        public bool StockImageExists => PickListItem?.StockItem?.StockImageExists ?? false;

        /// <summary>
        /// The lifted comparison is false when PickListItem is null, so a missing line counts as no
        /// quantity.
        /// </summary>
        public bool HasQuantity => PickListItem?.QuantitySelected > 0;

        /// <summary>
        /// Gate for the pick controls: something selected, picking allowed, full-pick rule met and
        /// the bin pickable. With FullPickOnly, requested 5 and selected 3 gives false; selected 5
        /// gives true.
        /// </summary>
        public bool CommandsAvailable
        {
            get
            {
                return HasQuantity &&
                       AllowPicking &&
                       PickListItem != null &&
                       PickListItem.QuantitySelected > 0 &&
                       (!FullPickOnly || PickListItem.QuantityRequested == PickListItem.QuantitySelected) &&
                       IsPickableLocation;
            }
        }

        /// <summary>
        /// A line with no bin gets priority -1, which matches none of the tested values, so it is
        /// treated as pickable. A bin is refused only when a prevention switch is on and the bin's
        /// priority equals the value paired with that switch in the active branch.
        /// </summary>
        public bool IsPickableLocation
        {
            get
            {
                // Bin priority as a number; -1 stands in when the line or its bin is missing.
                long binPriority = PickListItem?.BinItem?.BinPriority ?? -1;

                // Smart picking selects which priority value is paired with the bulk-storage and
                // return switches; the inspection and put-away pairs are the same in both
                // branches.
                if (IsEnableSmartPicking)
                {
                    if ((!PreventPickingFromInspectionBin || binPriority != 7) &&
                        (!PreventPickingFromPutAwayBin || binPriority != 6) &&
                        (!PreventPickingFromBulkStorageBins || binPriority != 1) &&
                        (!PreventPickingFromReturnBins || binPriority != 9))
                    {
                        return true;
                    }

                    return false;
                }
                else
                {
                    if ((!PreventPickingFromInspectionBin || binPriority != 7) &&
                        (!PreventPickingFromPutAwayBin || binPriority != 6) &&
                        (!PreventPickingFromBulkStorageBins || binPriority != 9) &&
                        (!PreventPickingFromReturnBins || binPriority != 1))
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Print is offered only once some quantity is selected and at least one label definition
        /// survived the filtering in Setup.
        /// </summary>
        public bool PrintLabelCommandAvailable => this.HasQuantity && LabelDefinitions?.Count() > 0;

        /// <summary>
        /// Reflects the bin's Problem flag, which FlagProblemBinCommand sets locally after
        /// reporting.
        /// </summary>
        public bool IsProblemBin => PickListItem?.BinItem?.Problem ?? false;

        /// <summary>
        /// Hides the "Sales Order Info" entry in the bin action sheet.
        /// </summary>
        private bool HideSalesOrderInfo
        {
            get => _hideSalesOrderInfo;
            set
            {
                if (_hideSalesOrderInfo == value)
                    return;
                _hideSalesOrderInfo = value;
                OnPropertyChanged(nameof(ActionBinSelection));
                OnPropertyChanged(nameof(HideSalesOrderInfo));
            }
        }
        /// <summary>
        /// When on, a completed pick that takes all of a bin's stock asks the user whether the bin
        /// is now empty.
        /// </summary>
        private bool IsPromptUserToConfirmEmptyBin
        {
            get => _isPromptUserToConfirmEmptyBin;
            set
            {
                if (_isPromptUserToConfirmEmptyBin == value)
                    return;
                _isPromptUserToConfirmEmptyBin = value;
                OnPropertyChanged(nameof(IsPromptUserToConfirmEmptyBin));
            }
        }
        /// <summary>
        /// Footer note; Setup sets it when scan enforcement is overridden for the item.
        /// </summary>
        public string FooterInfoMessageText
        {
            get => _footerInfoMessageText;
            set
            {
                if (string.Equals(_footerInfoMessageText, value, StringComparison.Ordinal))
                    return;
                _footerInfoMessageText = value;
                OnPropertyChanged(nameof(FooterInfoMessageText));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reacts to changes on the line while the page is visible. A serial list change first
        /// tries auto-confirm and refreshes the serial picker; selection or serial changes refresh
        /// the pick, print and over-pick bindings; a bin selection change refreshes quantity entry.
        /// </summary>
        private async void OPickListItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SerialList")
            {
                // A change to the serials can complete the requested quantity, so auto-confirm is
                // checked before the picker refreshes.
                await CheckAutoConfirm();

                SelectSerialsVM?.RefreshCommand.Execute(null);
            }

            if (e.PropertyName == BinItemSelection.FIELD_QUANTITY_SELECTED || e.PropertyName == "SerialList")
            {
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(PrintLabelCommandAvailable));
                OnPropertyChanged(nameof(CatchWeightOverPickWarningVisible));
            }
            else if (e.PropertyName == BinItemSelection.FIELD_BINITEM_SELECTED)
            {
                // The bin chosen on the line decides whether the quantity may be typed, so the
                // flag is copied afresh.
                IsAllowQuantityEntry = PickListItem.IsAllowQuantityEntry;
                OnPropertyChanged(nameof(IsAllowQuantityEntry));
            }
        }

        /// <summary>
        /// Public hook to re-run the line's quantity change and then the auto-confirm check;
        /// nothing happens while the selected quantity is zero or below.
        /// </summary>
        public async Task TriggerAutoConfirm()
        {
            if (PickListItem.QuantitySelected > 0)
            {
                PickListItem.ChangeQuantityCommand.Execute(null);
                await CheckAutoConfirm();
            }
        }

        /// <summary>
        /// Auto-confirm fires only on an exact match, for example requested 4 and selected 4; it
        /// passes showMessages false, so validation failures stay silent apart from the alerts
        /// ValidatePick always shows.
        /// </summary>
        private async Task CheckAutoConfirm()
        {
            if (AutoConfirm && PickListItem.QuantitySelected == PickListItem.QuantityRequested)
            {
                await TryConfirmPick(false);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Builds a new command on each read; it opens the stock image page for the line's item
        /// code and passes any failure to the error handler.
        /// </summary>
        public ICommand ViewImageCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await PushAsync(new ViewStockItemImage(PickListItem.ItemCode));
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Builds the bin action sheet each time it runs, offering only the actions whose commands
        /// can execute now, plus sales order info unless hidden. The chosen text is looked up in
        /// the same dictionary, so Cancel or any unknown text does nothing.
        /// </summary>
        public ICommand ActionBinSelection
        {
            get
            {
                return new Command(() =>
                {
                    #region Build options array
                    // Keys are the labels shown to the user, and values are the commands run for
                    // them.
                    Dictionary<string, ICommand> actions = new Dictionary<string, ICommand>();
                    if (BinTapCommand.CanExecute(null))
                    {
                        actions.Add(ChangeBin, BinTapCommand);
                    }

                    if (FlagProblemBinCommand.CanExecute(null))
                    {
                        actions.Add(FlagBinProblem, FlagProblemBinCommand);
                    }

                    // Shown only for sales-order lines, since SalesOrderInfoCommand can run only
                    // for them, and only when the HideInfoTabOnSOPDespatch setting is off.
                    if (SalesOrderInfoCommand.CanExecute(null) && !HideSalesOrderInfo)
                    {
                        actions.Add("Sales Order Info", SalesOrderInfoCommand);
                    }
                    #endregion
                    
                    // Show action sheet
                    MessagingService.Current.SendMessage<MessagingServiceChoice>(
                        "DisplayBlockingQuestion",
                        new MessagingServiceChoice
                        {
                            Items = actions.Keys.ToArray(),
                            Title = "Actions",
                            Cancel = PRINT_CANCEL,
                            OnCompleted = new Action<string>(result =>
                            {
                                // Cancel returns PRINT_CANCEL, which is never a key, so nothing
                                // runs.
                                if (actions.Keys.Contains(result))
                                    actions[result].Execute(null);
                            })
                        });
                });
            }
        }

        /// <summary>
        /// A new command on each read; it can run only for SOP order lines and opens the order's
        /// info page for the line's SOPOrderReturnID.
        /// </summary>
        public ICommand SalesOrderInfoCommand => new NoOverlapCommand(new Command(async () =>
        {
            var soInfoView = new SalesOrderInfo(PickListItem.SOPOrderReturnID, true, false);

            await PushAsync(soInfoView);
        }, () => PickListItem.PickType == PickListItem.PickTypeEnum.SOPOrder));

 
        /// <summary>
        /// Menu labels for the print choices; PRINT_CANCEL doubles as the cancel text in every
        /// action sheet here, and the callbacks compare against it.
        /// </summary>
        private const string PRINT_DESPATCHLABEL_SELECTED = "Despatch Label";
        private const string PRINT_STOCKITEMLABEL_SELECTED = "Stock Item Label";
        private const string PRINT_WOPICKINGLABEL_SELECTED = "Works Order Picking Label";
        private const string PRINT_CANCEL = "Cancel";

        /// <summary>
        /// True only when the bin holds less than requested and the line is catch-weight;
        /// ValidateBin recalculates it.
        /// </summary>
        public bool ShowFreeStockFigureForBin { get { return showFreeStockFigureForBin; } set { if (showFreeStockFigureForBin == value) return; showFreeStockFigureForBin = value; OnPropertyChanged(nameof(ShowFreeStockFigureForBin)); } }

        /// <summary>
        /// Created in Setup; also run from HandleScan when the user confirms after scanning a
        /// location with a bin already set.
        /// </summary>
        public ICommand ConfirmPickCommand
        {
            get { return cpconfirmPickCommand; }
            set
            {
                if (Equals(cpconfirmPickCommand, value))
                    return;
                cpconfirmPickCommand = value;
                OnPropertyChanged(nameof(ConfirmPickCommand));
            }
        }

        /// <summary>
        /// Setting it also refreshes ActionBinSelection, whose sheet tests this command's
        /// CanExecute.
        /// </summary>
        public ICommand BinTapCommand
        {
            get { return btconfirmPickCommand; }
            set
            {
                if (Equals(btconfirmPickCommand, value))
                    return;
                btconfirmPickCommand = value;
                OnPropertyChanged(nameof(ActionBinSelection));

                OnPropertyChanged(nameof(BinTapCommand));
            }
        }

        public ICommand DescriptionTapCommand
        {
            get { return btdescriptionPickCommand; }
            set
            {
                if (Equals(btdescriptionPickCommand, value))
                    return;
                btdescriptionPickCommand = value;
                OnPropertyChanged(nameof(DescriptionTapCommand));
            }
        }

        /// <summary>
        /// Builds the print command on each read. It offers a stock-item or despatch label, plus a
        /// works-order picking label when one applies. With a single choice it prints at once; with
        /// two it asks which one. Errors go to the error handler resolved from the container.
        /// </summary>
        public ICommand PrintLabelsCommand
        {
            get
            {
                return new NoOverlapCommand(new Command(async () =>
                {
                    try
                    {
                        var actions = new List<string>();

                        // Read again on every run rather than taken from Setup, so it reflects the
                        // current setting.
                        bool.TryParse(
                            LocalRepo.SingleOrDefault<Setting>(s => s.Key == "UseSOPDespatchLabelWhenPickingSO", false)
                                .Result?.Value,
                            out bool UseSOPDespatchLabelWhenPickingSO);

                        #region Check if labels available and add to the actions collection
                        // stock item label
                        
                        var Context = UseSOPDespatchLabelWhenPickingSO 
                                      && PickListItem.PickType == PickListItem.PickTypeEnum.SOPOrder 
                            ? PrintLabelRequest.SourceType.GoodsOut_Despatch 
                            : PrintLabelRequest.SourceType.GoodsOut_Pick;

                        // The despatch label is keyed by the line's ForeignID; the stock-item
                        // label by StockItemID, or 0 when the line has no stock item.
                        var forgeinID = UseSOPDespatchLabelWhenPickingSO 
                                        && PickListItem.PickType == PickListItem.PickTypeEnum.SOPOrder 
                            ? PickListItem.ForeignID 
                            : PickListItem.StockItem?.StockItemID ?? 0;

                        if (Context == PrintLabelRequest.SourceType.GoodsOut_Despatch)
                        {
                            actions.Add(PRINT_DESPATCHLABEL_SELECTED);
                        }
                        else
                        {
                            actions.Add(PRINT_STOCKITEMLABEL_SELECTED);
                        }
                        
                        // works order picking label
                        if (PickListItem.PickType == PickListItem.PickTypeEnum.WorksOrder && PickListItem.WorksOrderLineID != 0)
                        {
                            // Only checks that at least one works-order picking definition exists;
                            // OnConfirmPrintLabel later filters them for this item.
                            var workOrderPickingDefinition = LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.WorksOrder_Picking).Result.FirstOrDefault();

                            if (workOrderPickingDefinition != null)
                            {
                                actions.Add(PRINT_WOPICKINGLABEL_SELECTED);
                            }
                        }
                        #endregion

                        // when there are more than 1 labels available – display option menu to user
                        if (actions.Count > 1)
                        {
                            // Reached only when the works-order label was added, so the sheet
                            // always holds exactly two choices.
                            MessagingService.Current.SendMessage<MessagingServiceChoice>(
                                "DisplayBlockingQuestion",
                                new MessagingServiceChoice
                                {
                                    Items = actions.ToArray(),
                                    Title = "Actions",
                                    Cancel = PRINT_CANCEL,
                                    OnCompleted = new Action<string>(async result =>
                                    {
                                        // Cancel or any text not in the list ends without
                                        // printing.
                                        if (!actions.Contains(result))
                                            return;

                                        // Each choice maps to its own source; despatch and
                                        // stock-item labels share forgeinID, and the works-order
                                        // label uses the works order line ID.
                                        if (result == PRINT_STOCKITEMLABEL_SELECTED)
                                        {
                                            await OnConfirmPrintLabel(PrintLabelRequest.SourceType.GoodsOut_Pick,
                                                forgeinID);
                                        }
                                        else if (result == PRINT_DESPATCHLABEL_SELECTED)
                                        {
                                            await OnConfirmPrintLabel(PrintLabelRequest.SourceType.GoodsOut_Despatch,
                                                forgeinID);
                                        }
                                        else if (result == PRINT_WOPICKINGLABEL_SELECTED)
                                        {
                                            await OnConfirmPrintLabel(PrintLabelRequest.SourceType.WorksOrder,
                                                PickListItem.WorksOrderLineID);
                                        }
                                    })
                                });
                        }
                        else
                        {
                            // One choice only: print straight away with the context and ID chosen
                            // above.
                            await OnConfirmPrintLabel(Context, forgeinID);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                }));
            }
        }

        /// <summary>
        /// Builds a PrintLabelRequest and opens the confirm-printing page. Works-order labels are
        /// filtered here by group, item and target, most specific first; every other source reuses
        /// LabelDefinitions from Setup. The first definition becomes OverrideLabel, so an empty
        /// list makes First throw, and the catch passes that error to the error handler.
        /// </summary>
        private async Task OnConfirmPrintLabel(PrintLabelRequest.SourceType SourceType, long ForeignID)
        {
            var thisLabelDefinitions = new List<LabelDefinition>();
            LabelTarget thisLabelTarget;
            try
            {
                // Same filtering as in Setup: definitions for group 5/item 0 and group 0/item 42
                // both match item 42 in group 5 with the right target, and the item-specific one
                // sorts first.
                if (SourceType == PrintLabelRequest.SourceType.WorksOrder)
                {
                    var allWODefinitions = LocalRepo
                        .QueryList<LabelDefinition>(c => c.Context == LabelContext.WorksOrder_Picking)
                        .Result;

                    thisLabelTarget = LabelTools.GetLabelTarget(PickListItem.StockItem);

                    thisLabelDefinitions = allWODefinitions.Where(c =>
                        (
                            c.ProductGroupID == 0
                            || c.ProductGroupID == PickListItem.StockItem?.ProductGroupID
                        ) &&
                        (
                            c.StockItemID == 0
                            || c.StockItemID == PickListItem.StockItem?.StockItemID
                        ) &&
                        c.Target == thisLabelTarget
                    ).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();
                }
                else
                {
                    thisLabelDefinitions = LabelDefinitions;
                }

                // Printer comes from the DefaultUserLabelPrinter setting; a missing row leaves
                // PrinterName null.
                var defaultPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter", false);

                // Quantity is the selected amount truncated to an int, so 2.7 becomes 2, while
                // StockQuantitySelected keeps 2.7. Serials carry each traceable item's number,
                // quantity and type, or stay null when the line has no traceable list.
                var req = new PrintLabelRequest
                {
                    Description = PickListItem.StockItem?.ItemCode,
                    Detail = PickListItem.StockItem?.ItemName,
                    IsTraceable = PickListItem.StockItem?.IsTraceable ?? false,
                    TraceableType =
                        PickListItem.StockItem?.TraceableType ?? TraceableType.Basic,
                    ForeignID = ForeignID,
                    Quantity = (int) PickListItem.QuantitySelected,
                    StockQuantitySelected = PickListItem.QuantitySelected,
                    StockItemCode = PickListItem.StockItem?.ItemCode,
                    WarehouseID = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                    Labels = thisLabelDefinitions,
                    Serials = PickListItem.TraceableItems?.Select(c =>
                        new PrintLabelRequest.LabelTraceInfo
                        {
                            IdentificationNo = c.IdentificationNo,
                            Quantity = c.QuantitySelected,
                            TraceableType = c.TraceableTypeEnum,
                        }).ToList(),
                    IsLabelRequiredPerBatch = PickListItem.StockItem?.IsLabelRequiredPerBatch ?? false,
                    OverrideLabel = thisLabelDefinitions.First(),
                    Source = SourceType,
                    PrinterName = defaultPrinter?.Value
                };

                // Printing continues on the confirm page; this method only prepares the request.
                await PushAsync(new ConfirmLabelPrinting(req));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Asks for a problem reason and reports it for the line's bin. It can run when a bin is
        /// set or when the line needs none.
        /// </summary>
        public ICommand FlagProblemBinCommand
        {
            get
            {
                return new NoOverlapCommand(new Command(() =>
                {
                    // Show action sheet
                    MessagingService.Current.SendMessage<MessagingServiceChoice>(
                        "DisplayBlockingQuestion",
                        new MessagingServiceChoice
                        {
                            Items = new string[] { "Insufficient Stock", "Barcode Problem", "Other" },
                            Title = "Select Problem",
                            Cancel = PRINT_CANCEL,
                            OnCompleted = new Action<string>(async result =>
                            {
                                // Any answer except Cancel is sent as the problem reason and marks
                                // the bin locally, when the line has one.
                                if (result != PRINT_CANCEL)
                                {
                                    // Reported even when the line has no bin; the local flag below
                                    // is set only when a bin exists, and IsProblemBin is refreshed
                                    // either way.
                                    await DataService.ReportBinProblem(PickListItem.BinItemID, true, result);
                                    if (PickListItem.BinItem != null)
                                    {
                                        PickListItem.BinItem.Problem = true;
                                        PickListItem.BinItem.ProblemReason = result;
                                    }
                                    OnPropertyChanged(nameof(IsProblemBin));
                                }
                            })
                        });
                }, () =>
                {
                    // Blocked only for lines that need a bin and don't have one yet.
                    return PickListItem?.BinItem != null || !IsRequiresBin;
                }));
            }
        }

        /// <summary>
        /// Shows the stored reason for the current bin; it reads BinItem directly, so it assumes
        /// the line has a bin.
        /// </summary>
        public ICommand ShowBinProblemCommand
        {
            get
            {
                return new NoOverlapCommand(new Command(async () =>
                {
                    MessagingService.Current.SendMessage<MessagingServiceAlert>("DisplayAlert",
                        new MessagingServiceAlert
                        {
                            Title = "Bin Problem",
                            Message = PickListItem.BinItem.ProblemReason,
                            Cancel = "OK"
                        });
                }));
            }
        }

        /// <summary>
        /// Clears the target box; the next confirm then records no package on the line.
        /// </summary>
        public ICommand RemoveBoxCommand
        {
            get
            {
                return new Command(() =>
                {
                    CurrentBox = null;
                });
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Callback from the stock enquiry page when a bin is chosen. If the user agrees, the line
        /// takes the new bin and ValidateBin refreshes the captions; CloseForm tells the enquiry
        /// page whether to close.
        /// </summary>
        public async Task<BinActionResult> BinChanged(BinItem oBinItem)
        {
            if (await RequestYesNo(ChangeBin, "Do you want to change the pick bin to " + oBinItem.Name + "?"))
            {
                PickListItem.BinItem = oBinItem;
                ValidateBin();
                return new BinActionResult() { CloseForm = true };
            }

            return new BinActionResult() { CloseForm = false };
        }

        /// <summary>
        /// Runs the whole confirm flow: validate, settle under-picking, stamp the target box on the
        /// line, run BeforePickAction and PickAction, report success and maybe ask about an emptied
        /// bin, then pop the page and call SuccessCallback. showMessages is true from the button
        /// and false from auto-confirm.
        /// </summary>
        private async Task TryConfirmPick(bool showMessages)
        {
            try
            {
                // Stops here with no further action when any check in ValidatePick fails.
                if (ValidatePick(showMessages))
                {
                    // Cleared before the under-pick prompt, which may set it again for a
                    // catch-weight part pick.
                    this.PickListItem.CatchWeightPartPick = false;
                    var proceedToComplete = true;

                    #region Confirm underpicking
                    // Under-picking, for example 3 of 5, needs a decision; equal or over
                    // quantities skip this block.
                    if (PickListItem.QuantitySelected < PickListItem.QuantityRequested)
                    {
                        // Catch-weight lines choose between part and complete pick; Cancel gives
                        // false and ends the flow.
                        if (PickListItem.CatchWeightEnabled)
                        {
                            proceedToComplete = await PromptForPartPick();
                        }
                        else if (Preferences.Get("PickingSplitQuantityInUse", false))
                        {
                            // When the PickingSplitQuantityInUse preference is set, under-picks go
                            // ahead without asking.
                            proceedToComplete = true;
                        }
                        else
                        {
                            // Otherwise the user must agree to continue with less than requested.
                            proceedToComplete = await RequestYesNo("Pick",
                                $"Quantity selected is less than the quantity to pick. {Environment.NewLine}{Environment.NewLine}Do you wish to continue?");
                        }
                    }
                    #endregion
                    if (proceedToComplete)
                    {
                        // Package details are written onto the line before BeforePickAction and
                        // PickAction see it.
                        PickListItem.PackageID = CurrentBox?.ShippingContainerID ?? 0;
                        PickListItem.PackageNumber = CurrentBox?.Number ?? "";
                        PickListItem.ShippingContainerType =
                            CurrentBox?.ShippingContainerType ?? ShippingContainerType.NotAContainer;

                        var proceedToPick = true;
                        // With no BeforePickAction the pick always goes ahead.
                        if (BeforePickAction != null)
                        {
                            proceedToPick = await BeforePickAction(PickListItem);
                        }

                        if (proceedToPick)
                        {
                            #region Complete Pick

                            // Captured before PickAction so the empty-bin test below uses the
                            // quantity that was confirmed.
                            var thisQuantitySelected = PickListItem.QuantitySelected;
                            bool isSuccess = false;
                            // PickAction runs inside LoadAction with a caption chosen by bin type.
                            // Its failures are reported here and leave isSuccess false, so no
                            // success toast or empty-bin question follows.
                            await LoadAction(async () =>
                            {
                                try
                                {
                                    await PickAction(PickListItem);
                                    isSuccess = true;
                                }
                                catch (Exception ex)
                                {
                                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                                }
                            }, PickingTools.IsAPickBin(PickListItem?.BinItem?.Name) ? "Packing Item" : "Picking Item");

                            // Only a PickAction that ran without throwing reaches the toast, sound
                            // and empty-bin check.
                            if (isSuccess)
                            {
                                MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(
                                    ToastRequest.ToastType.Success, "Success", "Item " + PickListItem.Code + " Picked"));
                                WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);

                                #region Prompt to confirm the bin is empty when the quantity in the bin is picked.

                                // Asks about an empty bin only for picking functions on a real,
                                // non-pack bin when the picked amount covers both the current and
                                // in-stock quantity and the bin had no other allocation. Example:
                                // bin current 4, in stock 4, allocated 0 or 4, picked 4 asks;
                                // picked 3 does not.
                                if (IsPromptUserToConfirmEmptyBin &&
                                    PickListItem.FunctionType == StockQuantityRecord.FunctionTypes.Picking &&
                                    PickListItem.BinItem != null &&
                                    !PickingTools.IsAPackBin(PickListItem.BinItem.Name) &&
                                    thisQuantitySelected >= PickListItem.BinItem.CurrentQuantity &&
                                    thisQuantitySelected >= PickListItem.BinItem.QuantityInStock &&
                                    (PickListItem.BinItem.AllocatedQuantity == 0 ||
                                     PickListItem.BinItem.AllocatedQuantity == thisQuantitySelected))
                                {
                                    MessagingService.Current.SendMessage<MessagingServiceQuestion>("DisplayQuestion",
                                        new MessagingServiceQuestion
                                        {
                                            Title = "Pick Complete",
                                            Question =
                                                $"Is bin '{PickListItem.BinItem.Name}' now empty?",
                                            Positive = "Yes",
                                            Negative = "No",
                                            OnCompleted = new Action<bool>(async result =>
                                            {
                                                // Yes reports the bin with the problem flag false
                                                // and a confirmed-empty reason; No reports a problem
                                                // saying stock remains.
                                                if (result)
                                                {
                                                    await DataService.ReportBinProblem(
                                                        PickListItem.BinItemID,
                                                        false,
                                                        "Zero stock quantity, bin confirmed empty");
                                                }
                                                else
                                                {
                                                    await DataService.ReportBinProblem(
                                                        PickListItem.BinItemID,
                                                        true,
                                                        "Zero stock quantity, bin is not empty");
                                                }
                                            })
                                        });
                                }
                                #endregion
                            }
                            #endregion
                        }

                        // Reached whenever the user went past the under-pick step, including when
                        // BeforePickAction declined or PickAction failed.
                        await PopAsync();
                        SuccessCallback?.Invoke();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
                return;
            }
        }

        /// <summary>
        /// Turns the part/complete action sheet into an awaitable result through a
        /// TaskCompletionSource. Cancel yields false. Part Pick marks the line as a catch-weight
        /// part pick; Complete Pick lowers the requested stock-unit quantity to the selected one so
        /// the line closes. Both yield true.
        /// </summary>
        private async Task<bool> PromptForPartPick()
        {
            // Completed once from the sheet's callback; TrySetResult ignores any further
            // completions.
            var proceedTaskCompletion = new TaskCompletionSource<bool>();

            MessagingService.Current.SendMessage<MessagingServiceChoice>(
                "DisplayBlockingQuestion",
                new MessagingServiceChoice
                {
                    Items = new string[] { "Part Pick", "Complete Pick" },
                    Title = PickListItem.ItemCode ?? "",
                    Cancel = PRINT_CANCEL,
                    OnCompleted = new Action<string>(result =>
                    {
                        // Cancel returns before either line change is made.
                        if (result == PRINT_CANCEL)
                        {
                            proceedTaskCompletion.TrySetResult(false);
                            return;
                        }
                        else if (result == "Part Pick")
                        {
                            PickListItem.CatchWeightPartPick = true;
                        }
                        else if (result == "Complete Pick")
                        {
                            // Makes the request match what was weighed, so the remainder is not
                            // left open.
                            PickListItem.StockUnitQuantityRequested = PickListItem.StockUnitQuantitySelected;
                        }

                        // Any answer other than Cancel, including unexpected text, continues the
                        // confirm.
                        proceedTaskCompletion.TrySetResult(true);
                    })
                });
            
            return await proceedTaskCompletion.Task;
        }

        /// <summary>
        /// Checks in order and returns false at the first failure: over-pick (allowed for catch
        /// weight), serial count mismatch, unassigned serials, missing bin on bin lines, and
        /// unpickable location.
        /// </summary>
        private bool ValidatePick(bool showMessages)
        {
            // Over-picking is refused except for catch-weight lines, where the weight may exceed
            // the request.
            if (PickListItem.QuantitySelected > PickListItem.QuantityRequested &&
                !PickListItem.CatchWeightEnabled)
            {
                if (showMessages)
                    RequestAlert("Validation Error", "Selected quantity exceeds quantity required.", "OK",
                        WMSoundPlayer.Sounds.Attention);

                return false;
            }

            // Serial numbers selected must match the selected quantity.
            if (PickListItem.InvalidSerials)
            {
                if (showMessages)
                    RequestAlert("Validation Error", "Serial Number quantity does not match selected quantity.", "OK",
                        WMSoundPlayer.Sounds.Attention);

                return false;
            }

            // Traceable entries still marked "Unassigned" block the pick; this alert, and the
            // location alert below, show even when showMessages is false.
            if (PickListItem.TraceableItems?.Any(a => a.IdentificationNo == "Unassigned") ?? false)
            {
                RequestAlert("Pick", "Cannot pick unassigned items", "OK", WMSoundPlayer.Sounds.Attention);
                return false;
            }

            // Bin-based lines need a bin before picking; stock-item lines don't.
            if (PickListItem.LineType == PickListItem.LineTypeEnum.BinItem && PickListItem.BinItem == null)
            {
                if (showMessages)
                    RequestAlert("Validation Error", "The bin has not been set.", "OK", WMSoundPlayer.Sounds.Attention);
                return false;
            }

            // Re-runs the bin priority rules from IsPickableLocation.
            if (!IsPickableLocation)
            {
                RequestAlert("Pick", "Cannot pick from this location.", "OK", WMSoundPlayer.Sounds.Attention);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies a scale reading only to catch-weight lines whose item is of the Basic traceable
        /// type; other lines ignore it.
        /// </summary>
        public async Task HandleWeight(decimal Quantity)
        {
            try
            {
                if (PickListItem.CatchWeightEnabled &&
                    PickListItem.StockItem.TraceableType == TraceableType.Basic)
                {
                    // Sets one less than the weight and then runs IncreaseQuantityCommand, so the
                    // final figure depends on that command's step; HandleScan uses the same
                    // pattern for entered quantities and containers.
                    PickListItem.QuantitySelected = Quantity - 1;
                    PickListItem.IncreaseQuantityCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Routes a scanned barcode by type: locations set or confirm the bin, stock items add
        /// quantity, container types select a box and may fill the line from it, and anything else
        /// goes to the serial picker, a known box, or a stock barcode lookup. All errors go to the
        /// error handler.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Scans are dropped while the container-change question is open.
                if (IsHandleScanDisabled) { return; }

                switch (barcode.Type)
                {
                        // A location scan sets the bin when none is set; with a bin already set,
                        // it offers to confirm the current pick instead.
                        case BarcodeType.Location:

                            // Confirms only if the user says yes and the confirm command can run
                            // now.
                            if (PickListItem.BinItem != null)
                            {
                                MessagingService.Current.SendMessage<MessagingServiceQuestion>("DisplayQuestion",
                                    new MessagingServiceQuestion
                                    {
                                        Title = "Warning",
                                        Question =
                                            $"You've scanned location {barcode.DisplayName}, would you like to confirm your current pick and continue?",
                                        Positive = "Yes",
                                        Negative = "No",
                                        OnCompleted = new Action<bool>(async confirm =>
                                        {
                                            if (confirm && ConfirmPickCommand.CanExecute(null))
                                            {
                                                ConfirmPickCommand.Execute(null);
                                            }
                                        })
                                    });
                            }
                            else
                            {
                                // Looks up the bins that hold this item and matches the scanned
                                // name exactly.
                                var binItems = await DataService.GetBinItems(PickListItem.StockItemID);

                                var oBinItem =
                                    binItems.Where(l => l.Name == barcode.DisplayName).FirstOrDefault();
                                if (oBinItem == null)
                                {
                                    RequestAlert("Bin", $"This stock item does not exist in bin {barcode.DisplayName}.",
                                        "OK", WMSoundPlayer.Sounds.Attention);
                                }
                                else
                                {
                                    PickListItem.BinItem = oBinItem;
                                    ValidateBin();
                                }
                            }

                            break;

                        // Stock item and item-with-quantity scans for this line add to the
                        // selection; scans of other items only raise a warning.
                        case BarcodeType.StockItem:
                        case BarcodeType.ItemWithQuantity:
                            // A line without a stock item never matches, so any item scan falls to
                            // the not-being-picked branch.
                            if (barcode.ForeignID == PickListItem.StockItem?.StockItemID)
                            {
                                // When IncreaseQuantityCommand can't run, the item counts as not
                                // required.
                                if (PickListItem.IncreaseQuantityCommand.CanExecute(null))
                                {
                                    // Item-with-quantity barcodes add traceable data from the
                                    // barcode before the increase.
                                    if (barcode.Type == BarcodeType.ItemWithQuantity)
                                    {
                                        await PickListItem.AddComplexTraceableToStockQuantityRecord(barcode);
                                    }
                                    else if (PickListItem.QuantityRequested % 1 > 0)
                                    {
                                        // Non-whole requested quantities ask for the amount. The
                                        // scan waits on this TaskCompletionSource until the answer
                                        // is in, so the increase below sees the entered value.
                                        var taskCompletionSource = new TaskCompletionSource<bool>();
                                        
                                        MessagingService.Current.SendMessage<MessagingServiceAskInput>("DisplayAskInput",
                                            new MessagingServiceAskInput
                                            {
                                                Title = "Enter Quantity",
                                                Question =
                                                    $"Expected quantity: {PickListItem.QuantityRequested:G29}",
                                                InputType = Keyboard.Numeric,
                                                CurrentValue = "Current - " + PickListItem.QuantitySelected,
                                                OnCompleted = new Action<string>(result =>
                                                {
                                                    try
                                                    {
                                                    if (!string.IsNullOrEmpty(result))
                                                    {
                                                        // Stores one less than the entered amount because
                                                        // IncreaseQuantityCommand runs next; text that isn't
                                                        // a number makes decimal.Parse throw, which faults
                                                        // the wait and reaches the outer catch.
                                                        PickListItem.QuantitySelected = decimal.Parse(result) - 1;
                                                    }
                                                    else
                                                    {
                                                        // An empty answer leaves -1, so the increase below
                                                        // starts from there.
                                                        PickListItem.QuantitySelected = -1;
                                                    }
                                                    
                                                    taskCompletionSource.TrySetResult(true);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        taskCompletionSource.TrySetException(ex);
                                                    }
                                                }),
                                            });
                                        
                                        // An exception set in the callback is rethrown here and
                                        // ends up in the catch at the end of HandleScan.
                                        await taskCompletionSource.Task;
                                    }

                                    // Records the raw barcode on the line before the increase,
                                    // which receives the barcode as well.
                                    PickListItem.BarcodeScanned = barcode.Value;
                                    PickListItem.IncreaseQuantityCommand.Execute(barcode);

                                    await CheckAutoConfirm();
                                }
                                else
                                {
                                    // The line's increase command refused, so the scan is treated
                                    // as not required.
                                    RequestAlert("Attention", "The scanned item is not required.",
                                        "OK", WMSoundPlayer.Sounds.Warning);
                                }
                            }
                            else
                            {
                                // Looks the scanned item up locally only to word the warning.
                                var item = await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == barcode.ForeignID, false);

                                if (item != null)
                                {
                                    RequestAlert("Attention",
                                        $"Item {item.ItemCode} is not currently being picked, please pick Item {PickListItem.StockItem?.ItemCode}", "Ok",
                                        WMSoundPlayer.Sounds.Warning);
                                }
                                else
                                {
                                    RequestAlert("Attention", $"Item not recognised, please pick Item {PickListItem.StockItem?.ItemCode}",
                                        "Ok", WMSoundPlayer.Sounds.Error);
                                }
                            }

                            break;
                        // Container scans. A different container from the current box asks first,
                        // and on yes clears the selection and serials. The container is then
                        // fetched; a closed one must hold only this item from this bin and fills
                        // the line, and an open one becomes the target box.
                        case BarcodeType.SSCC:
                        case BarcodeType.Pallet:
                        case BarcodeType.Delivery:
                        case BarcodeType.SOPExpedite:
                        case BarcodeType.SOPInvoice:
                            // Rescanning the current box's own number skips the question and the
                            // reset.
                            if (CurrentBox != null && barcode.DisplayName != CurrentBox.Number)
                            {
                                // Blocks scans while RequestYesNo is open, and clears the block
                                // before checking the answer.
                                IsHandleScanDisabled = true;
                                var proceedTaskCompletion = await RequestYesNo(
                                    $"{Enum.GetName(typeof(ShippingContainerType), CurrentBox.ShippingContainerType)} Changed",
                                    $"Are you sure you want to change to {Enum.GetName(typeof(BarcodeType), barcode.Type)} '{barcode.DisplayName}'?");

                                IsHandleScanDisabled = false;
                                if (!proceedTaskCompletion)
                                    break;

                                // Switching containers drops what was selected so far, including
                                // traceable items.
                                PickListItem.QuantitySelected = 0;

                                if (PickListItem.IsTraceable)
                                {
                                    PickListItem.TraceableItems.Clear();
                                }
                            }

                            // Expedite-order lines ask the service for expedite items.
                            var useExpediteItems = false;

                            if (PickListItem.PickType == PickListItem.PickTypeEnum.ExpediteOrder)
                            {
                                useExpediteItems = true;
                            }

                            // The container type is the barcode type's offset from SSCC, cast to
                            // ShippingContainerType, so SSCC becomes value 0. This works only
                            // while each of these barcode types sits at the same distance from
                            // SSCC as its matching ShippingContainerType value.
                            Obbezo.WM.Models.Objects.Stock.ShippingContainer oShippingContainer =
                                await DataService.GetShippingContainer(barcode.DisplayName,
                                    (ShippingContainerType)(barcode.Type - (int)BarcodeType.SSCC),
                                    PickListItem.BinItemID,
                                    useExpediteItems);

                            // A closed container is picked as a whole and must pass each check
                            // below; any failure alerts and leaves the line as it is.
                            if (oShippingContainer.IsClosed)
                            {
                                var Items = oShippingContainer.Items;
                                if (Items == null)
                                {
                                    RequestAlert("Invalid",
                                        "ShippingContainer.Items is NULL in Obbezo.WM.ViewModels.Stock.PickItemVM.HandleScan().",
                                        "OK", WMSoundPlayer.Sounds.Error);
                                    break;
                                }

                                if (Items.Count() == 0)
                                {
                                    RequestAlert("Invalid", $"{Enum.GetName(typeof(BarcodeType), barcode.Type)} '{barcode.DisplayName}' contains no items.",
                                        "OK", WMSoundPlayer.Sounds.Error);
                                    break;
                                }

                                // Mixed contents are refused: items of two stock item IDs give a
                                // group count of 2.
                                if (Items.GroupBy(g => g.StockItemID).Count() > 1)
                                {
                                    RequestAlert("Invalid", $"{Enum.GetName(typeof(BarcodeType), barcode.Type)} '{barcode.DisplayName}' has multiple items and therefore cannot be fully picked.",
                                        "OK", WMSoundPlayer.Sounds.Error);
                                    break;
                                }

                                // With a single item confirmed, the first entry stands for all of
                                // them for the item, bin and package checks.
                                if (PickListItem.StockItemID != Items.First().StockItemID)
                                {
                                    RequestAlert("Not Required.", "This item is not required.",
                                        "OK", WMSoundPlayer.Sounds.Warning);
                                    break;
                                }

                                // The container's bin must match the line's bin ID.
                                if (PickListItem.BinItemID != Items.First().BinItemID)
                                {
                                    RequestAlert("Not Required.", "This item is not in a required bin.",
                                        "OK", WMSoundPlayer.Sounds.Warning);
                                    break;
                                }

                                // Expedite orders remember which package the stock came from.
                                if (PickListItem.PickType == Models.Stock.PickListItem.PickTypeEnum.ExpediteOrder)
                                {
                                    PickListItem.OriginalPackageID = Items.First().PackageID;
                                }

                                // The box is built from the first item's package details,
                                // including its current bin name.
                                var oBox = new ShippingContainer();
                                oBox.Number = Items.First().PackageNumber;
                                oBox.ShippingContainerID = Items.First().PackageID;
                                oBox.ShippingContainerType = Items.First().ShippingContainerType;
                                oBox.CurrentBinName = Items.First().BinName;
                                if (AvailableBoxes == null)
                                {
                                    AvailableBoxes = new List<ShippingContainer>();
                                }

                                // Boxes are de-duplicated by number; a repeat scan still becomes
                                // CurrentBox.
                                if (!AvailableBoxes.Any(a => a.Number == oBox.Number))
                                {
                                    AvailableBoxes.Add(oBox);
                                }

                                CurrentBox = oBox;

                                WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                                OnPropertyChanged(nameof(BoxVisible));

                                #region Handle Container Items

                                if (PickListItem.IsTraceable)
                                {
                                    foreach (var binItemSelection in Items)
                                    {
                                        foreach (var traceable in binItemSelection.TraceableItems)
                                        {
                                            await PickListItem.TryAddSerial(traceable);
                                        }
                                    }
                                }
                                else
                                {
                                    // Selects the container's total requested quantity, for
                                    // example items of 3 and 2 give 5, by storing 4 and then
                                    // running the increase command.
                                    PickListItem.QuantitySelected = Items.Sum(s => s.QuantityRequested) - 1;
                                    PickListItem.IncreaseQuantityCommand.Execute(barcode);
                                }

                                #endregion

                                // A full container can complete the line and trigger auto-confirm.
                                await CheckAutoConfirm();

                                MessagingService.Current.SendMessage<ToastRequest>("DisplayToast",
                                    new ToastRequest(ToastRequest.ToastType.Success, "Success",
                                        $"{Enum.GetName(typeof(BarcodeType), barcode.Type)} {barcode.DisplayName} selected"));
                                break;
                            }
                            else
                            {
                                // An open container becomes the target box without touching the
                                // line's quantity.
                                var oBox = new ShippingContainer();
                                oBox.Number = oShippingContainer.Number;
                                oBox.ShippingContainerID =
                                    oShippingContainer.ShippingContainerID;
                                oBox.ShippingContainerType =
                                    oShippingContainer.ShippingContainerType;
                                if (AvailableBoxes == null)
                                {
                                    AvailableBoxes = new List<ShippingContainer>();
                                }

                                if (!AvailableBoxes.Any(a => a.Number == oBox.Number))
                                {
                                    AvailableBoxes.Add(oBox);
                                }

                                CurrentBox = oBox;
                            }

                            WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                            OnPropertyChanged(nameof(BoxVisible));

                            // For order-pick containers, the detail's serials are added to
                            // traceable lines, and the item is marked as already scanned.
                            if (oShippingContainer.ShippingContainerType == ShippingContainerType.OrderPick)
                            {
                                var Items =
                                    await DataService.GetShippingContainerDetails(oShippingContainer.Number,
                                        oShippingContainer.ShippingContainerType);
                                var SelectedLine = PickListItem;
                                SelectedLine.BarcodeScanned = oShippingContainer.Number;

                                if (SelectedLine.IsTraceable)
                                {
                                    // Only the first detail's traceable items are added.
                                    foreach (var traceable in Items.First().TraceableItems)
                                    {
                                        await SelectedLine.TryAddSerial(traceable);
                                    }
                                }

                                // Marks the item as scanned, whether or not serials were added.
                                SelectedLine.StockItem.ItemCanTapHandler.AlreadyScanned = true;
                            }

                            break;
                        // Any other barcode type: the serial picker takes it when one exists;
                        // otherwise it may select a known box or be resolved as a stock barcode.
                        default:
                            // With a serial picker, the scan is passed on only when the item tap
                            // handler allows it, and the switch ends either way.
                            if (SelectSerialsVM != null)
                            {
                                if (await PickListItem.StockItem.ItemCanTapHandler.CanTapSelection(PickListItem.StockItem))
                                {
                                    await SelectSerialsVM.HandleScan(barcode);
                                }
                                break;
                            }

                            // A box seen earlier in this session is matched by barcode value and
                            // becomes current again.
                            if (this.AvailableBoxes?.Any(a => a.Number == barcode.Value) ?? false)
                            {
                                //Previously picked box selected.
                                CurrentBox = this.AvailableBoxes.Where(w => w.Number == barcode.Value).FirstOrDefault();
                            }
                            else
                            {
                                // Asks the data service which stock barcodes match the value.
                                var barcodes = await DataService.GetStockBarcode(barcode.Value);

                                // Unknown barcode: offer to add it to this item when that is
                                // allowed, otherwise alert.
                                if (barcodes.Count == 0)
                                {
                                    // Controlled by the AllowAddBarcodeAtPick setting read in
                                    // Setup.
                                    if (AllowAddBarcodeAtPick)
                                    {
                                        MessagingService.Current.SendMessage<MessagingServiceQuestion>("DisplayQuestion",
                                            new MessagingServiceQuestion
                                            {
                                                Question =
                                                    $"Barcode '{barcode.DisplayName}' not recognised. Would you like to add it to item '{PickListItem.ItemCode}'? ",
                                                Negative = "No",
                                                Positive = "Yes",
                                                Title = "Not Recognised",
                                                OnCompleted = new Action<bool>(async create =>
                                                {
                                                    if (create)
                                                    {
                                                        await CreateStockBarcode(barcode, PickListItem.StockItemID);
                                                    }
                                                })
                                            });
                                    }
                                    else
                                    {
                                        RequestAlert("Barcode", $"Barcode not recognised for Item {PickListItem.ItemCode}",
                                            "Ok", WMSoundPlayer.Sounds.Attention);
                                    }
                                }
                                else
                                {
                                    // Known barcodes are stored locally and the first is handled
                                    // as a new scan, which sends it through the typed cases above.
                                    await LocalRepo.InsertAll(barcodes);
                                    await HandleScan(barcodes.First());
                                }
                            }

                            break;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Registers the scanned text as a stock item barcode with the data service, stores a
        /// matching local Barcode, resolves the value through IBarcodeService, and then handles the
        /// result as a new scan on the main thread.
        /// </summary>
        public async Task CreateStockBarcode(Barcode barcode, long ItemID)
        {
            Barcode barcodeObj = null;
            Barcode match = null;

            await LoadAction(async () =>
            {
                // The display name is registered for the item, and the local copy stores the same
                // text as its value.
                await DataService.CreateStockBarcode(barcode.DisplayName, ItemID);

                barcodeObj = new Barcode
                {
                    DisplayName = barcode.DisplayName,
                    Value = barcode.DisplayName,
                    ForeignID = ItemID,
                    Type = BarcodeType.StockItem
                };

                await LocalRepo.Insert(barcodeObj);

                var BarcodeService = AppContainer.Container.Resolve<IBarcodeService>();
                // Resolved inside LoadAction, so match is set before the rescan is queued.
                match = await BarcodeService.Resolve(barcode.Value);
            }, "Creating Stock Barcode");

            // The rescan is posted to the UI thread because HandleScan changes bound properties
            // and opens dialogs.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HandleScan(match);
            });
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Refreshes everything that depends on the line's bin. Setup, BinChanged and location
        /// scans call it after the bin changes.
        /// </summary>
        private void ValidateBin()
        {
            // Without a bin the caption asks the user to scan one.
            BinName = PickListItem.BinItem == null ? "SCAN BIN" : PickListItem.BinItem.Name;

            // Reset first so a bin with enough stock clears the flag.
            ShowFreeStockFigureForBin = false;

            // Only a shortfall can raise the flag, for example bin 3 against 5 requested, and even
            // then only for catch-weight lines.
            if ((PickListItem.BinItem != null) && PickListItem.BinItem.CurrentQuantity < PickListItem.QuantityRequested)
            {
                ShowFreeStockFigureForBin = PickListItem.CatchWeightEnabled;
            }

            OnPropertyChanged(nameof(ShowFreeStockFigureForBin));

            OnPropertyChanged(nameof(IsPickableLocation));

            // Quantity entry is refreshed once a bin is set, or for stock-item lines that never
            // need one.
            if (PickListItem.BinItem != null || PickListItem.LineType == PickListItem.LineTypeEnum.StockItem)
            {
                IsAllowQuantityEntry = PickListItem.IsAllowQuantityEntry;
                OnPropertyChanged(nameof(IsAllowQuantityEntry));
            }
        }
        #endregion

    }
}
