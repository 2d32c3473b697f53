/*
 * Lets a user pick a destination bin and, optionally, a shipping container, then hands the choice
 * back through a callback supplied by the caller. The warehouse starts as the current user's login
 * warehouse and can be switched through a warehouse picker page. Scans, the box selection page and
 * bound input all feed BinName and CurrentBox. A location scan confirms at once, while a container
 * scan looks the container up and adopts the bin it currently sits in. Confirm can validate or
 * create the bin for StockItemID, optionally closes the page, then passes the refreshed
 * BinAndShippingContainerDestination to the callback, with IsSubmitting blocking re-entry
 * meanwhile.
 */
using Autofac;
using Autofac.Core;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Issue
{
    public class SelectSingleBinVM : WHNavigationViewModel, IScanHandler, IShippingContainer
    {
        /// <summary>
        /// Delegate used by Autofac to build this view model: the caller supplies only the
        /// callback.
        /// </summary>
        public delegate SelectSingleBinVM Factory(Action<BinAndShippingContainerDestination> returnAction);

        /// <summary>
        /// Used only by Confirm, to create a missing bin location for the stock item.
        /// </summary>
        private IStockItemCoordinator _stockItemCoordinator;
        private IStockItemCoordinator StockItemCoordinator
        {
            get { return _stockItemCoordinator; }
            set
            {
                if (Equals(_stockItemCoordinator, value)) return;
                _stockItemCoordinator = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Wraps the caller's callback, casting the command parameter to
        /// BinAndShippingContainerDestination before calling it; Confirm is the only caller and
        /// passes that object.
        /// </summary>
        private NoOverlapCommand _returnAction;
        private NoOverlapCommand ReturnAction
        {
            get { return _returnAction; }
            set
            {
                if (Equals(_returnAction, value)) return;
                _returnAction = value;
                OnPropertyChanged();
            }
        }

        private bool _showShippingContainerOptions = true;
        public bool ShowShippingContainerOptions
        {
            get { return _showShippingContainerOptions; }
            set
            {
                if (_showShippingContainerOptions == value) return;
                _showShippingContainerOptions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When true, Confirm pops this page before invoking the callback; when false the page
        /// stays open and the callback still runs.
        /// </summary>
        private bool _isClosePageOnConfirm = true;
        public bool IsClosePageOnConfirm
        {
            get { return _isClosePageOnConfirm; }
            set
            {
                if (_isClosePageOnConfirm == value) return;
                _isClosePageOnConfirm = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gates bin validation in Confirm: BinName is checked against, or created among, the stock
        /// item's bins in WarehouseID only when this is true and StockItemID is non-zero.
        /// </summary>
        private bool _isAllowChangeWarehouse;
        public bool IsAllowChangeWarehouse
        {
            get { return _isAllowChangeWarehouse; }
            set
            {
                if (_isAllowChangeWarehouse == value) return;
                _isAllowChangeWarehouse = value;
                OnPropertyChanged();
            }
        }

        private bool _showShippingContainerIcon=true;
        public bool ShowShippingContainerIcon
        {
            get { return _showShippingContainerIcon; }
            set
            {
                if (_showShippingContainerIcon == value) return;
                _showShippingContainerIcon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Zero means no stock item, which makes Confirm skip bin validation.
        /// </summary>
        private long _stockItemID;
        public long StockItemID
        {
            get { return _stockItemID; }
            set
            {
                if (_stockItemID == value) return;
                _stockItemID = value;
                OnPropertyChanged();
            }
        }

        private long _warehouseID;
        public long WarehouseID
        {
            get { return _warehouseID; }
            set
            {
                if (_warehouseID == value) return;
                _warehouseID = value;
                // Each destination field setter also raises a change for
                // BinAndShippingContainerDestination, so bound views re-read the refreshed object.
                OnPropertyChanged(nameof(BinAndShippingContainerDestination));
                OnPropertyChanged();
            }
        }

        private string _warehouseName;
        public string WarehouseName
        {
            get { return _warehouseName; }
            set
            {
                if (string.Equals(_warehouseName, value, StringComparison.Ordinal)) return;
                _warehouseName = value;
                OnPropertyChanged(nameof(BinAndShippingContainerDestination));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at 0 and is filled in only by Confirm's validation or bin creation; scans and box
        /// selection set BinName alone.
        /// </summary>
        private long _binItemID=0;
        public long BinItemID
        {
            get { return _binItemID; }
            set
            {
                if (_binItemID == value) return;
                _binItemID = value;
                OnPropertyChanged(nameof(BinAndShippingContainerDestination));
                OnPropertyChanged();
            }
        }

        private string _binName;
        public string BinName
        {
            get { return _binName; }
            set
            {
                if (string.Equals(_binName, value, StringComparison.Ordinal)) return;
                _binName = value;
                OnPropertyChanged(nameof(BinAndShippingContainerDestination));
                // ConfirmCommand is rebuilt on each read, so raising its change makes bindings
                // fetch a new command whose CanExecute sees the new BinName.
                OnPropertyChanged(nameof(ConfirmCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Containers seen on this page, from scans or the box selection page; SetCurrentBox
        /// appends to it, and HandleShippingContainer hands it to the selection page.
        /// </summary>
        private List<ShippingContainer> _boxes = new List<ShippingContainer>();
        public List<ShippingContainer> Boxes
        {
            get { return _boxes; }
            set
            {
                if (Equals(_boxes, value)) return;
                _boxes = value;
                OnPropertyChanged();
            }
        }

        private ShippingContainer _currentBox;
        public ShippingContainer CurrentBox
        {
            get { return _currentBox; }
            set
            {
                if (Equals(_currentBox, value)) return;
                _currentBox = value;
                OnPropertyChanged(nameof(IsBoxSelected));
                OnPropertyChanged(nameof(ShippingContainerIcon));
                OnPropertyChanged(nameof(BinAndShippingContainerDestination));
                // CurrentBox feeds the ConfirmCommand predicate, so the command is re-read here as
                // well.
                OnPropertyChanged(nameof(ConfirmCommand));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// True only when a box is set and has a non-empty Number; a box with a null or empty
        /// number counts as unselected.
        /// </summary>
        public bool IsBoxSelected => !string.IsNullOrEmpty(CurrentBox?.Number);
        public string ShippingContainerIcon => MaterialIcons.ShippingConainterIcon(CurrentBox);

        private BinAndShippingContainerDestination _binAndShippingContainerDestination;
        /// <summary>
        /// Returns one cached instance whose fields are overwritten from the current properties on
        /// every read, so the object handed to the callback is the same one later reads update.
        /// </summary>
        public BinAndShippingContainerDestination BinAndShippingContainerDestination
        {
            get
            {
                if (_binAndShippingContainerDestination == null)
                    _binAndShippingContainerDestination = new BinAndShippingContainerDestination();

                _binAndShippingContainerDestination.BinItemID = BinItemID;
                _binAndShippingContainerDestination.BinName = BinName;
                _binAndShippingContainerDestination.WarehouseID = WarehouseID;
                _binAndShippingContainerDestination.WarehouseName = WarehouseName;
                _binAndShippingContainerDestination.ShippingContainer = CurrentBox;

                return _binAndShippingContainerDestination;
            }
        }

        /// <summary>
        /// Seeds WarehouseID and WarehouseName from the current user login; any failure goes to the
        /// container's IErrorHandler instead of being thrown, leaving the warehouse unset.
        /// </summary>
        public SelectSingleBinVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator stockItemCoordinator, Action<BinAndShippingContainerDestination> returnAction, bool IsShowChangeWarehouse = false) : base(ds, repo, errorHandler)
        {
            try
            {
                StockItemCoordinator = stockItemCoordinator;

                ReturnAction = new NoOverlapCommand(new Command(destination => { returnAction((BinAndShippingContainerDestination)destination); }));

                // .Result waits synchronously for the login lookup, since a constructor cannot
                // await.
                var ul = Models.Context.AppContext.Instance.GetCurrentUserLogin().Result;
                this.WarehouseID = ul.WarehouseID;
                this.WarehouseName = ul.WarehouseName;
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        }        

        /// <summary>
        /// Dispatches on barcode type: item and unknown codes raise an error alert, a location
        /// confirms straight away, and the container kinds are looked up through the data service.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.TraceableItem:
                    case BarcodeType.StockItem:
                    case BarcodeType.StockLevel:
                    case BarcodeType.Unknown:
                        RequestAlert("Error", "Please scan a bin or shipping container", "OK", WMSoundPlayer.Sounds.Error.ToString());
                        return;
                    case BarcodeType.Location:
                        BinName = barcode.DisplayName;
                        // Confirm is async void, so HandleScan returns before validation and the
                        // callback have finished.
                        this.Confirm();
                        return;
                    case BarcodeType.Pallet:
                    case BarcodeType.Box:
                    case BarcodeType.Bag:
                    case BarcodeType.Vehicle:
                    case BarcodeType.Container:
                        // The container type is the barcode type's distance from Pallet: a Pallet
                        // scan passes value 0 and each later container kind its offset, so both
                        // enums must list these kinds in the same order.
                        var scDetails = await DataService.GetShippingContainerDetails(barcode.DisplayName, (Models.Classes.Enums.ShippingContainerType)(barcode.Type - BarcodeType.Pallet));

                        // An unknown container yields an empty list and the scan is ignored
                        // without an alert; when several rows come back only the first is used.
                        if (scDetails.Count > 0)
                        {
                            var item = new ShippingContainer
                            {
                                Number = scDetails.First().PackageNumber,
                                ShippingContainerID = scDetails.First().PackageID,
                                ShippingContainerType = scDetails.First().ShippingContainerType,
                                CurrentBinName = scDetails.First().BinName
                            };

                            SetCurrentBox(item);
                        }

                        return;
                }
            }
            catch (Exception e) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(e); }
        }

        /// <summary>
        /// Clearing empties both the box and BinName, which makes ConfirmCommand's CanExecute false
        /// until a new bin or box is chosen.
        /// </summary>
        public ICommand ClearShippingContainerCommand => new RelayCommand(ClearShippingContainer);

        public ICommand OnChangeWarehouseCommand => new Command(async () => await ChangeWarehouseCommand());

        private async Task ChangeWarehouseCommand()
        {
            try
            {
                // The picker's callback updates the warehouse only when a selection is made; a
                // null result keeps the current one.
                await PushAsync(new SelectWarehouse( async selectedObbezoWABWarehouseItem =>
                    {
                        if (selectedObbezoWABWarehouseItem != null)
                        {
                            WarehouseID = selectedObbezoWABWarehouseItem.WarehouseID;
                            WarehouseName = selectedObbezoWABWarehouseItem.WarehouseName;
                        }

                        return true;

                    }, true, ""));
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        }

        /// <summary>
        /// Shared by container scans and the box selection page.
        /// </summary>
        private void SetCurrentBox(ShippingContainer item)
        {
            try
            {
                CurrentBox = item;
                // Adopting a container also adopts the bin it currently sits in, replacing any bin
                // already entered.
                BinName = CurrentBox.CurrentBinName;

                // Containers are matched by Number, so rescanning a known container does not add a
                // second entry.
                if (!Boxes.Any(a => a.Number == item.Number))
                    Boxes.Add(item);
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        }

        private void ClearShippingContainer()
        {
            try
            {
                CurrentBox = null;
                BinName = "";
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        }

        /// <summary>
        /// Enabled when a bin name is entered or a box is set, so a box alone is enough to confirm.
        /// </summary>
        public ICommand ConfirmCommand => new RelayCommand(Confirm, () => { return !string.IsNullOrEmpty(BinName) || CurrentBox != null; }, this);

        public ICommand CancelCommand => new Command(async () => await PopAsync());

        /// <summary>
        /// A public field, not a property, so each change raises PropertyChanged by hand to reach
        /// bindings.
        /// </summary>
        public bool IsSubmitting = false;
        private async void Confirm()
        {
            try
            {
                // Re-entry guard: a second tap or scan while a confirm is still awaiting returns
                // at once.
                if (IsSubmitting)
                    return;

                IsSubmitting = true;
                OnPropertyChanged(nameof(IsSubmitting));

                if (IsAllowChangeWarehouse && StockItemID != 0)
                {
                    IEnumerable<BinItem> thisBinItems = null;
                    await LoadAction(async () => { thisBinItems = await DataService.GetBinItems(StockItemID, WarehouseID); }, "Validating Bin Location");

                    // Matches case-insensitively, trimming the entered name but not the stored
                    // one; for example an entry of "a-01 " matches a stored "A-01", and BinName
                    // then takes the stored spelling.
                    var workingBin = thisBinItems.ToList().Where(w => w.Name.ToLower() == BinName.ToLower().Trim()).FirstOrDefault();
                    if (workingBin != null)
                    {
                        // A match whose BinItemID is 0 leaves both fields as they were, and the
                        // confirm still goes ahead.
                        if (workingBin.BinItemID != 0)
                        {
                            BinItemID = workingBin.BinItemID;
                            BinName = workingBin.Name;
                        }

                    }
                    else
                    {
                        // Declining the prompt clears IsSubmitting and returns; every other path
                        // clears it once the confirm has finished or failed.
                        if (await RequestYesNo("Invalid Location", "This item does not have a location at " + BinName + " - Would you like to create it?"))
                        {
                            // Creates the bin as a designated location for the stock item in the
                            // selected warehouse and adopts the new ID and name.
                            var bin = await StockItemCoordinator.CreateBinLocation(StockItemID, BinName, WarehouseID, false, Models.Classes.Enums.BinAllocationPriority.DESIGNATED);
                            BinItemID = bin.BinItemID;
                            BinName = bin.Name;
                        }
                        else
                        {
                            IsSubmitting = false;
                            OnPropertyChanged(nameof(IsSubmitting));
                            return;
                        }
                    }    
                }

                // The page is closed before the callback runs, so the callback acts with this page
                // already gone.
                if (IsClosePageOnConfirm)
                    await PopAsync();

                // Each read of the destination property refreshes the cached object from the
                // current bin, warehouse and box values.
                if (ReturnAction?.CanExecute(BinAndShippingContainerDestination) ?? false)
                    ReturnAction?.Execute(BinAndShippingContainerDestination);

                IsSubmitting = false;
                OnPropertyChanged(nameof(IsSubmitting));
            }
            catch (Exception ex)
            {
                // Clearing the flag here keeps a failed confirm from blocking later attempts.
                IsSubmitting = false;
                OnPropertyChanged(nameof(IsSubmitting));
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public async Task HandleShippingContainer()
        {
            try
            {
                // Shows the Boxes gathered so far; picking one goes through SetCurrentBox, exactly
                // as a container scan does.
                var boxView = new BoxSelection(Models.Classes.Enums.BoxForeignType.NoneSpecified, 0, "", false, Boxes, async item =>
                {
                    SetCurrentBox(item);
                }, 1);

                await PushAsync(boxView);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
