/*
 * Page backed by HireTransfersListVM that switches the view model into receive mode, starts its
 * data load, and forwards barcode scans received through IScanHandler to it. Each entry point
 * (constructor, OnAppearing, LoadData, HandleScan) catches exceptions and passes them to the
 * IErrorHandler resolved from the Autofac container.
 */
using System;
using System.ComponentModel;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Resources;
using Obbezo.WM.ViewModels;
using Obbezo.WM.ViewModels.Hire;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Autofac;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;
using Obbezo.WM.ViewModels;

namespace Obbezo.WM.Views.Hire
{
    public partial class ReceiveHireTransfers : ViewPage<HireTransfersListVM>, IScanHandler
    {
        public ReceiveHireTransfers()
        {
            try
            {
                InitializeComponent();

                // Set before LoadData so the load already runs in receive mode.
                ViewModel.IsReceiveMode = true;

                // LoadData is async void, so the constructor returns before loading finishes, and
                // load errors are handled inside LoadData rather than by this catch.
                LoadData();
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
            
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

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

        #region IHandleScan
        /// <summary>
        /// The view model call is awaited so its exceptions reach this catch.
        /// </summary>
        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(ex);
            }
        }

        #endregion
    }
}
