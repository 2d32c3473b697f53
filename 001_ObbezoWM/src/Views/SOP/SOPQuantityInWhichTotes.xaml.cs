/*
 * A Xamarin.Forms page that passes a list of tote-to-sales-order links, a close callback and a
 * container type to its view model, then starts loading its data. Barcode scans are forwarded to
 * the view model, and errors from scanning or loading go to an error handler resolved from the
 * Autofac container instead of reaching the caller.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOPQuantityInWhichTotes : ViewPage<ViewModels.SOP.SOPQuantityInWhichTotesVM>, IScanHandler
    {
        /// <summary>
        /// When callers omit the last argument, the container type is Tote.
        /// </summary>
        public SOPQuantityInWhichTotes(List<ToteToSalesOrder> toteToSalesOrders, Func<List<ToteToSalesOrder>, Task> onClose, ShippingContainerType ShippingContainerType = ShippingContainerType.Tote)
        {
            InitializeComponent();
            ViewModel.ToteToSalesOrders = toteToSalesOrders;
            ViewModel.OnClose = onClose;
            ViewModel.ShippingContainerType = ShippingContainerType;
            // The constructor does not wait for this call, so loading may still be running when
            // the page is shown.
            LoadData();
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// This method is async void, so no caller can await it or catch its errors; the catch
        /// below is the only handling a failed load gets.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

    }
}
