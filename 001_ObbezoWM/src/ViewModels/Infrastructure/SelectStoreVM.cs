/*
 * Shows a searchable list of stores tied to one sales order or return, and hands the store the
 * user picks to a callback. The caller sets SOPOrderReturnID before loading, and LoadDataInternal
 * fetches stores for that ID. The caller also supplies OnStoreSelected, which decides what a
 * selection does. The Task<bool> it returns is awaited but its value is ignored. If no callback is
 * set, ItemSelectedCommand is null, so tapping a row does nothing.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
    public class SelectStoreVM : WHListWithSearchVM<Store>
    {
        private IAppDataCoordinator AppDataCoordinator;

        private long _sopOrderReturnID;
        /// <summary>
        /// This ID is the only input to the store query. Changing it does not reload the list by
        /// itself.
        /// </summary>
        public long SOPOrderReturnID
        {
            get
            {
                return _sopOrderReturnID;
            }
            set
            {
                // Setting the same value again returns early, so no duplicate change notification
                // is raised.
                if (_sopOrderReturnID == value)
                    return;
                _sopOrderReturnID = value;
                OnPropertyChanged("SOPOrderReturnID");
            }
        }

        private Func<Store, Task<bool>> _onSelected;
        public Func<Store, Task<bool>> OnStoreSelected
        {
            get { return _onSelected; }
            set
            {
                // Delegates are compared with object.Equals. Assigning an equal delegate again
                // raises no notification.
                if (object.Equals(_onSelected, value))
                    return;
                _onSelected = value;
                // ItemSelectedCommand is built from this callback, so bindings are told to read
                // the command again when the callback changes, for example from null to a command.
                OnPropertyChanged("ItemSelectedCommand");
                OnPropertyChanged("OnStoreSelected");
            }
        }

        public SelectStoreVM(IWABDataService ds,IAsyncLocalRepository repo, IErrorHandler errorHandler,
            IAppDataCoordinator appData)
            : base(ds, repo, errorHandler)
        {
            try
            {
                AppDataCoordinator = appData;
            }
            catch (Exception ex)
            {
                AppContainer
                    .Container
                    .Resolve<IErrorHandler>()
                    .HandleError(ex, "", false);
            }
        }


        public override string LoadingMessage
        {
            get { return "Loading Stores"; }
        }

        protected override async Task<IEnumerable<Store>> LoadDataInternal()
        {
            try
            {
                // The data service is given the sales order or return ID directly. An ID that was
                // never set is sent as 0.
                return await DataService.GetStoresForSalesOrder(SOPOrderReturnID);
            }
            catch (Exception ex)
            {
                AppContainer
                    .Container
                    .Resolve<IErrorHandler>()
                    .HandleError(ex, "", false);
                return null;
            }
        }

        protected override void FilterList()
        {
            // An empty search text removes the filter. Any other text keeps the stores whose own
            // SearchFunction matches it.
            if (string.IsNullOrEmpty(FilterText))
            {
                ListItems.ClearFilter();
            }
            else
            {
                var predicate = Models.Classes.PredicateBuilder.True<Store>();

                if (!string.IsNullOrEmpty(FilterText))
                {
                    predicate = predicate.And(c
                        => c.SearchFunction(c, FilterText));
                }

                ListItems.Filter(predicate.Compile());
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    // The callback is read again when the command runs, not when it is created.
                    // Exceptions thrown inside the callback are reported there, so one failure
                    // does not break the command.
                    if (OnStoreSelected != null)
                        return new Command<Store>(async item =>
                        {
                            try
                            {
                                await OnStoreSelected.Invoke(item);
                            }
                            catch (Exception ex)
                            {
                                AppContainer
                                    .Container
                                    .Resolve<IErrorHandler>()
                                    .HandleError(ex, "", false);
                            }
                        });
                    return null;
                }
                catch (Exception ex)
                {
                    AppContainer
                        .Container
                        .Resolve<IErrorHandler>()
                        .HandleError(ex, "", false);
                    return null;
                }
            }
        }

    }
}
