/*
 * Xamarin.Forms page for adding stock that hands its work to a view model resolved from the
 * Autofac container. Barcode scans and shipping-container actions are forwarded to that view
 * model. Any exception from construction or forwarding goes to the resolved IErrorHandler instead
 * of reaching the caller. The page and its bindings share one view model instance.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.ViewModels.Issue;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddStock : ContentPage, IScanHandler, IShippingContainer
    {
        #region Fields

        /// <summary>
        /// Backing field for ViewModel, assigned once in whichever constructor runs.
        /// </summary>
        AddStockVM _ViewModel;

        #endregion

        #region Properties

        public AddStockVM ViewModel
        {
            get => _ViewModel;
            set
            {
                // Skips assignment and change notification when the same instance is set again.
                if (Equals(_ViewModel, value)) return;

                _ViewModel = value;
                OnPropertyChanged("ViewModel");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor (should resolve container)
        /// </summary>
        public AddStock()
        {

            try
            {
                InitializeComponent();

                // One instance serves as both binding source and ViewModel. If resolution throws,
                // the handler receives the error and the page still exists, with ViewModel
                // possibly unset.
                BindingContext = ViewModel = AppContainer.Container.Resolve<AddStockVM>();

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }


        }

        public AddStock(AddStockMode AddStockModeEnum, Func<PostAddStockRequestBuilder, Task<AddStockActionResult>> OnAddStock,
                    PostAddStockRequestBuilder request)
        {
            try
            {
                InitializeComponent();

                // The resolved factory delegate builds the view model from the mode, the add
                // callback and the request builder the callback receives.
                BindingContext = ViewModel = AppContainer.Container.Resolve<AddStockVM.Factory>()(AddStockModeEnum, OnAddStock, request);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }

        }
        #endregion

        #region IScanHandler

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Scan errors from the view model are reported here, so awaiting callers never see
                // them.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        #endregion

        #region IShippingContainer

        public bool ShowShippingContainerIcon
        {
            get => _ShowShippingContainerIcon;
            set
            {
                // No notification is raised when the value is unchanged.
                if (_ShowShippingContainerIcon == value) return;

                _ShowShippingContainerIcon = value;
                OnPropertyChanged("ShowShippingContainerIcon");
            }
        }
        /// <summary>
        /// Starts true, so the icon shows until something sets it false.
        /// </summary>
        bool _ShowShippingContainerIcon = true;

        public async Task HandleShippingContainer()
        {
            try
            {
                // Errors are reported with the same handler as scans.
                await ViewModel.HandleShippingContainer();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        #endregion
    }
}
