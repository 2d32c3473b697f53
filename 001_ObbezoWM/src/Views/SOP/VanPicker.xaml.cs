/*
 * Code-behind for a Xamarin.Forms page that passes loading, barcode scans and back-button presses
 * to its VanPickerVM view model. Every entry point catches exceptions and reports them through the
 * IErrorHandler resolved from the Autofac container.
 */
using System;

using Obbezo.WM.Models;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using System.Threading.Tasks;
using Autofac;

namespace Obbezo.WM.Views.SOP {

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VanPicker : ViewPage<VanPickerVM>, IScanHandler {
		public VanPicker(string PageTitle) {
			try {

				InitializeComponent();
				Title = PageTitle;
				// LoadData is async void, so the constructor returns before loading completes, and
				// load errors are handled inside LoadData instead of here.
				LoadData();
			}
			catch (Exception ex) {
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
			}
		}

		async void LoadData() {
			try {

				await ViewModel.LoadData();
			}
			catch (Exception ex) {
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
			}
		}

		public async Task HandleScan(Barcode barcode) {
			try {

				await ViewModel.HandleScan(barcode);
			}
			catch (Exception ex) {
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
			}
		}

		protected override bool OnBackButtonPressed() {
			try {
				this.ViewModel.OnBackButtonPressed();
				base.OnBackButtonPressed();
				// Returning true tells Xamarin.Forms the press was handled, whatever the base call
				// returned.
				return true;
			}
			catch (Exception ex) {
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
				return true;
			}
		}
	}
}
