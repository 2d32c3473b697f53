/*
 * Xamarin.Forms settings page that builds its compiled XAML layout, then starts loading data
 * through its SettingsVM view model.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ViewPage<SettingsVM>
    {
        public Settings()
        {
            InitializeComponent();

            // The load is not awaited, so the constructor returns and the page can appear before
            // the data has arrived.
            LoadData();
        }

        async void LoadData()
        {
            await ViewModel.LoadData(true);
        }
    }
}
