/*
 * Page code-behind that passes NFC tag data and back-button presses to its view model. Each entry
 * point wraps its work in a try/catch that resolves IErrorHandler from the Autofac container and
 * reports the exception instead of letting it escape.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Infrastructure
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NFCSetup : ViewPage<NFCSetupVM>, INfcHandler
    {
        public NFCSetup()
        {
            try
            {
                InitializeComponent();
                // The title comes from the view model, read only after the XAML has loaded.
                Title = ViewModel.ViewPageTitle;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        
        public async Task HandleNfc(string data)
        {
            try
            {
                await ViewModel.HandleNfc(data);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The view model's close handling runs before the base navigation logic.
                ViewModel.HandlePageClose();
                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);

                // Returning false marks the press as unhandled, so the platform still performs its
                // default back navigation.
                return false;
            }
        }
    }
}
