/*
 * Resolves the settings view model from the container, loads it asynchronously, then binds it and
 * sets the calendar style picker to the stored style. Later picker changes are copied to the view
 * model and to the current user login.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Infrastructure
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DisplaySettings : ContentPage
	{
		DisplaySettingsVM ViewModel;

		public DisplaySettings()
		{
			InitializeComponent();

			ViewModel = AppContainer.Container.Resolve<DisplaySettingsVM.Factory>().Invoke();

			// This runs without being awaited, so the constructor returns before loading finishes.
			// Failures are handled inside LoadData.
			this.LoadData();
		}

		async void LoadData()
		{
			try
			{
				await ViewModel.LoadData();
				BindingContext = ViewModel;

				CalendarStylePicker.SelectedValue = ViewModel.DatePickerStyle;
				CalendarStylePicker.SelectedIndex = ViewModel.ListDatePickerStyle.IndexOf(ViewModel.DatePickerStyle);
				// The handler is attached only after the initial selection is set, so that
				// programmatic selection does not write back to the user login.
				CalendarStylePicker.SelectedIndexChanged += CalendarStylePicker_SelectedIndexChanged;
			}
			catch (System.Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

		void CalendarStylePicker_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ViewModel.DatePickerStyle = ViewModel.ListDatePickerStyle[CalendarStylePicker.SelectedIndex];
			// This keeps the logged-in user's setting in step with the picker.
			AppContext.Instance.CurrentUserLogin.CalendarPickerStyle = ViewModel.DatePickerStyle;
		}
	}
}
