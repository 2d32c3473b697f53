/*
 * Hosts an AmendWOFIVM view model as a page that accepts barcode scans. Each constructor first
 * builds the XAML, then resolves the view model from the Autofac container and sets it as both
 * ViewModel and BindingContext. Scans are handed on to that view model. Exceptions from every step
 * go to the resolved IErrorHandler rather than escaping the page.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.Objects.WorksOrders.Responses;
using Obbezo.WM.ViewModels.WO;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obbezo.WM.Views.WO
{
    public partial class AmendWOFI : ContentPage, IScanHandler
    {
        private AmendWOFIVM viewModel;
        public AmendWOFIVM ViewModel
        {
            get { return viewModel; }
            set
            {
                // An equal value returns early, so bindings are not notified when nothing changes.
                if (Object.Equals(viewModel, value))
                    return;
                viewModel = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }
        public AmendWOFI()
        {
            try
            {
                InitializeComponent();
                // BindingContext receives the same instance that the ViewModel setter stores and
                // announces.
                BindingContext = ViewModel = AppContainer.Container.Resolve<AmendWOFIVM>();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        public AmendWOFI(PostWOFinishedItemRequestBuilder request, Action<decimal> AfterCompleteAction)
        {
            try
            {
                InitializeComponent();
                // The resolved factory delegate builds the view model from the request and the
                // callback that takes a decimal.
                BindingContext = ViewModel = AppContainer.Container.Resolve<AmendWOFIVM.Factory>()(request, AfterCompleteAction);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(Models.Infrastructure.Barcode barcode)
        {
            try
            {
                // If resolution failed in a constructor, ViewModel is still null here and the
                // resulting NullReferenceException is caught below.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
