/*
 * Settings page for a weighing scale that gets its view model from the container, fills it
 * asynchronously, then binds it and presets the baud-rate and continuous/manual pickers. Picker
 * selections are written back into the view model, and weight readings or raw data received
 * through the two scale handler interfaces are passed straight to it.
 */
using System;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Infrastructure
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeighingScaleSettings : ContentPage, IWeighingScaleHandler, IWeighingScaleRawDataHandler
    {
        #region PRIVATE PROPERTIES

        WeighingScaleSettingsVM ViewModel = null;
        #endregion

        #region INIT METHODS

        public WeighingScaleSettings()
        {
            InitializeComponent();
            ViewModel = AppContainer.Container.Resolve<WeighingScaleSettingsVM.Factory>().Invoke();
            // LoadData is async void, so the constructor returns before loading finishes; any
            // failure is caught inside LoadData rather than reaching the caller.
            LoadData();
        }

        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData();
                // The binding context is set only after loading, so bindings see the loaded
                // values.
                this.BindingContext = ViewModel;
                BaudRatePicker.SelectedValue = ViewModel.BaudRate;
                // If the loaded baud rate is not in the list, IndexOf gives -1 and the picker
                // shows no selection.
                BaudRatePicker.SelectedIndex = ViewModel.ListOfBaudRates.IndexOf(ViewModel.BaudRate);
                // The handler is attached after the preset so that setting the initial index does
                // not write back into the view model.
                BaudRatePicker.SelectedIndexChanged += BaudRatePicker_SelectedIndexChanged;
                ContinuousManualPicker.SelectedValue = ViewModel.ContinuousManual;
                ContinuousManualPicker.SelectedIndex = ViewModel.ListOfContinuousManuals.IndexOf(ViewModel.ContinuousManual);
                ContinuousManualPicker.SelectedIndexChanged += ContinuousManualPicker_SelectedIndexChanged;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(ex, "", false);
            }
        }

        #endregion

        #region EVENTS

        private void BaudRatePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ViewModel.BaudRate = this.ViewModel.ListOfBaudRates[BaudRatePicker.SelectedIndex];
        }

        private void ContinuousManualPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ViewModel.ContinuousManual = this.ViewModel.ListOfContinuousManuals[ContinuousManualPicker.SelectedIndex];
        }

        #endregion

        public async System.Threading.Tasks.Task HandleWeight(decimal Quantity)
        {
            await ViewModel.HandleWeight(Quantity);
        }

        public async System.Threading.Tasks.Task HandleWeightRawData(string data)
        {
            await ViewModel.HandleWeightRawData(data);
        }
    }
}
