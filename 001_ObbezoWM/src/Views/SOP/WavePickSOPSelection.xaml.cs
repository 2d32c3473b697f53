/*
 * A page for building a wave from scanned orders. The constructor stores the wave on the view
 * model, and each barcode scanned while the page is shown goes to the view model's scan handling.
 * An exception from that work is passed to the app's error handler, so it does not go back to the
 * caller that delivered the scan.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    /// <summary>
    /// Adds scanned sales orders to a new wave.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WavePickSOPSelection : ViewPage<WavePickSOPSelectionVM>, IScanHandler
    {
        public WavePickSOPSelection(SOPOrderReturn wave)
        {
            InitializeComponent();
            ViewModel.Wave = wave;
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                // The error handler is looked up in the container each time a failure occurs; the
                // page does not keep a reference to it.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
