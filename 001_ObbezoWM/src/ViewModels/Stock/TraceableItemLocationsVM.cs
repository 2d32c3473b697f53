/*
 * A list screen of the bins holding traceable items, built from a list handed in at construction
 * rather than fetched. On load that list becomes the data, filtered by default to bins with stock
 * available or allocated. Flipping HideBinsWithZeroStock re-runs the filter through the class's
 * own PropertyChanged handler. Commands and location scans start navigation to change-bin,
 * attribute and batch/serial pages, or a selection check on the picking coordinator, with
 * IsProcessing set while that check is awaited. Once an "ApplicationLogout" message has been
 * received, further loads return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;
using IContainer = Autofac.IContainer;

namespace Obbezo.WM.ViewModels.Stock
{
    public class TraceableItemLocationsVM : WHListVM<TraceableItem>, IScanHandler
    {
        private List<TraceableItem> _traceableItems;
        private long _warehouseID;
        private bool _isProcessing;
        /// <summary>
        /// Set only by the "ApplicationLogout" subscription and never cleared, so every load after
        /// logout returns null.
        /// </summary>
        private bool IsApplicationLogoutRun;
        /// <summary>
        /// Starts true, so the first FilterList call hides empty bins unless the flag is changed
        /// first.
        /// </summary>
        private bool _hideBinsWithZeroStock = true;
        private bool _isAllowChangeBin;
        private string _binSelectedMessage;
        private IPickCoordinator _pickCoordinator;
        private IStockItemCoordinator _stockItemCoordinator;

        public List<TraceableItem> TraceableItems
        {
            get { return _traceableItems; }
            set
            {
                if (Equals(_traceableItems, value)) return;
                _traceableItems = value;
                OnPropertyChanged("TraceableItems");
            }
        }

        public long WarehouseID
        {
            get { return _warehouseID; }
            set
            {
                if (_warehouseID == value) return;
                _warehouseID = value;
                OnPropertyChanged("WarehouseID");
            }
        }

        public bool IsProcessing
        {
            get { return _isProcessing; }
            set
            {
                if (_isProcessing == value) return;
                _isProcessing = value;
                OnPropertyChanged("IsProcessing");
            }
        }

        public bool HideBinsWithZeroStock
        {
            get { return _hideBinsWithZeroStock; }
            set
            {
                if (_hideBinsWithZeroStock == value) return;
                _hideBinsWithZeroStock = value;
                OnPropertyChanged("HideBinsWithZeroStock");
            }
        }

        public bool IsAllowChangeBin
        {
            get { return _isAllowChangeBin; }
            set
            {
                if (_isAllowChangeBin == value) return;
                _isAllowChangeBin = value;
                OnPropertyChanged("IsAllowChangeBin");
            }
        }

        public string BinSelectedMessage
        {
            get { return _binSelectedMessage; }
            set
            {
                if (string.Equals(_binSelectedMessage, value)) return;
                _binSelectedMessage = value;
                OnPropertyChanged("BinSelectedMessage");
            }
        }

        private IPickCoordinator PickingCoordinator
        {
            get { return _pickCoordinator; }
            set
            {
                if (Equals(_pickCoordinator, value)) return;
                _pickCoordinator = value;
                OnPropertyChanged("PickingCoordinator");
            }
        }

        private IStockItemCoordinator StockItemCoordinator
        {
            get { return _stockItemCoordinator; }
            set
            {
                if (Equals(_stockItemCoordinator, value)) return;
                _stockItemCoordinator = value;
                OnPropertyChanged("StockItemCoordinator");
            }
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Traceable Item Locations";
            }
        }

        /// <summary>
        /// With Autofac delegate factories, the list passed here fills the constructor's
        /// traceableItems argument and the container supplies the other arguments.
        /// </summary>
        public delegate TraceableItemLocationsVM Factory(List<TraceableItem> traceableItems);

        public TraceableItemLocationsVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic,  IPickCoordinator pickCoordinator, List<TraceableItem> traceableItems)
            : base(oService, repo, errorHandler)
        {
            bool allowChangeBin;
            // Blocks on the repository task with .Result. A missing setting gives a null value,
            // and bool.TryParse then leaves allowChangeBin false; "true" in any letter case
            // enables the feature.
            bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowChangeBin", false).Result?.Value, out allowChangeBin);
            IsAllowChangeBin = allowChangeBin;

            // Subscribing to its own PropertyChanged event lets a change to HideBinsWithZeroStock
            // re-apply the filter without extra code in that setter.
            PropertyChanged += StockItemLocationsVM_PropertyChanged;
            PickingCoordinator = pickCoordinator;
            StockItemCoordinator = sic;

            TraceableItems = traceableItems;

            ChangeBinCommand = new Command(ChangeBinAction);
            ViewTraceableItemsCommand = new Command(ViewTraceableItemsAction);

            // Logout only sets a flag here; the effect shows up the next time LoadDataInternal
            // runs.
            AddSubscription("ApplicationLogout", (sender =>
            {
                IsApplicationLogoutRun = true;
            }));
        }

        private void StockItemLocationsVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HideBinsWithZeroStock")
            {
                this.FilterList();
            }
        }

        protected override void FilterList()
        {
            // An item stays visible if either quantity is positive. For example, available 0 and
            // allocated 3 is shown, while available 0 and allocated 0 is hidden.
            if (HideBinsWithZeroStock)
                ListItems.Filter(c => c.QuantityAvailable > 0 || c.QuantityAllocated > 0);
            else
                ListItems.ClearFilter();
        }

        protected override async Task<IEnumerable<TraceableItem>> LoadDataInternal()
        {
            if (IsApplicationLogoutRun)
                return null;

            // Returns the constructor's list, or whatever TraceableItems holds now, so reloading
            // never changes the data unless that property is reassigned.
            return await Task.Run(() => TraceableItems);
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Only location barcodes are accepted; any other type gets an error alert and
                // sound, and the finally block still resets IsProcessing.
                if (barcode.Type != BarcodeType.Location)
                {
                    RequestAlert("Error", "Invalid barcode scanned - please scan a bin location", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }


                IsProcessing = true;
                // Matching is an exact string comparison between the current bin's name and the
                // barcode's display name, and the first match wins.
                var selected = ListItems.FirstOrDefault(c => c.CurrentBinItem.Name == barcode.DisplayName);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
            finally
            {
                IsProcessing = false;
            }

        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // A new Command is built on every get, and each one calls the picking coordinator
                // with the tapped item's current bin.
                return new Command<TraceableItem>(async (bin) =>
                {
                    try
                    {
                        IsProcessing = true;
                        await PickingCoordinator.CanTapSelection(bin.CurrentBinItem);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }
                    finally
                    {
                        IsProcessing = false;
                    }
                });
            }
        }


        public ICommand AttributeDrillDownCommand
        {
            get
            {
                return new Command<TraceableItem>(
                    async (TraceableItem TraceableItem) =>
                    {
                        // Opens the attribute list in traceable-attribute mode for the tapped
                        // item.
                        var page = new StockAttributeList(TraceableItem, StockAttributeMode.TraceableAttributes);
                        await PushAsync(page);
                    });
            }
        }

        public ICommand ChangeBinCommand { get; set; }
        private async void ChangeBinAction(object obj)
        {
            try
            {
                // The permission comes from the "AllowChangeBin" setting read once in the
                // constructor, so a later change to the setting has no effect on an existing
                // instance.
                if (!IsAllowChangeBin)
                {
                    RequestAlert("Change Bin", "Feature permission not enabled for user.", "OK", WMSoundPlayer.Sounds.Warning);
                    return;
                }


                // The check compares full type names, so only an exact BinItem passes and a
                // derived type falls to the error branch. A null argument throws here and is
                // reported through the catch alert.
                if (obj.GetType().ToString() == "Obbezo.WM.Models.Stock.BinItem")
                {
                    await PushAsync(new ChangeBin((BinItem)obj));
                }
                else
                {
                    RequestAlert("Unepected Error", "Unsupported type" + obj.GetType().ToString() + " in method", "OK", WMSoundPlayer.Sounds.Error);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown as alerts with the exception message instead of going through
                // ErrorHandler as the selection and scan paths do.
                RequestAlert("Error", ex.Message, "OK", WMSoundPlayer.Sounds.Error);
            }
        }

        public ICommand ViewTraceableItemsCommand { get; set; }
        private async void ViewTraceableItemsAction(Object obj)
        {
            try
            {
                // A parameter that is not a BinItem throws InvalidCastException, which the catch
                // below turns into an error alert.
                BinItem oBinItem = (BinItem)obj;
                // Fetches the full stock item for the bin's StockItemID, passing LoadAction to the
                // coordinator, before the batch/serial page can be built.
                var oIStockItem = await StockItemCoordinator.GetStockItem(oBinItem.StockItemID, LoadAction);

                ViewBatchSerialNumbers oViewCtrl = new ViewBatchSerialNumbers(oIStockItem, oBinItem);
                await PushAsync(oViewCtrl);
            }
            catch (Exception ex)
            {
                RequestAlert("Error", ex.Message, "OK", WMSoundPlayer.Sounds.Error);
            }
        }
    }
}
