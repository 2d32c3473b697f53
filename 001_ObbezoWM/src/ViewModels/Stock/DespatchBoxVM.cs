/*
 * Drives a screen for despatching shipping containers. A caller fills Boxes and
 * PickListItemsInBoxes, LoadDataInternal hands that list back with totes dropped unless
 * ShowToteOption is set, and FilterList pushes it through the Boxes setter again. Containers are
 * marked for despatch through IsClosed, by scans, taps, the per-item toggle or select-all.
 * OnConfirm shows an action menu leading to packing lists, label printing, a courier change, or
 * OnDespatchBoxes. OnDespatchBoxes settles the courier and any Renlelin details before passing the
 * marked containers and their pick-list items to PackageHelper. The chosen container type is saved
 * to a local Setting and read back by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Courier;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using FormsToolkit;
using Xamarin.Forms;
using Obbezo.WM.Models.Stock;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;


namespace Obbezo.WM.ViewModels.Stock
{
    public class DespatchBoxVM : WHListVM<ShippingContainer>, IScanHandler
    {
        #region Properties

        /// <summary>
        /// These texts are both the menu items and the case labels in OnConfirm, so the shown text
        /// and the matched text always agree.
        /// </summary>
        private const string PackageLabel = "Print Package Label(s)";
        private const string PackingList = "Print Packing List(s)";
        private const string ChangeDeliveryServiceMenu = "Change Delivery Service";

        private BoxForeignType _foreignType;
        public BoxForeignType ForeignType
        {
            get
            {
                return this._foreignType;
            }

            set
            {
                if (_foreignType == value)
                    return;
                _foreignType = value;
                OnPropertyChanged("ForeignType");
            }
        }



        /// <summary>
        /// Passed as the first argument when a single box label is printed.
        /// </summary>
        private long _foreignID;
        public long ForeignID
        {
            get
            {
                return this._foreignID;
            }

            set
            {
                if (_foreignID == value)
                    return;
                _foreignID = value;
                OnPropertyChanged("ForeignID");
            }
        }

        private string _reference;
        public string Reference
        {
            get
            {
                return this._reference;
            }

            set
            {
                if (string.Equals(_reference,value,StringComparison.Ordinal))
                    return;
                _reference = value;
                OnPropertyChanged("Reference");
            }
        }

        /// <summary>
        /// Loaded from the "ShowCourierOptionAtDespatch" setting in LoadDataInternal; when true,
        /// OnConfirm adds the change delivery service item to its menu.
        /// </summary>
        private bool _isShowCourierOptionAtDespatch;
        public bool IsShowCourierOptionAtDespatch
        {
            get
            {
                return this._isShowCourierOptionAtDespatch;
            }

            set
            {
                if (_isShowCourierOptionAtDespatch == value)
                    return;
                _isShowCourierOptionAtDespatch = value;
                OnPropertyChanged("IsShowCourierOptionAtDespatch");
            }
        }

        /// <summary>
        /// Derived from ObbezoCourierDelServiceDesc, whose setter raises a change for this name so
        /// bindings refresh together.
        /// </summary>
        public bool ObbezoCourierDelServiceDescExists
        {
            get
            {
                return !string.IsNullOrEmpty(ObbezoCourierDelServiceDesc);
            }
        }
        /// <summary>
        /// Holds the chosen courier description. OnDespatchBoxes shows the courier picker only
        /// while this is null or empty, and cancelling either picker sets it to "" so the next
        /// despatch asks again. Whether it is empty also sets the courier flag passed to
        /// DespatchPackages.
        /// </summary>
        private string _courierDelServiceDesc;
        public string ObbezoCourierDelServiceDesc
        {
            get
            {
                return this._courierDelServiceDesc;
            }

            set
            {
                if (string.Equals(_courierDelServiceDesc,value, StringComparison.Ordinal))
                    return;
                _courierDelServiceDesc = value;
                OnPropertyChanged("ObbezoCourierDelServiceDescExists");
                OnPropertyChanged("ObbezoCourierDelServiceDesc");
            }
        }


        /// <summary>
        /// Decides whether totes are listed and selectable. It raises ListOfShippingContainerTypes
        /// because that list depends on it, but it does not re-filter Boxes; the tote filter runs
        /// only on the next Boxes assignment or LoadDataInternal.
        /// </summary>
        private bool _showToteOption;
        public bool ShowToteOption
        {
            get
            {
                return this._showToteOption;
            }

            set
            {
                if (_showToteOption == value)
                    return;
                _showToteOption = value;
                OnPropertyChanged("ListOfShippingContainerTypes");
                OnPropertyChanged("ShowToteOption");
            }
        }

        /// <summary>
        /// Despatch sends only the items whose PackageID equals the ShippingContainerID of a marked
        /// container.
        /// </summary>
        private List<PickListItem> _pickListItemsInBoxes;
        public List<PickListItem> PickListItemsInBoxes
        {
            get
            {
                return this._pickListItemsInBoxes;
            }

            set
            {
                if (Equals(_pickListItemsInBoxes,value))
                    return;
                _pickListItemsInBoxes = value;
                OnPropertyChanged("PickListItemsInBoxes");
            }
        }

        /// <summary>
        /// Keeps the list LoadDataInternal returned so FilterList can assign it to Boxes again.
        /// </summary>
        public List<ShippingContainer> _boxesAllBeforeFilterList;
        private List<ShippingContainer> _boxes;
        public List<ShippingContainer> Boxes
        {
            get { return _boxes; }
            set
            {
                // This is reference equality, so assigning the same list instance does nothing and
                // a refresh needs a different instance.
                if (Equals(_boxes, value))
                    return;

                // With totes allowed, the list is stored as given and the selected type follows
                // the first entry.
                if (ShowToteOption)
                {
                    if(value?.Count > 0)
                    {
                        SelectedShippingContainerType = value[0].ShippingContainerType;
                    }
                    _boxes = value;
                    OnPropertyChanged("Boxes");
                }
                else
                {
                    // Otherwise totes are removed and the selected type follows the first non-tote
                    // entry. For example, [Tote, Bag, Box] stores [Bag, Box] and selects Bag. A
                    // list of only totes stores an empty list and leaves the selected type
                    // unchanged, and null stays null.
                    if (value != null)
                    {
                        if (value.Where(w => w.ShippingContainerType != ShippingContainerType.Tote).ToList().Count > 0)
                        {
                            SelectedShippingContainerType = value.Where(w => w.ShippingContainerType != ShippingContainerType.Tote).ToList()[0].ShippingContainerType;
                        }
                    }

                    // The stored list is a new copy, so assigning the original list again later is
                    // not equal and is processed again.
                    _boxes = value?.Where(w => w.ShippingContainerType != ShippingContainerType.Tote).ToList() ;
                    OnPropertyChanged("Boxes");
                }
            }
        }

        private Func<ShippingContainer, Task> _boxSelectedAction;
        public Func<ShippingContainer, Task> BoxSelectedAction
        {
            get
            {
                return this._boxSelectedAction;
            }

            set
            {
                if (Equals(_boxSelectedAction,value))
                    return;
                _boxSelectedAction = value;
                OnPropertyChanged("BoxSelectedAction");
            }
        }

        private ShippingContainerType selectedShippingContainerType;
        public ShippingContainerType SelectedShippingContainerType
        {
            get { return selectedShippingContainerType; }
            // Every real change refreshes the name, plural name and icon bindings and then writes
            // the value to local storage.
            set
            {
                if (selectedShippingContainerType == value)
                    return;
                // The value is copied into a local so the background save keeps this value even if
                // the field changes again before the save runs.
                var selectedShippingContainerTypes = value;
                selectedShippingContainerType = value;
                OnPropertyChanged("SelectedShippingContainerTypeName");
                OnPropertyChanged("SelectedShippingContainerTypeNamePlural");
                OnPropertyChanged("ShippingContainerIcon");
                OnPropertyChanged("SelectedShippingContainerType");
                // The save is started and not awaited, so the setter returns at once;
                // UpdateSetting handles its own errors.
                new Task(async () => await UpdateSetting(selectedShippingContainerTypes)).Start();
            }
        }
        /// <summary>
        /// Returns the member name of the selected type; for example, Bag gives "Bag".
        /// </summary>
        public string SelectedShippingContainerTypeName {get { return Enum.GetName(typeof(ShippingContainerType), SelectedShippingContainerType); }
        }
        /// <summary>
        /// Looks up the ShippingContainerTypePlural member with the same numeric value as the
        /// selected type. The plural is only right while both enums keep their members in matching
        /// order.
        /// </summary>
        public string SelectedShippingContainerTypeNamePlural { get { return Enum.GetName(typeof(ShippingContainerTypePlural), SelectedShippingContainerType); } }
        /// <summary>
        /// Builds a new list of type names on each read, and drops "Tote" by name unless
        /// ShowToteOption is true.
        /// </summary>
        public List<string> ListOfShippingContainerTypes
        {
            get
            {
                if(ShowToteOption)
                    return Enum.GetNames(typeof(ShippingContainerType)).ToList();
                else
                    return Enum.GetNames(typeof(ShippingContainerType)).Where(w => w != "Tote").ToList();
            }
        }
        public bool AllowShippingContainerTypeSelection
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Box, Package and any type not listed share the same package icon.
        /// </summary>
        public string ShippingContainerIcon
        {
            get
            {
                switch (SelectedShippingContainerType)
                {
                    case ShippingContainerType.Bag:
                        return MaterialIcons.Sack;
                    case ShippingContainerType.Box:
                        return MaterialIcons.PackageVariant;
                    case ShippingContainerType.Container:
                        return MaterialIcons.LayersTriple;
                    case ShippingContainerType.Pallet:
                        return MaterialIcons.Ferry;
                    case ShippingContainerType.Vehicle:
                        return MaterialIcons.Truck;
                    case ShippingContainerType.Tote:
                        return MaterialIcons.BasketFill;
                    case ShippingContainerType.Package:
                        return MaterialIcons.PackageVariant;
                    default:
                        return MaterialIcons.PackageVariant;
                }
            }

        }


        private bool _isPrintBoxSingleLabelMessaging;
        public bool IsPrintBoxSingleLabelMessaging
        {
            get
            {
                return this._isPrintBoxSingleLabelMessaging;
            }

            set
            {
                if (_isPrintBoxSingleLabelMessaging == value)
                    return;
                _isPrintBoxSingleLabelMessaging = value;
                OnPropertyChanged("IsPrintBoxSingleLabelMessaging");
            }
        }


        public override string LoadingMessage
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Menu label for despatch. OnConfirm rewrites it from the first box's type and keeps the
        /// last value when Boxes is empty.
        /// </summary>
        private string DespatchSelectedBoxes = "Despatch Selected Packages";
        #endregion

        #region Constructor / On Property Changed
        public DespatchBoxVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            { 
                // Blocks on the repository read through Result because a constructor cannot await.
                var LastSelectedShippingContainerType = repo.SingleOrDefault<Setting>(c => c.Key == "LastSelectedShippingContainerType").Result;
                // The stored text is parsed by member name, matching the ToString written by
                // UpdateSetting. A stored name that no longer exists throws, and the catch then
                // also skips the handler subscription below. When the parsed value differs from
                // the field's current one, assigning it through the property also starts a save of
                // it.
                if(LastSelectedShippingContainerType != null)
                    SelectedShippingContainerType = (ShippingContainerType)Enum.Parse(typeof(ShippingContainerType), LastSelectedShippingContainerType?.Value);
                else
                    SelectedShippingContainerType = ShippingContainerType.Box;

                PropertyChanged += BoxSelectionVM_PropertyChanged;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        private void BoxSelectionVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }


        /// <summary>
        /// Upserts the one Setting row keyed "LastSelectedShippingContainerType". It inserts the
        /// row on first use and otherwise updates its Value with the enum member name.
        /// </summary>
        private async Task UpdateSetting(ShippingContainerType ShippingContainerType)
        {
            try
            {
                var Setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "LastSelectedShippingContainerType");
                if (Setting == null)
                {
                    Setting = new Setting();
                    Setting.Key = "LastSelectedShippingContainerType";
                    Setting.Value = ShippingContainerType.ToString();
                    await LocalRepo.Insert(Setting, true);
                }
                else
                {
                    Setting.Value = ShippingContainerType.ToString();
                    await LocalRepo.Update(Setting, true);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// A scan of any container barcode type marks the container whose Number equals the scanned
        /// value; other barcode types are ignored.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.AGPackage:
                    case BarcodeType.Box:
                    case BarcodeType.Bag:
                    case BarcodeType.Container:
                    case BarcodeType.Pallet:
                    case BarcodeType.Vehicle:
                    case BarcodeType.Tote:
                    case BarcodeType.Package:
                        await LoadAction(async () =>
                        {
                            // Only the first container with that number is marked, and a scan
                            // never unmarks one. A number that is not in Boxes does nothing.
                            if (Boxes?.Select(s => s.Number)?.Contains(barcode.Value) == true)
                                Boxes.Where(w => w.Number == barcode.Value).FirstOrDefault().IsClosed = true;
                        }, "Selecting box");
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        /// <summary>
        /// Reads the courier option setting, then returns the Boxes list the caller already
        /// assigned rather than fetching new data.
        /// </summary>
        protected override async Task<IEnumerable<ShippingContainer>> LoadDataInternal()
        {
            try
            {
                // This local holds the setting row, not the courier description property of the
                // same name.
                var ObbezoCourierDelServiceDesc = LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ShowCourierOptionAtDespatch").Result;
                bool result;
                // TryParse leaves result false when the value is missing or is not a boolean
                // string, so the courier menu item stays hidden by default.
                bool.TryParse(ObbezoCourierDelServiceDesc?.Value, out result);
                IsShowCourierOptionAtDespatch = result;

                if (ShowToteOption)
                {
                    _boxesAllBeforeFilterList = Boxes;
                }
                else
                {
                    // With totes hidden this is a new filtered list. A null Boxes throws here, and
                    // the catch path then returns null.
                    _boxesAllBeforeFilterList = Boxes.Where(w => w.ShippingContainerType != ShippingContainerType.Tote).ToList();
                }

                return _boxesAllBeforeFilterList;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
            return null;
        }

        /// <summary>
        /// Assigns the kept list to Boxes again so the setter reapplies the tote filter and the
        /// selected type. With totes shown and Boxes already holding that same instance, the
        /// equality check makes this do nothing.
        /// </summary>
        protected override void FilterList()
        {
            try
            {
                Boxes = _boxesAllBeforeFilterList;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        /// <summary>
        /// The setter never writes _SelectAll itself. It runs SelectAllCommand, which flips the
        /// flag, so a value that differs from the current one ends up stored.
        /// </summary>
        private bool _SelectAll;
        public bool SelectAll
        {
            get { return _SelectAll; }
            set
            {
                if (_SelectAll == value)
                    return;

                SelectAllCommand?.Execute(null);
                OnPropertyChanged("SelectAllCommand");
                OnPropertyChanged("SelectAll");
            }
        }

        /// <summary>
        /// A new command object is built on each read. Running it flips _SelectAll and copies the
        /// result into IsClosed of every item in ListItems, so the second run clears all marks,
        /// including ones made by scans.
        /// </summary>
        public ICommand SelectAllCommand
        {
            get
            {
                return new Command(() =>
                {
                    try
                    {
                        _SelectAll = !_SelectAll;
                        foreach (var item in ListItems)
                        {
                            item.IsClosed = _SelectAll;
                        }
                        OnPropertyChanged("ListItems");
                        OnPropertyChanged("SelectAll");
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                    }
                });
            }
        }

        /// <summary>
        /// Tapping an item only ever marks it; unmarking goes through ChangeIsClosedCommand or
        /// select-all.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
             get
             {
                return new Command<ShippingContainer>(async (item) => {

                    try
                    {
                        item.IsClosed = true;
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                    }
                });
            }
        }

        public ICommand ChangeIsClosedCommand
        {
            get
            {
                return new Command<ShippingContainer>((item) => {

                    try
                    {
                        item.IsClosed = !item.IsClosed;
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                    }
                });
            }
        }

        /// <summary>
        /// Despatch runs in three stages. It settles the courier, collects the marked containers
        /// and their pick-list items, then calls DespatchPackages under a loading indicator and
        /// pops two pages.
        /// </summary>
        private async Task OnDespatchBoxes()
        {
            // Filled only by the Renlelin options popup; it stays null for other couriers and is
            // passed to DespatchPackages as it is.
            Dictionary<string, string> AdditionalInfoForDespatch = null;
            try
            {
                List<Courier> Couriers = (await LocalRepo.QueryList<Courier>()).Select(s => s)?.ToList();
                List<string> s_Couriers = Couriers?.Select(s => s.Description)?.ToList();
                // When no couriers are stored, the whole courier step is skipped and despatch goes
                // ahead with whatever description is already held.
                if (Couriers.Count > 0)
                {
                    // The extra option is an ordinary item, so choosing it stores the text "No
                    // Courier" as the description.
                    s_Couriers.Add("No Courier");
                    // Completes with true to continue or false to stop; the await below holds
                    // despatch until the picker or popup has finished.
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                    // A description already set, by an earlier despatch or by
                    // ChangeDeliveryService, skips the picker.
                    if (string.IsNullOrEmpty(ObbezoCourierDelServiceDesc))
                    {
                        MessagingService.Current.SendMessage<MessagingServiceChoice>("DisplayBlockingQuestion", new MessagingServiceChoice{
                            Title = "Select Courier",
                            Cancel = "Cancel",
                            Items = s_Couriers?.ToArray(),
                            OnCompleted = async (result) =>
                            {
                                // Any item other than Cancel becomes the stored description before
                                // the Renlelin check runs.
                                if (result != "Cancel")
                                {
                                    ObbezoCourierDelServiceDesc = result;
                                    // Renlelin couriers need extra details. Despatch only
                                    // continues if the popup's callback ran before it closed.
                                    // Closing the popup without confirming finishes the wait with
                                    // false.
                                    if (Couriers.Any(a => a.Description == ObbezoCourierDelServiceDesc && a.DeliveryServiceTypeID == DeliveryServiceType.Renlelin))
                                    {
                                        // Set by the popup callback and read when the popup
                                        // disappears, to decide whether despatch continues.
                                        bool Proceed = false;
                                        RenlelinCourierOptions popup = new RenlelinCourierOptions((x) =>
                                        {
                                            AdditionalInfoForDespatch = x;
                                            Proceed = true;
                                        });
                                        // TrySetResult ignores later calls, so only the first
                                        // completion of the wait counts.
                                        popup.Disappearing += (s, e) => { tcs.TrySetResult(Proceed); };
                                        await PushModalAsync(popup);
                                    }
                                    else
                                        tcs.TrySetResult(true);
                                }
                                else
                                {
                                    ObbezoCourierDelServiceDesc = "";
                                    tcs.TrySetResult(false);
                                }
                            }
                        });

                    }
                    else
                    {
                        // Runs the same Renlelin check as the picker callback, this time against
                        // the description already stored.
                        if (Couriers.Any(a => a.Description == ObbezoCourierDelServiceDesc && a.DeliveryServiceTypeID == DeliveryServiceType.Renlelin))
                        {
                            bool Proceed = false;
                            RenlelinCourierOptions popup = new RenlelinCourierOptions((x) =>
                            {
                                AdditionalInfoForDespatch = x;
                                Proceed = true;
                            });
                            popup.Disappearing += (s, e) => { tcs.TrySetResult(Proceed); };
                            await PushModalAsync(popup);
                        }
                        else
                            tcs.TrySetResult(true);
                    }
                    // False comes from cancelling the picker or closing the Renlelin popup without
                    // confirming, and ends the method here without despatching.
                    if (!await tcs.Task)
                    {
                        return;
                    }
                }
                
                // IsClosed works as the marked-for-despatch flag, set by scans, taps, the toggle
                // and select-all.
                var BoxesToDespatch = Boxes.Where(w => w.IsClosed)?.ToList();
                // Items are matched to marked containers by PackageID against ShippingContainerID;
                // for example, marking container 12 sends every item whose PackageID is 12.
                var PickListItemsToDespatch = PickListItemsInBoxes.Where(w => BoxesToDespatch.Any(a => a.ShippingContainerID == w.PackageID)).ToList();
                await LoadAction(async () =>
                {
                    // The second argument is true whenever a courier description is held.
                    await new PackageHelper().DespatchPackages(BoxesToDespatch, !string.IsNullOrEmpty(ObbezoCourierDelServiceDesc), PickListItemsToDespatch, ObbezoCourierDelServiceDesc, AdditionalInfoForDespatch);
                }, "Despatching Packages");
                // Pops two navigation levels once despatch finishes; this is reached only when
                // nothing above threw.
                await PopAsync();
                await PopAsync();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        public ICommand OnConfirm
        {
            get
            {
                return new NoOverlapCommand(new Command(async () =>
                {
                    try
                    {
                        // The despatch label uses the plural member with the same numeric value as
                        // the first box's type. For example, a first box of type Bag gives
                        // "Despatch Selected Bags" while the plural enum keeps the same order.
                        // With no boxes the previous label is kept.
                        DespatchSelectedBoxes = Boxes?.Count > 0 ? "Despatch Selected " + Enum.GetName(typeof(ShippingContainerTypePlural), Boxes?.FirstOrDefault()?.ShippingContainerType) : DespatchSelectedBoxes;
                        List<string> actions = new List<string>();
                        actions.Add(PackageLabel);
                        actions.Add(PackingList);
                        actions.Add(DespatchSelectedBoxes);
                        // The change delivery service item is offered only when the setting loaded
                        // in LoadDataInternal is true.
                        if (IsShowCourierOptionAtDespatch)
                        {
                            actions.Add(ChangeDeliveryServiceMenu);
                        }
                        MessagingService.Current.SendMessage<MessagingServiceChoice>("DisplayBlockingQuestion", new MessagingServiceChoice() {
                            Items = actions.ToArray(),
                            Title = "Actions", 
                            Cancel = "Cancel", 
                            OnCompleted = async (result) => {
                                // Only results that were offered are acted on, so Cancel and any
                                // other text fall through.
                                if (actions.Contains(result))
                                {
                                    switch (result)
                                    {
                                        case PackingList:
                                            await OnPrintPackingList();
                                            break;
                                        // These labels must match every text the plural lookup in
                                        // the label line can produce; a label missing from this
                                        // list shows in the menu but does nothing.
                                        case "Despatch Selected Bags":
                                        case "Despatch Selected Packages":
                                        case "Despatch Selected Vehicles":
                                        case "Despatch Selected Boxes":
                                        case "Despatch Selected Totes":
                                        case "Despatch Selected Pallets":
                                        case "Despatch Selected Containers":
                                            await OnDespatchBoxes();
                                            break;
                                        // The whole Boxes list is passed, but labels print only
                                        // for the containers currently marked.
                                        case PackageLabel:
                                            await OnPrintBoxLabelsInternal(Boxes);
                                            break;
                                        case ChangeDeliveryServiceMenu:
                                            await ChangeDeliveryService();
                                            break;
                                    }
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex, "");
                    }
                }));
            }
        }

        /// <summary>
        /// Lets the user pick a courier again or clear it. Cancelling clears the stored
        /// description, so the next despatch will ask again. Renlelin details are not collected
        /// here, despatch asks for them.
        /// </summary>
        private async Task ChangeDeliveryService()
        {
            // Builds the same courier list as OnDespatchBoxes, with "No Courier" added as a
            // selectable item.
            List<Courier> Couriers = (await LocalRepo.QueryList<Courier>()).Select(s => s)?.ToList();
            List<string> s_Couriers = Couriers?.Select(s => s.Description)?.ToList();
            // With no couriers stored, nothing is shown and the description is left unchanged.
            if (Couriers.Count > 0)
            {
                s_Couriers.Add("No Courier");
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                MessagingService.Current.SendMessage<MessagingServiceChoice>("DisplayBlockingQuestion", new MessagingServiceChoice()
                {
                    Title = "Select Courier",
                    Cancel = "Cancel",
                    Items = s_Couriers?.ToArray(),
                    OnCompleted = async (result) =>
                    {
                        {
                            if (result != "Cancel")
                            {
                                ObbezoCourierDelServiceDesc = result;
                                tcs.TrySetResult(true);
                            }
                            else
                            {
                                ObbezoCourierDelServiceDesc = "";
                                tcs.TrySetResult(false);
                            }
                        }
                    }
                });
                // Waits until the picker closes so the caller continues only after the choice is
                // stored; the result value itself is not used.
                await tcs.Task;
            }
        }

        /// <summary>
        /// Requests packing lists for every container in Boxes, marked or not, for the warehouse of
        /// the current user login.
        /// </summary>
        private async Task OnPrintPackingList()
        {
            try
            {
                await LoadAction(async () => {
                    await this.DataService.PrintPackagePackingList(Boxes?.Select(s => s.Number)?.ToList(), Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID);
                }, "Printing Packing List");

            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, "");
            }
        }
        private async Task OnPrintBoxLabelsInternal(List<ShippingContainer> boxesToPrint)
        {
            try
            {
                // The user's default label printer name goes on each label request, or null when
                // the setting is missing.
                var DefaultUserLabelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                var request = new PrintBoxLabelsRequest();
                request.BoxLabels = new List<PrintLabelRequest>();
                // Makes one label request with quantity 1 for each marked container and skips
                // unmarked ones. The type sent is the selected type, not each box's own type.
                foreach (var box in boxesToPrint)
                {
                    if (box.IsClosed)
                    {
                        var label = new Obbezo.WM.Models.Objects.Stock.Requests.PrintLabelRequest()
                        {
                            Description = box.Number,
                            ForeignID = box.ShippingContainerID,
                            ShippingContainerType = SelectedShippingContainerType,
                            Quantity = 1,
                            Source = Obbezo.WM.Models.Objects.Stock.Requests.PrintLabelRequest.SourceType.DespatchPackingBoxes,
                            PrinterName = DefaultUserLabelPrinter?.Value
                        };
                        request.BoxLabels.Add(label);
                    }
                }
                await LoadAction(async () => {
                    try
                    {
                        // Print errors are handled inside the loading action, so they do not reach
                        // the outer catch.
                        await this.DataService.PrintBoxLabels(request);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex, "");
                    }
                }, "Printing Labels");
            }
            catch
            {
                throw;
            }
        }

        public ICommand PrintBoxSingleLabelCommand
        {
            get
            {
                // Prints the label of one container directly, whether or not it is marked.
                return new Command<ShippingContainer>(async (item) =>
                {
                    try
                    {
                        await this.DataService.PrintBoxSingleLabel(ForeignID, item.ShippingContainerID, item.Number);
                        item.IsLabelPrinted = true;

                        RequestAlert("Print Single Box Label", "Box " + item.Number + " label requested.", "OK", WMSoundPlayer.Sounds.Success);
                        // Assigns the kept list to Boxes again so bindings can pick up the new
                        // IsLabelPrinted value.
                        FilterList();
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex, "");
                    }
                });
            }
        }
        private async Task AddPackageBarcodeToLocalStorage(ShippingContainer ShippingContainer)
        {
            try
            {
                // The barcode type is BarcodeType.Box offset by the container type's numeric
                // value, so the mapping holds only while both enums keep their members in the same
                // relative order. For example, a container type with value 2 gives Box + 2.
                Barcode barcode = new Barcode()
                {
                    DisplayName = ShippingContainer.Number,
                    Value = ShippingContainer.Number,
                    ForeignID = ShippingContainer.ShippingContainerID,
                    Type = BarcodeType.Box + (int)ShippingContainer.ShippingContainerType
                };
                await LocalRepo.Insert(barcode, true);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Private Methods
        #endregion
    }
}
