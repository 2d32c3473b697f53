/*
 * Page that gets its view model from the container's factory, binds to it, and starts loading the
 * sales order's data as soon as it is constructed.
 */
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.ViewModels.SOP;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesOrderInfo : ContentPage
    {
        public SOPInformationVM ViewModel;

        public SalesOrderInfo(long salesOrderID, bool isWavePick, bool isZonePacker, DespatchSOPVM despatchSOPVM = null)
        {
            InitializeComponent();
            ViewModel = AppContainer.Container.Resolve<SOPInformationVM.Factory>()(salesOrderID, isWavePick, despatchSOPVM);
            BindingContext = ViewModel;

            // The constructor returns before loading finishes, because LoadData is started but not
            // awaited.
            LoadData();
        }

        private async void LoadData()
        {
            await ViewModel.LoadData(false);
        }
    }
}
