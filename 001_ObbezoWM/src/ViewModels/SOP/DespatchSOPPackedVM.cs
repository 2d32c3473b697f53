/*
 * Runs the packed tab of sales order despatch. It lists pick lines that are packed or already in
 * pack or despatch bins, and offers actions to print labels or a packing list, move or unpack
 * items, change the courier, despatch the order or finish a wave. Lines, boxes and order state
 * belong to the parent DespatchSOPVM, which this view model reads and reloads after server calls.
 * Despatch runs as a chain: OnConfirm settles the courier and kit serials, ValidateDespatch asks
 * for confirmation, box pages may collect counts and dimensions, and InternalOnConfirm sends the
 * request and then closes the page or moves to the next order. FilterListInternal fills the
 * despatch bin list that the bin checks read, so it runs before them.
 */
using Autofac;
using FormsToolkit;
using MvvmHelpers;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Courier;
using Obbezo.WM.Models.Objects.SOP.Requests;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Web;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.SOP;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace Obbezo.WM.ViewModels.SOP {

    /// <summary>
    /// List view model over PickListItem rows; LoadDataInternal returns the parent's pick list
    /// lines ordered by item code, and FilterListInternal narrows what is shown.
    /// </summary>
    public class DespatchSOPPackedVM : WHListVM<PickListItem> {

        /// <summary>
        /// Parent despatch view model that owns the order, its pick list lines, boxes and sibling
        /// tabs; nearly every property and action here reads it or reloads through it.
        /// </summary>
        private DespatchSOPVM _despatchSOPVM;
        public DespatchSOPVM DespatchSOPVM {
            get {
                return _despatchSOPVM;
            }
            set {
                if (Equals(_despatchSOPVM, value))
                    return;

                _despatchSOPVM = value;

				// Each of these computed properties reads the parent, so replacing it raises their
				// change notifications before its own.
				OnPropertyChanged(nameof(ShowLineDates));
				OnPropertyChanged(nameof(IsDMSAvailable));
				OnPropertyChanged(nameof(AreAllItemsPicked));
				OnPropertyChanged(nameof(AreAllPickedItemsConfirmed));
				OnPropertyChanged(nameof(ActionPackedItems));
				OnPropertyChanged(nameof(ActionCompleteWavePick));
				OnPropertyChanged();
			}
		}
        /// <summary>
        /// Used in OnConfirm to fetch the stock item of each traceable kit before its
        /// identification numbers are asked for.
        /// </summary>
        private IStockItemCoordinator _stockItemCoordinator;
        private IStockItemCoordinator StockItemCoordinator {
            get {
                return _stockItemCoordinator;
            }
            set {
                if (Equals(_stockItemCoordinator, value))
                    return;

                _stockItemCoordinator = value;
                OnPropertyChanged();
            }
        }
        private IPickCoordinator PickCoordinator;

        /// <summary>
        /// Upper-cased display names of barcodes flagged as despatch bins. It stays null until
        /// FilterListInternal loads it, and the bin checks compare upper-cased bin names against
        /// it.
        /// </summary>
        List<string> DespatchBins = null;
        /// <summary>
        /// Courier description for the current despatch. The courier prompts, OnConfirm and
        /// DespatchWave set it, and InternalOnConfirm sends it to the server. When OnConfirm
        /// decides whether to ask for boxes, both "" and "No Courier" count as no courier.
        /// </summary>
        private string SelectedCourier = "";
        /// <summary>
        /// Lines with a positive requested quantity, rebuilt as a new list on every read so each
        /// use sees the current ListItems.
        /// </summary>
        private IEnumerable<PickListItem> DespatchLines => ListItems.Where(c => c.QuantityRequested > 0).ToList();

        private IEnumerable<PickListItem> InvalidLines => ListItems.Where(c => c.QuantityRequested != 0);
        public List<string> BinLocations {
            get {
                // Distinct bin names of the listed items, rebuilt on every read;
                // FilterListInternal raises its change notification after refiltering.
                return ListItems.Select(s => s.BinName).Distinct().ToList();
            }
        }

        public bool IsBinLocationsVisible {
            get {

                // The bin picker appears only when items sit somewhere other than the single bin
                // "Picked:SOP", and then only if the move setting is on. For bins ["Picked:SOP"]
                // the result is false; for ["A1"] or ["Picked:SOP", "A1"] it follows
                // EnableMoveToButtonOnSOPDespatch.
                if (BinLocations != null && (BinLocations.Count > 1 || (BinLocations.Count > 0 && BinLocations[0] != "Picked:SOP")))
                    return EnableMoveToButtonOnSOPDespatch;
                else
                    return false;
            }
        }

        public bool ShowLineDates {
            get {
                // Line dates are shown only when the order spans several promised dates and no
                // single date is selected as a filter.
                return DespatchSOPVM.HasMultipleDates && !DespatchSOPVM.DateFilter.HasValue;
            }
        }

        /// <summary>
        /// Count of listed lines other than Free and Information lines, held as text; set to ""
        /// instead of "0" when there are none.
        /// </summary>
        private string _listItemsCount;
        public string ListItemsCount {
            get {
                return _listItemsCount;
            }
            set {
                if (Equals(_listItemsCount, value))
                    return;

                _listItemsCount = value;
                OnPropertyChanged();
            }
        }


        public bool IsDMSAvailable {
            get {
                return DespatchSOPVM.IsDMSAvailable;
            }
        }


        /// <summary>
        /// Loaded from the ShowCourierOptionAtDespatch setting in LoadDataInternal; when true, the
        /// wave actions menu gains the change courier entry.
        /// </summary>
        private bool _isShowCourierOptionAtDespatch;
        public bool IsShowCourierOptionAtDespatch {
            get {
                return _isShowCourierOptionAtDespatch;
            }
            set {
                if (_isShowCourierOptionAtDespatch == value)
                    return;

                _isShowCourierOptionAtDespatch = value;
                OnPropertyChanged(nameof(ActionCompleteWavePick));
                OnPropertyChanged();
            }
        }

        private bool AreAllItemsPicked {
            get {
                // True when no standard line with a requested quantity is still in a bin that is
                // neither a pack bin nor a despatch bin. This reads DespatchBins, so
                // FilterListInternal must have loaded it.
                return !(from c in DespatchSOPVM.PickListItems
                         where c.LineType == PickListItem.LineTypeEnum.StandardItem && c.QuantityRequested > 0
                         where !PickingTools.IsAPackBin(c.BinItem?.Name)
                         where !DespatchBins.Contains(c.BinItem?.Name.ToUpper())
                         select c).Any();
            }
        }

        private bool AreAllPickedItemsConfirmed {
            get {
                // Because && binds tighter than ||, a line fails in two cases: a standard line in
                // a pack or despatch bin with less selected than requested, or an information line
                // with less selected than requested. The property is true when no line fails.
                return !(from c in DespatchSOPVM.PickListItems
                         where c.LineType == PickListItem.LineTypeEnum.StandardItem && c.QuantityRequested > c.QuantitySelected && (PickingTools.IsAPackBin(c.BinItem?.Name) || DespatchBins.Contains(c.BinItem?.Name.ToUpper())) || c.LineType == PickListItem.LineTypeEnum.Information && c.QuantityRequested > c.QuantitySelected
                         select c).Any();
            }
        }

        public ICommand ConfirmCommand {
            get {
                // Each read builds a new command. false despatches selected quantities;
                // ConfirmAllCommand passes true, which skips the quantity checks in
                // ValidateDespatch and reaches the server as despatchAllPicked.
                return new Command(async () => await OnConfirm(false));
            }
        }

        public ICommand ConfirmAllCommand {
            get {
                return new Command(async () => await OnConfirm(true));
            }
        }

        public ICommand OnUnPackPutAwayCommand {
            get {
                return new Command(async () => await OnUnPackPutAway());
            }
        }

        public ICommand VanPack_NextOrderCommand {
            get {
                return new Command(async () => await VanPack_NextOrder());
            }
        }

        /// <summary>
        /// Loaded from the EnableMoveToButtonOnSOPDespatch setting on each data load. It gates both
        /// the bin picker and the move-all menu entry, so the setter refreshes both.
        /// </summary>
        private bool _enableMoveToButtonOnSOPDespatch;
        public bool EnableMoveToButtonOnSOPDespatch {
            get {
                return _enableMoveToButtonOnSOPDespatch;
            }
            set {
                if (_enableMoveToButtonOnSOPDespatch == value)
                    return;

                _enableMoveToButtonOnSOPDespatch = value;
                OnPropertyChanged(nameof(IsBinLocationsVisible));
                OnPropertyChanged(nameof(ActionPackedItems));
                OnPropertyChanged();

            }
        }

        private bool CanPrintLabels {
            get {
                // Labels are due when a line is flagged for labels and fewer have been printed
                // than selected. Selected 4 with 1 printed is due; 4 with 4 printed is not. This
                // is the can-execute test for PrintLabelsCommand.
                return ListItems.Any(c => c.PrintLabels && c.PrintedLabelQuantity < c.QuantitySelected);
            }
        }

        private bool CanPrintAllLabels {
            get {
                // Any line flagged for labels, however many have already printed.
                return ListItems.Any(c => c.PrintLabels);
            }
        }

        public override string LoadingMessage {
            get {
                return "Loading Packed Lines";
            }
        }

        /// <summary>
        /// Reads settings once at construction: EnablePacking from the local repository, blocking
        /// on its result, and wave despatch from device preferences.
        /// </summary>
        public DespatchSOPPackedVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IPickCoordinator pickCoordinator, IStockItemCoordinator sic, DespatchSOPVM despatchSOPVM) : base(ds, repo, errorHandler) {

            DespatchSOPVM = despatchSOPVM;
            StockItemCoordinator = sic;


            PickCoordinator = pickCoordinator;

            bool enablePacking;
            // TryParse on a missing or unparsable value yields false, so packing mode is off
            // unless the setting parses as true.
            bool.TryParse((LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnablePacking", false).Result)?.Value, out enablePacking);
            EnablePacking = enablePacking;

            // Defaults to false when the preference has never been stored.
            AllowDespatchSalesOrderWave = Preferences.Get("AllowDespatchSalesOrderWave", false);
        }

        /// <summary>
        /// The overridden method returns void, so it awaits FilterListInternal here and rethrows
        /// any exception unchanged.
        /// </summary>
        protected override async void FilterList() {
            try {
                await FilterListInternal();
            }
            catch {
                throw;
            }
        }
        public async Task FilterListInternal() {

            try {
                // Guarantees a non-null list before the reload below replaces it.
                if (DespatchBins == null)
                    DespatchBins = new List<string>();

                // Despatch bins are reloaded from local barcodes on every filter pass, so newly
                // flagged bins take effect on the next pass.
                var iDespatchBins = await LocalRepo.QueryList<Barcode>(c => c.DespatchBin == true);
                // Names are upper-cased so that comparisons with upper-cased bin names ignore
                // case.
                DespatchBins = iDespatchBins.Select(s => s.DisplayName.ToUpper()).ToList();

                // A line passes when it matches the date filter, or no filter is set, and then
                // either is a standard line already in a pack or despatch bin, or has IsPacked
                // true. A standard line in an ordinary bin appears only once packed; a standard
                // line in a pack bin always appears; every non-standard line needs IsPacked.
                ListItems.Filter(
                    c => (!DespatchSOPVM.DateFilter.HasValue || DespatchSOPVM.DateFilter == c.PromisedDate) && ((c.LineType != PickListItem.LineTypeEnum.StandardItem || (!PickingTools.IsAPackBin(c.BinItem?.Name) && !DespatchBins.Contains(c.BinItem?.Name.ToUpper()))) ? c.IsPacked : true));

                int listItemsCount = ListItems.Where(l => l.LineType != PickListItem.LineTypeEnum.Free && l.LineType != PickListItem.LineTypeEnum.Information).ToList().Count;
                // Shows an empty badge instead of "0".
                ListItemsCount = listItemsCount == 0 ? "" : listItemsCount.ToString();

                if (EnablePacking) {
                    foreach (PickListItem c in ListItems) {
                        // In packing mode each line ListItems yields has its selected quantity set
                        // to the requested quantity; requested 6 with 2 selected becomes 6.
                        c.QuantitySelected = c.QuantityRequested;
                    }
                }

                // Both properties are computed on read, so they are announced after the list
                // changes.
                OnPropertyChanged(nameof(BinLocations));
                OnPropertyChanged(nameof(IsBinLocationsVisible));
            }
            catch {
                throw;
            }

        }

        /// <summary>
        /// Read from device preferences in the constructor; when true, "Despatch Wave" is added to
        /// the wave actions menu.
        /// </summary>
        private bool _allowDespatchSalesOrderWave;
        public bool AllowDespatchSalesOrderWave {
            get {
                return _allowDespatchSalesOrderWave;
            }
            set {
                if (_allowDespatchSalesOrderWave == value)
                    return;

                _allowDespatchSalesOrderWave = value;
                OnPropertyChanged(nameof(ActionCompleteWavePick));
                OnPropertyChanged();
            }
        }

        public override ICommand ItemSelectedCommand {
            get {
                return new Command<PickListItem>(async (pickListItem) => {

                    // A tapped line goes straight to AmendSerials; nothing else happens on
                    // selection.
                    await pickListItem.AmendSerials(false);
                });
            }
        }

        protected override bool HasUnsavedChanged {
            get {
                // Counts as unsaved work when any despatch line has a selected quantity or
                // captured traceable items.
                return DespatchLines.Where(c => c.QuantitySelected > 0 || c.TraceableItems.Count > 0).Count() > 0;
            }
        }

        protected override async Task BeforeRefresh() {

            // Reloads the parent first, so the pick list lines this tab reads are current before
            // the base refresh runs.
            await DespatchSOPVM.LoadData(false);

            await base.BeforeRefresh();
        }

        public ICommand ActionPackedItems {
            get {
                return new NoOverlapCommand(new Command(() => {

                    try {
                        // Menu text maps to the command it runs. Only actions whose conditions
                        // hold are added, and the keys become the menu items.
                        var actions = new Dictionary<string, ICommand>();

                        // Label printing needs an order that uses labels and at least one line
                        // with labels still due.
                        if (DespatchSOPVM.HasSOPLabels && PrintLabelsCommand.CanExecute(null))
                            actions.Add(PRINT_LABELS, PrintLabelsCommand);
                        if (PrintPackingListCommand.CanExecute(null))
                            actions.Add(PACKED_LIST, PrintPackingListCommand);

                        // Move-all is offered only while the bin picker is hidden, so both ways of
                        // moving are never shown together.
                        if (EnableMoveToButtonOnSOPDespatch && !IsBinLocationsVisible)
                            actions.Add(MOVE_TO, MoveToCommand);

                        // Despatch-all needs the parent to allow despatching.
                        if (DespatchSOPVM.AllowDespatching && ConfirmAllCommand.CanExecute(null))
                            actions.Add(DESPATCH_ALL, ConfirmAllCommand);

                        // Unpack and put away is always offered.
                        actions.Add(UNPACK_PUTAWAY, OnUnPackPutAwayCommand);
                        // Next order appears for a van packer only once the parent's to-pick,
                        // picked and packed lists are all empty.
                        if (DespatchSOPVM.IsVanPacker && DespatchSOPVM.ToPickVM.IsListEmpty && DespatchSOPVM.PickedVM.IsListEmpty && DespatchSOPVM.PackedVM.IsListEmpty)
                            actions.Add(VANPACK_NEXTORDER, VanPack_NextOrderCommand);

                        // Changing the courier is offered only when the order already has a
                        // courier description.
                        if (!string.IsNullOrWhiteSpace(DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc))
                            actions.Add(CHANGE_COURIER, ChangeDeliveryServiceCommand);

                        MessagingService.Current.SendMessage(
                            "DisplayBlockingQuestion",
                            new MessagingServiceChoice {
                                Items = actions.Keys.ToArray(),
                                Title = "Actions",
                                Cancel = CANCEL,
                                OnCompleted = (result) => {
                                    // A result that is not a key, such as Cancel, runs nothing; a
                                    // chosen entry's command runs with a null parameter.
                                    if (actions.Keys.Contains(result))
                                        actions[result].Execute(null);
                                }
                            });
                    }
                    catch (Exception ex) {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                    }


                }));
            }
        }

        public ICommand MoveToBinSelectedCommand {
            get {
                return new Command<string>(async (binName) => {

                    try {
                        if (EnableMoveToButtonOnSOPDespatch) {
                            // Opens a move summary for the lines in the chosen bin; when that page
                            // returns a pick result, the parent updates its lists from it. Nothing
                            // happens while the move setting is off.
                            var frm = new MoveToSummary(new ObservableCollection<PickListItem>(ListItems.Where(w => w.BinName == binName)), binName, async (pickResult) => await DespatchSOPVM.UpdateLists(pickResult));
                            await PushAsync(frm);
                        }
                    }
                    catch (Exception ex) {
                        ErrorHandler.HandleError(ex, "", false);
                    }
                });
            }
        }

        public ICommand ChangeDeliveryServiceCommand {
            get {
                return new Command(async () => {
                    try {
                        // Lists every locally stored courier plus "No Courier". With no couriers
                        // stored, the command does nothing.
                        var couriers = (from s in await LocalRepo.QueryList<Courier>()
                                        select s).ToList();

                        var couriersd = (from s in couriers
                                         select s.Description).ToList();

                        if (couriers.Count > 0) {
                            couriersd.Add("No Courier");

                            var tcs = new TaskCompletionSource<bool>();
                            MessagingService.Current.SendMessage(
                                "DisplayBlockingQuestion",
                                new MessagingServiceChoice {
                                    Title = "Select Courier",
                                    Cancel = CANCEL,
                                    Items = couriersd.ToArray(),
                                    OnCompleted = async (result) => {
                                        // The chosen text, "No Courier" included, is written to
                                        // both the order and SelectedCourier; cancelling sets both
                                        // to "".
                                        if (result != CANCEL) {
                                            DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc = SelectedCourier = result; tcs.TrySetResult(true);
                                        }
                                        else {
                                            DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc = SelectedCourier = ""; tcs.TrySetResult(false);
                                        }
                                    }
                                });
                            // Resumes once the prompt completes; the answer only decides the early
                            // return.
                            var answer = await tcs.Task;

                            if (!answer) {
                                return;
                            }
                        }
                    }
                    catch (Exception ex) {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                    }
                });
            }
        }

        public ICommand PrintPackingListCommand {
            get {
                return new Command(async () => {
                    try {
                        await OnPrintPackingList();
                    }
                    catch (Exception ex) {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                    }
                });

            }
        }

        private async Task OnPrintPackingList() {
            try {
                await LoadAction(async () => {
                    // Runs under LoadAction with a loading message and sends the order with the
                    // current user's warehouse.
                    await DataService.PrintPackingList(DespatchSOPVM.SOPOrderReturn, Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID);
                }, "Printing Packing List");
            }
            catch (Exception exa) {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exa, "", false);
            }
        }

        /// <summary>
        /// Starts a despatch. It settles the courier, collects kit identification numbers,
        /// validates, then either despatches directly or opens a box count or box dimension page
        /// whose callback finishes through BoxSelectionDespatchButtonFunc. Any step can end the
        /// flow without despatching.
        /// </summary>
        private async Task OnConfirm(bool despatchAllPicked) {

            try {


                // Courier descriptions from the local store; "No Courier" is appended to the
                // prompt list below.
                var couriers = (from s in await LocalRepo.QueryList<Courier>()
                                select s).ToList();

                var couriersd = (from s in couriers
                                 select s.Description).ToList();

                // An order that already has a courier skips the selection prompt, but a Renlelin
                // courier still gets its options page.
                SelectedCourier = DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc;

                // With no couriers stored, courier handling is skipped and SelectedCourier keeps
                // the order's value.
                if (couriers.Count > 0) {
                    couriersd.Add("No Courier");

                    // Completed either by the prompt or by the options page closing; true
                    // continues the despatch and false ends OnConfirm.
                    var tcs = new TaskCompletionSource<bool>();
                    // The prompt appears only when the order has no courier yet.
                    if (string.IsNullOrEmpty(SelectedCourier)) {
                        MessagingService.Current.SendMessage(
                            "DisplayBlockingQuestion",
                            new MessagingServiceChoice {
                                Title = "Select Courier",
                                Cancel = CANCEL,
                                Items = couriersd.ToArray(),
                                OnCompleted = async (result) => {
                                    if (result != CANCEL) {
                                        // Stores the choice on the order and in SelectedCourier
                                        // before checking its delivery service type.
                                        DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc = SelectedCourier = result;
                                        // Renlelin needs extra despatch details, which are
                                        // gathered on a modal page and sent as
                                        // AdditionalInfoForDespatch.
                                        if (couriers.Any(a =>
                                            a.Description == SelectedCourier && a.DeliveryServiceTypeID == Obbezo.WM.Models.Classes.Enums.DeliveryServiceType.Renlelin)) {
                                            // Becomes true only when the options page calls back
                                            // with its details; closing the page any other way
                                            // leaves it false.
                                            var proceed = false;
                                            var page = new RenlelinCourierOptions(x => {

                                                AdditionalInfoForDespatch = x;
                                                proceed = true;

                                            });
                                            page.Disappearing += (s, e) => {
                                                // On close, box entry at despatch is turned off if
                                                // the options were completed and on if not, and the
                                                // waiting task ends with the same outcome.
                                                DespatchSOPVM.IsEnterNumberOfBoxesAtDespatch = !proceed;
                                                tcs.TrySetResult(proceed);
                                            };

                                            await PushModalAsync(page);
                                        }
                                        else
                                            tcs.TrySetResult(true);
                                    }
                                    else {
                                        // Cancelling clears the courier and ends OnConfirm.
                                        DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc = SelectedCourier = ""; tcs.TrySetResult(false);
                                    }
                                }
                            });
                    }
                    else {
                        // An order that already holds a courier of this delivery service type
                        // still goes through the same options page.
                        if (couriers.Any(a =>
                            a.Description == SelectedCourier && a.DeliveryServiceTypeID == Obbezo.WM.Models.Classes.Enums.DeliveryServiceType.Renlelin)) {
                            var proceed = false;
                            var page = new RenlelinCourierOptions(x => {

                                AdditionalInfoForDespatch = x;
                                proceed = true;

                            });
                            page.Disappearing += (s, e) => {
                                DespatchSOPVM.IsEnterNumberOfBoxesAtDespatch = !proceed;
                                tcs.TrySetResult(proceed);
                            };



                            await PushModalAsync(page);
                        }
                        else
                            tcs.TrySetResult(true);
                    }
                    // Waits for the prompt or the options page; false stops the despatch before
                    // kits or validation.
                    var answer = await tcs.Task;

                    if (!answer) {
                        return;
                    }
                }

                // Builds one request for each distinct combination of kit id, kit stock item,
                // traceable type and finished quantity among traceable kit lines. Three lines of
                // kit 12 sharing these values give one request, whose serial list starts empty.
                var traceableKits =
                            (from line in DespatchLines.ToList()
                             where line.KitID > 0
                                 where line.KitTraceableType != TraceableType.None
                             group line by new { line.KitID, line.KitStockItemID, line.KitTraceableType, line.KitFinishedItemQuantity } into groupedByKit
                             select new TraceableKitRequest {
                                     ObbezoKitID = groupedByKit.Key.KitID,
                                     TraceableItems = new List<TraceableItem>(),
                                     StockItemID = groupedByKit.Key.KitStockItemID,
                                     TraceableType = groupedByKit.Key.KitTraceableType,
                                     Quantity = groupedByKit.Key.KitFinishedItemQuantity
                                 }).ToList();



                for (int i = 0; i < traceableKits.Count; i++) {
                    // LoadAction is passed so the fetch can show progress.
                    var stockItem = await StockItemCoordinator.GetStockItem(traceableKits[i].StockItemID, LoadAction);



                    // A receive line for the kit quantity lets the serial entry used for receiving
                    // collect the kit's identification numbers.
                    var oReceiveListItem = new ReceiveListItem {
                        StockItem = stockItem,
                        QuantitySelected = traceableKits[i].Quantity
                    };



                    // Asks for identification numbers for each kit in turn, naming the kit's item
                    // code.
                    await oReceiveListItem.EnsureSerials(SerialsRequiredArgs.Action.ReceiveItem, "Please enter identification number for kit '" + stockItem.ItemCode + "'");
                    traceableKits[i].TraceableItems.AddRange(oReceiveListItem.TraceableItems.ToList());
                    // A kit whose numbers are not generated automatically needs at least one
                    // number. Without one, OnConfirm alerts and stops, and nothing is despatched,
                    // including kits already handled in this loop.
                    if (!stockItem.AutoGenerateNo && traceableKits[i].TraceableItems.Count == 0) {
                        RequestAlert("Kit", "An identification number must be entered to book in the kit '" + stockItem.ItemCode + "'", "OK", WMSoundPlayer.Sounds.Attention);

                        return;
                    }



                }

                // The rest runs inside LoadAction under the despatching message.
                await LoadAction(async () => {

                    // ValidateDespatch shows the warnings and the confirm question; any no ends
                    // the despatch here.
                    if (!await ValidateDespatch(despatchAllPicked))
                        return;

                    bool disablePackageDimensionPrompt;
                    // A missing or unparsable setting leaves the dimension prompt enabled.
                    bool.TryParse((LocalRepo.SingleOrDefault<Setting>(s => s.Key == "DisablePackageDimensionPrompt", false).Result)?.Value, out disablePackageDimensionPrompt);

                    // The box count is asked only when box entry is on and the parent holds no
                    // boxes.
                    if (DespatchSOPVM.IsEnterNumberOfBoxesAtDespatch && DespatchSOPVM.Boxes.Count == 0) {
                        // True when couriers exist and the selection is blank or "No Courier";
                        // with no couriers stored it stays false.
                        var noCourier = couriers.Count > 0 && (SelectedCourier.Trim() == "" || SelectedCourier.Trim() == "No Courier");

                        // The outer test already requires an empty box list, so this branch runs
                        // whenever a courier is chosen.
                        if ((DespatchSOPVM.Boxes.Count == 0 || DespatchSOPVM.Boxes.All(x => x.ShippingContainerType == ShippingContainerType.Palletway)) && !noCourier) {
                            // Boxes are cleared on the server and locally before the new count is
                            // taken.
                            await DataService.ClearBoxes(DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID);
                            DespatchSOPVM.Boxes.Clear();
                            MessagingService.Current.SendMessage("DisplayAskInput",
                                new MessagingServiceAskInput {
                                    Title = "Boxes",
                                    Question = "Enter number of boxes",
                                    InputType = Keyboard.Numeric,
                                    CurrentValue = "Current - 0",

                                    OnCompleted = (result) => {
                                        try {
                                            int iresult = 0;
                                            // Only a positive whole number opens the dimension
                                            // page, for that many boxes, on the main thread; "3"
                                            // opens it for three boxes.
                                            if (!string.IsNullOrEmpty(result) && int.TryParse(result, out iresult) && iresult > 0)
                                                Device.BeginInvokeOnMainThread(async () => await PushAsync(new BoxDimensionSelection(DespatchSOPVM.Boxes, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, iresult, despatchAllPicked, traceableKits, BoxSelectionDespatchButtonFunc, new BoxSelectionDespatchRequest(), DespatchSOPVM.IsDisablePackageDimensionPrompt)));

                                            // Empty or non-numeric input leaves 0 and raises the
                                            // alert. A negative entry such as "-2" neither opens
                                            // the page nor alerts.
                                            if (iresult == 0)
                                                RequestAlert("Error", "Number of boxes must be entered", "OK", WMSoundPlayer.Sounds.Error);
                                        }
                                        catch (Exception ex) {
                                            ErrorHandler.HandleError(ex, "", false);
                                        }
                                    }
                                });
                            // Despatch continues from the dimension page callback, not from here.
                            return;
                        }

                        // Counts boxes other than pallet and unboxed containers. Because this
                        // branch starts with an empty box list, the count is 0 and despatch goes
                        // ahead with that empty list, sending a box count of 0.
                        var boxCount = DespatchSOPVM.Boxes.Where(x => x.ShippingContainerType != ShippingContainerType.Palletway && x.ShippingContainerType != ShippingContainerType.UnBoxed).ToList().Count;

                        if (boxCount == 0 || disablePackageDimensionPrompt)
                            await InternalOnConfirm(despatchAllPicked, DespatchSOPVM.Boxes, traceableKits);
                        else
                            Device.BeginInvokeOnMainThread(async () => await PushAsync(new BoxDimensionSelection(DespatchSOPVM.Boxes, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, boxCount, despatchAllPicked, traceableKits, BoxSelectionDespatchButtonFunc, new BoxSelectionDespatchRequest(), disablePackageDimensionPrompt)));

                    }
                    else {
                        // Drops boxes numbered "UNBOXED" in any letter case, and pallet
                        // containers, then replaces the parent's box list with what remains.
                        DespatchSOPVM.Boxes = DespatchSOPVM.Boxes.Where(w => w.Number.ToUpper() != "UNBOXED" && w.ShippingContainerType != ShippingContainerType.Palletway).ToList();

                        // Remaining boxes go to the dimension page unless the setting disables the
                        // prompt; otherwise InternalOnConfirm runs with null boxes.
                        if (DespatchSOPVM.Boxes.Count > 0 && !disablePackageDimensionPrompt) {
                            Device.BeginInvokeOnMainThread(async () => await PushAsync(new BoxDimensionSelection(DespatchSOPVM.Boxes, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, DespatchSOPVM.Boxes.Count, despatchAllPicked, traceableKits, BoxSelectionDespatchButtonFunc, new BoxSelectionDespatchRequest(), DespatchSOPVM.IsDisablePackageDimensionPrompt)));
                            return;
                        }
                        else
                            await InternalOnConfirm(despatchAllPicked, null, traceableKits);
                    }

                }, "Despatching Sales Order");
            }
            catch (Exception ex) {
                ErrorHandler.HandleError(ex, "", false);
            }



        }

        /// <summary>
        /// Callback handed to BoxDimensionSelection. It returns the despatch flag, boxes and kit
        /// requests that page was given, and finishes the despatch with them.
        /// </summary>
        public async Task BoxSelectionDespatchButtonFunc(BoxSelectionDespatchRequest BoxSelectionDespatchRequest) {
            try {
                await InternalOnConfirm(BoxSelectionDespatchRequest.IsDespatchAllPicked, BoxSelectionDespatchRequest.Boxes, BoxSelectionDespatchRequest.TraceableKits);
            }
            catch (Exception exa) {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exa, "", false);
            }
        }

        /// <summary>
        /// Sends the despatch lines and handles the outcome: a failure alerts and reloads, a
        /// success toasts and then moves on or closes the page.
        /// </summary>
        private async Task InternalOnConfirm(bool despatchAllPicked, List<ShippingContainer> Boxes = null, List<TraceableKitRequest> TraceableKits = null) {
            try {
                DespatchResult result = null;
                await LoadAction(async () => {
                    // With Boxes null, a box count of 0 is sent. The courier and Renlelin
                    // details come from fields set earlier in OnConfirm.
                    result = await DataService.DespatchSOPLines(DespatchLines, despatchAllPicked, DateTime.Now, Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID, Boxes, Boxes != null ? Boxes.Count() : 0, SelectedCourier, TraceableKits, AdditionalInfoForDespatch);
                }, "Despatching Sales Order");

                // Set before the result is checked, so a failed despatch still marks the parent as
                // having processed something.
                DespatchSOPVM.SomethingProcessed = true;
                // Anything other than success or success with warning shows the server message and
                // reloads, leaving the page open.
                if (result.Result != SuccessResult.Success && result.Result != SuccessResult.SuccessWithWarning) {
                    RequestAlert("Error", result.Message, "OK", WMSoundPlayer.Sounds.Error);

                    if (DespatchSOPVM.IsVanPacker) {
                        // A van packer moves on to the next sales order for the same van pick
                        // line. When there is none, the user lock is cleared, the page closes and
                        // the van list is refreshed.
                        DespatchSOPVM.SOPOrderReturn = await DataService.GetVanPackerNextSalesOrder(DespatchSOPVM.SOPOrderReturn.ObbezoWABVanPickLineID);
                        if (DespatchSOPVM.SOPOrderReturn != null) {
                            DespatchSOPVM.SOPInfoVM.SOPOrderReturnID = DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID;
                            await DespatchSOPVM.LoadData(true);
                        }
                        else {
                            await DataService.ClearUserLock();
                            await PopAsync();
                            MessagingCenter.Send(new object(), "VanPicksListRefresh");
                        }
                    }
                    else
                        await DespatchSOPVM.LoadData(true);

                    return;
                }

                // A warning is shown, but the despatch is treated as done.
                if (result.Result == SuccessResult.SuccessWithWarning)
                    RequestAlert("Warning", result.Message, "OK", WMSoundPlayer.Sounds.Warning);

                // A three-second success toast names the despatched document number.
                MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "SOP " + DespatchSOPVM.SOPOrderReturn.DocumentNo + " Despatched", 3));


                if (DespatchSOPVM.IsVanPacker) {
                    // After success a van packer continues with the next order without closing the
                    // page. When there is none, the van list refresh is sent and the flow
                    // continues to close the page like any other despatch.
                    DespatchSOPVM.SOPOrderReturn = await DataService.GetVanPackerNextSalesOrder(DespatchSOPVM.SOPOrderReturn.ObbezoWABVanPickLineID);
                    if (DespatchSOPVM.SOPOrderReturn != null) {
                        DespatchSOPVM.SOPInfoVM.SOPOrderReturnID = DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID;
                        await DespatchSOPVM.LoadData(true);
                        return;
                    }
                    else
                        MessagingCenter.Send(new object(), "VanPicksListRefresh");
                }


                // Clears the user lock, closes the page and announces the despatch.
                await DataService.ClearUserLock();
                await PopAsync();
                MessagingCenter.Send(new object(), "SOPDespatched");

                // Kit builds returned by the server are published with the despatch result as the
                // message sender.
                if (result.BuildKitRequests != null)
                    MessagingCenter.Send<object>(result, "KitBuiltOrDisassembled");

            }
            catch {
                throw;
            }
        }


        /// <summary>
        /// Returns true only when every check passes and the user answers yes to the question
        /// shown.
        /// </summary>
        private async Task<bool> ValidateDespatch(bool despatchAllPicked) {
            foreach (IGrouping<long, PickListItem> kitLines in (from l in DespatchSOPVM.PickListItems where l.PickType == PickListItem.PickTypeEnum.KitPick select l).ToList().GroupBy(l => l.KitID)) {
                // For each kit among kit-pick lines, every line yields one flag: in a pack or
                // despatch bin, and either selected or despatching all. Mixed flags reject the
                // despatch. Line A in a pack bin with 1 selected and line B with 0 selected give
                // {true, false} and fail; with despatchAllPicked set, both are true if both sit in
                // such bins.
                if ((from l in kitLines.ToList() select (PickingTools.IsAPackBin(l.BinItem.Name) || DespatchBins.Contains(l.BinItem.Name.ToUpper())) && (l.QuantitySelected > 0 || despatchAllPicked)).Distinct().ToList().Count() > 1) {
                    RequestAlert("Error", "Not all kit lines for a kit have been selected for despatch.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
            }



            if (DespatchLines.Any(c => c.InvalidSerials)) {
                // Reports the first line with invalid serials and its 1-based position among the
                // despatch lines.
                PickListItem item = DespatchLines.Where(w => w.InvalidSerials)?.FirstOrDefault();
                if (item != null) {
                    var lineNo = DespatchLines.IndexOf(item) + 1;
                    // Total of the line's traceable quantities, shown against its selected
                    // quantity.
                    var qtyTraceable = item.TraceableItems.Sum(c => c.QuantitySelected);

                    RequestAlert("Validation Error", "Traceable quantity " + qtyTraceable.ToString() + " does not match selected quantity " + item.QuantitySelected.ToString() + " for item " + item.ItemCode + " at line " + String.Format("{0:0}", lineNo) + ".", "OK", WMSoundPlayer.Sounds.Attention);

                    return false;
                }
                RequestAlert("Validation Error", "Traceable quantity does not match selected quantity for one or more line(s).", "OK", WMSoundPlayer.Sounds.Attention);

                return false;
            }
            // Shared by the remaining branches; exactly one of them completes it, either directly
            // or from a question's answer.
            var proceedTaskCompletion = new TaskCompletionSource<bool>();
            // Checks run in order: no lines, no selected quantities unless despatching all, lines
            // not fully picked, picked lines not fully confirmed unless despatching all, and
            // otherwise a plain confirm.
            if (DespatchLines.Count() == 0) {
                RequestAlert("Error", "No Pick Items Selected", "OK", WMSoundPlayer.Sounds.Attention);
                proceedTaskCompletion.TrySetResult(false);
            }
            else if (!despatchAllPicked && !DespatchLines.Any(c => c.QuantitySelected > 0)) {
                RequestAlert("Error", "No Despatch Quantities Set", "OK", WMSoundPlayer.Sounds.Attention);
                proceedTaskCompletion.TrySetResult(false);
            }
            else if (!AreAllItemsPicked) {
                MessagingService.Current.SendMessage(
                    "DisplayQuestion",
                    new MessagingServiceQuestion {
                        Title = "Warning",
                        Question = "Not all lines are fully packed, are you sure you want to part-despatch this order?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = proceed => {
                            proceedTaskCompletion.TrySetResult(proceed);
                        }
                    });
            }
            else if (!despatchAllPicked && !AreAllPickedItemsConfirmed) {
                MessagingService.Current.SendMessage(
                    "DisplayQuestion",
                    new MessagingServiceQuestion {
                        Title = "Warning",
                        Question = "Not all picked lines are fully confirmed for despatch, are you sure you want to part-despatch this order?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = proceed => {
                            proceedTaskCompletion.TrySetResult(proceed);
                        }
                    });
            }
            else {
                // Every check has passed, so only a yes or no is asked.
                MessagingService.Current.SendMessage(
                    "DisplayQuestion",
                    new MessagingServiceQuestion {
                        Title = "Confirm",
                        Question = "Would you like to despatch this order?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = proceed => {
                            proceedTaskCompletion.TrySetResult(proceed);
                        }
                    });
            }
            // Waits until the alert branch or the user's answer sets the outcome.
            return await proceedTaskCompletion.Task;

        }

        #region Wave picking

        public ICommand ActionCompleteWavePick {
            get {
                return new NoOverlapCommand(new Command(() => {
                    try {
                        // The split-quantity preference chooses between separate finish entries
                        // for wave picking or wave packing, and a single "Complete Wave" entry.
                        bool pickingSplitQuantityInUse = Preferences.Get("PickingSplitQuantityInUse", false);
                        var actions = new List<string>();

                        if (AllowDespatchSalesOrderWave)
                            actions.Add("Despatch Wave");
                        if (pickingSplitQuantityInUse) {
                            if (!DespatchSOPVM.IsWavePack) {
                                actions.Add("Wave Pick Finished");
                            }
                            else {
                                actions.Add("Wave Pack Complete");
                            }
                        }
                        else {
                            actions.Add("Complete Wave");
                        }

                        if (IsShowCourierOptionAtDespatch)
                            actions.Add(CHANGE_COURIER);


                        MessagingService.Current.SendMessage(
                            "DisplayBlockingQuestion",
                            new MessagingServiceChoice {
                                Items = actions.ToArray(),
                                Title = "Actions",
                                Cancel = CANCEL,
                                OnCompleted = async (result) => {
                                    // Case labels are the same literals added above, so the menu
                                    // text and these cases change together.
                                    if (actions.Contains(result)) {
                                        switch (result) {
                                            case "Wave Pick Finished":
                                            case "Wave Pack Complete":
                                                try {
                                                    // Releases the group picking lock on the document
                                                    // number, clears the user lock, closes the page and
                                                    // refreshes the sales order list.
                                                    await DataService.ReleaseGroupPickingLock(DespatchSOPVM.SOPOrderReturn.DocumentNo);
                                                    await DataService.ClearUserLock();
                                                    await PopAsync();
                                                    MessagingCenter.Send(new object(), "SalesOrdersListRefresh");
                                                }
                                                catch (Exception ex) {
                                                    ErrorHandler.HandleError(ex, "", false);
                                                }
                                                break;

                                            case "Despatch Wave":
                                                await DespatchWave();
                                                break;

                                            case "Complete Wave":
                                                // Completes the wave on the server under a loading
                                                // message, then clears the lock, closes the page and
                                                // refreshes the list.
                                                await LoadAction(async () => {
                                                    try {
                                                        await DataService.CompleteWave(DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID);
                                                        await DataService.ClearUserLock();
                                                        await PopAsync();
                                                        MessagingCenter.Send(new object(), "SalesOrdersListRefresh");
                                                    }
                                                    catch (Exception ex) {
                                                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                                                    }
                                                }, "Completing Wave");
                                                break;

                                            case CHANGE_COURIER:
                                                await ChangeDeliveryService();
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                }
                            });
                    }
                    catch (Exception ex) {
                        ErrorHandler.HandleError(ex, "", false);
                    }

                }));
            }
        }

        public async Task DespatchWave() {
            try {

                // True when every parent pick list line has a positive requested quantity; 5 of 5
                // gives true, 4 of 5 gives false.
                bool despatchAllPicked = DespatchLines.Count() == DespatchSOPVM.PickListItems.Count();



                SelectedCourier = DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc;

                // Hands the despatch lines, wave id, despatch flag and courier to SOPsToDespatch,
                // which carries on the wave despatch.
                await PushAsync(new SOPsToDespatch(DespatchLines, DespatchSOPVM.WaveInfoVM.ObbezoWABWaveID, despatchAllPicked, SelectedCourier, true));

            }
            catch (Exception ex) {
                ErrorHandler.HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// The same courier prompt as ChangeDeliveryServiceCommand, used from the wave actions
        /// menu.
        /// </summary>
        private async Task ChangeDeliveryService() {

            var couriers = (from s in await LocalRepo.QueryList<Courier>()
                            select s).ToList();

            var couriersd = (from s in couriers
                             select s.Description).ToList();


            if (couriers.Count > 0) {
                couriersd.Add("No Courier");

                var tcs = new TaskCompletionSource<bool>();
                MessagingService.Current.SendMessage(
                    "DisplayBlockingQuestion",
                    new MessagingServiceChoice {
                        Title = "Select Courier",
                        Cancel = CANCEL,
                        Items = couriersd.ToArray(),

                        OnCompleted = async (result) => {
                            if (result != CANCEL) {
                                DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc = SelectedCourier = result; tcs.TrySetResult(true);
                            }
                            else {
                                DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc = SelectedCourier = ""; tcs.TrySetResult(false);
                            }
                        }
                    });
                var answer = await tcs.Task;

                if (!answer) {
                    return;
                }
            }
        }


        #endregion

        #region Print Labels

        public ICommand PrintLabelsCommand {
            get {
                // CanExecuteOnPrintLabels gives the enabled state; PickListItem_PropertyChanged
                // raises the CanPrintLabels notifications when line quantities change.
                return new RelayCommand(OnPrintLabels, CanExecuteOnPrintLabels, this);
            }
        }


        public ICommand CreatePalletCommand {
            get {
                return new RelayCommand(OnCreatePallet);
            }
        }

        private async void OnCreatePallet() {
        }


        public ICommand DespatchBoxesCommand {
            get {
                return new RelayCommand(OnDespatchBoxes);
            }
        }

        private async void OnDespatchBoxes() {
        }



        private bool CanExecuteOnPrintLabels(object nothing) {
            return CanPrintLabels;
        }

        /// <summary>
        /// Builds one print request per line with labels still due, then opens a confirmation page
        /// that prints them.
        /// </summary>
        private async void OnPrintLabels(object nothing) {
            try {
                // The same due test as CanPrintLabels.
                var labelsRequired = ListItems.Where(c => c.PrintLabels && c.PrintedLabelQuantity < c.QuantitySelected);

                if (labelsRequired.Count() == 0) {
                    RequestAlert("Error", "No items require labels.", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }

                // The printer name comes from the DefaultUserLabelPrinter setting and is null when
                // that setting is absent.
                var DefaultUserLabelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter", false);
                // Single-label lines get one label per distinct identification number; other lines
                // get the whole units still due. Selected 5.5 with 2 printed gives floor(3.5) = 3;
                // a single-label line with serials X, X and Y gives 2. The line's first label is
                // used as the override.
                var labels = labelsRequired.Select(c => new PrintLabelRequest {
                    Description = c.Code,
                    TraceableType = c.StockItem?.TraceableType ?? TraceableType.None,
                    ForeignID = c.ForeignID,
                    Quantity = c.SingleLabel ? c.TraceableItems?.GroupBy(g => g.IdentificationNo).Count() ?? 0 : (int)Math.Floor((c.QuantitySelected - c.PrintedLabelQuantity)),
                    QuantityMultiple = (int)Math.Floor((c.QuantitySelected - c.PrintedLabelQuantity)),
                    StockItemCode = c.StockItem?.ItemCode ?? "",
                    Detail = c.Description,
                    IsTraceable = c.IsTraceable,
                    CustomerID = DespatchSOPVM.SOPOrderReturn.CustomerID,
                    WarehouseID = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                    Labels = c.Labels,
                    Serials = c.TraceableItems?.Select(d => new PrintLabelRequest.LabelTraceInfo {
                        IdentificationNo = d.IdentificationNo,
                        Quantity = d.QuantitySelected,
                        TraceableType = d.TraceableTypeEnum
                    }).ToList(),
                    IsLabelRequiredPerBatch = c.StockItem?.IsLabelRequiredPerBatch ?? false,
                    OverrideLabel = c.Labels.FirstOrDefault(),
                    Source = Obbezo.WM.Models.Objects.Stock.Requests.PrintLabelRequest.SourceType.SalesOrderPackingList,
                    PrinterName = DefaultUserLabelPrinter?.Value
                }).ToList();




                await PushAsync(
                    new ConfirmLabelPrinting(labels, () => {
                        // After confirmation, every listed line, printed or not, records its
                        // selected quantity rounded up as printed, so 2.5 becomes 3 and the line
                        // stops counting as due.
                        foreach (var c in ListItems) c.PrintedLabelQuantity = (int)Math.Ceiling(c.QuantitySelected);
                    }));
            }
            catch(Exception ex) {
                ErrorHandler.HandleError(ex, "", false);
            }
        }

        #endregion

        protected async override Task<IEnumerable<PickListItem>> LoadDataInternal() {
            // The local shares the property's name, so the property is assigned through this.
            bool EnableMoveToButtonOnSOPDespatch;
            bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableMoveToButtonOnSOPDespatch", false))?.Value, out EnableMoveToButtonOnSOPDespatch);
            this.EnableMoveToButtonOnSOPDespatch = EnableMoveToButtonOnSOPDespatch;

            bool showCourierOptionAtDespatch;
            // Blocks on the setting's result, unlike the awaited read above.
            bool.TryParse((LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ShowCourierOptionAtDespatch", false).Result)?.Value, out showCourierOptionAtDespatch);
            IsShowCourierOptionAtDespatch = showCourierOptionAtDespatch;

            foreach (var item in DespatchSOPVM.PickListItems) {
                if (item.StockItem != null) {
                    // Each line's stock item is flagged to record numbers on goods received.
                    item.StockItem.RecordNosOnGoodsReceived = true;
                }

                if (DespatchSOPVM.HasSOPLabels) {
                    // Removing before adding keeps one handler per line across repeated loads.
                    item.PropertyChanged -= PickListItem_PropertyChanged;
                    item.PropertyChanged += PickListItem_PropertyChanged;
                }
            }

            return DespatchSOPVM.PickListItems.OrderBy(o => o.ItemCode);
        }

        private void PickListItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only changes that affect whether labels are due refresh the label properties.
            if(e.PropertyName == "PrintedLabelQuantity" || e.PropertyName == "QuantitySelected" || e.PropertyName == "PrintLabels") {
                this.OnPropertyChanged("CanPrintLabels");
                this.OnPropertyChanged("CanPrintAllLabels");
            }
        }

        /// <summary>
        /// Returns packed items: lines without a bin are unpacked on the server after a yes, and
        /// lines in bins go to a put-back transfer page for one chosen bin.
        /// </summary>
        private async Task OnUnPackPutAway() {
            try {
                // Lines with no bin group under the key "".
                var binGroups = ListItems.GroupBy(c => c.BinItem?.Name ?? "");
                var itemBinGroups = binGroups.Where(c => !String.IsNullOrEmpty(c.Key));
                // The "" group holds the free text items.
                var freeTextItems = binGroups.FirstOrDefault(c => String.IsNullOrEmpty(c.Key));

                // Unpacking free text items needs a yes, then the parent reloads.
                if (freeTextItems != null && await RequestYesNo("Confirm", "Do you want to unpack your free text items?")) {
                    await LoadAction(async () => { await DataService.UnPackFreeTextItems(freeTextItems.ToList()); }, "Unpacking Free Text Items");
                    await DespatchSOPVM.LoadData(true);
                }

                if (itemBinGroups.Count() == 1) {
                    // A single bin skips the choice and opens the put-back transfer for its lines.
                    var f = new TransferStockGrouped(itemBinGroups.First().Key, itemBinGroups.First().Cast<BinItemSelection>().ToList(), "Put Back");
                    f.ViewModel.EnquiryMode = StockListReason.Location;
                    // The parent reloads whenever a transfer page closes.
                    f.Disappearing += async (s, e) => {
                        await DespatchSOPVM.LoadData(true);
                    };
                    await PushAsync(
                        f);
                }
                else if (itemBinGroups.Count() > 1)
                    MessagingService.Current.SendMessage(
                        "DisplayBlockingQuestion",
                        new MessagingServiceChoice {
                            Title = "Action",
                            Cancel = CANCEL,
                            Items = itemBinGroups.Select(c => c.Key).ToArray(),
                            OnCompleted = async (result) => {
                                if (result != CANCEL) {
                                    // Finds the group for the chosen bin name.
                                    var grouped = itemBinGroups.Where(s => s.Key == result);

                                    var f = new TransferStockGrouped(result, grouped.First().Cast<BinItemSelection>().ToList(), "Put Back");
                                    f.ViewModel.EnquiryMode = StockListReason.Location;
                                    f.Disappearing += async (s, e) => {
                                        await DespatchSOPVM.LoadData(true);
                                    };
                                    await PushAsync(
                                        f);
                                }

                            }
                        });
                // Reloads again after the branch above, separately from the reload when a transfer
                // page closes.
                await DespatchSOPVM.LoadData(true);
            }
            catch (Exception ex) {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }

        }

        private async Task VanPack_NextOrder() {
            try {


                // Replaces the parent's order with the next one for the same van pick line and
                // reloads its info and lines. With none left, the page closes and the van list is
                // refreshed.
                DespatchSOPVM.SOPOrderReturn = await DataService.GetVanPackerNextSalesOrder(DespatchSOPVM.SOPOrderReturn.ObbezoWABVanPickLineID);
                if (DespatchSOPVM.SOPOrderReturn != null) {
                    DespatchSOPVM.SOPInfoVM.SOPOrderReturnID = DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID;
                    await DespatchSOPVM.SOPInfoVM.LoadData(true);
                    await DespatchSOPVM.LoadData(true);
                }
                else {
                    await PopAsync();
                    MessagingCenter.Send(new object(), "VanPicksListRefresh");
                }

            }
            catch (Exception ex) {
                ErrorHandler.HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Extra despatch details from the courier options page. It is null until that page
        /// completes and keeps its last value for later despatches from this view model.
        /// </summary>
        private Dictionary<string, string> AdditionalInfoForDespatch;


        public ICommand DespatchBoxCommand {
            get {
                return new Command(async () => {
                    try {
                        // Lines whose package id matches one of the parent's boxes.
                        List<PickListItem> _pickListItem = ListItems.Where(w => DespatchSOPVM.Boxes.Any(a => a.ShippingContainerID == w.PackageID)).ToList();
                        var bpv = new DespatchBox(BoxForeignType.SOP, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, DespatchSOPVM.SOPOrderReturn.DocumentNo, DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc, true, DespatchSOPVM.Boxes, _pickListItem, async (ShippingContainer item) => {
                            // A box returned by the page is added only when no box with the same
                            // number exists.
                            if (!DespatchSOPVM.Boxes.Any(a => a.Number == item.Number))
                                DespatchSOPVM.Boxes.Add(item);

                            OnPropertyChanged("CurrentBoxVisibleAtPicking");
                            OnPropertyChanged("CurrentBoxVisibleAtPacking");
                        });
                        await PushAsync(bpv);
                    }
                    catch (Exception ex) {
                        ErrorHandler.HandleError(ex, "", false);
                    }


                });
            }
        }


        public ICommand MoveToCommand {
            get {
                return new Command(
                    async () => {
                        try {
                            // Passes every listed line to the parent's move.
                            await DespatchSOPVM.OnMoveTo(ListItems);
                        }
                        catch (Exception ex) {
                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                        }
                    });
            }
        }

        /// <summary>
        /// Set in the constructor and read by FilterListInternal to decide whether quantities are
        /// auto-selected.
        /// </summary>
        private bool EnablePacking;
        /// <summary>
        /// Menu labels double as dictionary keys and as strings compared with the user's choice, so
        /// changing one changes what a selection matches.
        /// </summary>
        private const string PRINT_LABELS = "Print Labels";
        private const string PACKED_LIST = "Print Packed List";
        private const string MOVE_TO = "Move All Packed Items To";
        private const string CREATE_PALLET = "Create Pallet";
        private const string DESPATCHBOXES = "Despatch Boxes";
        private const string DESPATCH_ALL = "Despatch All Packed Items";
        private const string UNPACK_PUTAWAY = "Unpack/Put Away Items";
        private const string VANPACK_NEXTORDER = "Next Order";

        private const string CHANGE_COURIER = "Change Delivery Service";
        /// <summary>
        /// Given as the cancel text and compared with returned results to detect a cancel.
        /// </summary>
        private const string CANCEL = "Cancel";
    }
}
