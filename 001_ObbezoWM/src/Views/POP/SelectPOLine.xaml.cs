/*
 * Code-behind that builds its view model through an Autofac factory from the order or return and
 * the selection callback, binds it, sets the title and starts loading. Errors go to the error
 * handler.
 */
using System;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.POP;
using Obbezo.WM.ViewModels.POP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.POP
{
    /// <summary>
    /// Lists the lines of a purchase order or return; the tapped line goes to the caller's action.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPOLine : ContentPage
    {
        SelectPOLineVM ViewModel;

        public SelectPOLine(POPOrderReturn popOrderReturn, Action<POPOrderReturnLine> selectedCallback, string title = "Select Line")
        {
            try
            {
                InitializeComponent();
                // One instance serves as both the binding context and the field that LoadData
                // uses.
                BindingContext = ViewModel = AppContainer.Container.Resolve<SelectPOLineVM.Factory>()(popOrderReturn, selectedCallback);
                // The title defaults to "Select Line" unless the caller passes one.
                Title = title;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// This is async void so the constructor need not await it; exceptions are caught here.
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
