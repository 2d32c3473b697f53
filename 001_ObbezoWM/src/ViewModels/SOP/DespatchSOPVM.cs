/*
 * Drives the despatch screens for one sales order, wave or PD pick on a warehouse device. The
 * constructor reads settings from the local repository and builds the to-pick, picked, packed and
 * information child view models, each given this instance. LoadData fetches the pick list from the
 * data service, filters it by zone, may ask the user to filter by promised date, merges matching
 * lines, attaches label definitions and then asks the children to reload. Scans are routed to a
 * child by Context. For van pickers, a polling loop swaps in the next order and clears Boxes, and
 * the back button asks for confirmation, releases the user lock and pops the page.
 */
using Autofac;
using FormsToolkit;
using MvvmHelpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Web;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    /// <summary>
    /// Parent view model that owns the shared pick list, settings and boxes, which the child view
    /// models reach through the instance passed to them.
    /// </summary>
    public class DespatchSOPVM : WHNavigationViewModel
    {
        /// <summary>
        /// Chooses which child view model handles a scan in HandleScan: Info goes to SOPInfoVM,
        /// WaveInfo to WaveInfoVM, ToPick to ToPickVM and Picked to PickedVM. There is no packed
        /// value.
        /// </summary>
        public enum Context
        {
            Info,
            WaveInfo,
            ToPick,
            Picked
        }

        #region PickList
        /// <summary>
        /// Set after the "already picking this order" alert is shown without leaving the page, so
        /// that later loads do not repeat it. It is not reset anywhere in this class.
        /// </summary>
        private bool AlreadyWarnedWhoIsPicking = false;

        /// <summary>
        /// Backing field for the flag that records whether the promised-date question has been
        /// handled for this instance.
        /// </summary>
        private bool _promptedDateFilter;
        /// <summary>
        /// Set from the awaited result at the end of the date step in LoadData. Once it is true,
        /// later loads skip the promised-date question.
        /// </summary>
        private bool _hasPromptedDateFilter
        {
            get { return _promptedDateFilter; }
            set
            {
                if (_promptedDateFilter == value) return;
                _promptedDateFilter = value;
                OnPropertyChanged("_hasPromptedDateFilter");
            }
        }

        /// <summary>
        /// With Autofac, this delegate can be resolved to build the view model: the caller passes
        /// only the order, and the container supplies the other constructor parameters.
        /// </summary>
        public delegate DespatchSOPVM Factory(SOPOrderReturn sOPOrderReturn);

        /// <summary>
        /// LoadData replaces this public field with a new collection instead of refilling the old
        /// one, and no change notification is raised, so code holding the old collection does not
        /// see a reload. It starts empty, so the checks after a load with order ID zero find no
        /// lines.
        /// </summary>
        public ObservableCollection<PickListItem> PickListItems = new ObservableCollection<PickListItem>();

        private bool _isWavePack;
        /// <summary>
        /// Raises notifications for the computed properties that read it: ShowPackedList, both tab
        /// texts and AddBoxAtPacking. It is also passed to the wave fetch and decides whether
        /// LoadData adds packages to Boxes.
        /// </summary>
        public bool IsWavePack
        {
            get { return _isWavePack; }
            set
            {
                if (_isWavePack == value) return;
                _isWavePack = value;
                OnPropertyChanged("ShowPackedList");
                OnPropertyChanged("PickedTabText");
                OnPropertyChanged("ToPickTabText");
                OnPropertyChanged("AddBoxAtPacking");
                OnPropertyChanged("IsWavePack");
            }
        }

        private bool _isWavePick;
        /// <summary>
        /// Set in the constructor from the order's wave flag or its TiltedPdPick flag, so a PD pick
        /// gets wave tabs and a wave title. It raises notifications for every computed property
        /// that depends on it.
        /// </summary>
        public bool IsWavePick
        {
            get { return _isWavePick; }
            set
            {
                if (_isWavePick == value) return;
                _isWavePick = value;
                OnPropertyChanged("ShowStaticPickedList");
                OnPropertyChanged("ShowPackedList");
                OnPropertyChanged("PickedTabText");
                OnPropertyChanged("ToPickTabText");
                OnPropertyChanged("AddBoxAtPacking");
                OnPropertyChanged("IsWavePick");
            }
        }

        private bool _isVanPacker;
        /// <summary>
        /// Marks a van packer. In that mode header discount lines are dropped, the date question
        /// and the picking warning are skipped, UpdateLists only re-filters lists held on the
        /// device, and leaving the page clears the van pick line.
        /// </summary>
        public bool IsVanPacker
        {
            get { return _isVanPacker; }
            set
            {
                if (_isVanPacker == value) return;
                _isVanPacker = value;
                OnPropertyChanged("AddBoxAtPicking");
                OnPropertyChanged("AddBoxAtPacking");
                OnPropertyChanged("IsVanPacker");
            }
        }

        private bool _isVanPicker;
        /// <summary>
        /// When true, each poll asks the data service for the next order in the selected zones.
        /// OnBackButtonPressed clears it after a finished pick that left items in the picked list.
        /// </summary>
        public bool IsVanPicker
        {
            get { return _isVanPicker; }
            set
            {
                if (_isVanPicker == value) return;
                _isVanPicker = value;
                OnPropertyChanged("IsVanPicker");
            }
        }

        private List<ObbezoWABZone> _pickerSelectedZones;
        /// <summary>
        /// Filled in LoadData from the user's current zones when zone filtering applies, and passed
        /// to GetVanPickerSalesOrder by the polling loop.
        /// </summary>
        public List<ObbezoWABZone> PickerSelectedZones
        {
            get { return _pickerSelectedZones; }
            set
            {
                if (Equals(_pickerSelectedZones, value)) return;
                _pickerSelectedZones = value;
                OnPropertyChanged("PickerSelectedZones");
            }
        }

        /// <summary>
        /// The picked list stays visible for wave picks or whenever packing is on. For example, a
        /// normal order with packing off gives false, and a wave pick with packing off gives true.
        /// </summary>
        public bool ShowStaticPickedList => IsWavePick || EnablePacking;

        /// <summary>
        /// For example, a wave pick that is not a wave pack, with packing on, gives false. A normal
        /// order with packing on gives true. LoadData reloads PackedVM only when this is true.
        /// </summary>
        public bool ShowPackedList => (!IsWavePick || IsWavePack) && EnablePacking;

        /// <summary>
        /// Rebuilt at the end of each LoadData from the document number, with a "Wave - " or "SO -
        /// " prefix.
        /// </summary>
        private string _SOPTitle;
        public string SOPTitle
        {
            get { return _SOPTitle; }
            set
            {
                if (string.Equals(_SOPTitle, value, StringComparison.Ordinal)) return;
                _SOPTitle = value;
                OnPropertyChanged("SOPTitle");
            }
        }

        /// <summary>
        /// Trace: packing on with a wave pick that is not a pack gives "Picked   ". Packing on
        /// otherwise gives "To", a newline and "Pack". Packing off gives "Picked   ".
        /// </summary>
        public string PickedTabText => EnablePacking ? (IsWavePick && !IsWavePack ? "Picked   " : "To" + Environment.NewLine + "Pack") : "Picked   ";

        /// <summary>
        /// Mirrors PickedTabText: packing on for anything other than a plain wave pick gives the
        /// two-line "To"/"Pick" label, and every other case gives "To Pick   ".
        /// </summary>
        public string ToPickTabText => EnablePacking ? (IsWavePick && !IsWavePack ? "To Pick   " : "To" + Environment.NewLine + "Pick") : "To Pick   ";

        private bool _hasMultipleDates;
        /// <summary>
        /// Set to true when the loaded lines carry more than one distinct promised date and the
        /// question is shown. It is not set back to false in this class.
        /// </summary>
        public bool HasMultipleDates
        {
            get { return _hasMultipleDates; }
            set
            {
                if (_hasMultipleDates == value) return;
                _hasMultipleDates = value;
                OnPropertyChanged("HasMultipleDates");
            }
        }

        private DateTime? _dateFilter;
        /// <summary>
        /// In this class the filter only changes grouping: when it has a value, each line's
        /// promised date joins the merge key, so equal lines with different dates stay apart. "Show
        /// All" leaves it as it was.
        /// </summary>
        public DateTime? DateFilter
        {
            get { return _dateFilter; }
            set
            {
                if (_dateFilter == value) return;
                _dateFilter = value;
                OnPropertyChanged("DateFilter");
            }
        }

        private SOPOrderReturn _SOPOrderReturn;
        /// <summary>
        /// Also raises IsPhotoTaken and NumberOfPhotos, because both read this object's
        /// attachments. Changing fields on the current object, as the poll does for a blank order,
        /// raises nothing.
        /// </summary>
        public SOPOrderReturn SOPOrderReturn
        {
            get { return _SOPOrderReturn; }
            set
            {
                if (Equals(_SOPOrderReturn, value)) return;
                _SOPOrderReturn = value;
                OnPropertyChanged("IsPhotoTaken");
                OnPropertyChanged("NumberOfPhotos");
                OnPropertyChanged("SOPOrderReturn");
            }
        }

        private string _Store;
        /// <summary>
        /// Passed to GetSOPPickListAsync for non-wave orders. It is not assigned in this class.
        /// </summary>
        public string Store
        {
            get { return _Store; }
            set
            {
                if (string.Equals(_Store, value, StringComparison.Ordinal)) return;
                _Store = value;
                OnPropertyChanged("Store");
            }
        }

        private bool _AllowConfirmationSkip;
        /// <summary>
        /// Refreshed from the "AutoPopulateSOPDespatchCounts" setting on each load that has a
        /// non-zero order ID.
        /// </summary>
        public bool AllowConfirmationSkip
        {
            get { return _AllowConfirmationSkip; }
            set
            {
                if (_AllowConfirmationSkip == value) return;
                _AllowConfirmationSkip = value;
                OnPropertyChanged("AllowConfirmationSkip");
            }
        }

        private bool _AllowDespatching;
        /// <summary>
        /// Re-read from the "AllowDespatching" setting at the end of each LoadData, including loads
        /// for a blank order.
        /// </summary>
        public bool AllowDespatching
        {
            get { return _AllowDespatching; }
            set
            {
                if (_AllowDespatching == value) return;
                _AllowDespatching = value;
                OnPropertyChanged("AllowDespatching");
            }
        }

        private bool _AllowPacking;
        /// <summary>
        /// Re-read from the "AllowPacking" setting at the end of each LoadData.
        /// </summary>
        public bool AllowPacking
        {
            get { return _AllowPacking; }
            set
            {
                if (_AllowPacking == value) return;
                _AllowPacking = value;
                OnPropertyChanged("AllowPacking");
            }
        }

        private bool _EnablePacking;
        /// <summary>
        /// Read once in the constructor from the "EnablePacking" setting. The dependent visibility
        /// and tab text properties are raised with it.
        /// </summary>
        public bool EnablePacking
        {
            get { return _EnablePacking; }
            set
            {
                if (_EnablePacking == value) return;
                _EnablePacking = value;
                OnPropertyChanged("ShowStaticPickedList");
                OnPropertyChanged("ShowPackedList");
                OnPropertyChanged("PickedTabText");
                OnPropertyChanged("ToPickTabText");
                OnPropertyChanged("AddBoxAtPacking");
                OnPropertyChanged("EnablePacking");
            }
        }

        private bool _EnableVanPacking;
        /// <summary>
        /// Loaded from the setting key "EnableZonePacking", not from a key matching the property
        /// name.
        /// </summary>
        public bool EnableVanPacking
        {
            get { return _EnableVanPacking; }
            set
            {
                if (_EnableVanPacking == value) return;
                _EnableVanPacking = value;
                OnPropertyChanged("EnableVanPacking");
            }
        }

        private List<ShippingContainer> _Boxes = new List<ShippingContainer>();
        /// <summary>
        /// LoadData and the poll change this list in place with AddRange and Clear, and those
        /// changes raise no notification. Only assigning a new list does.
        /// </summary>
        public List<ShippingContainer> Boxes
        {
            get { return _Boxes; }
            set
            {
                if (Equals(_Boxes, value)) return;
                _Boxes = value;
                OnPropertyChanged("Boxes");
            }
        }

        /// <summary>
        /// Plain field without notification, set only in the constructor from
        /// "EnableShippingContainers". Both AddBox properties read it.
        /// </summary>
        private bool EnableShippingContainers;

        /// <summary>
        /// For example, with containers enabled, a van packer gets false and any other user gets
        /// true.
        /// </summary>
        public bool AddBoxAtPicking => !IsVanPacker && EnableShippingContainers;

        /// <summary>
        /// True only when packing is on, the order is not a plain wave pick, and containers are
        /// enabled.
        /// </summary>
        public bool AddBoxAtPacking => EnablePacking
        && (!IsWavePick || IsWavePack) && EnableShippingContainers;

        private DateTime? _LastRefresh;
        /// <summary>
        /// Stamped with the device clock at the start of each full load and moved to the server's
        /// AfterLastAmendedDate after a partial refresh. UpdateLists compares it with
        /// BeforeLastAmendedDate to decide whether a full reload is needed.
        /// </summary>
        public DateTime? LastRefresh
        {
            get { return _LastRefresh; }
            set
            {
                if (_LastRefresh == value) return;
                _LastRefresh = value;
                OnPropertyChanged("LastRefresh");
            }
        }

        private bool _HasSOPLabels;
        /// <summary>
        /// Computed once in the constructor: true when any SOP label definition exists for the
        /// order's customer or for customer 0.
        /// </summary>
        public bool HasSOPLabels
        {
            get { return _HasSOPLabels; }
            private set
            {
                if (_HasSOPLabels == value) return;
                _HasSOPLabels = value;
                OnPropertyChanged("HasSOPLabels");
            }
        }

        private bool _SomethingProcessed = false;
        /// <summary>
        /// Read by OnBackButtonPressed to decide whether to warn about unpicked lines. It is not
        /// set in this class.
        /// </summary>
        public bool SomethingProcessed
        {
            get { return _SomethingProcessed; }
            set
            {
                if (_SomethingProcessed == value) return;
                _SomethingProcessed = value;
                OnPropertyChanged("SomethingProcessed");
            }
        }

        private bool _IsEnterNumberOfBoxesAtDespatch;
        public bool IsEnterNumberOfBoxesAtDespatch
        {
            get { return _IsEnterNumberOfBoxesAtDespatch; }
            set
            {
                if (_IsEnterNumberOfBoxesAtDespatch == value) return;
                _IsEnterNumberOfBoxesAtDespatch = value;
                OnPropertyChanged("IsEnterNumberOfBoxesAtDespatch");
            }
        }

        private bool _IsDisablePackageDimensionPrompt;
        public bool IsDisablePackageDimensionPrompt
        {
            get { return _IsDisablePackageDimensionPrompt; }
            set
            {
                if (_IsDisablePackageDimensionPrompt == value) return;
                _IsDisablePackageDimensionPrompt = value;
                OnPropertyChanged("IsDisablePackageDimensionPrompt");
            }
        }

        private bool _IsEnableSOPZonePickingRestriction;
        /// <summary>
        /// Read once in the constructor. LoadData uses it to apply the zone filter. The polling
        /// loop and the date question read the same setting fresh from AppDataCoordinator instead.
        /// </summary>
        public bool IsEnableSOPZonePickingRestriction
        {
            get { return _IsEnableSOPZonePickingRestriction; }
            set
            {
                if (_IsEnableSOPZonePickingRestriction == value) return;
                _IsEnableSOPZonePickingRestriction = value;
                OnPropertyChanged("IsEnableSOPZonePickingRestriction");
            }
        }

        private bool _EnableClosePackages;
        /// <summary>
        /// Together with IsDMSAvailable, selects which close-packages option is shown, so both
        /// raise the two Show properties.
        /// </summary>
        public bool EnableClosePackages
        {
            get { return _EnableClosePackages; }
            set
            {
                if (_EnableClosePackages == value) return;
                _EnableClosePackages = value;
                OnPropertyChanged("ShowClosePackagesWithDMS");
                OnPropertyChanged("ShowClosePackagesWithoutDMS");
                OnPropertyChanged("EnableClosePackages");
            }
        }

        private bool _EnableLoadPackages;
        public bool EnableLoadPackages
        {
            get { return _EnableLoadPackages; }
            set
            {
                if (_EnableLoadPackages == value) return;
                _EnableLoadPackages = value;
                OnPropertyChanged("EnableLoadPackages");
            }
        }

        private bool _IsDMSAvailable;
        /// <summary>
        /// Loaded from the "IsDMSAvailable" setting and raises both close-packages visibility
        /// properties.
        /// </summary>
        public bool IsDMSAvailable
        {
            get { return _IsDMSAvailable; }
            set
            {
                if (_IsDMSAvailable == value) return;
                _IsDMSAvailable = value;
                OnPropertyChanged("ShowClosePackagesWithDMS");
                OnPropertyChanged("ShowClosePackagesWithoutDMS");
                OnPropertyChanged("IsDMSAvailable");
            }
        }

        private bool _IsShowCourierOptionAtDespatch;
        public bool IsShowCourierOptionAtDespatch
        {
            get { return _IsShowCourierOptionAtDespatch; }
            set
            {
                if (_IsShowCourierOptionAtDespatch == value) return;
                _IsShowCourierOptionAtDespatch = value;
                OnPropertyChanged("IsShowCourierOptionAtDespatch");
            }
        }

        /// <summary>
        /// When closing packages is enabled, exactly one of these two is true. When it is disabled,
        /// both are false.
        /// </summary>
        public bool ShowClosePackagesWithDMS => EnableClosePackages && IsDMSAvailable;
        public bool ShowClosePackagesWithoutDMS => EnableClosePackages && !IsDMSAvailable;

        private bool _EnableCachedPicking;
        /// <summary>
        /// Loaded in the constructor inside its own try/catch. If the lookup throws, the property
        /// stays false and construction continues.
        /// </summary>
        public bool EnableCachedPicking { get { return _EnableCachedPicking; } set { if (_EnableCachedPicking == value) { return; } _EnableCachedPicking = value; OnPropertyChanged("EnableCachedPicking"); } }
        #endregion

        /// <summary>
        /// Order matters here. The order and IsWavePick are set before the children are built,
        /// because SOPInfoVM receives the IsWavePick value at construction. Settings are read
        /// synchronously through .Result, which blocks the calling thread. If anything throws, the
        /// error goes to the container's handler and any later steps are skipped.
        /// </summary>
        public DespatchSOPVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler
            , IAppDataCoordinator appDataCoordinator
            , IPickCoordinator pickCoordinator
            , SOPOrderReturn sOPOrderReturn
            , IStockItemCoordinator sic)
            : base(oService: oService, repo: repo, errorHandler: errorHandler)
        {
            try
            {
                AppDataCoordinator = appDataCoordinator;
                SOPOrderReturn = sOPOrderReturn;
                // A PD pick is handled like a wave for tabs, the title and the fetch branch in
                // LoadData.
                IsWavePick = (sOPOrderReturn.IsWavePick || sOPOrderReturn.TiltedPdPick);
                // Each child gets the shared services and this instance, through which it reads
                // the pick list and flags built by LoadData.
                ToPickVM = new DespatchSOPToPickVM(ds: oService, repo: repo, errorHandler: errorHandler, pickCoordinator: pickCoordinator, despatchSOPVM: this);
                PickedVM = new DespatchSOPPickedVM(ds: oService, repo: repo, errorHandler: errorHandler, pickCoordinator: pickCoordinator, sic: sic, despatchSOPVM: this);
                SOPInfoVM = new SOPInformationVM(oService, repo, errorHandler, sOPOrderReturn.SOPOrderReturnID, IsWavePick, despatchSOPVM: this);
                PackedVM = new DespatchSOPPackedVM(ds: oService, repo: repo, errorHandler: errorHandler, pickCoordinator: pickCoordinator, sic: sic, despatchSOPVM: this);

                // Each of the three subscriptions in this constructor triggers a full LoadData
                // with push left as true.
                AddSubscription("SalesOrderRefresh", async service =>
                {
                    await LoadData();
                });

                // Counts definitions for this customer together with those for customer 0, which
                // apply to all customers.
                HasSOPLabels = LocalRepo.QueryCount<LabelDefinition>(c => c.Context == LabelContext.SOP && (c.CustomerID == sOPOrderReturn.CustomerID || c.CustomerID == 0)).Result > 0;
                // Pattern used for each setting below: a missing row gives null, bool.TryParse
                // fails and the value falls back to false. A case-insensitive "true" gives true.
                EnablePacking = bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "EnablePacking"), false).Result?.Value, out var bpackopSetting) == true ? bpackopSetting : false;
                EnableVanPacking = bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "EnableZonePacking"), false).Result?.Value, out var bZonePackopSetting) == true ? bZonePackopSetting : false;

                IsEnterNumberOfBoxesAtDespatch = bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "EnterNumberOfBoxesAtDespatch"), false).Result?.Value, out var bpackSetting) == true ? bpackSetting : false;
                EnableShippingContainers =  bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "EnableShippingContainers"), false).Result?.Value, out var benableContainers) == true ? benableContainers: false;
                IsDisablePackageDimensionPrompt = bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "DisablePackageDimensionPrompt"), false).Result?.Value, out var bdispPackDimSetting) == true ? bdispPackDimSetting : false;
                IsEnableSOPZonePickingRestriction = bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "EnableSOPZonePickingRestriction"), false).Result?.Value, out var benableSOPZone) == true ? benableSOPZone : false;
                EnableClosePackages = bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "EnableClosePackages"), false).Result?.Value, out var benableClosePackages) == true ? benableClosePackages : false;
                EnableLoadPackages = bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "EnableLoadPackages"), false).Result?.Value, out var benableLoadPackages) == true ? benableLoadPackages : false;
                IsDMSAvailable = bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "IsDMSAvailable"), false).Result?.Value, out var benableIsDMSAvailable) == true ? benableIsDMSAvailable : false;
                try
                {
                    // Uses ?. before Result instead of after it. The surrounding catch turns any
                    // failure into the default false.
                    EnableCachedPicking = bool.TryParse(LocalRepo.SingleOrDefault<Setting>((s => s.Key == "EnableCachedPicking"), false)?.Result.Value, out var benableCachedPicking) == true ? benableCachedPicking : false;
                }
                catch { }

                // Registered after the settings are read. It reloads when an item is put away.
                AddSubscription("ItemPutAway", async nothing =>
                {
                    await LoadData();
                });

                AddSubscription("SOPDespatchRefresh", async service =>
                {
                    await LoadData();
                });
            }
            catch (Exception exc)
            {
                // Resolves the handler from the container instead of the injected one, which the
                // base class may not have stored if it threw.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc);
            }
        }

        #region ToPick
        /// <summary>
        /// The child view models are created once in the constructor, and their private setters
        /// keep them from being replaced from outside.
        /// </summary>
        private DespatchSOPToPickVM _ToPickVM;
        public DespatchSOPToPickVM ToPickVM
        {
            get { return _ToPickVM; }
            private set
            {
                if (Equals(_ToPickVM, value)) return;
                _ToPickVM = value;
                OnPropertyChanged("ToPickVM");
            }
        }
        #endregion

        #region Picked
        private DespatchSOPPickedVM _PickedVM;
        public DespatchSOPPickedVM PickedVM
        {
            get { return _PickedVM; }
            private set
            {
                if (Equals(_PickedVM, value)) return;
                _PickedVM = value;
                OnPropertyChanged("PickedVM");
            }
        }
        #endregion

        #region Packed
        private DespatchSOPPackedVM _PackedVM;
        public DespatchSOPPackedVM PackedVM
        {
            get { return _PackedVM; }
            private set
            {
                if (Equals(_PackedVM, value)) return;
                _PackedVM = value;
                OnPropertyChanged("PackedVM");
            }
        }
        #endregion

        #region SOPInfoVM
        private SOPInformationVM _SOPInfoVM;
        public SOPInformationVM SOPInfoVM
        {
            get { return _SOPInfoVM; }
            private set
            {
                if (Equals(_SOPInfoVM, value)) return;
                _SOPInfoVM = value;
                OnPropertyChanged("SOPInfoVM");
            }
        }
        #endregion

        #region WaveInfoVM
        private WaveInfoVM _WaveInfoVM;
        /// <summary>
        /// Not created in this class and has a public setter. A non-PD wave load writes to it
        /// without a null check, so it must be assigned before that load. Otherwise the assignments
        /// throw and the error handler ends the load.
        /// </summary>
        public WaveInfoVM WaveInfoVM
        {
            get { return _WaveInfoVM; }
            set
            {
                if (Equals(_WaveInfoVM, value)) return;
                _WaveInfoVM = value;
                OnPropertyChanged("WaveInfoVM");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads bool settings asynchronously each time it is used, unlike the one-time reads in
        /// the constructor.
        /// </summary>
        IAppDataCoordinator AppDataCoordinator;

        /// <summary>
        /// True while LoadData runs, so OnBackButtonPressed can tell that a load is in progress.
        /// </summary>
        private bool IsLoadDataRunning;
        /// <summary>
        /// Set by OnBackButtonPressed during a load. LoadData then calls ClearUserLock once more
        /// when it finishes, and resets the flag at the start of each load.
        /// </summary>
        private bool IsBackButtonPressedDuringLoadData;

        private bool _RequiresRefresh;
        public bool RequiresRefresh { get { return _RequiresRefresh; } set { if (_RequiresRefresh == value) { return; } _RequiresRefresh = value; OnPropertyChanged("RequiresRefresh"); } }

        /// <summary>
        /// Setting this true ends InitialiseTimer after the current poll and skips the pending
        /// delay.
        /// </summary>
        public bool IsStopTimer = false;
        /// <summary>
        /// Runs one poll, then waits 7 seconds, so polls never overlap. For example, a poll that
        /// takes 2 seconds starts the next one about 9 seconds after the previous one began.
        /// VanPickRunTimerEvent catches its own errors, so the loop normally ends only through
        /// IsStopTimer.
        /// </summary>
        public async Task InitialiseTimer()
        {
            try
            {
                while (!IsStopTimer)
                {
                    await VanPickRunTimerEvent();
                    if (!IsStopTimer) { await Task.Delay(TimeSpan.FromSeconds(7)); }
                }
            }
            catch (Exception exc)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc);
            }
        }

        /// <summary>
        /// Works only for van pickers or when the zone restriction setting is on. A van picker asks
        /// the server for the next order in the selected zones. Otherwise the current order is
        /// reused: a non-null order matches its own ID and nothing happens.
        /// </summary>
        private async Task VanPickRunTimerEvent()
        {
            try
            {
                if (IsVanPicker || await AppDataCoordinator.GetBoolSetting("EnableSOPZonePickingRestriction"))
                {
                    // This placeholder is replaced in both branches below.
                    SOPOrderReturn oSOPOrderReturn = new SOPOrderReturn();
                    if (IsVanPicker) { oSOPOrderReturn = await DataService.GetVanPickerSalesOrder(false, PickerSelectedZones); }
                    else { oSOPOrderReturn = SOPOrderReturn; }
                    if (oSOPOrderReturn != null)
                    {
                        // A different ID means the server has handed this picker a new order. The
                        // user gets a toast, and the order is swapped and reloaded under a busy
                        // message. The same ID leaves the loaded order as it is.
                        if (oSOPOrderReturn.SOPOrderReturnID != SOPOrderReturn.SOPOrderReturnID)
                        {
                            MessagingService.Current.SendMessage(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", "SOP " + oSOPOrderReturn.DocumentNo + " Ready To Pick", 3));
                            await LoadAction(async () =>
                            {
                                try
                                {
                                    SOPOrderReturn = oSOPOrderReturn;
                                    // The boxes shown belong to the order, so the new order's are loaded afresh.
                                    Boxes.Clear();
                                    await LoadData();
                                }
                                catch (Exception exc)
                                {
                                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc);
                                }
                            }, 
                            $"Loading Order {oSOPOrderReturn.DocumentNo}");
                            return;
                        }
                    }
                    else
                    {
                        // With no order returned, the user lock is released and a blank order
                        // takes its place. Its text fields are emptied so the title and bindings
                        // show no stale values.
                        await DataService.ClearUserLock();
                        SOPOrderReturn = new SOPOrderReturn();
                        SOPOrderReturn.BeingPickedBy = "";
                        SOPOrderReturn.CustomerAccountNo = "";
                        SOPOrderReturn.CustomerID = 0;
                        SOPOrderReturn.CustomerName = "";
                        SOPOrderReturn.DocumentNo = "";
                        SOPOrderReturn.HeaderPromisedDate = DateTime.MinValue;
                        SOPOrderReturn.Priority = "";
                        // The reload still runs, so the title and the despatch and packing flags
                        // are refreshed. The three child lists are then emptied.
                        await LoadData();
                        ToPickVM.ListItems.Clear();
                        PickedVM.ListItems.Clear();
                        PackedVM.ListItems.Clear();
                    }
                }
            }
            catch (Exception exc)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc);
            }
        }

        /// <summary>
        /// The fetch is nested inside the four children's LoadAction calls, so each shows its busy
        /// message while the innermost block works. With push false the pick list is rebuilt but
        /// the children are not reloaded. The title, picker warning, boxes and settings steps after
        /// the block run even for an order with ID zero.
        /// </summary>
        public async Task LoadData(bool push = true)
        {
            try
            {
                // Marks the load as running and clears any back press recorded during an earlier
                // load.
                IsLoadDataRunning = true;
                IsBackButtonPressedDuringLoadData = false;
                // A blank order from the poll has ID zero, which skips the fetch.
                if (SOPOrderReturn.SOPOrderReturnID != 0)
                {
                    await SOPInfoVM.LoadAction(async () =>
                    {
                        await ToPickVM.LoadAction(async () =>
                        {
                            await PickedVM.LoadAction(async () =>
                            {
                                await PackedVM.LoadAction(async () =>
                                {
                                    AllowConfirmationSkip = await AppDataCoordinator.GetBoolSetting("AutoPopulateSOPDespatchCounts");

                                    // Stamped before the fetch, so server changes that happen
                                    // during it compare as newer in UpdateLists.
                                    LastRefresh = DateTime.Now;
                                    List<PickListItem> pickListItems = null;

                                    // Chooses the source: PD picks use GetPDPickOrderList, waves
                                    // use the wave order list (which is told whether this is a
                                    // pack), and normal orders use the SOP pick list for the
                                    // current Store.
                                    if (IsWavePick || IsWavePack)
                                    {
                                        string DocumentNo = SOPOrderReturn.DocumentNo;
                                        if (SOPOrderReturn.TiltedPdPick == true)
                                        {
                                            pickListItems = await DataService.GetPDPickOrderList(DocumentNo);
                                        }
                                        else
                                        {
                                            pickListItems = await DataService.GetObbezoWABWaveOrderList(DocumentNo, IsWavePack);
                                            // For a wave, the order object carries the wave's ID,
                                            // creation time and earliest date, which are copied to
                                            // the wave information view.
                                            WaveInfoVM.ObbezoWABWaveID = SOPOrderReturn.SOPOrderReturnID;
                                            WaveInfoVM.WaveCreatedDateTime = SOPOrderReturn.DateTimeCreated;
                                            WaveInfoVM.EarliestDate = SOPOrderReturn.EarliestDate;
                                            WaveInfoVM.DespatchSOPVM = this;
                                        }
                                    }
                                    else
                                    {
                                        pickListItems = await DataService.GetSOPPickListAsync(SOPOrderReturn.DocumentNo, Store);
                                        // Van packers do not see header discount lines.
                                        if (IsVanPacker) { pickListItems = pickListItems.Where(w => w.LineType != PickListItem.LineTypeEnum.SOPHeaderDiscount).ToList(); }
                                        //IF WeighingScales mode only include WeighItems
                                        if (SOPOrderReturn.IsWeighingScalesMode) { pickListItems = pickListItems.Where(w => w.CatchWeightEnabled == true).ToList(); }
                                    }

                                    // Zone filtering is skipped for PD picks.
                                    if (!SOPOrderReturn.TiltedPdPick)
                                    {
                                        if (IsVanPicker || IsEnableSOPZonePickingRestriction)
                                        {
                                            PickerSelectedZones = await DataService.GetUsersCurrentZones();

                                            var thisSelectedZoneIDs = (await DataService.GetUsersCurrentZones()).Select(s => s.ObbezoWABZoneID).ToList();

                                            // These are deferred queries bound to the unfiltered
                                            // list object, so they still enumerate it after
                                            // pickListItems is reassigned below.
                                            IEnumerable<PickListItem> pickedItems = pickListItems.Where(w => w.IsPicked || w.BinName == "Picked:SOP" || w.BinName == "Packed:SOP");
                                            IEnumerable<PickListItem> NotSetZoneItems = pickListItems.Where(z => z.ObbezoWABZoneID == 0);

                                            // For example, with selected zone 3: line A in zone 3
                                            // stays, line B in zone 5 that is already picked is
                                            // added back, line C with zone 0 is added back, and
                                            // unpicked line D in zone 5 is dropped.
                                            pickListItems = pickListItems.Where(w => thisSelectedZoneIDs.Contains(w.ObbezoWABZoneID)).ToList();
                                            pickListItems.AddRange(pickedItems);
                                            pickListItems.AddRange(NotSetZoneItems);

                                            // Removes repeats of the same item, such as a picked
                                            // line that is also in a selected zone and so was
                                            // added twice.
                                            pickListItems = pickListItems.Select(a => a).Distinct().ToList();
                                        }
                                    }

                                    // Lets the load wait until the user answers the blocking
                                    // question. Every path completes it with true.
                                    var tcs = new TaskCompletionSource<bool>();

                                    // The question is asked once per instance, and either not for
                                    // van roles or whenever the zone restriction setting is on.
                                    if ((!_hasPromptedDateFilter && !IsVanPacker && !IsVanPicker)
                                        || (!_hasPromptedDateFilter && await AppDataCoordinator.GetBoolSetting("EnableSOPZonePickingRestriction")))
                                    {
                                        // For example, lines dated on two different days plus one
                                        // undated line give two dates, so the question is shown.
                                        // Lines that all share one date do not trigger it.
                                        IEnumerable<DateTime?> dates = pickListItems.Select(c => c.PromisedDate).Where(c => c.HasValue).Distinct();
                                        if (dates.Count() > 1)
                                        {
                                            HasMultipleDates = true;
                                            // Each choice is a short date string in the current
                                            // culture. OnCompleted completes the task source,
                                            // which resumes the load.
                                            MessagingService.Current.SendMessage(MessageKeys.DisplayBlockingQuestion,
                                                new MessagingServiceChoice
                                                {
                                                    Items = dates.Select(c => c.Value.ToString("d")).ToArray(),
                                                    Cancel = "Show All",
                                                    Title = "This order has lines with different promised dates. Filter by:",
                                                    OnCompleted = (result) =>
                                                    {
                                                        if (result != "Show All")
                                                        {
                                                            // Parses the chosen short date back using the same
                                                            // current culture that formatted it.
                                                            DateFilter = DateTime.Parse(result);
                                                        }
                                                        tcs.TrySetResult(true);
                                                    }
                                                });
                                        }
                                        else
                                        {
                                            tcs.TrySetResult(true);
                                        }
                                    }
                                    else
                                    {
                                        tcs.TrySetResult(true);
                                    }

                                    // From here on, later loads skip the date question.
                                    _hasPromptedDateFilter = await tcs.Task;

                                    // Merges lines that match on every key field. Free text lines
                                    // keep their ForeignID in the key, so separate free text lines
                                    // stay apart, while other line types use 0. The promised date
                                    // joins the key only while a filter is set.
                                    pickListItems = pickListItems.GroupBy(c => new
                                    {
                                        c.PackageID,
                                        c.BinItemID,
                                        c.PickType, 
                                        c.LineType,
                                        c.Description,
                                        c.PickNotes,
                                        c.IsPicked,
                                        c.IsPacked,
                                        c.KitID,
                                        c.SellingUnitName,
                                        c.BaseUnitMultiple,
                                        c.StockUnitMultiple,
                                        ForeignID = c.LineType == PickListItem.LineTypeEnum.FreeText ? c.ForeignID : 0,
                                        Date = DateFilter.HasValue ? c.PromisedDate : null
                                    }).Select(c =>
                                    {
                                        // A line with no match is kept as is, without
                                        // ChildPickListItems.
                                        if (c.Count() == 1)
                                        {
                                            return c.First();
                                        }
                                        else
                                        {
                                            // For example, two unpicked lines for the same bin
                                            // item and unit, requesting 5 and 3, become one parent
                                            // requesting 8 with both originals as children.
                                            var first = c.First();

                                            // Only the properties listed here are carried over,
                                            // mostly from the first line. Quantities are summed,
                                            // traceable items are concatenated, and other data
                                            // stays reachable through ChildPickListItems.
                                            var newItem = new PickListItem
                                            {
                                                Code = first.Code,
                                                Description = first.Description,
                                                BinItem = first?.BinItem,
                                                StockItem = first?.StockItem,
                                                ForeignID = first.ForeignID,
                                                BoxItemID = first.BoxItemID,
                                                PackageID = first.PackageID,
                                                PackageNumber = first.PackageNumber,
                                                ShippingContainerType = first.ShippingContainerType,
                                                ChildPickListItems = c.ToList(),
                                                DespatchNotes = first.DespatchNotes,
                                                PickNotes = first.PickNotes,
                                                PickType = first.PickType,
                                                IsPicked = first.IsPicked,
                                                IsPacked = first.IsPacked,
                                                KitID = first.KitID,
                                                KitFinishedItemQuantity = first.KitFinishedItemQuantity,
                                                KitStockItemID = first.KitStockItemID,
                                                KitTraceableType = first.KitTraceableType,
                                                PrintLabels = first.PrintLabels,
                                                SellingUnitName = first.SellingUnitName,
                                                BaseUnitMultiple = first.BaseUnitMultiple,
                                                StockUnitMultiple = first.StockUnitMultiple,
                                                StockUnitQuantityRequested = c.Sum(d => d.StockUnitQuantityRequested),
                                                QuantitySelected = c.Sum(d => d.QuantitySelected),
                                                LineType = first.LineType,
                                                PromisedDate = c.Key.Date,
                                                TraceableItems = new ObservableCollection<TraceableItem>(c.SelectMany(s => s.TraceableItems)),
                                                CatchWeightEnabled = first.CatchWeightEnabled
                                            };
                                            return newItem;
                                        }
                                    }).ToList();

                                    // Resets the function type on every line, merged or not, by
                                    // changing the items in place.
                                    pickListItems = pickListItems.Select(c =>
                                    {
                                        c.FunctionType = StockQuantityRecord.FunctionTypes.NotSpecified;
                                        return c;
                                    }).ToList();

                                    // Replaces the shared collection the children read when they
                                    // reload.
                                    PickListItems = new ObservableCollection<PickListItem>(pickListItems);

                                    // Definitions are queried once for this customer and customer
                                    // 0, then filtered per line below.
                                    var labelDefinitions = await LocalRepo.QueryList<LabelDefinition>(c => (c.CustomerID == 0 || c.CustomerID == SOPOrderReturn.CustomerID) && c.Context == LabelContext.SOP);

                                    foreach (var item in PickListItems)
                                    {
                                        var expression = LabelTools.GetLabelSearchExpression(item);

                                        // Labels sort by StockItemID, then ProductGroupID,
                                        // largest first. For example, a label with stock item 42
                                        // and group 0 comes before one with group 50 alone.
                                        item.Labels = labelDefinitions.Where(expression).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();
                                    }

                                    // The children reload in order: to-pick, picked, then packed
                                    // only when the packed list is visible.
                                    if (push)
                                    {
                                        await ToPickVM.LoadData(true);
                                        await PickedVM.LoadData(true);
                                        if (ShowPackedList)
                                        {
                                            await PackedVM.LoadData(true);
                                        }

                                        // Runs after ToPickVM has reloaded, so the total reflects
                                        // the new list. For example, remaining requests of 2 and 5
                                        // give ItemsToPick 7.
                                        if (!SOPInfoVM.HideTab)
                                        {
                                            List<PickListItem> ToPickList = ToPickVM.ListItems.ToList();
                                            SOPInfoVM.ItemsToPick = ToPickList.Sum(s => s.QuantityRequested);
                                            await SOPInfoVM.LoadData(true);
                                        }
                                    }
                                }, "Loading Packed Items");
                            }, "Loading Picked Items");
                        }, "Loading Order Items");
                    }, "Loading Order Info");
                }

                // Runs even for a blank order, giving a bare prefix with an empty document number.
                SOPTitle = IsWavePick || IsWavePack ? "Wave - " + SOPOrderReturn.DocumentNo : "SO - " + SOPOrderReturn.DocumentNo;

                // Checks only the first line's BeingPickedBy, compared with the current login
                // without regard to case. The check is skipped for van roles, an empty list, or
                // once the user has been warned.
                if (!IsVanPacker && !IsVanPicker && PickListItems.Count() > 0
                    && !string.IsNullOrEmpty(PickListItems.FirstOrDefault().BeingPickedBy)
                    && !AlreadyWarnedWhoIsPicking
                    && PickListItems.FirstOrDefault().BeingPickedBy.ToLower() != Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.Username.ToLower())
                {
                    // When multiple users may not select the same order, the user is warned and
                    // the page is popped. Otherwise the user is warned once and stays on the page.
                    if (await AppDataCoordinator.GetBoolSetting("RestrictMultipleUsersSelectingSO"))
                    {
                        RequestAlert("Pick In Progress", PickListItems.FirstOrDefault().BeingPickedBy + " is already picking order " + SOPOrderReturn.DocumentNo, "OK", WMSoundPlayer.Sounds.Attention);
                        await PopAsync();
                    }
                    else
                    {
                        RequestAlert("Pick In Progress", PickListItems.FirstOrDefault().BeingPickedBy + " is already picking this order", "OK", WMSoundPlayer.Sounds.Attention);
                        AlreadyWarnedWhoIsPicking = true;
                    }
                }

                // Boxes is cleared only when the van poll moves to a new order. Packages are appended
                // only when no box with the same number is already present, so repeated loads do not
                // duplicate boxes. Wave packs skip this.
                if (!IsWavePack)
                {
                    // For example, if the lines carry packages 1 and 2 and Boxes already holds
                    // number 1, only a container for package 2 is added, tagged with the current
                    // order ID.
                    Boxes.AddRange(PickListItems.Where(PickListItem => PickListItem.PackageID > 0).GroupBy(PickListItem => new { PackageID = PickListItem.PackageID, ShippingContainerType = PickListItem.ShippingContainerType, PackageNumber = PickListItem.PackageNumber, IsPackageLabelPrinted = PickListItem.IsPackageLabelPrinted }).Where(PickListItemGrouped => !Boxes.Any(a => a.Number == PickListItemGrouped.Key.PackageNumber)).Select(PickListItemGrouped => new ShippingContainer
                    {
                        ShippingContainerID = PickListItemGrouped.Key.PackageID,
                        ShippingContainerType = PickListItemGrouped.Key.ShippingContainerType,
                        Number = PickListItemGrouped.Key.PackageNumber,
                        IsLabelPrinted = PickListItemGrouped.Key.IsPackageLabelPrinted,
                        SOPOrderReturnID = SOPOrderReturn.SOPOrderReturnID
                    }).ToList());
                }

                // The same local is reused for both settings, and each value is copied to its
                // property in turn.
                bool AllowDespatchingResult = await AppDataCoordinator.GetBoolSetting("AllowDespatching");
                AllowDespatching = AllowDespatchingResult;
                AllowDespatchingResult = await AppDataCoordinator.GetBoolSetting("AllowPacking");
                AllowPacking = AllowDespatchingResult;

                // The back button was pressed while this load was running, so the lock is released
                // again now that the load is done. The call is not awaited.
                if (IsBackButtonPressedDuringLoadData)
                {
                    DataService.ClearUserLock();
                }                
            }
            catch (Exception exc)
            {
                ErrorHandler.HandleError(exc);
            }
            finally
            {
                // Runs on success and on failure, so a failed load does not leave the back button
                // thinking a load is still running.
                IsLoadDataRunning = false;
            }
        }

        /// <summary>
        /// Errors from the child handlers are reported here instead of reaching the caller.
        /// </summary>
        public async Task HandleScan(Barcode Barcode, Context context)
        {
            try
            {
                switch (context)
                {
                    case Context.ToPick: await ToPickVM.HandleScan(Barcode); break;
                    case Context.Picked: await PickedVM.HandleScan(Barcode); break;
                    case Context.Info: await SOPInfoVM.HandleScan(Barcode); break;
                    case Context.WaveInfo: await WaveInfoVM.HandleScan(Barcode); break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.HandleError(exc);
            }
        }

        /// <summary>
        /// Each read builds a new command, which pushes a Loading page.
        /// </summary>
        public ICommand LoadingCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        Loading loading = new Loading();
                        await PushAsync(loading);
                    }
                    catch (Exception exc)
                    {
                        ErrorHandler.HandleError(exc);
                    }
                });
            }
        }

        /// <summary>
        /// Moves every eligible line's stock to one bin that the user types in. Lines already in
        /// that bin are skipped. Each moved line is posted as a Move pick for its full requested
        /// quantity, and new bin names are stored as local despatch location barcodes. UpdateLists
        /// then runs with the last result.
        /// </summary>
        public async Task OnMoveTo(IEnumerable<PickListItem> PickListItemList)
        {
            try
            {
                // A deferred query, re-run by Any and by each loop below. Lines without a stock
                // item or a bin are excluded.
                var moveItems = PickListItemList.Where(c => c.StockItemID > 0 && c.BinItem != null);
                if (!moveItems.Any())
                {
                    RequestAlert("No action taken", "No applicable items to move", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }

                // An empty or null answer ends the move with no change.
                var Binbarcode = await InputControls.InputBox(_Navigation, "Bin Location", "Enter the text value:", "");

                if (!string.IsNullOrEmpty(Binbarcode))
                {
                    foreach (var oPickListItem in moveItems)
                    {
                        if (oPickListItem.BinItem.Name != Binbarcode)
                        {
                            // Sets the quantity to move to the full requested quantity before
                            // posting.
                            oPickListItem.QuantitySelected = oPickListItem.QuantityRequested;
                        }
                    }

                    // Holds only the most recent result, and that one is what UpdateLists
                    // receives.
                    PickItemResult pickResult = null;

                    await LoadAction(async () =>
                    {
                        List<string> newBinNames = new List<string>();

                        foreach (var oPickListItem in moveItems)
                        {
                            if (oPickListItem.BinItem.Name != Binbarcode)
                            {
                                oPickListItem.DestinationBinName = Binbarcode;
                                pickResult = await DataService.WABPick_PickItem(oPickListItem, PickListItem.PickTypeEnum.Move, SOPOrderReturn.SOPOrderReturnID);

                                // The new bin is assigned on the main thread. The bin name list
                                // reads the result directly.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    oPickListItem.BinItem = pickResult.BinItem;
                                });
                                newBinNames.Add(pickResult.BinItem.Name);
                            }
                        }
                        foreach (var binName in newBinNames)
                        {
                            // Avoids duplicate local location barcodes when the same bin is
                            // reached more than once.
                            if (await LocalRepo.SingleOrDefault<Barcode>(c => c.Type == BarcodeType.Location && c.DisplayName == binName) == null)
                            {
                                await LocalRepo.Insert<Barcode>(new Barcode
                                {
                                    Type = BarcodeType.Location,
                                    Value = binName,
                                    DisplayName = binName,
                                    DespatchBin = true
                                });
                            }

                        }

                    }, "Moving Stock");

                    // The result is null when every line was already in the entered bin, so no
                    // refresh happens.
                    if (pickResult != null)
                    {
                        await UpdateLists(pickResult);
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.HandleError(exc);
            }
        }

        /// <summary>
        /// A van packer only re-filters the picked and packed lists held on the device. Otherwise a
        /// null result does nothing. A traceable or forced result, or a server change dated after
        /// LastRefresh, triggers a full reload. Any other result reloads the three children and
        /// advances LastRefresh. A null LastRefresh makes the comparison false.
        /// </summary>
        public async Task UpdateLists(PickItemResult result)
        {
            try
            {
                if (IsVanPacker)
                {
                    await PickedVM.FilterListInternal();
                    await PackedVM.FilterListInternal();
                }
                else if (result != null)
                {
                    // For example, with LastRefresh at 10:00, a BeforeLastAmendedDate of 10:05
                    // means the order changed elsewhere, so everything is reloaded. A value of
                    // 09:59 leads to the lighter refresh.
                    if (result.IsTraceable || result.ForceRefresh || result.BeforeLastAmendedDate > LastRefresh)
                    {
                        await LoadData(true);
                    }
                    else
                    {
                        await ToPickVM.LoadData(true);
                        await PickedVM.LoadData(true);
                        await PackedVM.LoadData(true);

                        LastRefresh = result.AfterLastAmendedDate;
                    }
                }
            }
            catch
            {
                // Rethrows, so callers handle errors from this method, unlike the other methods
                // here.
                throw;
            }
        }

        /// <summary>
        /// Returns at once. The decision runs later on the main thread, and the success action runs
        /// only if the user leaves the page.
        /// </summary>
        public void OnBackButtonPressed(Action OnSuccesAction)
        {
            bool ClearAndPOP;
            try
            {
                ClearAndPOP = false;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // Unsaved selected quantities in either list need confirmation before they
                        // are discarded.
                        if ((PickedVM.ListItems.Any(a => a.QuantitySelected > decimal.Zero))
                            || (ToPickVM.ListItems.Any(a => a.QuantitySelected > decimal.Zero)))
                        {
                            ClearAndPOP = await RequestYesNo("Sales Order", $"Going back will lose data entered. {Environment.NewLine}{Environment.NewLine}Do you wish to continue?");
                        }
                        else if (SomethingProcessed)
                        {
                            // After some processing, remaining item lines need confirmation. If
                            // none remain but items sit in the picked list, IsVanPicker is cleared
                            // before leaving.
                            if(ToPickVM.ListItems.Where(w => w.LineType == PickListItem.LineTypeEnum.LineItem).Count() > 0)
                            {
                                ClearAndPOP = await RequestYesNo("Sales Order", $"Not all items have been picked. {Environment.NewLine}{Environment.NewLine}Do you wish to continue?");
                            }
                            else
                            {
                                if(PickedVM.ListItems.Where(w => w.LineType == PickListItem.LineTypeEnum.LineItem).Count() > 0)
                                {
                                    IsVanPicker = false;
                                }
                                ClearAndPOP = true;
                            }                            
                        }
                        else
                        {
                            ClearAndPOP = true;
                        }
                        if (ClearAndPOP)
                        {
                            // A van packer with a van pick line tells the server to clear its
                            // ready-to-pick state before leaving.
                            if (IsVanPacker && SOPOrderReturn.ObbezoWABVanPickLineID > 0)
                            {
                                await DataService.PostVanPackerClearReadyToPick(SOPOrderReturn.ObbezoWABVanPickLineID);
                            }
                            // Order matters: the caller's action runs, the lock is released
                            // without being awaited, a running load is flagged to release the lock
                            // again, and then the page is popped.
                            OnSuccesAction.Invoke();
                            DataService.ClearUserLock();
                            if (IsLoadDataRunning)
                            {
                                IsBackButtonPressedDuringLoadData = true;
                            }
                            await PopAsync();
                            // Sent after the pop so the van picks list can refresh.
                            if (IsVanPacker) { MessagingCenter.Send<object>(new object(), "VanPicksListRefresh"); }
                        }
                    }
                    catch (Exception exc)
                    {
                        ErrorHandler.HandleError(exc);
                    }
                });
            }
            catch (Exception exc)
            {
                ErrorHandler.HandleError(exc);
            }
        }

        #endregion

        #region Actions

        /// <summary>
        /// Each read builds a new command. It checks for a camera, takes a photo saved to the album
        /// at quality 92 with cropping allowed, stores it against the order keyed by file path,
        /// uploads it, and raises both photo properties.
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
                                AllowCropping = true,
                                Directory = "Obbezo Barcoding",
                            });

                            // The user can cancel the camera, which returns null and adds nothing.
                            if (file == null)
                                return;

                            SOPOrderReturn.GRNAttachments.Add(file.Path, file.GetStream());
                            await DataService.AddSOPPhoto(SOPOrderReturn, file.GetStream());
                            MessagingService.Current.SendMessage(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Photo Added", "Sales Order Photo", 3));
                            // Adding to the attachments raises nothing by itself, so both photo
                            // properties are raised here.
                            OnPropertyChanged("IsPhotoTaken");
                            OnPropertyChanged("NumberOfPhotos");
                        }
                        catch (Exception exc)
                        {
                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc);
                        }
                    });
                }
                catch (Exception exc)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc);
                    return null;
                }
            }
        }

        /// <summary>
        /// False when there is no order or it has no attachments.
        /// </summary>
        public bool IsPhotoTaken
        {
            get { return !(SOPOrderReturn == null || SOPOrderReturn.GRNAttachments.Count <= 0); }
        }

        /// <summary>
        /// The attachment count, or 0 when there is no order.
        /// </summary>
        public int NumberOfPhotos
        {
            get
            {
                return (SOPOrderReturn == null || SOPOrderReturn.GRNAttachments.Count <= 0) ? 0 : SOPOrderReturn.GRNAttachments.Count;
            }
        }
        #endregion
    }
}
