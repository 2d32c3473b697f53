/*
 * Login page code-behind that loads its XAML, clears the view model's password whenever the page
 * appears, and passes barcode scans and NFC reads straight to the view model. Every handler
 * catches any exception and reports it through the IErrorHandler resolved from the Autofac
 * container, with an empty message and false.
 */
using System.Threading.Tasks;
using Autofac;
using Microsoft.AppCenter.Crashes;
using Obbezo.WM.Classses;
using Obbezo.WM.Common;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    public partial class LoginPage : ViewPage<LoginPageVM>, IScanHandler, INfcHandler
    {
        /// <summary>
        /// If InitializeComponent throws, the error is reported instead of propagated, so the page
        /// is still constructed.
        /// </summary>
        public LoginPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                // Runs on each appearance, so a password typed on an earlier visit does not remain
                // in the view model.
                ViewModel.Password = ""; 
            }
            catch (System.Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        /// <summary>
        /// Awaiting inside the try means errors raised after the await are also caught, so the
        /// returned task completes without faulting.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (System.Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        /// <summary>
        /// The NFC payload string is passed to the view model unchanged.
        /// </summary>
        public async Task HandleNfc(string data)
        {
            try
            {
                await ViewModel.HandleNfc(data);
            }
            catch (System.Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }
    }
}
