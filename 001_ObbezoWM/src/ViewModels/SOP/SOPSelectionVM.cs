/*
 * Lists the sales orders a warehouse user can despatch, loads them from the data service and
 * filters them on the device, then sends a chosen order to the despatch, store selection, wave
 * creation or amend screen. Mode flags (amend despatch, weighing scales, wave pack) and settings
 * read from the local repository decide which server list is loaded and which routes are open. The
 * filter is a predicate built from the search text and the stored filter view model, and it is
 * rebuilt whenever that view model is replaced, copied into or cleared. Scans and the list's item
 * command share one selection path, and published messages either reload the list or start kit
 * label printing.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Courier;
using Obbezo.WM.Models.Objects.Kitting.Requests;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.SOP;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.ViewModels.SOP
{
	public class SOPSelectionVM : WHListWithSearchVM<SOPOrderReturn>, IScanHandler
    {
        /// <summary>
        /// Current filter criteria from the filter page or a saved filter. Null means only the
        /// search text filters the list, so FilterList checks it before reading any field.
        /// </summary>
        SOPFilterVM sOPFilterVM;

        bool _isAmendDespatchMode;
        /// <summary>
        /// The filter visibility and the zone restriction flag are computed from this flag, so
        /// their change notifications are raised before its own.
        /// </summary>
        public bool IsAmendDespatchMode
        {
            get => _isAmendDespatchMode;
            set
            {
                if (_isAmendDespatchMode == value) return;
                _isAmendDespatchMode = value;
                OnPropertyChanged(nameof(IsFilterShown));
                OnPropertyChanged(nameof(IsEnableSOPZonePickingRestriction));
                OnPropertyChanged(nameof(IsAmendDespatchMode));
            }
        }

        bool _isWaveSelectionMode;
        public bool IsWaveSelectionMode
        {
            get => _isWaveSelectionMode;
            set
            {
                if (_isWaveSelectionMode == value) return;
                _isWaveSelectionMode = value;
                OnPropertyChanged(nameof(IsWaveSelectionMode));
            }
        }
        bool _isWeighingScalesMode;
        /// <summary>
        /// Weighing scales mode turns off the zone restriction and limits the loaded orders to
        /// those with catch weight items, so the restriction flag is notified too.
        /// </summary>
        public bool IsWeighingScalesMode
        {
            get => _isWeighingScalesMode;
            set
            {
                if (_isWeighingScalesMode == value) return;
                _isWeighingScalesMode = value;
                OnPropertyChanged(nameof(IsEnableSOPZonePickingRestriction));
                OnPropertyChanged(nameof(IsWeighingScalesMode));
            }
        }

        string _sopSelectionTitle = "Select SOP";
        public string SOPSelectionTitle
        {
            get => _sopSelectionTitle;
            set
            {
                if (string.Equals(_sopSelectionTitle, value, StringComparison.Ordinal)) return;
                _sopSelectionTitle = value;
                OnPropertyChanged(nameof(SOPSelectionTitle));
            }
        }
        
        bool _restrictMultipleUsersSelectingSo;
        /// <summary>
        /// The private flags below are read once in the constructor. Each is looked up in the
        /// settings by its own property name through nameof, so renaming one of these properties
        /// changes the key it reads.
        /// </summary>
        bool RestrictMultipleUsersSelectingSO
        {
            get => _restrictMultipleUsersSelectingSo;
            set
            {
                if (_restrictMultipleUsersSelectingSo == value) return;
                _restrictMultipleUsersSelectingSo = value;
                OnPropertyChanged(nameof(RestrictMultipleUsersSelectingSO));
            }
        }

        bool _allowPickingUnallocatedSos;
        bool AllowPickingUnallocatedSalesOrders
        {
            get => _allowPickingUnallocatedSos;
            set
            {
                if (_allowPickingUnallocatedSos == value) return;
                _allowPickingUnallocatedSos = value;
                OnPropertyChanged(nameof(AllowPickingUnallocatedSalesOrders));
            }
        }

        bool _allowPickingUnallocatedSoAllocate;
        bool AllowPickingUnallocatedSOAllocate
        {
            get => _allowPickingUnallocatedSoAllocate;
            set
            {
                if (_allowPickingUnallocatedSoAllocate == value) return;
                _allowPickingUnallocatedSoAllocate = value;
                OnPropertyChanged(nameof(AllowPickingUnallocatedSOAllocate));
            }
        }
                
        string _sopOrderZoneFilterText;
        /// <summary>
        /// Banner text built from the user's zones while the zone restriction is on. It stays
        /// unchanged when the restriction is off.
        /// </summary>
        public string SOPOrderZoneFilterText
        {
            get => _sopOrderZoneFilterText;
            private set
            {
                if (string.Equals(_sopOrderZoneFilterText, value, StringComparison.Ordinal)) return;
                _sopOrderZoneFilterText = value;
                OnPropertyChanged(nameof(SOPOrderZoneFilterText));
            }
        }

        bool _showDeliveryServiceFilter;
        public bool ShowDeliveryServiceFilter
        {
            get => _showDeliveryServiceFilter;
            set
            {
                if (_showDeliveryServiceFilter == value) return;
                _showDeliveryServiceFilter = value;
                OnPropertyChanged(nameof(ShowDeliveryServiceFilter));
            }
        }

        string _selectedDeliveryService;
        /// <summary>
        /// Passed to both despatch list queries. The amend despatch list ignores it.
        /// </summary>
        public string SelectedDeliveryService
        {
            get => _selectedDeliveryService;
            set
            {
                if (string.Equals(_selectedDeliveryService, value, StringComparison.Ordinal)) return;
                _selectedDeliveryService = value;
                OnPropertyChanged(nameof(SelectedDeliveryService));
            }
        }

        List<string> _deliveryServices;
        /// <summary>
        /// Descriptions of the local couriers, with "No Courier" added at the end.
        /// </summary>
        public List<string> DeliveryServices
        {
            get => _deliveryServices;
            set
            {
                if (Equals(_deliveryServices, value)) return;
                _deliveryServices = value;
                OnPropertyChanged(nameof(DeliveryServices));
            }
        }

        bool _accessWavePick;
        public bool AccessWavePick
        {
            get => _accessWavePick;
            set
            {
                if (_accessWavePick == value) return;
                _accessWavePick = value;
                OnPropertyChanged(nameof(AccessWavePick));
            }
        }

        bool _isWavePack = false;
        public bool IsWavePack
        {
            get => _isWavePack;
            set
            {
                if (_isWavePack == value) return;
                _isWavePack = value;
                OnPropertyChanged(nameof(IsFilterShown));
                OnPropertyChanged(nameof(IsWavePack));
            }
        }

        /// <summary>
        /// The conditional binds after the ||, so this reads as (amend || wave pack) ? false :
        /// true. The filter shows only when neither mode is on.
        /// </summary>
        public bool IsFilterShown =>
            IsAmendDespatchMode ||
            IsWavePack ? false : true;

        /// <summary>
        /// Looks up the setting again on every read and waits on it synchronously. It is always
        /// false in weighing scales or amend despatch mode, and a missing or unparseable value also
        /// gives false.
        /// </summary>
        public bool IsEnableSOPZonePickingRestriction
        {
            get
            {
                var IsEnabled = false;
                // TryParse sets IsEnabled to false whenever it fails, null input included, so any
                // value other than a boolean string leaves the restriction off.
                if (!IsWeighingScalesMode && !IsAmendDespatchMode) bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableSOPZonePickingRestriction", false).Result?.Value, out IsEnabled);
                return IsEnabled;
            }
            private set
            {
                if (IsEnableSOPZonePickingRestriction == value) return;
                IsEnableSOPZonePickingRestriction = value;
                OnPropertyChanged(nameof(IsEnableSOPZonePickingRestriction));
            }
        }

        public override string LoadingMessage => "Loading Sales Orders";

        /// <summary>
        /// Registers the message subscriptions, then sets the flags from settings. For each one a
        /// missing setting or a value that is not a boolean reads as false.
        /// </summary>
        public SOPSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                PropertyChanged += SOPSelectionVM_PropertyChanged;

                // After a despatch or a list refresh message the list is reloaded, and the true
                // argument is passed on each reload.
                AddSubscription("SOPDespatched", async (service) =>
                {
                    await LoadData(true);
                });

                AddSubscription("SalesOrdersListRefresh", async (service) =>
                {
                    await LoadData(true);
                });

                // The payload is cast to DespatchResult, so this message has to carry one. The
                // print method is async void and is not awaited here.
                AddSubscription("KitBuiltOrDisassembled" , async(despatchResult) =>
                {
                    SOPPrintKitLabels(ds , (DespatchResult)despatchResult);
                });

                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(c => c.Key == nameof(RestrictMultipleUsersSelectingSO), false).Result?.Value, out bool tmpRestrictMultipleUsersSelectingSO);
                RestrictMultipleUsersSelectingSO = tmpRestrictMultipleUsersSelectingSO;

                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(c => c.Key == nameof(AllowPickingUnallocatedSalesOrders), false).Result?.Value, out bool tmpAllowPickingUnallocatedSos);
                AllowPickingUnallocatedSalesOrders = tmpAllowPickingUnallocatedSos;

                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(c => c.Key == nameof(AllowPickingUnallocatedSOAllocate), false).Result?.Value, out bool tmpAllowPickingUnallocatedSoAllocate);
                AllowPickingUnallocatedSOAllocate = tmpAllowPickingUnallocatedSoAllocate;

                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(c => c.Key == nameof(ShowDeliveryServiceFilter), false).Result?.Value, out bool tmpShowDeliveryServices);
                ShowDeliveryServiceFilter = tmpShowDeliveryServices;

                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == nameof(AccessWavePick), false).Result?.Value, out bool tmpAccessWavePick);
                AccessWavePick = tmpAccessWavePick;

                // Courier names are loaded only when the delivery service filter setting is on.
                // The call is started without awaiting it, so the constructor returns before the
                // list is filled.
                if (ShowDeliveryServiceFilter) LoadDeliveryServices();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        void SOPSelectionVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Picks one server query from the modes and the zone setting, applies the weighing scales
        /// filter, and sorts the result. It returns null if anything throws.
        /// </summary>
        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {
            try
            {
                List<SOPOrderReturn> results = null;

                var currentUserLogin = await AppContext.Instance.GetCurrentUserLogin();

                if (IsEnableSOPZonePickingRestriction)
                {
                    var zoneUsers = (await DataService.GetObbezoWABZoneUsers()).ToList();
                    // Usernames are compared after ToLower, so "JSmith" and "jsmith" count as the
                    // same user.
                    var zonesForUser = zoneUsers.Where(x => x.CurrentLoggedInUserName.ToLower() == currentUserLogin.Username.ToLower()).ToList();
                    SOPOrderZoneFilterText = VanUserCheckVM.BuildZoneBannerText(zonesForUser, "orders", DataService);
                    // A user with no zone entries gets the unrestricted despatch list rather than
                    // an empty one.
                    if (zonesForUser.Count == 0)
                    {
                        results = await DataService.GetSalesOrdersToDespatch(currentUserLogin.WarehouseID, SelectedDeliveryService);
                    }
                    else
                    {
                        var zoneOrders = await DataService.GetSalesOrdersByZones(currentUserLogin.WarehouseID, SelectedDeliveryService);
                        // If the zone query returns null or no orders, an empty list is used so
                        // the sorting below still returns an empty result.
                        if (zoneOrders != null && zoneOrders.Count > 0) results = zoneOrders;
                        else results = new List<SOPOrderReturn>();
                    }
                }
                else if (!IsAmendDespatchMode)
                {
                    results = await DataService.GetSalesOrdersToDespatch(currentUserLogin.WarehouseID, SelectedDeliveryService);
                }
                else results = await DataService.GetAmendDespatchList(currentUserLogin.WarehouseID);

                if (IsWeighingScalesMode)
                {
                    results = results.Where(w => w.AnyIsEnableCatchWeight).ToList();
                }

                // A missing EarliestDate becomes DateTime's default, its minimum value, so those
                // orders sort first. Ties are broken by Priority and then by DocumentNo, both
                // ordered as strings.
                return results.OrderBy(c => c.EarliestDate.GetValueOrDefault()).ThenBy(c => c.Priority).ThenBy(c => c.DocumentNo).ToList();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Stock item and pallet barcodes are rejected with an error sound. Any other barcode value
        /// is treated as a sales order document number.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                if (barcode.Type == BarcodeType.StockItem || barcode.Type == BarcodeType.Pallet)
                {
                    RequestAlert("Invalid Selection", "Please scan a SOP Document Number to select it.", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }

                await SelectSOPByDocNo(barcode.Value);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Builds a new Command on every read. Selection goes to the amend screen in amend mode.
        /// Otherwise it handles distribution orders, the open-order lock, the wave prompt and the
        /// checks on other pickers, in that order.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command<SOPOrderReturn>(async item =>
        {
            try
            {
                // Passes the current mode on to the order object that the despatch screens
                // receive.
                item.IsWeighingScalesMode = IsWeighingScalesMode;
                if (!IsAmendDespatchMode)
                {
                    // A distribution order first asks for a store. The store's ID goes to the
                    // despatch screen only once one is chosen in the callback.
                    if (item.DistributionOrder)
                    {
                        var selectStore = new SelectStore(item.SOPOrderReturnID,
                            async (store) =>
                            {
                                await PushAsync(new DespatchSOP(item, false, false, null, false, store.StoreID));
                                return true;
                            }
                        );
                        await PushAsync(selectStore);
                        return;
                    }

                    // When this lock setting is on, a non-blank name from the open-order check
                    // blocks picking and shows who holds the order.
                    bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsLockSalesOrderPickSelectionWhileAmendingInSage", false).Result?.Value, out bool isLockSalesOrderPickSelectionWhileAmendingInSage);
                    
                    string openByUser = null;
                    if (isLockSalesOrderPickSelectionWhileAmendingInSage)
                    {
                        openByUser = await DataService.CheckIfOrderIsOpenInSage(item.SOPOrderReturnID);
                    }

                    if (!string.IsNullOrWhiteSpace(openByUser))
                    {
                        RequestAlert("Order Open", $"{item.DocumentNo} is open by {openByUser}", "OK", WMSoundPlayer.Sounds.Attention);
                        return;
                    }
                    else
                    {
                        // An empty BeingPickedBy means nobody is picking the order. Only then can
                        // the wave prompt appear.
                        if (string.IsNullOrEmpty(item.BeingPickedBy))
                        {
                            bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsDisableSOPDespatchCreateAWavePrompt", false).Result?.Value, out bool isDisableSOPDespatchCreateAWavePrompt);

                            // The prompt is skipped for orders that are already waves or
                            // TiltedPdPick orders, for users without wave pick access, and when
                            // the prompt is turned off in settings.
                            if (!item.IsWavePick && !item.TiltedPdPick && AccessWavePick && !isDisableSOPDespatchCreateAWavePrompt)
                            {
                                // The filter is cleared so that orders hidden by the search or the
                                // filter still count as same-customer orders. FilterList then puts
                                // the filter back before any prompt.
                                ListItems.ClearFilter();
                                var OrdersForSameCustomerAndAddress = ListItems.Where(a => a.CustomerID == item.CustomerID && a.AddressCheckSum == item.AddressCheckSum).ToList();
                                FilterList();
                                // The selected order matches itself, so a count above one means at
                                // least one other order shares both the customer and the address
                                // checksum.
                                if (OrdersForSameCustomerAndAddress.Count > 1)
                                {
                                    var response = await RequestYesNo("Wave", "There are other orders for this customer with the same address. Do you want to create a wave?");
                                    if (response)
                                    {
                                        var wavePickSOPs = new WavePickCreationFromSOPs(OrdersForSameCustomerAndAddress);
                                        await PushAsync(wavePickSOPs);
                                        return;
                                    }
                                }
                            }

                            // Reached when no wave was made, either because no match was found or
                            // because the user answered no.
                            await PushAsync(new DespatchSOP(item, false, false, null, IsWavePack, IsWavePack: IsWavePack));
                            return;
                        }

                        // Names are compared case-insensitively. Another user's pick is blocked
                        // only when the restrict setting is on, and the alert wording then depends
                        // on whether the item is a wave.
                        if (item.BeingPickedBy.ToLower() != AppContext.Instance.CurrentUserLogin.Username.ToLower())
                        {
                            if (RestrictMultipleUsersSelectingSO)
                            {
                                if (item.IsWavePick)
                                {
                                    RequestAlert("Pick In Progress", $"{item.BeingPickedBy} is already picking wave {item.DocumentNo}", "OK", WMSoundPlayer.Sounds.Attention);
                                    return;
                                }

                                RequestAlert("Pick In Progress", $"{item.BeingPickedBy} is already picking order {item.DocumentNo}", "OK", WMSoundPlayer.Sounds.Attention);
                                return;
                            }

                            await PushAsync(new DespatchSOP(item, false, false, null, IsWavePack, IsWavePack: IsWavePack));
                            return;
                        }
                        await PushAsync(new DespatchSOP(item, false, false, null, IsWavePack, IsWavePack: IsWavePack));
                        return;
                    }
                }
                else await PushAsync(new AmendDespatchSOP(item));
            }
            catch (Exception ex)
            { 
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        });

        /// <summary>
        /// Opens the filter page with the current criteria, which may be null. The returned filter
        /// view model replaces the stored one and the list is filtered again.
        /// </summary>
        public ICommand ChangePickingFilterCommand => new Command(async () =>
        {
            try
            {
                var sopFilter = new SOPFilter(sOPFilterVM, IsWaveSelectionMode, (filterVM) =>
                {
                    sOPFilterVM = filterVM;
                    FilterList();
                });
                await PushModalAsync(sopFilter);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        });

        /// <summary>
        /// Opens the zone picker. The zone banner and the zone orders change only on the next
        /// LoadData.
        /// </summary>
        public ICommand ChangePickingZoneCommand => new Command(async () =>
        {
            try
            {
                var vanPicker = new VanPicker("Change Picking Zone");
                await PushAsync(vanPicker);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        });

        /// <summary>
        /// Builds one AND predicate from a true seed. It adds the search text, then either the wave
        /// criteria or the order criteria, and runs the compiled result over ListItems.
        /// </summary>
        protected override void FilterList()
        {
            try
            {
                var predicate = PredicateBuilder.True<SOPOrderReturn>();

                if (!string.IsNullOrEmpty(FilterText)) predicate = predicate.And(c => c.SearchFunction(c, FilterText));

                if (sOPFilterVM != null)
                {
                    if (sOPFilterVM.IsWaveSelectionMode)
                    {
                        // "< Picked" depends on the enum's numeric order. Every state declared
                        // with a value below Picked counts as needing picking.
                        if (sOPFilterVM.PickFilter == SOPFilterVM.PickFilters.PickRequired) predicate = predicate.And(c => c.PickState < PickStates.Picked);
                        else if (sOPFilterVM.PickFilter == SOPFilterVM.PickFilters.PartPicked) predicate = predicate.And(c => c.PickState == PickStates.Partial);
                        else if (sOPFilterVM.PickFilter == SOPFilterVM.PickFilters.FullyPicked) predicate = predicate.And(c => c.PickState == PickStates.Picked);

                        // Only the date part of the creation time is compared. An order with no
                        // creation time becomes the default date, which fails any real selected
                        // date.
                        if (sOPFilterVM.WaveSelectedDate != null) predicate = predicate.And(c => c.DateTimeCreated.GetValueOrDefault().Date == sOPFilterVM.WaveSelectedDate);
                    }
                    else
                    {
                        // Pack Required means the order is fully picked and waiting to be packed.
                        if (sOPFilterVM.PickFilter == SOPFilterVM.PickFilters.PackRequired) predicate = predicate.And(c => c.PickState == PickStates.Picked);
                        else if (sOPFilterVM.PickFilter == SOPFilterVM.PickFilters.PickRequired) predicate = predicate.And(c => c.PickState < PickStates.Picked);

                        // "Today" covers today only. For example, run on the 10th it matches
                        // promised dates from midnight on the 10th up to, but not including,
                        // midnight on the 11th. Both the line dates and the header date are
                        // checked.
                        if (sOPFilterVM.TodayOnly) predicate = predicate.And(c => c.PromisedDates.Any(d => d >= DateTime.Today && d < DateTime.Today.AddDays(1)) || (c.HeaderPromisedDate >= DateTime.Today && c.HeaderPromisedDate < DateTime.Today.AddDays(1)));
                        else if (sOPFilterVM.ComingWeekOrOverdueOnly) predicate = predicate.And(c => c.PromisedDates.Any(d => d <= DateTime.Today.AddDays(7)) || c.HeaderPromisedDate <= DateTime.Today.AddDays(7));
                        else if (sOPFilterVM.SOPSelectedDate != null) predicate = predicate.And(c => c.PromisedDates.Any(d => d == sOPFilterVM.SOPSelectedDate) || c.HeaderPromisedDate.GetValueOrDefault() == sOPFilterVM.SOPSelectedDate);

                        // Only analysis codes with a value add a condition. Each one is ANDed, so
                        // an order has to match all of them.
                        if (sOPFilterVM.SOPAnalysisCodes.Any(a => !string.IsNullOrEmpty(a.Value)))
                        {
                            // Each foreach pass has its own loop variable, so every predicate
                            // keeps its own code and value instead of the last one.
                            foreach (var AnalysisCode in sOPFilterVM.SOPAnalysisCodes.Where(w => !string.IsNullOrEmpty(w.Value)))
                            {
                                // Each analysis code names a property of SOPOrderReturn, read by
                                // reflection. An unknown name throws here; a null value does not match.
                                predicate = predicate.And(c => Convert.ToString(c.GetType().GetProperty(AnalysisCode.AnalysisCode).GetValue(c)) == AnalysisCode.Value);
                            }
                        }

                        if (!string.IsNullOrEmpty(sOPFilterVM.SelectedPriority)) predicate = predicate.And(c => c.Priority == sOPFilterVM.SelectedPriority);
                        // Only the first two characters of the selected value are compared. For
                        // example "GBR" matches orders with CountryCode "GB". A value shorter than
                        // two characters throws.
                        if (!string.IsNullOrEmpty(sOPFilterVM.SelectedCountryCode)) predicate = predicate.And(c => c.CountryCode == sOPFilterVM.SelectedCountryCode.Substring(0,2));
                    }
                }

                ListItems.Filter(predicate.Compile());
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Looks for the document number in the loaded list with an exact, case-sensitive match and
        /// reuses the normal selection rules when it is found. Otherwise the server lookup runs
        /// only if unallocated picking is allowed, and when it is not allowed the scan does
        /// nothing.
        /// </summary>
        private async Task SelectSOPByDocNo(string value)
        {
            try
            {
                var sop = ListItems.FirstOrDefault(c => c.DocumentNo == value);
                if (sop != null) { ItemSelectedCommand.Execute(sop); return; }

                if (AllowPickingUnallocatedSalesOrders)
                {
                    // The search is limited to the logged-in user's warehouse.
                    var sopToUse = await DataService.CheckSalesOrderExists(value, (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID);
                    if (sopToUse != null)
                    {
                        if (AllowPickingUnallocatedSOAllocate)
                        {
                            // A second setting must be on before the allocation prompt appears,
                            // and it is not offered when AllocatedStatusID is 2.
                            if (sopToUse.AllocatedStatusID != 2)
                            {
                                if (await DisplayClass.PromptQuestion($"Do you wish to fully allocate sales order {sopToUse.DocumentNo}?", "Allocate Sales Order", "Yes", "No"))
                                {
                                    await LoadAction(async () =>
                                    {
                                        // The allocated order returned by the server replaces the
                                        // one that was found, so the despatch screen opens with
                                        // the updated object.
                                        sopToUse = await DataService.AllocateSalesOrder(sopToUse);
                                    }, "Allocating Order");
                                }
                            }
                        }
                        sopToUse.IsWeighingScalesMode = IsWeighingScalesMode;
                        // This path skips the open-order, store and other-picker checks and opens
                        // despatch with its default arguments.
                        await PushAsync(new DespatchSOP(sopToUse));
                        return;
                    }
                    RequestAlert("Invalid Selection", "No sales order found in this warehouse", "OK", WMSoundPlayer.Sounds.Error);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs through the kits in a despatch result one at a time. Each kit that has matching
        /// label definitions gets a print confirmation page, and the loop waits until that page is
        /// finished or closed before the next kit. Errors go to the error handler because this
        /// method is async void and nothing awaits it.
        /// </summary>
        public async void SOPPrintKitLabels(IWABDataService ds, DespatchResult result)
        {
            try
            {
                if (result.BuildKitRequests != null)
                {
                    List<LabelDefinition> LabelDefinitions;
                    // Label definitions for the Kite context are loaded once and reused for every
                    // kit in the result.
                    var StockItemLabelDefinitions = (await LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.Kite)).ToList();
                    StockItem stockItem;
                    foreach (var thisBuildKitRequest in result.BuildKitRequests)
                    {
                        // The stock item may come back null. The null-conditional reads below then
                        // keep it from throwing, but it matches only definitions whose product
                        // group and stock item are both 0.
                        stockItem = await ds.GetStockItem(thisBuildKitRequest.StockItemID);
                        var labelTarget = LabelTools.GetLabelTarget(stockItem);
                        // Labels for this product group or item, or labels with 0 in those fields,
                        // which act as wildcards. The most specific comes first, by StockItemID and
                        // then ProductGroupID, and that first one becomes the override label.
                        LabelDefinitions = StockItemLabelDefinitions
                            .Where(c => (c.ProductGroupID == 0 || c.ProductGroupID == stockItem?.ProductGroupID) &&
                                         (c.StockItemID == 0 || c.StockItemID == stockItem?.StockItemID) &&
                                         (c.Target == labelTarget)
                            )
                            .OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID)
                            .ToList();
                        // A kit with no matching definition is skipped and gets no page.
                        if (LabelDefinitions.Any())
                        {
                            // Either the page's completion callback or its Disappearing event
                            // finishes this task. TrySetResult lets the second one pass without an
                            // error.
                            var tcs = new TaskCompletionSource<bool>();
                            var defaultLabelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                            var _printLabelRequest = new PrintLabelRequest()
                            {
                                Description = stockItem?.ItemCode,
                                Detail = stockItem?.ItemName,
                                IsTraceable = stockItem?.IsTraceable ?? false,
                                TraceableType = stockItem?.TraceableType ?? TraceableType.None,
                                Serials = thisBuildKitRequest.TraceableItems?.Select(d => new PrintLabelRequest.LabelTraceInfo()
                                {
                                    IdentificationNo = d.IdentificationNo,
                                    Quantity = d.QuantitySelected,
                                    TraceableType = d.TraceableTypeEnum,
                                    UseByDate = d.UseByDate,
                                    SellByDate = d.SellByDate,
                                    TraceItemBatchAttributes = d.TraceItemBatchAttributes
                                })?.ToList()
                            };
                            _printLabelRequest.ForeignID = thisBuildKitRequest.KitID;
                            // Traceable items print one label, with the serials carried in
                            // Serials. Others print one label per kit, and the cast truncates, so
                            // 3.7 gives 3.
                            _printLabelRequest.Quantity = stockItem?.IsTraceable ?? false ? 1 : (int)thisBuildKitRequest.QuantitySelected;
                            _printLabelRequest.QuantityMultiple = 1;
                            _printLabelRequest.StockItemCode = stockItem?.ItemCode ?? "";
                            _printLabelRequest.WarehouseID = AppContext.Instance.CurrentUserLogin.WarehouseID;
                            _printLabelRequest.Source = PrintLabelRequest.SourceType.Locations;
                            _printLabelRequest.Labels = LabelDefinitions;
                            _printLabelRequest.IsLabelRequiredPerBatch = stockItem?.IsLabelRequiredPerBatch ?? false;
                            _printLabelRequest.OverrideLabel = LabelDefinitions.First();
                            _printLabelRequest.SessionGuid = Guid.NewGuid().ToString();
                            // A missing default printer setting leaves PrinterName null.
                            _printLabelRequest.PrinterName = defaultLabelPrinter?.Value;

                            ConfirmLabelPrinting confirmLabelPrinting = new ConfirmLabelPrinting(_printLabelRequest, onComplete: () => tcs.TrySetResult(true));
                            confirmLabelPrinting.Disappearing += (s, e) => tcs.TrySetResult(true);
                            await PushAsync(confirmLabelPrinting);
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

        /// <summary>
        /// Lists the courier descriptions, with "No Courier" last.
        /// </summary>
        async Task LoadDeliveryServices()
        {
            try
            {
                List<Courier> couriers = (await LocalRepo.QueryList<Courier>()).Select(s => s).ToList();

                DeliveryServices = couriers.Select(s => s.Description).ToList();
                
                // Add changes the list in place without using the setter, so the change
                // notification below has to be raised by hand.
                DeliveryServices.Add("No Courier");

                OnPropertyChanged(nameof(DeliveryServices));
                
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reloads the list so that the newly selected delivery service is sent to the server
        /// queries.
        /// </summary>
        public async Task DeliveryServiceSelected()
        {
            try
            {
                await LoadData(true);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Copies a saved filter into this view model's own filter instance, creating it through
        /// the factory on first use and hooking its completion event to refilter. The fields are
        /// copied one by one instead of replacing the instance, so that subscription stays in
        /// place. A null argument changes nothing.
        /// </summary>
        public void FilterUsingSavedFilter(SOPFilterVM filterVM)
        {
            try
            {
                if (filterVM != null)
                {
                    if (sOPFilterVM == null)
                    {
                        sOPFilterVM = AppContainer.Container.Resolve<SOPFilterVM.Factory>().Invoke();
                        sOPFilterVM.OnCompletion += SOPFilterVM_OnCompletion;
                    }
                    sOPFilterVM.ComingWeekOrOverdueOnly = filterVM.ComingWeekOrOverdueOnly;
                    sOPFilterVM.CountryCodes = filterVM.CountryCodes;
                    sOPFilterVM.IsWaveSelectionMode = filterVM.IsWaveSelectionMode;
                    sOPFilterVM.PickFilter = filterVM.PickFilter;
                    sOPFilterVM.SelectedCountryCode = filterVM.SelectedCountryCode;
                    sOPFilterVM.SelectedPriority = filterVM.SelectedPriority;
                    sOPFilterVM.SOPAnalysisCodes = filterVM.SOPAnalysisCodes;
                    sOPFilterVM.SOPSelectedDate = filterVM.SOPSelectedDate;
                    sOPFilterVM.TodayOnly = filterVM.TodayOnly;
                    sOPFilterVM.WaveSelectedDate = filterVM.WaveSelectedDate;
                    FilterList();
                }
            }
            catch
            {
                throw;
            }
        }

        private void SOPFilterVM_OnCompletion(object sender, EventArgs e)
        {
            FilterList();
        }

        /// <summary>
        /// Dropping the filter view model leaves only the search text in the rebuilt predicate.
        /// </summary>
        public void ClearFilters()
        {
            try
            {
                sOPFilterVM = null;
                FilterList();
            }
            catch
            {
                throw;
            }
        }
    }
}
