/*
 * Red-coloured page that builds its XAML layout on construction, starts loading its view model's
 * data, and passes each scanned barcode to that view model. Exceptions from these steps and from
 * base appearing logic go to the error handler resolved from the Autofac container instead of
 * propagating.
 */
using System;
using Autofac;
using Obbezo.WM.Models;
using System.Threading.Tasks;
using Obbezo.WM.Classses;
using Xamarin.Forms;
using Obbezo.WM.ViewModels.POP;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Views
{
	public partial class POReturnSelection : ViewPage<POReturnSelectionVM>, IHasColor, IScanHandler
    {
        public Color Color => Color.Red;


        public POReturnSelection()
		{
            try
            {
                InitializeComponent();
                LoadData();
            }
            catch (Exception ex)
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

        /// <summary>
        /// Being async void, this lets the constructor return before loading ends. Failures after
        /// the first await are caught here, not by the constructor's catch.
        /// </summary>
        async void LoadData()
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

        public async Task HandleScan(Models.Infrastructure.Barcode barcode)
        {
            try
            {
                // A failed scan is reported to the error handler, and the returned task still
                // completes normally.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

    }
}
