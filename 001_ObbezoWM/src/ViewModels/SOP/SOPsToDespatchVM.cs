/*
 * Loads the sales orders for one wave, narrowed to those that have despatch lines, and despatches
 * them with a single command. Assigning ObbezoWABWaveID raises PropertyChanged, and the
 * constructor's own handler reacts by reloading. That reload reads DespatchLines, so DespatchLines
 * must be set before the wave ID. Loading builds GroupedSOPOrderReturns, and the despatch command
 * reuses it: one server despatch per group. The command asks for a courier and may ask for a box
 * count and dimensions, then despatches and closes boxes. It can also complete the wave, and it
 * clears the user lock and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.Models.Objects.SOP.Requests;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.SOP;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public class SOPsToDespatchVM : WHListVM<SOPOrderReturn>
    {
        /// <summary>
        /// Backing field for the wave ID. Any change raises PropertyChanged, and the constructor's
        /// handler turns that into a reload.
        /// </summary>
        private long mObbezoWABWaveID;

        /// <summary>
        /// Assigning a different value triggers LoadData through WaveInfoVM_PropertyChanged.
        /// Assigning the same value returns early and does not reload.
        /// </summary>
        public long ObbezoWABWaveID
        {
            get => mObbezoWABWaveID;
            set
            {
                if (mObbezoWABWaveID == value)
                    return;
                mObbezoWABWaveID = value;
                OnPropertyChanged(nameof(ObbezoWABWaveID));
            }
        }

        private bool mCompleteWave;
        /// <summary>
        /// When true, DataService.CompleteWave is called after a despatch in which no group
        /// reported an error.
        /// </summary>
        public bool CompleteWave
        {
            get => mCompleteWave;
            set
            {
                if (mCompleteWave == value)
                    return;
                mCompleteWave = value;
                OnPropertyChanged(nameof(CompleteWave));
            }
        }

        private bool mFromWavePack;
        /// <summary>
        /// When true, the number-of-boxes prompt is skipped, even if the setting that enables it is
        /// on.
        /// </summary>
        public bool FromWavePack
        {
            get => mFromWavePack;
            set
            {
                if (mFromWavePack == value)
                    return;
                mFromWavePack = value;
                OnPropertyChanged(nameof(FromWavePack));
            }
        }

        private string mSelectedCourier;
        /// <summary>
        /// Passed to CourierHelper.AskForCourier as its starting value. The ordinal comparison
        /// means a change in letter case alone counts as a change.
        /// </summary>
        public string SelectedCourier
        {
            get => mSelectedCourier;
            set
            {
                if (string.Equals(mSelectedCourier, value, StringComparison.Ordinal))
                    return;
                mSelectedCourier = value;
                OnPropertyChanged(nameof(SelectedCourier));
            }
        }

        private WavePick mWavePick;

        /// <summary>
        /// Filled by LoadDataInternal. Its SOPs supply the listed orders, and its DocumentNo
        /// appears in the success toast.
        /// </summary>
        private WavePick WavePick
        {
            get => mWavePick;
            set
            {
                if (Equals(mWavePick, value))
                    return;
                mWavePick = value;
                OnPropertyChanged(nameof(WavePick));
            }
        }

        private IEnumerable<PickListItem> mDespatchLines;

        /// <summary>
        /// Must be assigned before ObbezoWABWaveID, because LoadDataInternal reads it without a
        /// null check. Lines with SOPOrderReturnID above zero are used directly; lines with zero
        /// contribute only their ChildPickListItems.
        /// </summary>
        public IEnumerable<PickListItem> DespatchLines
        {
            get => mDespatchLines;
            set
            {
                if (Equals(mDespatchLines, value))
                    return;
                mDespatchLines = value;
                OnPropertyChanged(nameof(DespatchLines));
            }
        }

        private IEnumerable<IGrouping<string, PickListItem>> mGroupedSOPOrderReturns;

        /// <summary>
        /// Each group holds the lines of one sales order document number. Each group becomes one
        /// DespatchSOPLines call in DespatchWave.
        /// </summary>
        public IEnumerable<IGrouping<string, PickListItem>> GroupedSOPOrderReturns
        {
            get => mGroupedSOPOrderReturns;
            set
            {
                if (Equals(mGroupedSOPOrderReturns, value))
                    return;
                mGroupedSOPOrderReturns = value;
                OnPropertyChanged(nameof(GroupedSOPOrderReturns));
            }
        }

        private ObservableCollection<SOPOrderReturn> mSOPOrderReturns;

        /// <summary>
        /// The subset of the wave's SOPs whose DocumentNo matches a group key in
        /// GroupedSOPOrderReturns.
        /// </summary>
        public ObservableCollection<SOPOrderReturn> SOPOrderReturns
        {
            get => mSOPOrderReturns;
            set
            {
                if (Equals(mSOPOrderReturns, value))
                    return;
                mSOPOrderReturns = value;
                OnPropertyChanged(nameof(SOPOrderReturns));
            }
        }

        private bool mIsEnterNumberOfBoxesAtDespatch;
        /// <summary>
        /// Read once in the constructor. A missing or unparsable setting leaves it false.
        /// </summary>
        public bool IsEnterNumberOfBoxesAtDespatch
        {
            get => mIsEnterNumberOfBoxesAtDespatch;
            set
            {
                if (mIsEnterNumberOfBoxesAtDespatch == value)
                    return;
                mIsEnterNumberOfBoxesAtDespatch = value;
                OnPropertyChanged(nameof(IsEnterNumberOfBoxesAtDespatch));
            }
        }

        public override string LoadingMessage => "Loading Sales Orders";

        public SOPsToDespatchVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                // TryParse yields false when the setting is missing (null Value) or not a boolean.
                // The repository call is blocked on synchronously through Result.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnterNumberOfBoxesAtDespatch").Result?.Value, out var result);
                IsEnterNumberOfBoxesAtDespatch = result;
                
                // Subscribing to its own PropertyChanged is what turns a wave ID assignment into a
                // data load.
                PropertyChanged += WaveInfoVM_PropertyChanged;
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        /// <summary>
        /// As an async void handler, any exception it did not catch would not reach the caller, so
        /// everything is wrapped here. ListItems is re-announced after the load so that bound views
        /// refresh.
        /// </summary>
        private async void WaveInfoVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(ObbezoWABWaveID))
                {
                    await LoadData(true);
                    OnPropertyChanged(nameof(ListItems));
                }
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }

        }

        /// <summary>
        /// Worked example: line A (ID 5, SO1) plus line B (ID 0) with children C (SO2) and D (SO1)
        /// gives [A, C, D]. Grouping then yields SO1:[A, D] and SO2:[C], and only the wave SOPs
        /// numbered SO1 or SO2 are kept. On any exception the error is reported and null is
        /// returned.
        /// </summary>
        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {
            try
            {
                var salesOrders = DespatchLines.Where(w => w.SOPOrderReturnID > 0).ToList();
                // Lines with SOPOrderReturnID zero act as containers; their child items are
                // despatched in their place.
                var linkedLines = DespatchLines.Where(w => w.SOPOrderReturnID == 0).SelectMany(s => s.ChildPickListItems);
                if (linkedLines != null && linkedLines.Any())
                    salesOrders.AddRange(linkedLines);

                GroupedSOPOrderReturns = salesOrders.GroupBy(g => g.SalesOrderDocumentNo);

                WavePick = await DataService.GetWaveInfo(ObbezoWABWaveID);
                // Wave SOPs that have no matching despatch lines are left out, so the list shows
                // only orders that are actually being despatched.
                SOPOrderReturns = new ObservableCollection<SOPOrderReturn>(WavePick.SOPs.Where(w => GroupedSOPOrderReturns.Any(a => a.Key == w.DocumentNo)));

                // The list is returned sorted by document number, whatever order the wave returned
                // the SOPs in.
                return SOPOrderReturns.OrderBy(o => o.DocumentNo);
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                return null;
            }
        }

        /// <summary>
        /// A new Command is built on every read of this property. It opens the order's information
        /// page using the tapped item's SOPOrderReturnID.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command<SOPOrderReturn>(async (item) =>
        {
            try
            {
                var so = new SalesOrderInfo(item.SOPOrderReturnID, true, false, null);
                await PushAsync(so);
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }

        });

        public ICommand DespatchWave => new NoOverlapCommand(new Command(async () =>
        {
            try
            {
                // A missing setting leaves the dimension prompt enabled, because TryParse yields
                // false.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "DisablePackageDimensionPrompt").Result?.Value, out bool IsDisablePackageDimensionPrompt);

                var courierHelper = new CourierHelper();
                // The courier is chosen before the busy indicator from LoadAction starts, so this
                // prompt is not shown under the loading message.
                var courierResults = await courierHelper.AskForCourier(_Navigation, SelectedCourier);

                await LoadAction(async () =>
                {
                    var courierNeedsToBeShown = false;
                    // courierNeedsToBeShown is true only when couriers exist but the choice is
                    // blank or "No Courier". For example, two couriers with "No Courier" chosen
                    // gives true and skips the box prompt. Zero couriers leaves it false.
                    if (courierResults.NumberOfCouriers > 0)
                    {
                        if (courierResults.SelectedCourier.Trim() == "" ||
                            courierResults.SelectedCourier.Trim() == "No Courier")
                        {
                            courierNeedsToBeShown = true;
                        }
                    }

                    var ShippingContainers = new List<ShippingContainer>();
                    // The box prompt runs only when the setting is on, a real courier was chosen
                    // (or none exist), and the page was not opened from a wave pack.
                    if (IsEnterNumberOfBoxesAtDespatch == true && courierNeedsToBeShown == false &&
                        FromWavePack == false)
                    {
                        // The completion source turns the callback-based input dialog into
                        // something that can be awaited. TrySetResult is used so that setting a
                        // result a second time does not throw.
                        TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
                        
                        // The message that shows the dialog is sent on the main thread. The outer
                        // code keeps waiting on the completion source in the meantime.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingService.Current.SendMessage<MessagingServiceAskInput>("DisplayAskInput",
                                new MessagingServiceAskInput
                                {
                                    InputType = Keyboard.Numeric,
                                    Question = "Enter number of boxes",
                                    CurrentValue = "Current - 0",
                                    Title = "Boxes",
                                    OnCompleted = async result =>
                                    {
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(result))
                                            {
                                                if (int.TryParse(result, out int noOfBoxes) && noOfBoxes > 0)
                                                {
                                                    // Entering "3" creates three selected boxes numbered
                                                    // "1", "2" and "3", each with ID 0 and type Box.
                                                    for (var i = 1; i < noOfBoxes + 1; i++)
                                                    {
                                                        var box = new ShippingContainer();
                                                        box.ShippingContainerID = 0;
                                                        box.ShippingContainerType = ShippingContainerType.Box;
                                                        box.Number = i.ToString();
                                                        box.IsSelected = true;
                                                        ShippingContainers.Add(box);
                                                    }

                                                    //Dimensions
                                                    if (IsDisablePackageDimensionPrompt == false)
                                                    {
                                                        // The dimension page receives the boxes and the
                                                        // count. Its callback replaces ShippingContainers
                                                        // with the boxes it returns and only then lets the
                                                        // despatch continue; until that callback fires, the
                                                        // awaited task stays pending.
                                                        await PushAsync(new BoxDimensionSelection(ShippingContainers,
                                                            0, noOfBoxes, true, null,
                                                            async (BoxSelectionDespatchRequest) =>
                                                            {
                                                                ShippingContainers = BoxSelectionDespatchRequest.Boxes;
                                                                taskCompletionSource.TrySetResult(true);
                                                            }, new BoxSelectionDespatchRequest(), IsDisablePackageDimensionPrompt));
                                                    }
                                                    else
                                                    {
                                                        taskCompletionSource.TrySetResult(true);
                                                    }
                                                }
                                                else
                                                {
                                                    // Zero, negative or non-numeric input shows an alert
                                                    // and cancels the despatch.
                                                    RequestAlert("Error", "Number of boxes must be entered", "OK",WMSoundPlayer.Sounds.Error);
                                                    taskCompletionSource.TrySetResult(false);
                                                }
                                            }
                                            else
                                            {
                                                // An empty answer cancels silently, with no alert.
                                                taskCompletionSource.TrySetResult(false);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            this.ErrorHandler.HandleError(ex, "");
                                            taskCompletionSource.TrySetResult(false);
                                        }
                                    }
                                });
                        });

                        // A false result returns from the LoadAction lambda before anything is
                        // despatched. It also skips clearing the user lock and popping the page.
                        var boxesEntered = await taskCompletionSource.Task;
                        if (boxesEntered == false)
                        {
                            return;
                        }
                    }

                    var bIsPOPUpdateStockCostPricesOnInvoice = false;
                    // This setting, or the SequentialWaveDespatch preference, forces one group at
                    // a time instead of running them concurrently.
                    bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsPOPUpdateStockCostPricesOnInvoice").Result?.Value, out bIsPOPUpdateStockCostPricesOnInvoice);

                    var errorMessagesString = "";
                    var despatchResults = new List<DespatchResult>();

                    if (bIsPOPUpdateStockCostPricesOnInvoice || Preferences.Get("SequentialWaveDespatch", false))
                    {
                        foreach (var SOP in GroupedSOPOrderReturns)
                        {
                            var s = SOP.Select(line => line);
                            // Every group is sent with "No Courier". The chosen courier is passed
                            // only to CloseBoxes later.
                            var despatchResult = await DataService.DespatchSOPLines(s, true, DateTime.Now,
                                Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID, null, 0, "No Courier", null, null);

                            // Messages are de-duplicated by a substring check. A message already
                            // contained in the accumulated text is not appended again, and
                            // distinct messages are joined with new lines.
                            if (despatchResult.Result != SuccessResult.Success &&
                                !errorMessagesString.Contains(despatchResult.Message))
                            {
                                if (errorMessagesString.Trim() != "") errorMessagesString += Environment.NewLine;
                                errorMessagesString += despatchResult.Message;
                            }

                            despatchResults.Add(despatchResult);
                        }
                    }
                    else
                    {
                        // The local function shares errorMessagesString and despatchResults with
                        // the enclosing code. In concurrent mode, despatchResults therefore fills
                        // in completion order rather than group order.
                        async Task Despatch(IGrouping<string, PickListItem> SOP)
                        {
                            var s = SOP.Select(line => line);
                            var despatchResult = await DataService.DespatchSOPLines(s, true, DateTime.Now,
                                Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID, null, 0, "No Courier", null, null);

                            if (despatchResult.Result != SuccessResult.Success &&
                                !errorMessagesString.Contains(despatchResult.Message))
                            {
                                if (errorMessagesString.Trim() != "") errorMessagesString += Environment.NewLine;
                                errorMessagesString += despatchResult.Message;
                            }

                            despatchResults.Add(despatchResult);
                        }
                        
                        // All groups are started together, and the wait ends only when every
                        // despatch has finished.
                        await Task.WhenAll(
                            GroupedSOPOrderReturns.Select(Despatch)
                        );
                    }

                    // Error messages
                    if (errorMessagesString != "")
                    {
                        // Any group error shows one combined alert. Boxes are not closed, the wave
                        // is not completed and the success pop is skipped, but the lock is still
                        // cleared below.
                        RequestAlert("Error", errorMessagesString, "OK", WMSoundPlayer.Sounds.Error);
                    }
                    else
                    {
                        //Close Boxes
                        if (ShippingContainers.Count > 0)
                        {
                            // Boxes are closed only when boxes were created, using the despatch
                            // results and the courier chosen at the start.
                            await LoadAction(async () =>
                            {
                                await DataService.CloseBoxes(ShippingContainers, true, despatchResults,
                                    courierResults.SelectedCourier);
                            }, "Close packages");
                        }
                        
                        MessagingService.Current.SendMessage("DisplayToast",
                            new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Wave {WavePick.DocumentNo} Despatched",3));

                        //CompleteWave
                        if (CompleteWave)
                        {
                            // The wave is completed only after despatch succeeded for every group.
                            await DataService.CompleteWave(ObbezoWABWaveID);
                        }

                        //Navigate Back

                        await PopAsync();
                    }

                    // This runs on both the success and the error path. On success the page has
                    // already been popped once, so a second PopAsync follows; on error only this
                    // one pop happens.
                    await DataService.ClearUserLock();

                    await PopAsync();
                    // The refresh message is sent after navigating back, so pages that subscribe
                    // to it can reload their sales orders.
                    MessagingCenter.Send<object>(new object(), "SalesOrderRefresh");

                }, "Despatching Wave");
            }
            catch (Exception ex)
            {
                // Catches failures from the courier prompt and from LoadAction, including the
                // synchronous setting read.
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }));
    }
}
