/*
 * Holds the list of bin item selections on the items step of a new stock transfer and routes
 * barcode scans into it. A location or pallet scan pushes a BinAndStockSelection page and hands it
 * the parent's AddTransferItemAction, which appends chosen items to this view model's ListItems.
 * The add and confirm commands defer to the parent AddEditStockTransferVM, which owns the shared
 * model. When a "StockTransferDespatched" message arrives after a post, the list reloads through
 * LoadData, and the loader itself supplies no items.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class AddEditStockTransferItemsVM : WHListVM<BinItemSelection>, IScanHandler
    {
        #region Properties

        private AddEditStockTransferVM _AddEditStockTransferVM;
        private AddEditStockTransferVM AddEditStockTransferVM
        {
            get { return _AddEditStockTransferVM; }
            set
            {
                if (Equals(_AddEditStockTransferVM, value))
                    return;
                _AddEditStockTransferVM = value;
                OnPropertyChanged(nameof(StockTransfer));
                OnPropertyChanged(nameof(AddEditStockTransferVM));
            }
        }

        public StockTransferModel StockTransfer
        {
            // Within this class only the constructor sets the private parent reference, and the
            // model is read through it rather than held here.
            get { return AddEditStockTransferVM.StockTransfer; }
        }

        public override string LoadingMessage { get => "Loading Stock Transfer"; }
        #endregion

        #region Constructors

        public AddEditStockTransferItemsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, AddEditStockTransferVM addEditStockTransferVM) : base(ds, repo, errorHandler)
        {
            try
            {
                AddEditStockTransferVM = addEditStockTransferVM;
                // Subscribes to the message that OnSubmitSignatureAction sends after a post,
                // forcing a reload through LoadData(true).
                AddSubscription("StockTransferDespatched", async (object service) =>
                {
                    await LoadData(true);
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        #endregion


        #region Methods
        protected async override Task<IEnumerable<BinItemSelection>> LoadDataInternal()
        {
            IEnumerable<BinItemSelection> items;
            try
            {
                // The loader yields a new empty list; rows reach ListItems through the parent's
                // AddTransferItemAction.
                items = new List<BinItemSelection>();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                items = null;
            }

            return items;
        }

        public async Task HandleScan(Barcode Barcode)
        {
            try
            {
                // Location and pallet scans open the same selection page, seeded with the scanned
                // barcode and tagged with the transfer-scan function type; any other barcode type
                // only raises an error alert.
                switch (Barcode.Type)
                {
                    case BarcodeType.Location://Location
                        {
                            await PushAsync(new BinAndStockSelection(AddEditStockTransferVM.AddTransferItemAction, IsSuppressConfirmMessage: true, Barcode: Barcode, AutoInvokeSelectStockAction: false, FunctionType: StockQuantityRecord.FunctionTypes.ObbezoStockTransferTransferScan));
                        }
                        break;
                    case BarcodeType.Pallet:
                        {
                            await PushAsync(new BinAndStockSelection(AddEditStockTransferVM.AddTransferItemAction, IsSuppressConfirmMessage: true, Barcode: Barcode, AutoInvokeSelectStockAction: false, FunctionType: StockQuantityRecord.FunctionTypes.ObbezoStockTransferTransferScan));
                        }
                        break;
                    default:
                        RequestAlert("Invalid Selection", "Please scan a location or stock item select it.", "OK", WMSoundPlayer.Sounds.Error);
                        break;

                }

                return;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        #endregion

        #region Commands

        public override System.Windows.Input.ICommand ItemSelectedCommand
        {
            get
            {
                return new Command<Obbezo.WM.Models.Stock.PickListItem>(async (item) =>
                {

                });
            }
        }
        public System.Windows.Input.ICommand OnAddTransferItemCommand
        {
            get
            {
                // This is the same wiring as on the details step, so both steps reach one add-item
                // flow on the parent.
                return new Command(async () =>
                {
                    await AddEditStockTransferVM.AddTransferItemCommand();
                });
            }
        }
        public System.Windows.Input.ICommand OnConfirmCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Confirming from this step runs the same validation and post as confirming
                    // from the details step.
                    await AddEditStockTransferVM.ConfirmCommand();
                });
            }
        }
        #endregion

    }
}
