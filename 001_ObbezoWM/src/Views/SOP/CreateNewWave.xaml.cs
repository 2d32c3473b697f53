/*
 * Page for the CreateNewWaveVM view model that takes barcode scans through IScanHandler and passes
 * each one to the view model, catching any failure here so it never reaches the scan's caller.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateNewWave : Controls.ViewPage<ViewModels.SOP.CreateNewWaveVM>, IScanHandler
    {
        public CreateNewWave()
        {
            InitializeComponent();
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception e)
            {
                // The handler is resolved from the container at the moment of failure and given no
                // extra message.
                Models.AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(e, "", false);
            }
        }
    }
}
