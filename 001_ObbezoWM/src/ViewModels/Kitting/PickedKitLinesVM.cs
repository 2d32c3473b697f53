/*
 * Shows picked kit lines for display only: taps do nothing and LoadDataInternal supplies no data.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Kitting
{
    public class PickedKitLinesVM : WHListVM<Models.Stock.PickListItem>
    {
        public PickedKitLinesVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        public override string LoadingMessage => "Loading Picked Kit Lines";

        /// <summary>
        /// The command still exists because the base list view model expects one.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command(item =>
        {
            // don't do anything
        });

        private IEnumerable<TraceableItemCollection> ExpectedSerials = new List<TraceableItemCollection>();

        protected override Task<IEnumerable<PickListItem>> LoadDataInternal()
        {
            // Yields a completed task whose result is null, so no lines are loaded here.
            return Task.FromResult<IEnumerable<PickListItem>>(null);
        }
    }
}
