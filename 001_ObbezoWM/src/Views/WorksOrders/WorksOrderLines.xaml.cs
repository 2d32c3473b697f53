using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Autofac;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.WorksOrders
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WorksOrderLines : ViewPage<ViewModels.WorksOrders.WorksOrderLinesVM>, IScanHandler
	{
		public WorksOrderLines(long stockItemID, BinItem binItem)
		{
			try
			{
				InitializeComponent();

				// Set up viewmodel values
				ViewModel.StockItemID = stockItemID;
                // Both values are set before LoadData runs, so the first load already filters by
                // this stock item and bin.
                ViewModel.BinItem = binItem;

                // Load up the data
				LoadData();
			}
			catch (Exception ex)
			{
				// Save the error and display it to the user
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

        /// <summary>
        /// async void so the constructor can start loading without awaiting it; the catch here is
        /// the only place a load failure is reported, since an exception from an async void method
        /// never reaches the caller.
        /// </summary>
        async void LoadData()
        {
            try
            {
                // Load in WO List
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                // Save the error and display it to the user
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Handles the scanning event
        /// </summary>
        /// <param name="barcode">Barcode information</param>
        public async Task HandleScan(Barcode barcode)
        {
            // Errors are handled here rather than thrown, so a failed scan is reported to the user
            // and never reaches the scan source.
            try
            {
                // Run view model specific scan code
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                // Save the error and display it to the user
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
