/*
 * Xamarin.Forms page bound to SOPDespatchPackagesVM that takes barcode scans as an IScanHandler
 * and hands each one to its view model, reporting any exception through the IErrorHandler resolved
 * from the Autofac container rather than letting it propagate.
 */
using System;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOPDespatchPackages : ViewPage<SOPDespatchPackagesVM>, IScanHandler
    {
        public SOPDespatchPackages()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception exception)
            {
                // The constructor still completes after a failed InitializeComponent, so the page
                // exists even if its XAML content did not load.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exception, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Awaiting here means faults from the view model's asynchronous work also reach
                // the catch below, so callers of HandleScan never see an exception.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception exception)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exception, "", false);
            }
        }
    }
}
