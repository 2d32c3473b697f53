/*
 * Code-behind page that builds its XAML, starts its view model's data load and forwards each
 * barcode scan to the view model. Every handler catches exceptions and passes them to the error
 * handler resolved from the Autofac container rather than letting them escape.
 */
using Autofac;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.ViewModels;
using Obbezo.WM.ViewModels.POP;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContainerSelection : ViewPage<ContainerSelectionVM>, IHasColor, IScanHandler {
        public Color Color => Color.Red;

        public ContainerSelection() {
            try {
                InitializeComponent();
                // LoadData is not awaited, so the constructor returns before loading ends; errors
                // after its first await are caught inside LoadData, not here.
                LoadData();
            } catch(Exception e) {
                // The exception is not rethrown, so the page is still constructed even if its XAML
                // fails.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        protected override void OnAppearing() {
            try {
                base.OnAppearing();
            } catch(Exception e) {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        private async void LoadData() {
            try {
                await ViewModel.LoadData(true);
            } catch(Exception e) {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        /// <summary>
        /// View-model errors are reported and swallowed, so the returned task completes normally
        /// for the caller.
        /// </summary>
        public async Task HandleScan(Barcode barcode) {
            try {
                await ViewModel.HandleScan(barcode);
            } catch(Exception e) {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }
    }
}
