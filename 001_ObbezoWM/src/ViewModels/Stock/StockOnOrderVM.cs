/*
 * Lists the POPOnOrder records for one stock item, fetched through the stock item coordinator for
 * the warehouse of the current user login. Row selection does nothing and scans are ignored. After
 * the ApplicationLogout message, loading returns null instead of calling the coordinator.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.Stock;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Enums = Obbezo.WM.Models.Classes.Enums;
using System.Windows.Input;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.ViewModels.Base;

namespace Obbezo.WM.ViewModels.Stock
{
    public class StockOnOrderVM : WHListVM<POPOnOrder>, IScanHandler
    {
        public delegate StockOnOrderVM Factory(long itemID);

        long _ItemID;
        public long ItemID {
            get { return _ItemID; }
            set {
                if (_ItemID == value) return;
                _ItemID = value;
                OnPropertyChanged(nameof(ItemID));
            }
        }

        bool IsApplicationLogoutRun;

        IStockItemCoordinator _StockItemCoordinator;
        IStockItemCoordinator StockItemCoordinator {
            get { return _StockItemCoordinator; }
            set {
                if (Equals(_StockItemCoordinator, value)) return;
                _StockItemCoordinator = value;
                OnPropertyChanged(nameof(StockItemCoordinator));
            }
        }

        public override String LoadingMessage => "Loading Stock On Order";

        /// <summary>
        /// Each read of the property returns a new empty command, so tapping a row has no effect.
        /// </summary>
        public override ICommand ItemSelectedCommand 
            => new Command(() => { });

        public StockOnOrderVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, IPickCoordinator pickCoordinator, long itemID) : base(oService, repo, errorHandler) {
            StockItemCoordinator = sic;
            ItemID = itemID;
            AddSubscription("ApplicationLogout", sender => { IsApplicationLogoutRun = true; });
        }

        protected override async Task<IEnumerable<POPOnOrder>> LoadDataInternal() {
            try {
                if (IsApplicationLogoutRun)
                    return null;

                // The warehouse comes from the current login in AppContext, not from a property of
                // this view model.
                return await StockItemCoordinator.GetPOPOnOrder(ItemID, Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID);
            } catch (Exception ex) {
                // The error handler is resolved from the container rather than taken from the
                // constructor argument. Returning null gives the load no items.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Left empty: the page accepts scans as an IScanHandler and does nothing with them.
        /// </summary>
        public async Task HandleScan(Barcode barcode) {
        }
    }
}
