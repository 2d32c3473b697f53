/*
 * Page code that shows a list of suggested pallets for a bin item selection and shipping container
 * type. The constructor hands both values to the view model, builds the UI, then starts loading
 * without waiting for it. Barcode scans are forwarded to the view model. Errors at each step go to
 * the container's error handler and are not rethrown.
 */
using System;
using System.Threading.Tasks;
using Obbezo.WM.Behaviors;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.Models;
using Autofac;
using Obbezo.WM.Models.Interfaces;
using FormsToolkit;
using Obbezo.WM.Controls;
using Xamarin.Forms;

using Obbezo.WM.Classses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Classes;
using Enums = Obbezo.WM.Models.Classes.Enums;
using Acr.UserDialogs;
namespace Obbezo.WM.Views.Stock
{
    /// <summary>
    /// This page contins a list of suggested pallets to load onto
    /// </summary>
	public partial class SuggestedPalletList : ViewPage<SuggestedPalletListVM>, IScanHandler
	{
		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public SuggestedPalletList(BinItemSelection binItemSelection, Enums.ShippingContainerType ShippingContainerType)
		{
			try
			{
                // Both values are set before the load starts, so the view model has them when it
                // loads.
                ViewModel.ShippingContainerType = ShippingContainerType;
                ViewModel.BinItemSelection = binItemSelection;
				InitializeComponent();
                // The constructor does not wait for this call, so it returns before loading
                // finishes.
                LoadData();
            }
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Handles the scan event
        /// </summary>
        /// <returns>Task object, for async processing</returns>
        /// <param name="barcode">Barcode.</param>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Awaiting here means a failure inside the view model's scan handling is caught
                // below.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Loads the data
        /// </summary>
        async void LoadData()
        {
            // LoadData is async void, so nothing outside can catch its errors; this catch handles
            // any failure that happens after the load has begun.
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        #endregion
    }
}
