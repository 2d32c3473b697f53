/*
 * A Xamarin.Forms page bound to SelectProjectHeaderVM that loads the view model's data with
 * filters cleared, hands it the given InternalIssueHeader, and forwards barcode scans to it. Each
 * failure is passed to the IErrorHandler resolved from the Autofac container.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Objects.Issue;
using Obbezo.WM.ViewModels.JobCosting;
using Obbezo.WM.Controls;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Autofac;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Views.JobCosting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectProjectHeader : ViewPage<SelectProjectHeaderVM>, IScanHandler
    {
        public SelectProjectHeader(InternalIssueHeader oInternalIssueHeader)
        {
            try
            {
                InitializeComponent();
                // LoadData is not awaited, so the header below is assigned once loading first
                // yields, possibly before loading finishes.
                LoadData();
                ViewModel._InternalIssueHeader = oInternalIssueHeader;
            }
            catch (Exception exc) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc); };
        }

        /// <summary>
        /// Being async void, its exceptions cannot reach the constructor, so they are caught here.
        /// </summary>
        private async void LoadData()
        {
            try { await ViewModel.LoadData(clearFilters: true); }
            catch (Exception exc) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc); };
        }
        
        /// <summary>
        /// Errors are reported, not rethrown, so the returned task completes normally for callers.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try { await ViewModel.HandleScan(barcode); }
            catch (Exception exc) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc); };

        }
    }
}
