/*
 * Lists the bin locations that hold one stock item and lets the user choose a bin in one of three
 * ways: tapping a row, scanning a location barcode, or picking a bin name, which creates a
 * location when the bin is not yet in the list. All three paths go through InvokeBinSelected. It
 * runs the optional BinSelected callback inside LoadAction, then closes the page, opens the
 * traceable-items page, or reloads the list. LoadDataInternal stores the fetched item in
 * StockItem, and InvokeBinSelected reads it for IsTraceable, so a selection relies on a prior
 * load. Changing HideBinsWithZeroStock re-filters the list through the PropertyChanged handler
 * wired in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;
using Enums = Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Objects.Stock;
using System.Linq.Expressions;
using Obbezo.WM.Models.POP;

namespace Obbezo.WM.ViewModels.Stock
{
    public class StockItemLocationsVM : WHListVM<BinItem>, IScanHandler
    {

        public delegate StockItemLocationsVM Factory(long itemID);

        long _ItemID;
        public long ItemID {
            get { return _ItemID; }
            set {
                if (_ItemID == value) return;
                _ItemID = value;
                OnPropertyChanged(nameof(ItemID));
            }
        }
        StockItem _StockItem;
        StockItem StockItem {
            get { return _StockItem; }
            set {
                if (Equals(_StockItem, value)) return;
                _StockItem = value;
                OnPropertyChanged(nameof(StockItem));
            }
        }

        long _WarehouseID;
		public long WarehouseID
		{
			get { return _WarehouseID; }
			set
			{
				if (_WarehouseID == value) return;
				_WarehouseID = value;
				OnPropertyChanged(nameof(WarehouseID));
			}
		}
		/// <summary>
		/// Optional callback set by whoever opens this page; it decides what a chosen bin means,
		/// and a result with CloseForm true pops this page. When it is null, choosing a listed bin
		/// only leads to the traceable-items page or a reload.
		/// </summary>
		Func<BinItem, Task<BinActionResult>> _BinSelected;
        public Func<BinItem, Task<BinActionResult>> BinSelected {
            get { return _BinSelected; }
            set {
                if (Equals(_BinSelected, value)) return;
                _BinSelected = value;
                OnPropertyChanged(nameof(BinSelected));
            }
        }

        Boolean _IsProcessing;
        public Boolean IsProcessing {
            get { return _IsProcessing; }
            set {
                if (_IsProcessing == value) return;
                _IsProcessing = value;
                OnPropertyChanged(nameof(IsProcessing));
            }
        }

        /// <summary>
        /// Starts true, so by default only bins with a positive current or allocated quantity pass
        /// FilterList.
        /// </summary>
        Boolean _HideBinsWithZeroStock = true;
		public Boolean HideBinsWithZeroStock
		{
			get { return _HideBinsWithZeroStock; }
			set {
				if (_HideBinsWithZeroStock == value) return;
				_HideBinsWithZeroStock = value;
				OnPropertyChanged(nameof(HideBinsWithZeroStock));
			}
		}

		bool _IsAllowChangeBin;
		public bool IsAllowChangeBin
		{
			get { return _IsAllowChangeBin; }
			set
			{
				if (_IsAllowChangeBin == value) return;
				_IsAllowChangeBin = value;
				OnPropertyChanged(nameof(IsAllowChangeBin));
			}
		}

		/// <summary>
		/// Shown as the LoadAction message while a selection is handled; no code in this class
		/// assigns it.
		/// </summary>
		string _BinSelectedMessage;
		public string BinSelectedMessage
		{
			get { return _BinSelectedMessage; }
			set
			{
				if (String.Equals(_BinSelectedMessage, value, StringComparison.Ordinal)) return;
				_BinSelectedMessage = value;
				OnPropertyChanged(nameof(BinSelectedMessage));
			}
		}

		/// <summary>
		/// Set by the ApplicationLogout subscription; after that, LoadDataInternal returns null
		/// instead of calling the coordinator.
		/// </summary>
		bool IsApplicationLogoutRun;

		IPickCoordinator _PickingCoordinator;
        IPickCoordinator PickingCoordinator {
			get { return _PickingCoordinator; }
			set {
				if (Equals(_PickingCoordinator, value)) return;
				_PickingCoordinator = value;
				OnPropertyChanged(nameof(PickingCoordinator));
			}
		}

        IStockItemCoordinator _StockItemCoordinator;
        IStockItemCoordinator StockItemCoordinator {
			get { return _StockItemCoordinator; }
			set {
				if (Equals(_StockItemCoordinator, value)) return;
				_StockItemCoordinator = value;
				OnPropertyChanged(nameof(StockItemCoordinator));
			}
		}

		public override String LoadingMessage => "Loading Stock Item Locations";

        public StockItemLocationsVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, IPickCoordinator pickCoordinator, long itemID) : base(oService, repo, errorHandler) {
            // Waits on the repository result inside the constructor. A missing setting, a null
            // value or text that is not a boolean leaves AllowChangeBin false; Boolean.TryParse
            // accepts "true" in any letter case.
            Boolean.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowChangeBin", false).Result?.Value, out Boolean AllowChangeBin);
            IsAllowChangeBin = AllowChangeBin;

            // Subscribed before the other properties are set, so any later change to
            // HideBinsWithZeroStock re-runs FilterList.
            PropertyChanged += StockItemLocationsVM_PropertyChanged;
            PickingCoordinator = pickCoordinator;
            StockItemCoordinator = sic;
            ItemID = itemID;
            ChangeBinCommand = new Command(ChangeBinAction);
            ViewTraceableItemsCommand = new Command(ViewTraceableItemsAction);
            AddSubscription("ApplicationLogout", sender => { IsApplicationLogoutRun = true; });
        }

        void StockItemLocationsVM_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == nameof(HideBinsWithZeroStock)) {
                FilterList();
            }
        }

        protected override void FilterList() {
            if (HideBinsWithZeroStock) {
                // A bin stays visible if either quantity is above zero: current 0 and allocated 2
                // is shown, while 0 and 0 is hidden.
                ListItems.Filter(c => (c.CurrentQuantity > 0) || (c.AllocatedQuantity > 0));
            }
            else {
                ListItems.ClearFilter();
            }
        }

        /// <summary>
        /// With a bin and a BinSelected callback, the callback gets that bin. Otherwise a barcode
        /// with a display name is looked up in the unfiltered list. A missing bin is created
        /// through the coordinator for ItemID and WarehouseID, either after a yes/no prompt or,
        /// when IsAddWithoutConfirm is true, without one. With no callback, an unprompted creation
        /// closes the page.
        /// </summary>
        async Task InvokeBinSelected(BinItem bin, Barcode barcode, Boolean IsAddWithoutConfirm) {
            Boolean isAddNewBin = false;
            try {
                // Completed as the last step of the lambda, so awaiting tcs.Task after LoadAction
                // holds this method until the whole selection has run.
                var tcs = new TaskCompletionSource<bool>();
                await LoadAction(async () => {
                    BinActionResult actionResult = null;
                    if (bin != null && BinSelected != null) {
                        actionResult = await BinSelected(bin);
                    }
                    else if ((barcode != null) && !String.IsNullOrEmpty(barcode.DisplayName)) {
                        // Show the item if one is found
                        ListItems.ClearFilter();
                        // Searched with the filter cleared so that zero-stock bins still match.
                        // This matches on the list's Barcode value, whereas HandleScan matches on
                        // Name; FilterList then restores the view.
                        var bin2 = ListItems.Where(w => w.Barcode == barcode.DisplayName).FirstOrDefault();
                        FilterList();
                        if (bin2 is null) {
                            // Prompt for adding bin if one doesn't exists
                            Boolean confirmed;
                            if (IsAddWithoutConfirm) {
                                isAddNewBin = true;
                                confirmed = true;
                            } else {
                                confirmed = await RequestYesNo("Not Found", $"This item does not exist at {barcode.DisplayName} - do you want to create a location for it?");
                            }
                            if (confirmed) {
                                // The created bin replaces the null bin, so the callback and the
                                // traceable-items step below use the new location.
                                bin = await StockItemCoordinator?.CreateBinLocation(ItemID, barcode.DisplayName, WarehouseID);
                                if (BinSelected != null) {
                                    actionResult = await BinSelected(bin);
                                } else if (isAddNewBin) {
                                    actionResult = new BinActionResult { CloseForm = true };
                                }
                            }
                        } else {
                            // A bin found by barcode is not passed to BinSelected; it only feeds
                            // the traceable-items or reload step.
                            bin = bin2;
                        }
                    }

                    // A null result, or one with CloseForm false, keeps the page open. A bin of a
                    // traceable item opens its batch and serial view; anything else reloads the
                    // quantities.
                    if (actionResult?.CloseForm == true) {
                        await PopAsync();
                    } else {
                        // Need to load inside a Device.BeginInvokeOnMainThread or else TraceableItems is not showing up because the list is empty
                        if(bin != null && StockItem.IsTraceable) Device.BeginInvokeOnMainThread(()=>ViewTraceableItemsCommand.Execute(bin));
                        else await LoadData(true); // Reload the list so the quantities displayed are correct
                    }
                    tcs.TrySetResult(true);
                }, BinSelectedMessage, null);
                await tcs.Task;
            } catch (Exception ex) {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Returns null once logout has run. The item is fetched and cached in StockItem before
        /// GetBins, because GetBins takes it and InvokeBinSelected later reads it.
        /// </summary>
        protected override async Task<IEnumerable<BinItem>> LoadDataInternal() {
            if (IsApplicationLogoutRun)
                return null;

            var stockItem = await StockItemCoordinator.GetStockItem(ItemID, LoadAction);
            StockItem = stockItem;
            return await StockItemCoordinator.GetBins(StockItem, LoadAction, 0, true, true, WarehouseID);
        }

        /// <summary>
        /// Only location barcodes are handled. If no listed bin has the scanned name, bin is null
        /// and InvokeBinSelected falls back to its barcode lookup and the create prompt.
        /// IsProcessing is reset in finally on every path.
        /// </summary>
        public async Task HandleScan(Barcode barcode) {
            try {
                if (barcode.Type == BarcodeType.Location) {
                    IsProcessing = true;
                    ListItems.ClearFilter();
                    var bin = ListItems.Where(c => c.Name == barcode.DisplayName)
                    .FirstOrDefault();
                    FilterList();
                    await InvokeBinSelected(bin, barcode, false);
                } else {
                    RequestAlert("Error", "Invalid barcode scanned - please scan a bin location", "OK", WMSoundPlayer.Sounds.Error);
                }
            } catch (Exception ex) {
                ErrorHandler.HandleError(ex);
            } finally { IsProcessing = false; }
        }

        /// <summary>
        /// Each read of the property builds a new Command. A tapped bin proceeds only when
        /// PickingCoordinator.CanTapSelection approves it, and it passes no barcode, so no creation
        /// can follow.
        /// </summary>
        public override ICommand ItemSelectedCommand 
            => new Command<BinItem>(async bin => {
                    try {
                        IsProcessing = true;
                        var good = await PickingCoordinator.CanTapSelection(bin);
                        if (good)
                            await InvokeBinSelected(bin, null, false);
                    } catch (Exception ex) {
                        ErrorHandler.HandleError(ex);
                    } finally { IsProcessing = false; }
                });

        /// <summary>
        /// When bin scanning is enforced, the manual picker is refused and the user must scan
        /// instead. Otherwise the picked bin name is wrapped as a Barcode and sent with
        /// IsAddWithoutConfirm true, so a bin not yet holding the item is created without a prompt.
        /// </summary>
        public ICommand AddNewBinCommand =>
            new Command(async () => {
                try {
                    IsProcessing = true;
                    if (await PickingCoordinator.BinScanEnforcement() == Enums.BarcodeScanEnforcementOptions.Enforced) {
                        RequestAlert("Scan Required", "Please scan a bin to create a location for this item.", "OK", WMSoundPlayer.Sounds.None);
                        return;
                    }
                    await PushAsync(new SelectSingleBin(async binName => {
                            await InvokeBinSelected(null, new Barcode { DisplayName = binName.BinName }, true);
                        }, false, false, false, ItemID, title: "Select Target Bin", description: "Scan a Bin Location"));
                } catch (Exception ex) {
                    ErrorHandler.HandleError(ex);
                } finally { IsProcessing = false; }
            });

        ICommand _ChangeBinCommand;
        public ICommand ChangeBinCommand {
            get { return _ChangeBinCommand; }
            set {
                if (Equals(_ChangeBinCommand, value)) return;
                _ChangeBinCommand = value;
                OnPropertyChanged(nameof(ChangeBinCommand));
            }
        }

		/// <summary>
		/// Because this is async void, every exception is caught here and shown as an alert. The
		/// check compares the full type-name string, so only an exact BinItem passes. A null
		/// argument throws at GetType, and that error ends in the same alert.
		/// </summary>
		async void ChangeBinAction(object obj) {
			try {
                if (IsAllowChangeBin) {
                    if (obj.GetType().ToString() == "Obbezo.WM.Models.Stock.BinItem") {
                        await PushAsync(new ChangeBin((BinItem)obj));
                    } else {
                        RequestAlert("Unepected Error", "Unsupported type" + obj.GetType().ToString() + " in method", "OK", WMSoundPlayer.Sounds.Error);
                    }
                } else {
                    RequestAlert("Change Bin", "Feature permission not enabled for user.", "OK", WMSoundPlayer.Sounds.Warning);
                }
			} catch (Exception ex) {
                RequestAlert("Error", ex.Message, "OK", WMSoundPlayer.Sounds.Error);
            }
		}

        ICommand _ViewTraceableItemsCommand;
		public ICommand ViewTraceableItemsCommand {
			get { return _ViewTraceableItemsCommand; }
			set {
				if (Equals(_ViewTraceableItemsCommand, value)) return;
				_ViewTraceableItemsCommand = value;
				OnPropertyChanged(nameof(ViewTraceableItemsCommand));
			}
		}

        /// <summary>
        /// Fetches the stock item again rather than using the cached StockItem. An argument that is
        /// not a BinItem fails the cast and is reported as an alert.
        /// </summary>
        async void ViewTraceableItemsAction(object obj) {
            try {
                var stockItem = await StockItemCoordinator.GetStockItem(ItemID, LoadAction);
                var bin = (BinItem)obj;
                var prompt = new ViewBatchSerialNumbers(stockItem, bin);
                await PushAsync(prompt);
            } catch (Exception ex) {
                RequestAlert("Error", ex.Message, "OK", WMSoundPlayer.Sounds.Error);
            }
        }
    }
}
