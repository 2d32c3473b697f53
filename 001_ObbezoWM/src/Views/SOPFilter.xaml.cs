/*
 * Builds the SOP filter page: each constructor gets a SOPFilterVM, either from the Autofac
 * container's factory or from the caller, then starts an asynchronous load. The page binds to the
 * view model only after loading finishes. The view model's completion event is forwarded to the
 * caller's callback, and exceptions go to the resolved IErrorHandler instead of propagating.
 */
using System;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOPFilter : ContentPage
    {
        public SOPFilterVM ViewModel;

        /// <summary>
        /// SOP Filter page constructor
        /// </summary>
        public SOPFilter(Action<SOPFilterVM> onComplete)
        {
            try
            {
                InitializeComponent();
                ViewModel = AppContainer.Container.Resolve<SOPFilterVM.Factory>().Invoke();
                // The lambda reads the ViewModel field when the event fires and passes that view
                // model to the caller.
                ViewModel.OnCompletion += (sender, e) => { onComplete?.Invoke(ViewModel); };
                LoadData();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }


        /// <summary>
        /// SOP Filter page constructor
        /// </summary>
        public SOPFilter(SOPFilterVM sOPFilterVM, bool isWaveSelectionMode, Action<SOPFilterVM> onComplete)
        {
            try
            {
                InitializeComponent();
                if (sOPFilterVM == null)
                {
                    ViewModel = AppContainer.Container.Resolve<SOPFilterVM.Factory>().Invoke();
                    ViewModel.IsWaveSelectionMode = isWaveSelectionMode;
                    ViewModel.OnCompletion += (sender, e) => { onComplete?.Invoke(ViewModel); };
                }
                else
                {
                    // A supplied view model is used as given; the mode flag and callback are not
                    // applied to it.
                    ViewModel = sOPFilterVM;
                }
                LoadData();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        /// <summary>
        /// Runs as async void from the constructor, so the constructor returns before data arrives,
        /// and errors must be caught here because no caller can observe them.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData();
                // Set after the load completes, so bindings see the loaded data.
                BindingContext = ViewModel;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
