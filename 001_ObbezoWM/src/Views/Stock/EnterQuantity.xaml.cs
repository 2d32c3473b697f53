/*
 * Provides a Xamarin.Forms page for entering a quantity, backed by a view model that the Autofac
 * container's factory builds from the description, existing quantity, callback and title. Barcode
 * scans and scale weights are passed on to that view model. Errors during construction or in
 * either handler go to the resolved IErrorHandler instead of reaching the caller.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterQuantity : ContentPage,IScanHandler,IWeighingScaleHandler
    {
        /// <summary>
        /// Stays null if resolution fails in the constructor; the handlers' calls then throw, and
        /// their catch blocks report it.
        /// </summary>
        public EnterQuantityVM ViewModel;
        public EnterQuantity(string Description, decimal ExistingQuantity, Action<decimal> OnQuantityEnteredAction,
                            string PageTitle = "Enter Quantity",bool IsShowWeightIcon=false)
        {
            try
            {
                InitializeComponent();
                try
                {
                    // One instance serves as both binding context and ViewModel, so XAML bindings
                    // and the handlers share state.
                    BindingContext = ViewModel = AppContainer.Container.Resolve<EnterQuantityVM.Factory>().Invoke(Description, ExistingQuantity, OnQuantityEnteredAction, PageTitle);
                    ViewModel.IsShowWeightIcon = IsShowWeightIcon;
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                }
            }
            catch (Exception ex)
            {
                // Catches InitializeComponent failures; the inner catch covers view-model
                // creation, so the loaded XAML survives.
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

        public async Task HandleWeight(decimal Quantity)
        {
            try
            {
                // Awaiting inside try also routes asynchronous faults to the error handler.
                await ViewModel.HandleWeight(Quantity);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
