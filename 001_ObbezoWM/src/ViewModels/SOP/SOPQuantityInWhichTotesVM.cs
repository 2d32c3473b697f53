/*
 * Lets the user attach a tote to each sales order return line in a list the caller supplies, then
 * passes the list back through a close callback. The caller sets ToteToSalesOrders and OnClose
 * before use, and loading simply returns that list. A scan either matches a line's existing tote
 * or links the scanned package to the first line without one, then marks that line fully selected.
 * Confirmation is enabled once selected and requested totals agree, or from the start when the
 * ForceScanOfPackageOnWave preference is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;

namespace Obbezo.WM.ViewModels.SOP
{
    public class SOPQuantityInWhichTotesVM : WHListVM<ToteToSalesOrder>, IScanHandler
    {
        private List<ToteToSalesOrder> _toteToSalesOrders;
        public List<ToteToSalesOrder> ToteToSalesOrders
        {
            get => this._toteToSalesOrders;
            set
            {
                // Equals compares list references here, so assigning the same list instance again
                // raises no change notification, even if its contents changed.
                if (Equals(this._toteToSalesOrders, value)) return;
                this._toteToSalesOrders = value;
                this.OnPropertyChanged();
            }
        }


        /// <summary>
        /// Called after the page is popped, with null on cancel and with the whole list on confirm;
        /// if it is unassigned when a command runs, the call throws and the error handler receives
        /// the exception.
        /// </summary>
        private Func<List<ToteToSalesOrder>, Task> _onClose ;
        public Func<List<ToteToSalesOrder>, Task> OnClose
        {
            get => this._onClose;
            set
            {
                if (Equals(this._onClose, value)) return;
                this._onClose = value;
                this.OnPropertyChanged();
            }
        }

        private ShippingContainerType _shippingContainerType;
        public ShippingContainerType ShippingContainerType
        {
            get => this._shippingContainerType;
            set
            {
                if (this._shippingContainerType == value) return;
                this._shippingContainerType = value;
                // SelectedShippingContainerTypeName is derived from this value, so its change is
                // raised too; otherwise bound labels would keep showing the old name.
                this.OnPropertyChanged(nameof(SelectedShippingContainerTypeName));
                this.OnPropertyChanged();
            }
        } 
        
        public string SelectedShippingContainerTypeName => Enum.GetName(typeof(ShippingContainerType), this.ShippingContainerType);

        private bool _enableConfirmButton;
        public bool EnableConfirmButton
        {
            get => this._enableConfirmButton;
            set
            {
                if (this._enableConfirmButton == value) return;
                this._enableConfirmButton = value;
                this.OnPropertyChanged();
            }
        }
        private bool _forceScanOfPackageOnWave;
        public bool ForceScanOfPackageOnWave
        {
            get => this._forceScanOfPackageOnWave;
            set
            {
                if (this._forceScanOfPackageOnWave == value) return;
                this._forceScanOfPackageOnWave = value;
                this.OnPropertyChanged();
            }
        }

        private GridLength _selectedColumnGridLength;
        public GridLength SelectedColumnGridLength
        {
            get => this._selectedColumnGridLength;
            set
            {
                if (Equals(this._selectedColumnGridLength, value)) return;
                this._selectedColumnGridLength = value;
                this.OnPropertyChanged();
            }
        }
        private IStockItemCoordinator _stockItemCoordinator;
        private IStockItemCoordinator StockItemCoordinator
        {
            get => this._stockItemCoordinator;
            set
            {
                if (Equals(this._stockItemCoordinator, value)) return;
                this._stockItemCoordinator = value;
                this.OnPropertyChanged();
            }
        }
        public SOPQuantityInWhichTotesVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator stockItemCoordinator) : base(ds, repo, errorHandler)
        {
            StockItemCoordinator = stockItemCoordinator;
            // Read once, defaulting to false. When it is off, confirm is enabled at once and the
            // column gets zero absolute width so it takes no space. When it is on, the column
            // takes a star share and confirm stays off until HandleScan sees every requested
            // quantity selected.
            this.ForceScanOfPackageOnWave = Preferences.Get(nameof(ForceScanOfPackageOnWave), false);
            if (!this.ForceScanOfPackageOnWave)
            {
                this.EnableConfirmButton = true;
                this.SelectedColumnGridLength = new GridLength(0, GridUnitType.Absolute);
            }
            else
            {
                this.SelectedColumnGridLength = new GridLength(1, GridUnitType.Star);
            }
        }

        public override string LoadingMessage => "Loading Totes";

        protected override async Task<IEnumerable<ToteToSalesOrder>> LoadDataInternal()
        {

            // Nothing is fetched here: the list assigned by the caller is returned as it is, so it
            // must be set before loading.
            return this.ToteToSalesOrders;
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Only a barcode that no line already holds is linked, and it goes to the first
                // line with an empty box number; if every line already has a tote, nothing is
                // linked.
                if (!this.ToteToSalesOrders.Any(a => a.BoxNumbersFormatted == barcode.Value))
                {
                    var toteToSalesOrder = this.ToteToSalesOrders.FirstOrDefault(f => string.IsNullOrEmpty(f.BoxNumbersFormatted));
                    if (toteToSalesOrder != null)
                    {
                        // The server link happens before the local line is updated, so a failed
                        // call leaves the line without a box number; the result only has its type
                        // set and is not used further here.
                        var res = await this.DataService.LinkPackageToSalesOrder(barcode.DisplayName, barcode.Value, ShippingContainerType.Tote, toteToSalesOrder.SOPOrderReturnID);
                        res.ShippingContainerType = ShippingContainerType.Tote;
                        toteToSalesOrder.BoxNumbersFormatted = barcode.Value;
                    }
                }
                // Runs for a newly linked tote and for an already linked one, and sets only the
                // first matching line to its full requested quantity.
                if (this.ToteToSalesOrders.Any(a => a.BoxNumbersFormatted == barcode.Value))
                {
                    var post = this.ToteToSalesOrders.Where(w => w.BoxNumbersFormatted == barcode.Value).FirstOrDefault();
                    post.QuantitySelected = post.QuantityRequested;
                }

                // Example: lines requesting 3 and 2 both need scanning before the totals read 5 =
                // 5. This is the only place confirm is turned on; nothing turns it off.
                if (this.ToteToSalesOrders.Sum(s => s.QuantitySelected) == this.ToteToSalesOrders.Sum(s => s.QuantityRequested))
                {
                    this.EnableConfirmButton = true;
                }
            }
            catch (Exception ex)
            {
                // Catches any failure here, including a null list.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        public ICommand SelectBoxCommand
        {
            get
            {
                return new Command<ToteToSalesOrder>(async(toteToSalesOrder) => { 
                try
                {
                    var containers = new List<ShippingContainer>();
                    // The line's current tote, if it has one, is passed to the selection page as
                    // the already chosen container.
                    if (!string.IsNullOrEmpty(toteToSalesOrder.BoxNumbersFormatted))
                    {
                        containers.Add(new ShippingContainer() {  Number = toteToSalesOrder.BoxNumbersFormatted, ShippingContainerType = ShippingContainerType.Tote });
                    }
                    var selectPage = new BoxSelection(BoxForeignType.SOPReturn, toteToSalesOrder.SOPOrderReturnID, toteToSalesOrder.DocumentNo,
                        true, containers,  async (item) => {
                            var res = await this.DataService.LinkPackageToSalesOrder(item.Description, item.Number, ShippingContainerType.Tote, toteToSalesOrder.SOPOrderReturnID);
                            res.ShippingContainerType = ShippingContainerType.Tote;
                            toteToSalesOrder.BoxNumbersFormatted = item.Number;
                        }, 1);
                        await PushAsync(selectPage);
                }
                catch (Exception ex)
                {
                    this.ErrorHandler.HandleError(ex);
                }
                });

            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        // The page is popped before the callback runs, so the caller resumes with
                        // this page already closed; null tells the caller nothing was confirmed.
                        await this.PopAsync();
                        await this.OnClose(null);
                    }
                    catch (Exception ex)
                    {
                        this.ErrorHandler.HandleError(ex);
                    }
                });
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                return new Command( async () => {
                    try
                    {
                        await this.PopAsync();
                        
                        // Returns the same list instance, which may include lines with no tote or
                        // quantity when confirm was enabled without scanning.
                        await this.OnClose(this.ToteToSalesOrders);
                    }
                    catch (Exception ex)
                    {
                        this.ErrorHandler.HandleError(ex);
                    }
                });
            }
        }

        public override ICommand ItemSelectedCommand
        {
            // Tapping a row does nothing; lines change only through scans or SelectBoxCommand.
            get { return new Command(() => { }); }
        }



    }
}
