/*
 * Code-behind for a page that amends a sales order despatch. The constructor resolves the view
 * model through the container, gives it the order, binds it and starts loading. Barcode scans sent
 * to the page are passed on to that same view model, and failures are reported to the resolved
 * error handler instead of being thrown.
 */
using Autofac;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.SOP;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmendDespatchSOP : ContentPage, IScanHandler
    {
        /// <summary>
        /// Same instance as BindingContext, so calls made here act on what the XAML binds to.
        /// </summary>
        private AmendDespatchSOPVM ViewModel;

        public AmendDespatchSOP(SOPOrderReturn SOPOrderReturn)
        {
            try
            {
                InitializeComponent();
                BindingContext = ViewModel = AppContainer.Container.Resolve<AmendDespatchSOPVM.Factory>()();
                // Must be set before LoadData so the load sees the order.
                ViewModel.SOPOrderReturn = SOPOrderReturn;
                LoadData();
            }
            catch (Exception ex)
            {
                // Handle crash
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        /// <summary>
        /// The constructor cannot await, so this is async void, and it needs its own catch because
        /// exceptions after the await would not reach the constructor's try.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                // Handle crash
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Errors from the view model are handled here, so callers awaiting the scan see it
        /// complete instead of fault.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                // Handle crash
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
