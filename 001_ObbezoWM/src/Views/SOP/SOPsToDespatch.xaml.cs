/*
 * Page that receives despatch lines, a wave ID, a wave-completion flag, a courier and a wave-pack
 * flag, and copies them onto its view model. Loading is delegated to the view model, with failures
 * routed to the app's error handler.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Xamarin.Forms.Xaml;
using Obbezo.WM.ViewModels.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOPsToDespatch : Controls.ViewPage<SOPsToDespatchVM>
    {
        public SOPsToDespatch(IEnumerable<PickListItem> DespatchLines, long ObbezoWABWaveID, bool CompleteWave, string SelectedCourier, bool FromWavePack = false)
        {
            InitializeComponent();

            // An exception while copying the values goes to the error handler instead of escaping
            // the constructor.
            try
            {
                ViewModel.DespatchLines = DespatchLines;
                ViewModel.ObbezoWABWaveID = ObbezoWABWaveID;
                ViewModel.CompleteWave = CompleteWave;
                ViewModel.SelectedCourier = SelectedCourier;
                ViewModel.FromWavePack = FromWavePack;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private async void LoadData()
        {
            // Being async void, this method's exceptions cannot reach any caller, so they are
            // handled here.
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
