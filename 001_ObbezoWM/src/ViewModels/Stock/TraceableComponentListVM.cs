/*
 * Lets a user pick each traceable back-flush item in a list, then hands every picked item to a
 * caller-supplied handler on confirm. Before loading, the caller must fill ComponentTraceableItems
 * and set SuccessHandler, because LoadDataInternal only returns that collection. A scan
 * (HandleScan) or a tap (ItemSelectedCommand) leads to PickItem, which pushes a PickItem page.
 * When that page calls its second callback, the item moves from ComponentTraceableItems to
 * SelectedComponentTraceableItems and RefreshCommand runs. ConfirmCommand goes ahead only once
 * nothing is pending and at least one item has been selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class TraceableComponentListVM : WHListWithSearchVM<BackFlushTraceableItem>, IScanHandler
    {
        /// <summary>
        /// Parameterless delegate for creating new instances, with the constructor's dependencies
        /// supplied from outside.
        /// </summary>
        public delegate TraceableComponentListVM Factory();

        private ObservableCollection<BackFlushTraceableItem> _componentTraceableItems;
        /// <summary>
        /// Replacing the collection also raises ComponentTraceableItemsCount so a bound count
        /// updates. Adding or removing items in place bypasses this setter, which is why PickItem's
        /// callback raises these notifications itself.
        /// </summary>
        public ObservableCollection<BackFlushTraceableItem> ComponentTraceableItems
        {
            get { return _componentTraceableItems; }
            set
            {
                if (Equals(_componentTraceableItems, value))
                    return; _componentTraceableItems = value;
                OnPropertyChanged(nameof(ComponentTraceableItemsCount));
                OnPropertyChanged(nameof(ComponentTraceableItems));
            }
        }
        /// <summary>
        /// Gives an empty string when the collection is null or empty, otherwise the count as text:
        /// with 3 pending items it returns "3". A null collection gives null &gt; 0, which is
        /// false.
        /// </summary>
        public string ComponentTraceableItemsCount => ComponentTraceableItems?.Count() > 0 ? ComponentTraceableItems?.Count().ToString() : "";

        /// <summary>
        /// Starts as an empty collection, so the Contains/Add in PickItem's callback and the Count
        /// checks in ConfirmCommand work before anything is picked.
        /// </summary>
        private ObservableCollection<BackFlushTraceableItem> _selectedComponentTraceableItems = new ObservableCollection<BackFlushTraceableItem>();
        public ObservableCollection<BackFlushTraceableItem> SelectedComponentTraceableItems
        {
            get { return _selectedComponentTraceableItems; }
            set
            {
                if (Equals(_selectedComponentTraceableItems, value))
                    return; _selectedComponentTraceableItems = value;
                OnPropertyChanged(nameof(SelectedComponentTraceableItemsCount));
                OnPropertyChanged(nameof(SelectedComponentTraceableItems));
            }
        }
        public string SelectedComponentTraceableItemsCount => SelectedComponentTraceableItems?.Count() > 0 ? SelectedComponentTraceableItems?.Count().ToString() : "";
 
        private bool _showExpectedQuantity;
        public bool ShowExpectedQuantity
        {
            get { return _showExpectedQuantity; }
            set
            {
                if (_showExpectedQuantity == value)
                    return;
                _showExpectedQuantity = value;
                OnPropertyChanged(nameof(ShowExpectedQuantity));
            }
        }

        private IStockItemCoordinator _stockItemCoordinator;
        private IStockItemCoordinator StockItemCoordinator
        {
            get { return _stockItemCoordinator; }
            set
            {
                if (Equals(_stockItemCoordinator, value))
                    return; _stockItemCoordinator = value;
                OnPropertyChanged(nameof(StockItemCoordinator));
            }
        }

        /// <summary>
        /// Receives a List copy of the selected items when the user confirms. ConfirmCommand
        /// ignores its bool result, and when it is null the page is simply popped.
        /// </summary>
        private Func<List<BackFlushTraceableItem>, Task<bool>> _successHandler;
        public Func<List<BackFlushTraceableItem>, Task<bool>> SuccessHandler
        {
            get { return _successHandler; }
            set
            {
                if (Equals(_successHandler, value))
                    return; _successHandler = value;
                OnPropertyChanged(nameof(SuccessHandler));
            }
        }
        public override string LoadingMessage => "Loading Traceable Items";

        /// <summary>
        /// Reads two settings by blocking on the repository task. bool.TryParse yields false for a
        /// missing row or an unparseable value, so ShowExpectedQuantity is true only for a stored
        /// "true" (any letter case). Any exception goes to the error handler and construction still
        /// completes.
        /// </summary>
        public TraceableComponentListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator stockItemCoordinator)
            : base(ds, repo, errorHandler)
        {
            try
            {
                StockItemCoordinator = stockItemCoordinator;

                PropertyChanged += TraceableComponentListVM_PropertyChanged;

                bool trackingEnabled;
                bool.TryParse(this.LocalRepo.SingleOrDefault<Setting>(s => s.Key == "ShowExpectedQuantityOnDynamicStocktake").Result?.Value, out trackingEnabled);
                ShowExpectedQuantity = trackingEnabled;

                bool binMandatory;
                // A true DefaultBinToUnspecified setting only raises an info toast here; the value
                // is not kept on the instance.
                bool.TryParse(this.LocalRepo.SingleOrDefault<Setting>(s => s.Key == "DefaultBinToUnspecified").Result?.Value, out binMandatory);
                if (binMandatory)
                    MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Info, "Information", "Defaulting bin to 'Unspecified'"));
            }
            catch (Exception e) { Resolve<IErrorHandler>().HandleError(e); }
        }

        private void TraceableComponentListVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hands back whatever collection the caller assigned, which is null if none was set.
        /// </summary>
        protected override async Task<IEnumerable<BackFlushTraceableItem>> LoadDataInternal()
        {
            try
            {

                return ComponentTraceableItems;
            }
            catch (Exception e) { Resolve<IErrorHandler>().HandleError(e); return null; }
        }

        /// <summary>
        /// Traceable-item and combined stock/serial barcodes are matched against the list by
        /// StockItemID. Location barcodes get their own error, and every other barcode type gets a
        /// prompt to scan the stock barcode first.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                if (barcode.Type == BarcodeType.TraceableItem || barcode.Type == BarcodeType.StockSerialNumberCombined)
                {
                    // Takes the first loaded list item whose StockItemID equals the barcode's
                    // ForeignID. If two rows share a stock item, the earlier one is always chosen.
                    var listItem = (from w in ListItems
                                    where
                                      w.StockItemID == barcode.ForeignID
                                    select w).FirstOrDefault();
                    if (listItem != null)
                    {
                        SetSelectedItem(listItem);
                        // Stored on the item before PickItem runs, so the item handed to the pick
                        // page already carries the scanned value.
                        listItem.BarcodeScanned = barcode.Value;
                        // The success sound plays only after the pick page has been pushed without
                        // throwing.
                        await PickItem(listItem);
                        WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                        return;
                    }
                    else
                    {
                        this.RequestAlert("Item", "Item not found in list.", "OK", WMSoundPlayer.Sounds.Error);
                        return;
                    }
                }
                else if (barcode.Type == BarcodeType.Location)
                {
                    this.RequestAlert("Error", "Location " + barcode.DisplayName + " is not a valid selection, please scan a Stock Barcode", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }
                else
                {
                    this.RequestAlert("Error", "Please scan the Stock Barcode before the Serial Number.", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }
            }
            catch (Exception e) { Resolve<IErrorHandler>().HandleError(e); }
        }

        /// <summary>
        /// Builds a new command on every read. The tapped BinFlush item arrives as the command
        /// parameter and goes through the same PickItem path as a scan.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {

                return new Command<BackFlushTraceableItem>(async (BackFlushTraceableItem) =>
                {
                    try
                    {
                        await PickItem(BackFlushTraceableItem);
                    }
                    catch (Exception e) { Resolve<IErrorHandler>().HandleError(e); }
                });
            }
        }
        private async Task PickItem(BackFlushTraceableItem oBackFlushTraceableItem)
        {
            try
            {
                // Set on every item before its pick page opens, whether it came from a scan or a
                // tap.
                oBackFlushTraceableItem.MustSelectBinBeforeQuantity = true;
                // The first callback does nothing. All list bookkeeping happens in the second
                // callback.
                var pickItem = new PickItem(oBackFlushTraceableItem, async (item) =>
                {

                }, () =>
                {
                    // Moves the item from pending to selected; the Contains check stops a repeated
                    // callback from adding it twice. The four notifications cover both collections
                    // and both count strings, since in-place changes do not fire the setters.
                    this.ComponentTraceableItems.Remove(oBackFlushTraceableItem);
                    if (!SelectedComponentTraceableItems.Contains(oBackFlushTraceableItem))
                        SelectedComponentTraceableItems.Add(oBackFlushTraceableItem);
                    OnPropertyChanged(nameof(ComponentTraceableItems));
                    OnPropertyChanged(nameof(SelectedComponentTraceableItems));
                    OnPropertyChanged(nameof(ComponentTraceableItemsCount));
                    OnPropertyChanged(nameof(SelectedComponentTraceableItemsCount));
                    RefreshCommand.Execute(null);
                });
                await PushAsync(pickItem);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Checks run in a fixed order: any pending item blocks confirmation, then an empty
        /// selection is refused, and only then is the user asked to confirm.
        /// </summary>
        public ICommand ConfirmCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        if (ComponentTraceableItems.Count > 0)
                        {
                            RequestAlert("Confirm", "Please select all traceable components to continue.", "OK", WMSoundPlayer.Sounds.Attention);
                            return;
                        }
                        if (SelectedComponentTraceableItems.Count() > 0)
                        {
                            // With 4 selected items the prompt reads "Confirm 4 traceable items?".
                            // Answering no leaves both lists unchanged.
                            if (await RequestYesNo("Confirm", "Confirm " + SelectedComponentTraceableItems.Count().ToString("0") + " traceable items?"))
                            {
                                // The handler runs under LoadAction's busy message. The page is
                                // popped only after the handler's task completes, and an exception
                                // there reaches the outer catch without popping.
                                await LoadAction(async () =>
                                {
                                    if (SuccessHandler != null)
                                        await SuccessHandler.Invoke(SelectedComponentTraceableItems.ToList());
                                    await PopAsync();
                                }, "Booking Works Order Items");

                            }
                        }
                        else
                        {
                            RequestAlert("Confirm", "No stock items selected to confirm.", "OK", WMSoundPlayer.Sounds.Attention);
                        }

                    }
                    catch (Exception e) { Resolve<IErrorHandler>().HandleError(e); }
                });
            }
        }
    }
}
