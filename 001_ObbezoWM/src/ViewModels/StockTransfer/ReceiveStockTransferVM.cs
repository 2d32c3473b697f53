/*
 * Holds one stock transfer for the receive screen and splits the work between two child view
 * models built from it: StockTransferInfoVM for its details and ReceiveStockTransferReceiveVM for
 * receiving. LoadData loads the info part first and then the receive part, and scans go straight
 * to the receive part. Errors in the constructor, in loading and in scanning are passed to an
 * IErrorHandler resolved from the application container, not to the injected one.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class ReceiveStockTransferVM : WHNavigationViewModel
    {
        private StockTransferModel _StockTransfer;

        public StockTransferModel StockTransfer
        {
            get { return _StockTransfer; }
            set
            {
                if (object.Equals(_StockTransfer, value)) return;
                _StockTransfer = value;
                OnPropertyChanged();
            }
        }

        private bool _HasStockTransferLabels;

        public bool HasStockTransferLabels
        {
            get { return _HasStockTransferLabels; }
            set
            {
                if (_HasStockTransferLabels == value) return;
                _HasStockTransferLabels = value;
                OnPropertyChanged();
            }
        }

        public ReceiveStockTransferVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler, StockTransferModel stockTransfer) : base(oService, repo, errorHandler)
        {
            try
            {
                // This is set before the children are built, because both are constructed from
                // this property's value.
                this.StockTransfer = stockTransfer;
                InfoVM = new StockTransferInfoVM(oService, repo, errorHandler, this.StockTransfer, false);
                ReceiveVM = new ReceiveStockTransferReceiveVM(oService, repo, errorHandler, this.StockTransfer);
            }
            catch (Exception Ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(Ex);
            }
        }

        private StockTransferInfoVM _InfoVM;

        public StockTransferInfoVM InfoVM
        {
            get { return _InfoVM; }
            private set
            {
                if (object.Equals(_InfoVM, value)) return;
                _InfoVM = value;
                OnPropertyChanged();
            }
        }

        private ReceiveStockTransferReceiveVM _ReceiveVM;

        public ReceiveStockTransferReceiveVM ReceiveVM
        {
            get { return _ReceiveVM; }
            private set
            {
                if (object.Equals(_ReceiveVM, value)) return;
                _ReceiveVM = value;
                OnPropertyChanged();
            }
        }

        public async Task LoadData(bool push = true)
        {
            try
            {
                // The loads are awaited in order, so an exception from the info load skips the
                // receive load and goes to the handler below.
                await InfoVM.LoadData();
                await ReceiveVM.LoadData();
            }
            catch (Exception Ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(Ex);
            }
        }

        public async Task HandleScan(Barcode Barcode)
        {
            try
            {
                // The child decides how each barcode type is handled. Any exception it throws is
                // reported here rather than passed to the caller.
                await ReceiveVM.HandleScan(Barcode);
            }
            catch (Exception Ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(Ex);
            }
        }


        /// <summary>
        /// This is an Autofac delegate factory: callers supply only the stock transfer, and the
        /// container supplies the data service, repository and error handler for the constructor.
        /// </summary>
        public delegate ReceiveStockTransferVM Factory(StockTransferModel stockTransfer);
 

    }
}
