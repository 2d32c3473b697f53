/*
 * Serves the details step of a new stock transfer. It exposes the transfer model owned by the
 * parent AddEditStockTransferVM and keeps the chosen target warehouse name. The add-item and
 * confirm commands do no work here and only await the parent's AddTransferItemCommand and
 * ConfirmCommand, so both steps act on one model and one item list. Picking a warehouse pushes a
 * selection page whose callback writes the name into TargetWarehouseName. The parent later copies
 * that name into the model's Destination when it posts.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.StockTransfer;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class AddEditStockTransferInfoVM : WHNavigationViewModel
    {
        #region Properties

        private AddEditStockTransferVM _AddEditStockTransferVM;
        public AddEditStockTransferVM AddEditStockTransferVM
        {
            get { return _AddEditStockTransferVM; }
            set
            {
                if (Equals(_AddEditStockTransferVM, value))
                    return;
                _AddEditStockTransferVM = value;
                // StockTransfer is read through the parent, so replacing the parent also changes
                // it; the extra notification lets bindings on StockTransfer refresh.
                OnPropertyChanged(nameof(StockTransfer));
                OnPropertyChanged(nameof(AddEditStockTransferVM));
            }
        }


        public StockTransferModel StockTransfer
        {
            // There is no backing field here: the model belongs to the parent, which creates it
            // before it constructs this view model.
            get { return AddEditStockTransferVM.StockTransfer; }
        }

        private string _TargetWarehouseName;
        public string TargetWarehouseName
        {
            get { return _TargetWarehouseName; }
            set
            {
                // The comparison is ordinal, so a change of letter case alone counts as a new name
                // and raises a notification.
                if (string.Equals(_TargetWarehouseName, value, StringComparison.Ordinal))
                    return;
                _TargetWarehouseName = value;
                OnPropertyChanged(nameof(TargetWarehouseName));
            }
        }
        #endregion

        #region Constructors

        public AddEditStockTransferInfoVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler, AddEditStockTransferVM addEditStockTransferVM) : base(oService, repo, errorHandler)
        {
            try
            {
                AddEditStockTransferVM = addEditStockTransferVM;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        #endregion

        #region Methods

        public System.Windows.Input.ICommand OnAddTransferItemCommand
        {
            get
            {
                // Each read of this property builds a new Command that wraps the parent's method.
                return new Command(async () =>
               {
                   await AddEditStockTransferVM.AddTransferItemCommand();
               });
            }
        }

        public System.Windows.Input.ICommand OnChangeWarehouseCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await ChangeWarehouseCommand();
                });
            }
        }

        private async Task ChangeWarehouseCommand()
        {
            try
            {
                // The selection page receives an async lambda that returns the bool from
                // WarehouseSelectedCommand, so the page gets a Task<bool> to await.
                await PushAsync(new SelectWarehouse(async (ObbezoWABUserWarehouse item) => { return WarehouseSelectedCommand(item); }, true, ""));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        public bool WarehouseSelectedCommand(ObbezoWABUserWarehouse ObbezoWABUserWarehouse)
        {
            try
            {
                // A null selection leaves the current name unchanged but still returns true.
                if (ObbezoWABUserWarehouse != null)
                {
                    TargetWarehouseName = ObbezoWABUserWarehouse.WarehouseName;
                }
                return true;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                // Returns false only when setting the name threw, after the error has been
                // reported.
                return false;
            }
        }

        #endregion

        #region Commands
        public System.Windows.Input.ICommand OnConfirmCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await AddEditStockTransferVM.ConfirmCommand();
                });
            }
        }

        #endregion
    }
}
