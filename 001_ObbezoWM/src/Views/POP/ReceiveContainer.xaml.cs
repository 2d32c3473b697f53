/*
 * Code-behind that gives its view model the distribution container, starts loading, forwards scans
 * and tells the view model when the page disappears. Each of these steps hands its exceptions to
 * the error handler.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Distribution;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.POP;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.POP
{
    /// <summary>
    /// Receives the purchase order lines shipped in one distribution container.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceiveContainer : ViewPage<ReceiveContainerVM>, IScanHandler
    {
        public ReceiveContainer(ObbezoDistContainer obbezoDistContainer)
        {
            try
            {
                InitializeComponent();
                // The container is set before LoadData, which loads its lines.
                ViewModel.ObbezoDistContainer = obbezoDistContainer;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// This is async void so the constructor can start it without awaiting; exceptions are
        /// caught here because nothing else observes them.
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
        /// The barcode goes to the view model unchanged, and its errors are caught here.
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

        /// <summary>
        /// The view model is told first. If its OnDisappearing throws, base.OnDisappearing is
        /// skipped and the error goes to the handler.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                ViewModel.OnDisappearing();
                base.OnDisappearing();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
