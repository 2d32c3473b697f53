/*
 * Builds the page from its compiled XAML, then starts loading its data through the ViewModel
 * without blocking construction.
 */
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Infrastructure
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothDevices
    {
        public BluetoothDevices ()
		{
			InitializeComponent ();
            // Called after InitializeComponent so the view exists; the constructor returns before
            // the load completes, since it cannot await.
            LoadData();
		}

        private async void LoadData()
        {
            await ViewModel.LoadData(true);
        }
    }
}
