/*
 * Code-behind that starts its view model loading when the page is built; load errors go to the
 * error handler.
 */
using System;
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.SOP
{
    /// <summary>
    /// Zones with the users currently picking in them.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VanUserCheck : ViewPage<VanUserCheckVM>
    {
        public VanUserCheck()
        {
            InitializeComponent();
            // Loading is started without awaiting, so the page appears while the zones are still
            // loading.
            LoadData();
        }

        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
