/*
 * Xamarin.Forms page for SelectJobVM that builds its XAML, starts an unfiltered load and forwards
 * barcode scans to the view model, reporting every exception to the IErrorHandler resolved from
 * the container.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.ViewModels.JobCosting;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels;
using Obbezo.WM.Controls;
using Obbezo.WM.Classses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Views.JobCosting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectJob : ViewPage<SelectJobVM>, IScanHandler
    {
        public SelectJob()
        {
            try
            {
                InitializeComponent();
                // Not awaited: the constructor returns before loading ends, and load errors are
                // caught inside LoadData, not by this catch.
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        async void LoadData()
        {
            try
            {                
                // clearFilters: true asks for a fresh, unfiltered load.
                await ViewModel.LoadData(clearFilters: true);       
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        /// <summary>
        /// Errors are reported, not rethrown, so the caller's awaited task completes normally even
        /// when the view model fails.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }
    }
}
