/*
 * Drives the screen for amending the quantity of a works-order finished item. A single
 * PostWOFinishedItemRequestBuilder (Request) holds the state, and scans, quantity commands and the
 * serial selector all change it. Stock-item scans either add one to the current item or look up a
 * new item, which replaces the current one once the user agrees. Confirm fills in the bin item if
 * needed, posts the amendment, goes back a page, passes the posted quantity to the caller's
 * callback and then resets the request. The quantity commands keep Request.QuantitySelected and
 * the first traceable record's QuantitySelected equal.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.WO
{
    public class AmendWOFIVM : WHNavigationViewModel, IScanHandler
    {
        #region Vars

        /// <summary>
        /// Holds a default builder until the second constructor replaces it; every command and the
        /// serial selector read and change this one instance.
        /// </summary>
        PostWOFinishedItemRequestBuilder _request = new PostWOFinishedItemRequestBuilder();
        /// <summary>
        /// Called only after a successful post, with the quantity that was sent.
        /// </summary>
        private Action<decimal> afterCompleteAction;
        private IStockItemCoordinator _StockItemCoordinator;
        private SelectSerialsVM _selectSerialsVM;

        #endregion

        #region Properties

        IStockItemCoordinator StockItemCoordinator
        {
            get => _StockItemCoordinator;
            set
            {
                if (Equals(_StockItemCoordinator, value))
                    return;
                _StockItemCoordinator = value;
                OnPropertyChanged();
            }
        }

        #endregion
                
        #region Constructors
        public AmendWOFIVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            this.StockItemCoordinator = sic;
        }

        /// <summary>
        /// Takes the request and the callback from the caller, and the services from the chained
        /// constructor.
        /// </summary>
        public AmendWOFIVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, PostWOFinishedItemRequestBuilder request, Action<decimal> AfterCompleteAction) : this(ds,repo,errorHandler,sic)
        {
            this.Request = request;
            afterCompleteAction = AfterCompleteAction;
            // Posted to the main thread, so the traceable setup runs after the constructor has
            // returned and Request is already assigned.
            Device.BeginInvokeOnMainThread(() =>
            {
                
                //If this item is traceable then initialise the tracable box
                if (Request.IsTraceable)
                {
                    // The selector is built on the same Request, so serials picked in it and the
                    // quantities changed here stay in one builder; the three flags hide the stock,
                    // allocated and picked figures.
                    SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>()(Request, true);
                    this.SelectSerialsVM.ShowCurrentStockQuantityFigure = false;
                    this.SelectSerialsVM.ShowQuantityAllocatedFigure = false;
                    this.SelectSerialsVM.ShowQuantityPickedFigure = false;
                }
            });
        }
        #endregion

        #region Request

        public PostWOFinishedItemRequestBuilder Request
        {
            get => _request;
            set
            {
                if (Equals(_request, value))
                    return;
                _request = value;
                // Both commands are built with Request as an argument, so bindings are told to
                // read them again when the builder is replaced.
                OnPropertyChanged(nameof(ConfirmCommand));
                OnPropertyChanged(nameof(DecreaseQuantityCommand));
                OnPropertyChanged();
            }
        }

        #endregion

        #region Scan

        public SelectSerialsVM SelectSerialsVM
        {
            get => _selectSerialsVM;
            set
            {
                if (Equals(_selectSerialsVM, value))
                    return;
                _selectSerialsVM = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// StockItem and StockItemBarcode scans go to the item handler, and a Location scan is kept
        /// only when an item is selected. Any other type raises an alert. Exceptions go to
        /// ErrorHandler and do not leave the scan.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {

                switch (barcode.Type)
                {

                    case BarcodeType.StockItem:
                    case BarcodeType.StockItemBarcode:
                        await HandleIssueStockItemScan(barcode);
                        break;

                    case BarcodeType.Location:
                        // The location barcode value is stored as the request's Reference and does
                        // not change the item.
                        if (Request.StockItem != null) //if there is a stock item selected then set this to the reference
                            Request.Reference = barcode.Value;
                        else //otherwise error
                            RequestAlert("Invalid Entry", $"The barcode '{barcode.Value}' was not recognised as a Stock Item.", "OK", WMSoundPlayer.Sounds.Error);
                        break;

                    default:
                        RequestAlert("Invalid Entry", $"The barcode '{barcode.Value}' was not recognised as a Stock Item.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }


        /// <summary>
        /// A scan counts as the same item only when its ForeignID equals the selected StockItemID.
        /// For example, with item 42 selected, scanning ForeignID 42 adds one to the quantity,
        /// while ForeignID 57 starts a lookup.
        /// </summary>
        private async Task HandleIssueStockItemScan(Barcode barcode)
        {
            //See if this product is already in the ReceiveListItem, otherwise find it from the master list
            if (Request.StockItem != null && (barcode.ForeignID == Request.StockItem?.StockItemID))
            {
                //add to the quantity
                await AddTraceableItems(barcode);
                Request.IncreaseQuantityCommand.Execute(barcode);
            }
            else
            {

                

                // LoadAction is passed so the lookup shows the busy state; a null result means no
                // item matched.
                var prod = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);
                

                    if (prod != null)
                    {
                        //Ask the user if they want to Continue if there is a stock item selected!
                        if (Request.StockItem != null)
                        {
                            // If the user declines, the method returns and the current item and
                            // its quantity stay as they were.
                            if (!await RequestYesNo("Cancel current stock addition and Proceed?", "Your currently selected item '" + (Request.StockItem?.ItemCode ?? "") + "' has not yet been added to stock. Would you like to continue with item '" + prod.ItemCode + "'?"))
                                return;
                        }
                        // The switch runs on the main thread. ClearSelected removes the old item's
                        // selection, so the new item starts from the scan that selected it.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Request.StockItem = prod;
                            Request.ClearSelected();

                            //If this item is traceable then initialise the tracable box
                            if (Request.IsTraceable)
                            {
                                SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>()(Request, true);
                                SelectSerialsVM.ShowCurrentStockQuantityFigure = false;
                                SelectSerialsVM.ShowQuantityAllocatedFigure = false;
                                SelectSerialsVM.ShowQuantityPickedFigure = false;
                            }

                            // Traceable records are added before the quantity goes up, the same
                            // order as in the same-item branch.
                            await this.AddTraceableItems(barcode);
                            Request.IncreaseQuantityCommand.Execute(barcode);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            RequestAlert("Error", "Could not find a Stock Item with barcode " + barcode.Value, "Ok", WMSoundPlayer.Sounds.Error);
                        });
                    }

                }
            }

            #endregion

            #region Complex

            /// <summary>
            /// Adds out the barcode to the SerialsVM, and also updates existing barcodes.
            /// </summary>
            private async Task AddTraceableItems(Barcode barcode)
        {
            // Hands the barcode to the request builder; this view model keeps no traceable records
            // of its own.
            await Request.AddComplexTraceableToStockQuantityRecord(barcode, false);
        }
        #endregion

        #region Confirm
        /// <summary>
        /// A new RelayCommand is created each time the property is read, and it can always run.
        /// </summary>
        public ICommand ConfirmCommand => new RelayCommand(Confirm, () => true, Request);

        private async void Confirm()
        {
            // A quantity of zero is posted only after the user agrees, because the prompt warns
            // that this deletes the works order.
            if (Request.QuantitySelected == 0)
            {
                if (!await RequestYesNo("Amend Works Order", "The quantity is 0. This will delete this works order." + Environment.NewLine + "Would you like to continue?"))
                    return;
            }

            // When no bin item is set, loads the bin items for the stock item and takes the first
            // whose Name equals BinName, or null if none matches. If loading fails, the error is
            // reported and nothing is posted.
            if (Request.BinItem == null)
            {
                try
                {
                    var binItems = await DataService.GetBinItems(Request.StockItemID);
                    Request.BinItem = binItems.Where(l => l.Name == Request.BinName).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleError(ex);
                    return;
                }
            }

            // Set inside the LoadAction lambda, so the request is reset only after
            // AmendWorksOrderQuantity succeeds and the busy state has ended.
            bool posted = false;
            await LoadAction(async () =>
            {
                try
                {
                    // A post needs a positive StockItemID and a non-empty BinName; otherwise the
                    // user gets an alert and nothing is sent.
                    if (Request.StockItemID > 0 && !String.IsNullOrEmpty(Request.BinName))
                    {
                        await DataService.AmendWorksOrderQuantity(Request);
                        posted = true;

                        // The toast shows the item code and quantity, for example "Complete - X
                        // (3)"; the page is then popped before the callback runs.
                        MessagingService.Current.SendMessage(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Complete - {Request.StockItem?.ItemCode} ({Request.QuantitySelected})", 3));
                        //Pop back to the last page and not the full works order screen
                        await this.PopAsync();
                        //We may want to navigate back to the WO list
                        afterCompleteAction?.Invoke(Request.QuantitySelected);
                    }
                    else
                    {
                        RequestAlert("Error", "Please select a Stock Item and Bin", "Ok", WMSoundPlayer.Sounds.Error);
                    }
                }
                catch (System.Exception ex)
                {
                    this.ErrorHandler.HandleError(ex);
                }
            }, "Modifying Works Order");
            //re set the request 
            if (posted)
                Request.Reset();
        }
        #endregion

        #region Traceble Box
        /// <summary>
        /// Acts only on Stock-type lines: it opens the attribute drill-down when the stock item
        /// allows attribute input, and otherwise asks the builder to amend serials.
        /// </summary>
        public ICommand SerialSelectedCommand => new Command(async () =>
        {
            if (Request.Type == ReceiveListItem.LineType.Stock)
            {
                if (Request.AllowAttributeInputFromStockItem)
                {
                    AttributeDrillDownCommand.Execute(Request);
                }
                else
                {
                    await Request.AmendSerials();
                }
            }
        });

        public ICommand AttributeDrillDownCommand => new Command<ReceiveListItem>(async (ReceiveListItem) =>
        {
            // Does something only when a traceable record's IdentificationNo contains "(Auto"; it
            // opens the attribute list for the first such record in receive mode.
            if (ReceiveListItem.TraceableItems.Any(a => a.IdentificationNo.Contains("(Auto")))
            {
                var p = new Views.Stock.StockAttributeList(ReceiveListItem.TraceableItems.Where(w => w.IdentificationNo.Contains("(Auto")).FirstOrDefault(), Models.Classes.Enums.StockAttributeMode.Recieve);
                await this.PushAsync(p);
            }

        });

        #endregion

        #region Modify Quantities

        public virtual bool
            CanIncreaseQuantity => true;

        private ICommand _increaseQuantity;

        /// <summary>
        /// Created on first use and cached.
        /// </summary>
        public ICommand IncreaseQuantityCommand => _increaseQuantity ?? (_increaseQuantity = new RelayCommand(async item =>
        {
            bool allow = true;
            // A Barcode argument means the increase comes from a scan, which marks the item's tap
            // handler as already scanned; the scan path has set StockItem before this runs.
            if (item is Barcode bc)
            {
                Request.StockItem.ItemCanTapHandler.AlreadyScanned = true;
            }

            // A null argument is a tap in the UI, and the tap handler decides whether it counts;
            // any argument that is neither null nor a Barcode leaves allow true.
            if (item is null && Request.StockItem != null)
            {
                //don't need to check charge as it has been checked already
                allow = await Request.StockItem.ItemCanTapHandler.CanTapSelection(Request.StockItem);
            }

            if (allow)
            {
                // Both counts go up together, for example 2 to 3 on the request and 2 to 3 on the
                // first traceable record. With a stock item selected, TraceableItems must have at
                // least one entry.
                Request.QuantitySelected++;
                if (Request.StockItem != null)
                {
                    //need to update the serial box so that the correct quantities are shown - might cause an issue is a serial is picked and then more of the same bin added
                    Request.TraceableItems[0].QuantitySelected++;
                    OnPropertyChanged(nameof(this.Request));
                }
            }
        }, (item) => CanIncreaseQuantity, this));

        /// <summary>
        /// Blocks the command at zero, so decreasing never takes the request's count below 0.
        /// </summary>
        protected virtual bool CanDecreaseQuantity()
        {
            return Request.QuantitySelected > 0;
        }

        /// <summary>
        /// Mirrors the increase: both counts go down by one whether or not a stock item is
        /// selected.
        /// </summary>
        public ICommand DecreaseQuantityCommand => _decreaseQuantity ?? (_decreaseQuantity = new RelayCommand(() =>
        {
            Request.QuantitySelected--;
            Request.TraceableItems[0].QuantitySelected--;
            base.OnPropertyChanged(nameof(Request));
        }, CanDecreaseQuantity, this));

        private ICommand _decreaseQuantity;

        /// <summary>
        /// Runs after a quantity is typed in, when QuantitySelected already holds the new value.
        /// For a traceable item it copies that value to the first traceable record, for example
        /// typing 5 sets that record to 5.
        /// </summary>
        public ICommand ChangeQuantityCommand => _changeQuantity ?? (_changeQuantity = new RelayCommand(async () =>
        {
            //Need to add this as a trx. the quantity is already set but need the trx so that it can update the list
            if (Request.IsTraceable)
            {
                Request.TraceableItems[0].QuantitySelected = Request.QuantitySelected;
                this.OnPropertyChanged(nameof(Request));
            }
        }, () => CanIncreaseQuantity, this));

        private ICommand _changeQuantity;
        #endregion

        #region Factory

        /// <summary>
        /// Autofac supplies the services, and the caller passes only the request and the completion
        /// callback.
        /// </summary>
        public delegate AmendWOFIVM Factory(PostWOFinishedItemRequestBuilder request, Action<decimal> AfterCompleteAction);

        #endregion
    }
}
