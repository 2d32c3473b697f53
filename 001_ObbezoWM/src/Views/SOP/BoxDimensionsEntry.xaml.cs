/*
 * Builds this page's view model from the Autofac container, gives it the passed title and box, and
 * binds the page to it; any failure is passed to the resolved error handler instead of being
 * thrown.
 */
using Autofac;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.SOP;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BoxDimensionsEntry: ContentPage
	{
        private BoxDimensionsEntryVM ViewModel;

        public BoxDimensionsEntry (string Title, ShippingContainer Box)
		{
            try
            {
                InitializeComponent();

                // The resolved Factory delegate is invoked at once to create the view model.
                ViewModel = AppContainer.Container.Resolve<BoxDimensionsEntryVM.Factory>()();
                ViewModel.Title = Title;
                ViewModel.Box = Box;
                this.BindingContext = ViewModel;
            }
            catch (Exception ex)
            {
                // On failure the page still exists, possibly with no binding context.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
