/*
 * Drives the despatch screen for one stock transfer by owning an info view model and three tab
 * view models (to pick, to pack, picked), each given this parent so it can reach the shared state.
 * LoadData runs first a lock check, then the info load, then nested loading actions that fetch the
 * pick list, attach matching label definitions and then refresh each tab. Scans are routed to the
 * tab named by the Context value. Lock clearing happens on back press, on disappearing and after a
 * load that a back press interrupted. Boxes and CurrentBox hold the shipping container state
 * shared by the tabs.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.StockTransfer;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class DespatchStockTransferVM : WHNavigationViewModel
    {
        /// <summary>
        /// Lets a container build this view model from just the stock transfer, with the other
        /// constructor arguments resolved by the container.
        /// </summary>
        public delegate DespatchStockTransferVM Factory(StockTransferModel stockTransfer);

        private StockTransferModel _stockTransfer;

        public StockTransferModel StockTransfer
        {
            get { return _stockTransfer; }
            set
            {
                if (Equals(_stockTransfer, value)) return;
                _stockTransfer = value;
                OnPropertyChanged(nameof(StockTransfer));
            }
        }

        private bool _hasStockTransferLabels;
        public bool HasStockTransferLabels
        {
            get
            {
                return _hasStockTransferLabels;
            }

            set
            {
                if (_hasStockTransferLabels == value)
                    return;
                _hasStockTransferLabels = value;
                OnPropertyChanged(nameof(HasStockTransferLabels));
            }
        }

        /// <summary>
        /// Starts true, so setting it to false in the constructor is a real change and raises
        /// notifications for the dependent tab text and packing box button.
        /// </summary>
        private bool _showPackedList = true;
        public bool ShowPackedList
        {
            get
            {
                return _showPackedList;
            }
            set
            {
                if (_showPackedList == value)
                    return;
                _showPackedList = value;
                // PickedTabText and AddBoxAtPacking are computed from this flag, so bindings to
                // them are told to re-read here.
                OnPropertyChanged(nameof(PickedTabText));
                OnPropertyChanged(nameof(AddBoxAtPacking));
                OnPropertyChanged(nameof(ShowPackedList));
            }
        }

        public string PickedTabText
        {
            get
            {
                // With packing off the tab reads "Picked" padded with three spaces; with packing
                // on it is the two-line text "To" and "Despatch".
                if (!ShowPackedList)
                    return "Picked" + "   ";
                else
                    return "To" + Environment.NewLine + "Despatch";
            }
        }

        /// <summary>
        /// A plain field, not a notifying property: LoadData replaces the whole instance on each
        /// load rather than filling it, so anything holding the earlier reference keeps the earlier
        /// items.
        /// </summary>
        public ObservableCollection<PickListItem> PickListItems = new ObservableCollection<PickListItem>();

        /// <summary>
        /// Names which tab a scan came from; HandleScan uses it to pick the tab view model.
        /// </summary>
        public enum Context
        {
            ToPick, ToPack, Picked
        }

        public DespatchStockTransferVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler, IPickCoordinator pickCoordinator, StockTransferModel stockTransfer) : base(oService, repo, errorHandler)
        {
            try
            {
                // Set before the child view models are built because InfoVM takes StockTransfer as
                // an argument and the tabs receive this parent.
                StockTransfer = stockTransfer;
      
                InfoVM = new StockTransferInfoVM(oService, repo, errorHandler, StockTransfer, true);
                ToPickVM = new DespatchStockTransferToPickVM(oService, repo, errorHandler, pickCoordinator, this);
                ToPackVM = new DespatchStockTransferToPackVM(oService, repo, errorHandler, this);
                PickedVM = new DespatchStockTransferPickedVM(oService, repo, errorHandler, this);

                // A missing setting gives a null value, which TryParse turns into false, so
                // packing is off unless the setting parses as true.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnablePacking", false).Result?.Value, out bool enablePacked);
                ShowPackedList = enablePacked;

                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableShippingContainers", false).Result?.Value, out bool enableShippingContainers);
                EnableShippingContainers = enableShippingContainers;

                // Reloads the screen and refreshes every tab whenever a "SalesOrderRefresh"
                // message arrives.
                AddSubscription("SalesOrderRefresh", async (service) => { await LoadData(true); });

                //Set label stats
                var labels = repo.QueryList<LabelDefinition>(c => c.Context == LabelContext.StockTransfer, false).Result;
                // True when at least one stock transfer label prints automatically or can be
                // printed by hand.
                HasStockTransferLabels = labels.Any(c => c.Target == LabelTarget.PrintAutomatically || c.Target == LabelTarget.AvailableToManualPrint);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private StockTransferInfoVM _infoVM;
        public StockTransferInfoVM InfoVM
        {
            get { return _infoVM; }
            private set
            {
                if (Equals(_infoVM, value)) return;
                _infoVM = value;
                OnPropertyChanged(nameof(InfoVM));
            }
        }

        private DespatchStockTransferToPickVM _toPickVM;
        public DespatchStockTransferToPickVM ToPickVM
        {
            get { return _toPickVM; }
            private set
            {
                if (Equals(_toPickVM, value)) return;
                _toPickVM = value;
                OnPropertyChanged(nameof(ToPickVM));
            }
        }

        private DespatchStockTransferToPackVM _toPackVM;
        public DespatchStockTransferToPackVM ToPackVM
        {
            get { return _toPackVM; }
            private set
            {
                if (Equals(_toPackVM, value)) return;
                _toPackVM = value;
                OnPropertyChanged(nameof(ToPackVM));
            }
        }

        private DespatchStockTransferPickedVM _pickedVM;
        public DespatchStockTransferPickedVM PickedVM
        {
            get { return _pickedVM; }
            private set
            {
                if (Equals(_pickedVM, value)) return;
                _pickedVM = value;
                OnPropertyChanged(nameof(PickedVM));
            }
        }

        /// <summary>
        /// Both flags are only touched on the UI flow: LoadData sets the first for its duration,
        /// and OnBackButtonPressed sets the second only while a load is running.
        /// </summary>
        private bool IsLoadDataRunning;
        private bool IsBackButtonPressedDuringLoadData;

        public async Task LoadData(bool push = true)
        {
            try
            {
                IsLoadDataRunning = true;
                // Reset at the start so a back press from an earlier load cannot trigger the lock
                // clearing at the end of this one.
                IsBackButtonPressedDuringLoadData = false;
               
                // Get the BeingPickedBy of a stock transfer is open in Sage
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "LockStockTransferWhileBeingAccessed", false).Result?.Value, out var bLockStockTransfer);
                // When locking is enabled and Sage reports a user with this transfer open, the
                // user is alerted and the page is popped; the finally block still resets
                // IsLoadDataRunning.
                if (bLockStockTransfer)
                {
                    var sageusername = await DataService.GetSageUserWithStockTransferOpen(StockTransfer.StockTransferID);
                    if (!string.IsNullOrWhiteSpace(sageusername))
                    {
                        RequestAlert("Transfer Locked", "This transfer is currently being edited by " + sageusername + " in Sage and so you cannot pick it yet", "Ok", WMSoundPlayer.Sounds.Attention);
                        await PopAsync();
                        return;
                    }
                }

                await InfoVM.LoadData(true);

                // The three LoadAction calls are nested, with loading messages for allocated,
                // picked and despatch items; the pick list fetch runs in the innermost action.
                await ToPickVM.LoadAction(async () =>
                {
                    await ToPackVM.LoadAction(async () =>
                    {
                        await PickedVM.LoadAction(async () =>
                        {
                            IEnumerable<PickListItem> data = new List<PickListItem>();
                            // When the picked tab has just shown its printed warning, the fetch is
                            // skipped and the list stays empty for this pass; the flag is then
                            // cleared so the next load fetches again.
                            if (!PickedVM.HasPrintedWarningBeenShown)
                                data = await DataService.GetStockTransferPickList(StockTransfer.Reference);

                            PickedVM.HasPrintedWarningBeenShown = false;

                            // This block is queued to the main thread and not awaited, so LoadData
                            // goes on to the tab loads before PickListItems and labels are
                            // necessarily set.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                PickListItems = new ObservableCollection<PickListItem>(data);
                                // Only the first item's BeingPickedBy is checked; if it names a
                                // different user than the current login, compared
                                // case-insensitively, the page is popped. For example "JSMITH" and
                                // "jsmith" count as the same user.
                                if (bLockStockTransfer
                                    && PickListItems.Count() > 0
                                    && !string.IsNullOrEmpty(PickListItems.FirstOrDefault().BeingPickedBy)
                                    && PickListItems.FirstOrDefault().BeingPickedBy.ToLower() != Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.Username.ToLower())
                                {
                                    RequestAlert("Pick In Progress", 
                                        PickListItems.FirstOrDefault().BeingPickedBy + " is already picking stock transfer " + StockTransfer.Reference, 
                                        "OK", 
                                        WMSoundPlayer.Sounds.Attention); 
                                    await PopAsync();
                                }

                                var labels = await LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.StockTransfer, false);
                                // Each item gets the label definitions whose search expression
                                // matches it, so label printing can later use item.Labels without
                                // querying again.
                                foreach (var item in PickListItems)
                                {
                                    //We don't show recordable in the pick list but need them for later
                                    item.StockItem.RecordNosOnGoodsReceived = true;
                                    var labelExpression = LabelTools.GetLabelSearchExpression(item);
                                    item.Labels = labels.Where(labelExpression).ToList();
                                }
                            });
                        }, "Loading Despatch Items");
                    }, "Loading Picked Items");
                }, "Loading Allocated Items");

                // When push is true each tab reloads in the order to pick, picked, then to pack,
                // and the to pack tab is skipped when packing is off.
                if (push)
                {
                    await ToPickVM.LoadData(true);
                    await PickedVM.LoadData(true);

                    if (ShowPackedList)
                    {
                        await ToPackVM.LoadData(true);
                    }
                }

                // The back press cleared the lock while the loads were still running, so the lock
                // is cleared again once they have finished.
                if (IsBackButtonPressedDuringLoadData)
                {
                    DataService.ClearUserLock();
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
            finally
            {
                IsLoadDataRunning = false;
            }
        }

        /// <summary>
        /// A context value that matches no branch does nothing; exceptions from the tab handlers go
        /// to the error handler instead of reaching the caller.
        /// </summary>
        public async Task HandleScan(Barcode Barcode, Context context)
        {
            try
            {
                if (context == Context.ToPick)
                {
                    //Could be an item barcode or box number
                    await ToPickVM.HandleScan(Barcode);
                    return;
                }
                else if (context == Context.ToPack)
                {
                    //Could be a box number
                    await ToPackVM.HandleScan(Barcode);
                    return;
                }
                else if (context == Context.Picked)
                {
                    //Could be a box number
                    await PickedVM.HandleScan(Barcode);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Clears the lock at once, marks a running load so it clears the lock again when it ends,
        /// and pops the page on the main thread.
        /// </summary>
        public void OnBackButtonPressed()
        {
            try
            {
                DataService.ClearUserLock();

                if (IsLoadDataRunning)
                {
                    IsBackButtonPressedDuringLoadData = true;
                }

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopAsync();
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Clears the lock whenever the page leaves view, whatever caused it to leave.
        /// </summary>
        public void OnDisappearing()
        {
            try
            {
                DataService.ClearUserLock();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Shared by the tabs and the box selection page; SelectBoxCommand adds boxes to this same
        /// list instead of assigning a new one, so no Boxes change notification is raised for them.
        /// </summary>
        private List<ShippingContainer> _boxes = new List<ShippingContainer>();
        /// <summary>
        /// Read once in the constructor from the "EnableShippingContainers" setting and false when
        /// that setting is missing or unparsable.
        /// </summary>
        private bool EnableShippingContainers;
        public List<ShippingContainer> Boxes
        {
            get => _boxes;
            set
            {
                if (Equals(_boxes, value)) return;
                _boxes = value;
                OnPropertyChanged(nameof(Boxes));
            }
        }

        private ShippingContainer _currentBox;
        public ShippingContainer CurrentBox
        {
            get => _currentBox;
            set
            {
                if (Equals(_currentBox, value)) return;
                _currentBox = value;
                // All box-related display properties are computed from CurrentBox, so each is
                // re-announced along with it.
                OnPropertyChanged(nameof(CurrentBoxDescription));
                OnPropertyChanged(nameof(CurrentBoxVisibleAtPicking));
                OnPropertyChanged(nameof(CurrentBoxVisibleAtPacking));
                OnPropertyChanged(nameof(AddBoxAtPicking));
                OnPropertyChanged(nameof(AddBoxAtPacking));
                OnPropertyChanged(nameof(CurrentBox));
            }
        }

        public string CurrentBoxDescription
        {
            get
            {
                if (CurrentBox == null)
                    return "";
                else
                    return $"{CurrentBox.ShippingContainerType}: {CurrentBox.Number}";
            }
        }

        public bool CurrentBoxVisibleAtPicking
        {
            get => CurrentBox != null && EnableShippingContainers;
        }

        public bool CurrentBoxVisibleAtPacking
        {
            get => CurrentBox != null && EnableShippingContainers;
        }

        public bool AddBoxAtPicking => EnableShippingContainers;

        /// <summary>
        /// The packing box button needs both packing and shipping containers enabled, whereas the
        /// picking one needs only shipping containers.
        /// </summary>
        public bool AddBoxAtPacking => ShowPackedList && EnableShippingContainers;

        /// <summary>
        /// Each read of the property builds a new Command.
        /// </summary>
        public ICommand SelectBoxCommand => new Command(async () =>
        {
            try
            {
                // Passes the current Boxes list to the selection page; the callback runs when the
                // user chooses a box.
                var page = new BoxSelection(BoxForeignType.StockTransfer, StockTransfer.StockTransferID, StockTransfer.Reference, true, Boxes, async item =>
                {
                    CurrentBox = item;
                    // Boxes are matched by Number, so choosing a box whose number is already in
                    // the list makes it current without adding it a second time.
                    if (!Boxes.Any(a => a.Number == item.Number))
                    {
                        Boxes.Add(item);
                    }
                    // Raised here even though the CurrentBox setter raises it, because the setter
                    // returns early when the same box is chosen again.
                    OnPropertyChanged(nameof(CurrentBoxVisibleAtPicking));
                });
                await PushAsync(page);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        });
    }
}
