/*
 * A tabbed page shows a wave's to-pick and picked lists, both driven by one parent view model that
 * Autofac's factory builds from the wave. The constructor binds each tab to its child view model.
 * Scans go to the parent with a context naming the visible tab, and back presses are handed to the
 * view model. Each entry point catches exceptions and passes them to the resolved error handler
 * without rethrowing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obbezo.WM.Views.WorksOrders {
    public partial class WOWavePick : global::Xamarin.Forms.TabbedPage, global::Obbezo.WM.Classses.IScanHandler, global::Obbezo.WM.Models.Interfaces.IHasColor {
        Obbezo.WM.ViewModels.WorksOrders.WOWavePickParentVM ViewModel;
        
        public Color Color => Color.Blue;
        
        public WOWavePick (global::Obbezo.WM.Models.Objects.ObbezoWABWave oObbezoWABWave) {
            
            try {
                this.InitializeComponent ();
                // ViewModel must be set here first, because LoadData and both tab bindings read
                // it.
                this.BindingContext = ViewModel = Autofac.ResolutionExtensions.Resolve<Obbezo.WM.ViewModels.WorksOrders.WOWavePickParentVM.Factory>(Obbezo.WM.Models.AppContainer.Container)(oObbezoWABWave);
                // LoadData is async void, so the constructor resumes at its first await and binds
                // the tabs while loading may still run. Its errors are caught inside LoadData, not
                // by the catch below.
                LoadData();
                ToPickPage.BindingContext = ViewModel.ToPickVM;
                PickedPage.BindingContext = ViewModel.PickedVM;
            }
            catch (Exception ex) {
                Autofac.ResolutionExtensions.Resolve<Obbezo.WM.Models.Interfaces.IErrorHandler>(Obbezo.WM.Models.AppContainer.Container).HandleError(ex, "", false);
            }
        }

        async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                Autofac.ResolutionExtensions.Resolve<Obbezo.WM.Models.Interfaces.IErrorHandler>(Obbezo.WM.Models.AppContainer.Container).HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(global::Obbezo.WM.Models.Infrastructure.Barcode barcode) 
        {
            try
            {
                // A scan arriving while neither tab is current is ignored.
                if (CurrentPage == PickedPage)
                    await ViewModel.HandleScan(barcode, Obbezo.WM.ViewModels.WorksOrders.WOWavePickParentVM.Context.PickedTab);
                else if (CurrentPage == ToPickPage)
                    await ViewModel.HandleScan(barcode, Obbezo.WM.ViewModels.WorksOrders.WOWavePickParentVM.Context.ToPickTab);
            }
            catch (Exception ex)
            {
                Autofac.ResolutionExtensions.Resolve<Obbezo.WM.Models.Interfaces.IErrorHandler>(Obbezo.WM.Models.AppContainer.Container).HandleError(ex, "", false);
            }

        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The base handler goes in as a callback, so the view model decides whether
                // navigation happens. Returning true blocks the default back action.
                ViewModel.OnBackButtonPressed(() => base.OnBackButtonPressed());
                return true;
            }
            catch (Exception ex)
            {
                Autofac.ResolutionExtensions.Resolve<Obbezo.WM.Models.Interfaces.IErrorHandler>(Obbezo.WM.Models.AppContainer.Container).HandleError(ex, "", false);
                // True is still returned so a failure never navigates back.
                return true;
            }
        }
    }
}
