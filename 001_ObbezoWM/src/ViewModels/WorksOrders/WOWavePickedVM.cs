/*
 * Lists the lines of a works-order wave pick that are already picked, and lets the operator scan
 * more items against them or finish the wave. The page fetches no data of its own: before each
 * refresh it asks the parent wave-pick view model to reload. It then keeps the parent's
 * PickListItems that are marked picked, sorted by item code. Item and serial scans find the
 * matching line and raise its quantity, and a typed quantity is asked for first when the requested
 * amount is fractional. The completion action either issues the picked allocations and then
 * completes the wave, or only completes it; either way it closes the page and sends a message that
 * makes the wave list reload.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    /// <summary>
    /// HandleScan provides the IScanHandler member. The parent view model is the shared state here:
    /// the list, the scan handling and the completion action all read its PickListItems or its
    /// wave.
    /// </summary>
    public class WOWavePickedVM : WHListVM<PickListItem>, IScanHandler
    {
        /// <summary>
        /// The wave pick page's view model, this page is contained within it
        /// </summary>
        WOWavePickParentVM _WOWavePickParentVM;
        public WOWavePickParentVM WOWavePickParentVM
        {
            get { return _WOWavePickParentVM; }
            set
            {
                if (Equals(_WOWavePickParentVM, value))
                    return;
                _WOWavePickParentVM = value;
                OnPropertyChanged(nameof(WOWavePickParentVM));
            }
        }

        IStockItemCoordinator _StockItemCoordinator;
        IStockItemCoordinator StockItemCoordinator
        {
            get { return _StockItemCoordinator; }
            set
            {
                if (Equals(_StockItemCoordinator, value))
                    return;
                _StockItemCoordinator = value;
                OnPropertyChanged(nameof(StockItemCoordinator));
            }
        }

        IPickCoordinator PickCoordinator;

        bool _ShowLineDates;
        public bool ShowLineDates
        {
            get { return _ShowLineDates; }
            set
            {
                if (_ShowLineDates == value)
                    return;
                _ShowLineDates = value;
                OnPropertyChanged(nameof(ShowLineDates));
            }
        }

        /// <summary>
        /// Kept as text so that an empty list shows blank rather than "0". LoadDataInternal sets it
        /// on each load.
        /// </summary>
        string _ListItemsCount;
        public string ListItemsCount
        {
            get { return _ListItemsCount; }
            set
            {
                if (string.Equals(_ListItemsCount, value, StringComparison.Ordinal))
                    return;
                _ListItemsCount = value;
                OnPropertyChanged(nameof(ListItemsCount));
            }
        }

        public override string LoadingMessage => "Loading Picked Lines";

        /// <summary>
        /// The dependencies are passed in, but errors here and in every other method of this class
        /// go to the IErrorHandler resolved from AppContainer, not to the injected errorHandler.
        /// </summary>
        public WOWavePickedVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IPickCoordinator pickCoordinator,
            IStockItemCoordinator sic, WOWavePickParentVM woWavePickParentVM) : base(ds, repo, errorHandler)
        {
            try
            {
                WOWavePickParentVM = woWavePickParentVM;
                StockItemCoordinator = sic;
                PickCoordinator = pickCoordinator;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// The parent is reloaded first so that the picked filter in LoadDataInternal sees current
        /// pick states. If that reload throws, base.BeforeRefresh is skipped and the error is only
        /// reported.
        /// </summary>
        protected override async Task BeforeRefresh()
        {
            try
            {
                await WOWavePickParentVM.LoadData(false);
                await base.BeforeRefresh();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override async Task<IEnumerable<PickListItem>> LoadDataInternal()
        {
            try
            {
                // Where is lazy, so each Count() and the later OrderBy walk the parent list again.
                // Three picked lines give "3"; none give "".
                var ret = WOWavePickParentVM.PickListItems.Where(w => w.IsPicked);

                ListItemsCount = ret.Count() == 0 ? "" : ret.Count().ToString();
                return ret.OrderBy(o => o.ItemCode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // On failure the base class gets null, not an empty sequence.
                return null;
            }
        }

        /// <summary>
        /// Handles a scan, looking for the scanned item or serial barcode on the list of picked lines
        /// </summary>
        /// <param name="barcode">The scanned barcode</param>
        /// <returns>Nothing</returns>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.Pallet:
                        // Throwing sends the message through the catch below to the error handler,
                        // so a pallet scan changes nothing.
                        throw new DontLogWithAppCenterException("Please scan a serial or item barcode.");
                    case BarcodeType.TraceableItem:
                    case BarcodeType.StockItem:
                        // Traceable and stock-item barcodes both match on StockItemID against the
                        // barcode's ForeignID. A line that can still take quantity is preferred,
                        // so with two lines for one item the first unfilled line is used. The
                        // fallback finds a full line, so an over-scan reaches the alert below
                        // instead of the "not on the list" error.
                        var match = ListItems.FirstOrDefault(c => c.StockItem?.StockItemID == barcode.ForeignID && c.CanIncreaseQuantity);
                        if (match == null)
                            match = ListItems.FirstOrDefault(c => c.StockItem?.StockItemID == barcode.ForeignID);
                        if (match == null)
                        {
                            throw new DontLogWithAppCenterException("Stock Item with barcode " + barcode.Value + " is not on the list for despatch.");
                        }

                        // When the line cannot increase, only an alert is shown and no quantity is
                        // recorded, but the line is still selected further down.
                        if (!match.IncreaseQuantityCommand.CanExecute(null))
                        {
                            RequestAlert("Not Required", "Too many items have been scanned, please check the quantity.", "OK", WMSoundPlayer.Sounds.Attention);
                        }
                        else
                        {
                            // A fractional request, for example 2.5 where 2.5 % 1 = 0.5, cannot be
                            // met by single scans, so the operator types the quantity instead.
                            if (match.QuantityRequested % 1 > 0)
                            {
                                var taskCompletionSource = new TaskCompletionSource<bool>();
                                MessagingService.Current.SendMessage(MessageKeys.DisplayAskInput,
                                             new Models.Classes.Messaging.MessagingServiceAskInput()
                                             {
                                                 Title = match.Code,
                                                 Question = "Enter Quantity",
                                                 InputType = Keyboard.Numeric,
                                                 CurrentValue = "Current - " + match.QuantitySelected.ToString(),
                                                 OnCompleted = (result) =>
                                                             {
                                                                 try
                                                                 {
                                                                 // The line is set one below the typed value, and a
                                                                 // blank entry gives -1, before
                                                                 // IncreaseQuantityCommand runs with the scan.
                                                                 // Entering 2.5 stores 1.5 here. If decimal.Parse
                                                                 // fails, the exception is passed to the awaiting
                                                                 // code.
                                                                 if (!string.IsNullOrEmpty(result))
                                                                     match.QuantitySelected = decimal.Parse(result) - 1;
                                                                 else
                                                                     match.QuantitySelected = -1;
                                                                 taskCompletionSource.TrySetResult(true);
                                                                 }
                                                                 catch (Exception ex)
                                                                 {
                                                                     taskCompletionSource.TrySetException(ex);
                                                                 }
                                                             }
                                             }
                                    );
                                // The scan waits here until the dialog's OnCompleted runs. A parse
                                // failure is rethrown at this await and reaches the outer catch,
                                // so no traceable record is added and the quantity is not
                                // increased.
                                await taskCompletionSource.Task;
                            }
                            // The scanned barcode is recorded on the line before
                            // IncreaseQuantityCommand executes with that same barcode.
                            await match.AddComplexTraceableToStockQuantityRecord(barcode, false);
                            match.IncreaseQuantityCommand.Execute(barcode);
                        }
                        // This runs in both the accepted and the over-scan case, so the matched
                        // line is selected either way.
                        SetSelectedItem(match);
                        break;
                    // Unknown and location barcodes are ignored without any message. Every other
                    // type not listed falls to the default and is reported as not recognised.
                    case BarcodeType.Unknown:
                    case BarcodeType.Location:
                        break;
                    default:
                        throw new DontLogWithAppCenterException("Barcode not recognised");
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Null means this view model offers no command for selecting a row.
        /// </summary>
        public override ICommand ItemSelectedCommand => null;

        public ICommand ActionCompleteWavePick
        {
            get
            {
                // Each read of this property builds a new NoOverlapCommand around a new Command.
                return new NoOverlapCommand(new Command(() =>
                {
                    try
                    {
                        var actions = new List<string>
                        {
                            "Issue and Complete Wave",
                            "Complete Wave"
                        };

                        MessagingService.Current.SendMessage(MessageKeys.DisplayBlockingQuestion, 
                            new MessagingServiceChoice()
                            {
                                Items = actions.ToArray(),
                                Title = "Actions",
                                Cancel = "Cancel",
                                OnCompleted = async (result) =>
                                            {
                                                // Cancel, or any answer that is not one of the two
                                                // listed actions, does nothing.
                                                if(actions.Contains(result))
                                                {
                                                    switch (result)
                                                    {
                                                        case "Issue and Complete Wave":
                                                            // Permission is read from the AccessWOPIssue
                                                            // preference, and a missing preference counts as
                                                            // allowed.
                                                            if (!Preferences.Get("AccessWOPIssue", true))
                                                            {
                                                                RequestAlert("Issue", "You do not have permission to issue works order components.", "OK", WMSoundPlayer.Sounds.Error);
                                                                return;
                                                            }

                                                            // If the operator answers no here, the issue is
                                                            // skipped but the wave is still completed below.
                                                            if (await RequestYesNo("Confirm", "Are you sure you want to issue these Allocations?"))
                                                            {
                                                                await LoadAction(async () =>
                                                                {
                                                                    // Lines with an AllocationID above zero are issued
                                                                    // directly. Lines with AllocationID 0 add their
                                                                    // ChildPickListItems instead. Only picked lines are
                                                                    // sent, and each is sent with its QuantityRequested,
                                                                    // not its QuantitySelected.
                                                                    var allItems = WOWavePickParentVM.PickListItems.Where(w => w.AllocationID > 0).ToList();
                                                                    var kits = WOWavePickParentVM.PickListItems.Where(w => w.AllocationID == 0).SelectMany(s => s.ChildPickListItems);
                                                                    if (kits != null && kits.Any())
                                                                    {
                                                                        allItems.AddRange(kits);
                                                                    }
                                                                    var items = allItems.Where(w => w.IsPicked)
                                                                      .Select(c => new PostWorksOrderIssueRequest()
                                                                      {
                                                                          WorksOrderLineID = c.ForeignID,
                                                                          AllocationID = c.AllocationID,
                                                                          PickedQuantity = c.QuantityRequested
                                                                      }).ToList();
                                                                    await DataService.PostIssueWorksOrderAllocations(items);
                                                                }, "Issuing Works Order Lines");

                                                                MessagingService.Current.SendMessage(MessageKeys.DisplayToast,
                                                                        new ToastRequest(ToastRequest.ToastType.Success, "Success", "Works Order Allocations Issued Successfully"));
                                                            }

                                                            // The wave is completed whether or not the issue was
                                                            // confirmed. After that this page is closed, and the
                                                            // refresh message reloads WOWaveSelectionVM, which
                                                            // subscribes to it.
                                                            await LoadAction(async () =>
                                                            {
                                                                await DataService.CompleteWave(WOWavePickParentVM.ObbezoWABWave.ObbezoWABWaveID);
                                                                await PopAsync();
                                                                MessagingCenter.Send<object>(new object(), MessageKeys.WOWavePickListRefresh);
                                                            }, "Completing Wave");
                                                            break;
                                                        case "Complete Wave":
                                                            await LoadAction(async () =>
                                                            {
                                                                await DataService.CompleteWave(WOWavePickParentVM.ObbezoWABWave.ObbezoWABWaveID);
                                                                await PopAsync();
                                                                MessagingCenter.Send<object>(new object(), MessageKeys.WOWavePickListRefresh);
                                                            }, "Completing Wave");
                                                            break;
                                                    }
                                                }
                                            }
                            });
                    }
                    catch (Exception ex)
                    {
                        // Only errors raised while the dialog is being built arrive here. The
                        // async OnCompleted callback runs later, outside this try.
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                }));
            }
        }
    }
}
