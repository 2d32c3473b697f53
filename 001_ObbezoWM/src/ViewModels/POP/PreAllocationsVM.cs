/*
 * Lists pre-allocations for a set of order return line IDs: the IDs are set first, then the base
 * list view model's load calls LoadDataInternal, which passes them to the data service. Load
 * failures are reported and yield null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using MvvmHelpers;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.POP
{
    public class PreAllocationsVM : Base.WHListVM<Preallocation>
    {
        /// <summary>
        /// list of POPOrderReturnLine IDs for loading pre allocations
        /// </summary>
        private List<long> _popOrderReturnLineIDs;
        public List<long> POPOrderReturnLineIDs
        {
            get { return _popOrderReturnLineIDs; }
            internal set
            {
                // Equals compares list references here, so changing the contents of the same list
                // raises no change notification.
                if (Equals(_popOrderReturnLineIDs, value)) return;
                _popOrderReturnLineIDs = value;
                OnPropertyChanged(nameof(POPOrderReturnLineIDs));
            }
        }

        public override string LoadingMessage => "Loading Pre Allocations";

        /// <summary>
        /// Each read builds a new command, and that command does nothing when an item is selected.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command(() =>
        {
        });



        public PreAllocationsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {}

        protected override async Task<IEnumerable<Preallocation>> LoadDataInternal()
        {
            try
            {
                var doc = await DataService.GetPreAllocationsForPOLine(POPOrderReturnLineIDs) ;
                return doc;
            }
            catch (Exception e)
            {

                // The handler is resolved from the global container, not the one passed to the
                // constructor.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
                return null;
            }
        }
    }
}
