/*
 * Backs a screen for adding one stock line to a sales order. Loading fetches the order's header
 * through the data service and turns it into three label and value pairs for the list, so
 * SOPOrderReturn must be set before the load runs. Stock item scans pick the item and count units:
 * the first scan selects it at quantity 1, repeat scans of the same item add one, and a different
 * item asks before switching. The increase and decrease commands change the same QuantitySelected
 * that scans change, and confirming closes the page under a loading indicator.
 */
using System;
using System.Threading.Tasks;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using System.Collections.Generic;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Stock;
using Autofac;
using System.Windows.Input;
using Xamarin.Forms;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models;

namespace Obbezo.WM.ViewModels.SOP
{
    public class AddSOPLineVM : WHListVM<Tuple<string, string>>, IScanHandler
    {
        /// <summary>
        /// Order whose header is shown; it is a public field with no change notification, and its
        /// SOPOrderReturnID is read when the list loads.
        /// </summary>
        public SOPOrderReturn SOPOrderReturn;

        #region Properties

        private StockItem _stockItem;
        public StockItem StockItem
        {
            get
            {
                return _stockItem;
            }
            set
            {
                if (Equals(_stockItem, value))
                {
                    return;
                }
                _stockItem = value;
                // StockItemID and StockItemSelected are computed from StockItem, so they are
                // notified here too, or bound views would keep stale values.
                OnPropertyChanged("StockItemID");
                OnPropertyChanged("StockItemSelected");
                OnPropertyChanged("StockItem");
            }
        }

        /// <summary>
        /// Falls back to 0 when no item is chosen, which makes StockItemSelected false.
        /// </summary>
        public long StockItemID => StockItem?.StockItemID ?? 0;

        public bool StockItemSelected => StockItemID > 0;

        private decimal _quantitySelected;
        public decimal QuantitySelected
        {
            get
            {
                return _quantitySelected;
            }
            set
            {
                if (Equals(_quantitySelected, value))
                {
                    return;
                }
                _quantitySelected = value;
                // The decrease command is notified along with the value because whether it may run
                // depends on the quantity being above zero.
                OnPropertyChanged("DecreaseQuantityCommand");
                OnPropertyChanged("QuantitySelected");
            }
        }

        private IStockItemCoordinator _stockItemCoordinator;
        private IStockItemCoordinator StockItemCoordinator
        {
            get
            {
                return _stockItemCoordinator;
            }
            set
            {
                if (Equals(_stockItemCoordinator, value))
                {
                    return;
                }
                _stockItemCoordinator = value;
                OnPropertyChanged("StockItemCoordinator");
            }
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Sales Order";
            }
        }

        #endregion

        #region Constructors

        public AddSOPLineVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, 
            IStockItemCoordinator sic)
            : base(ds, repo, errorHandler)
        {
            // Errors while storing the coordinator go to an error handler resolved from the
            // container, not the injected one.
            try
            {
                StockItemCoordinator = sic;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Failures are reported to the error handler and the method returns null instead of
        /// rethrowing.
        /// </summary>
        protected async override Task<IEnumerable<Tuple<string, string>>> LoadDataInternal()
        {
            try
            {
                var info = await DataService.GetSalesOrderInfo(SOPOrderReturn.SOPOrderReturnID);

                var items = new List<Tuple<string, string>>();
                // Each tuple pairs a caption with a value from the fetched order info, and the
                // list shows them in this order.
                items.Add(new Tuple<string, string>("Sales order number", info.DocumentNo));
                items.Add(new Tuple<string, string>("Customer account number", info.CustomerAccNumber));
                items.Add(new Tuple<string, string>("Customer name", info.CustomerName));
                return items;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                //for compiler                 
                return null;
            }
        }

        #endregion

        #region Scan

        /// <summary>
        /// Only StockItem barcodes are accepted. Example: scan item A and it is selected at 1; scan
        /// A again for 2; scan B and the user is asked, with Yes loading B at 1 and No leaving A at
        /// 2. Other barcode types only raise an alert.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                        if (StockItem == null)
                        {
                            // Quantity is reset before the item is fetched, so a newly chosen item
                            // starts at one.
                            QuantitySelected = 1;

                            StockItem = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);
                        }
                        else
                        {
                            // Comparing the barcode's ForeignID with the current item's ID tells a
                            // repeat scan apart from a different item.
                            if (barcode.ForeignID != StockItem.StockItemID)
                            {
                                MessagingService.Current.SendMessage("DisplayQuestion",
                                    new MessagingServiceQuestion
                                    {
                                        Title = "Add To Sales Order",
                                        Question = "Would you like to change the item?",
                                        Positive = "Yes",
                                        Negative = "No",
                                        OnCompleted = async (proceed) =>
                                        {
                                            // The answer arrives in this callback after the
                                            // question is shown, so the switch happens only when
                                            // the user agrees; declining keeps the current item
                                            // and count.
                                            if (proceed)
                                            {
                                                var stockItem = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);

                                                StockItem = stockItem;
                                                QuantitySelected = 1;
                                            }
                                        }
                                    });
                            }
                            else
                            {
                                QuantitySelected = QuantitySelected + 1;
                            }
                        }
                        break;
                    default:
                        RequestAlert("Invalid Entry", $"The barcode '{barcode.Value}' was not recognised as a Stock Item.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Increasing is always allowed here; subclasses may override this.
        /// </summary>
        public virtual bool CanIncreaseQuantity
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The decrease command is disabled once the count reaches zero.
        /// </summary>
        protected virtual bool CanDecreaseQuantity()
        {
            return QuantitySelected > 0;
        }

        /// <summary>
        /// Created on first read and cached, so bindings share one command instance.
        /// </summary>
        private RelayCommand _increaseQuantity;
        public ICommand IncreaseQuantityCommand
        {
            get
            {
                return _increaseQuantity ??
                    (_increaseQuantity = new RelayCommand(async (item) =>
                    {
                        // Barcode parameters skip the tap check so that scan-driven increases are
                        // not blocked, and with no item chosen there is nothing to check;
                        // otherwise the item's tap handler decides.
                        if (item is Barcode || StockItem == null || await StockItem.ItemCanTapHandler.CanTapSelection(StockItem))
                        {
                            QuantitySelected++;
                        }
                    }, (item) => CanIncreaseQuantity, this));
            }
        }

        private RelayCommand _decreaseQuantity;
        public ICommand DecreaseQuantityCommand
        {
            get
            {
                return _decreaseQuantity ??
                    (_decreaseQuantity = new RelayCommand(() =>
                    {
                        QuantitySelected--;
                    }, CanDecreaseQuantity, this));
            }
        }

        /// <summary>
        /// No command is provided for selecting rows of the header list.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get { return null; }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // The page is closed inside LoadAction, so closing happens under the
                        // "Adding To Sales Order" loading message.
                        Func<Task> action = async () =>
                        {
                            await PopAsync();
                        };

                        await LoadAction(action, "Adding To Sales Order");
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                    }
                });
            }
        }

        #endregion
    }
}
