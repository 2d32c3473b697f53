/*
 * Page that takes a stock item and a bin item, passes them to its view model, starts a data load
 * and forwards barcode scans to the view model. Every failure goes to the IErrorHandler resolved
 * from the Autofac container.
 */
using System;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Stock;

using Autofac;

using Microsoft.AppCenter.Crashes;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    public partial class ViewBatchSerialNumbers : ViewPage<ViewBatchSerialNumbersVM>, IScanHandler
    {
        public ViewBatchSerialNumbers(StockItem StockItem, BinItem BinItem)
        {
            try
            {
                InitializeComponent();
                // Both items are set before LoadData so the load starts only after the view model
                // holds them.
                ViewModel.StockItem = StockItem;
                ViewModel.BinItem = BinItem;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// As async void it cannot be awaited by the constructor, so its own catch must report
        /// errors.
        /// </summary>
        async void LoadData()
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

        /// <summary>
        /// Scan errors are reported here rather than thrown to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
