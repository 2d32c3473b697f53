using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Factories;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using SuaveControls.FloatingActionButton;
using Obbezo.WM.Views.Stock;
using System.ComponentModel;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Parent of the two list view models; both children keep a reference to it and read
    /// ObbezoWABReplenish from it when they load.
    /// </summary>
    public class ReplenishmentItemsVM : WHNavigationViewModel
    {
        /// <summary>
        /// Header wide objects.
        /// </summary>
        ObbezoWABReplenish _ObbezoWABReplenish;
        /// <summary>
        /// Must be set before either child loads, since both read ObbezoWABReplenishID from it
        /// without a null check.
        /// </summary>
        public ObbezoWABReplenish ObbezoWABReplenish
        {
            get => _ObbezoWABReplenish;
            set
            {
                if (Equals(_ObbezoWABReplenish, value)) return;

                _ObbezoWABReplenish = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// To Pick.
        /// </summary>
        private ReplenishmentItemsToPickVM _ToPickVM;

        public ReplenishmentItemsToPickVM ToPickVM
        {
            get => _ToPickVM;
            private set
            {
                if (Equals(_ToPickVM, value)) return;

                _ToPickVM = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// To Put Away.
        /// </summary>
        private ReplenishmentItemsToPutAwayVM _ToPutAwayVM;

        public ReplenishmentItemsToPutAwayVM ToPutAwayVM
        {
            get => _ToPutAwayVM;
            private set
            {
                if (Equals(_ToPutAwayVM, value)) return;

                _ToPutAwayVM = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Autofac delegate factory, so callers can create a fresh instance per navigation.
        /// </summary>
        public delegate ReplenishmentItemsVM Factory();

        public ReplenishmentItemsVM(IWABDataService service, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(service, repo, errorHandler)
        {
            try
            {
                // The children are built after the base constructor runs and receive this
                // instance, so their later loads see whatever ObbezoWABReplenish is assigned
                // afterwards.
                ToPickVM = new ReplenishmentItemsToPickVM(service, repo, errorHandler, this);
                ToPutAwayVM = new ReplenishmentItemsToPutAwayVM(service, repo, errorHandler, this);

            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
        }

        public async Task LoadData(bool push = true)
        {
            try
            {
                // Only the pick list is loaded here; the put-away list loads only through its own
                // refresh subscription or another caller.
                await ToPickVM.LoadData(true);

            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
        }

        /// <summary>
        /// Children are disposed after the base, which releases their message subscriptions.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ToPickVM?.Dispose();
            ToPutAwayVM?.Dispose();
        }
    }
}
