/*
 * Builds a page for one bin item by resolving a view model from the Autofac container, giving it
 * the item and binding the page to it, and sends any construction error to the error handler.
 */
using System;
using Obbezo.WM.ViewModels.Stock;
using FormsToolkit;
using Xamarin.Essentials;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;
using Autofac;

namespace Obbezo.WM.Views.Stock
{
    public partial class ChangeBin : ContentPage
    {
        ChangeBinVM ViewModel;

        public ChangeBin(BinItem BinItem)
        {
            try
            {
                InitializeComponent();
                ViewModel = AppContainer.Container.Resolve<ChangeBinVM.Factory>()();
                // The item is set before BindingContext, so bindings see it when they first
                // evaluate.
                ViewModel.BinItem = BinItem;
                BindingContext = ViewModel;
            }
            catch (Exception ex)
            {
                // After an error the page is still constructed, possibly without a view model or
                // binding context.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
