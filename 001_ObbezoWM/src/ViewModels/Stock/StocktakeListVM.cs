/*
 * Lists the active stocktakes for the current user's warehouse and opens a bin list page for
 * whichever stocktake is selected. The base list view model calls LoadDataInternal, which first
 * reads the current login and then queries the data service by that login's warehouse.
 */
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Interfaces;
using System.Threading.Tasks;
using System.Collections.Generic;
using Obbezo.WM.Models.Infrastructure;
using System.Windows.Input;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Views.Stock;

namespace Obbezo.WM.ViewModels.Stock
{
    public class StocktakeListVM : WHListWithSearchVM<Stocktake>
    {
        public StocktakeListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler) { }

        #region Overrides

        public override string LoadingMessage => "Loading Active Stocktakes";

        protected override async Task<IEnumerable<Stocktake>> LoadDataInternal()
        {
            // The login must be awaited first because its WarehouseID scopes the query.
            UserLogin currentUserLogin = await AppContext.Instance.GetCurrentUserLogin();
            return await DataService.GetActiveStocktakes(currentUserLogin.WarehouseID);
        }

        #endregion

        #region Commands
        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Xamarin.Forms.Command<Stocktake>(async (item) =>
        {
            await PushAsync(new StocktakeBinList(item));
        });
        #endregion
    }
}
