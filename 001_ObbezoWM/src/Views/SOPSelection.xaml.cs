/*
 * Shows the sales order list in one of three modes and forwards scans and delivery service changes
 * to its view model. The constructor turns the mode into two flags on the view model and only then
 * starts the first load, so the load already sees the mode. Each entry point catches its own
 * exceptions and reports them through the app's error handler.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    /// <summary>
    /// Sales orders to pick and despatch; the mode picks the amend despatch or weighing scales list.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOPSelection : ViewPage<SOPSelectionVM>, IHasColor, IScanHandler
    {
        /// <summary>
        /// A fixed blue, which the page reports through IHasColor.
        /// </summary>
        public Color Color => Color.Blue;

        public SOPSelection(SOPSelectionMode mode = SOPSelectionMode.Standard)
        {
            try
            {
                InitializeComponent();
                // Each flag is true only for its own mode, so in Standard mode both are false; at
                // most one can be true because the mode is a single enum value.
                ViewModel.IsAmendDespatchMode = mode == SOPSelectionMode.AmendDespatch;
                ViewModel.IsWeighingScalesMode = mode == SOPSelectionMode.WeighingScales;
                // LoadData is async void, so the constructor does not wait for it. Any failure
                // after its first await is caught inside LoadData, not by this constructor's
                // catch.
                LoadData();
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

        /// <summary>
        /// Hands the delivery service selection change to the view model, catching errors here
        /// because an async void event handler has no caller to report them to.
        /// </summary>
        private async void DeliveryService_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                await ViewModel.DeliveryServiceSelected();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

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
