/*
 * Code-behind that hands the purchase return to its view model, starts loading, and forwards each
 * scan to the view model. Construction, load and scan errors all go to the error handler.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.POP;
using Obbezo.WM.ViewModels.POP;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.POP
{
    /// <summary>
    /// Despatches the lines of a purchase return back to the supplier.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DespatchPOReturn : ViewPage<DespatchPOReturnVM>, IScanHandler
    {
        public DespatchPOReturn(POPOrderReturn POPOrderReturn)
        {
            try
            {
                InitializeComponent();
                // The return is set before LoadData, which reads its ID.
                ViewModel.POPOrderReturn = POPOrderReturn;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// This is async void so the constructor can start it without awaiting; exceptions are
        /// caught here because no caller observes them.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// The page's only job for a scan is to pass it to the view model and catch what it throws.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
