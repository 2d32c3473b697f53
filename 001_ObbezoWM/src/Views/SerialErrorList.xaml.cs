/*
 * Displays serial selection errors by building its view model from an Autofac-resolved factory,
 * binding the page to it, then starting an asynchronous load without waiting.
 */
using System;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
    {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerialErrorList : ContentPage
        {
        public SerialErrorListVM ViewModel;

        public SerialErrorList(SerialSelectionExceptionDetails details)
            {
            this.InitializeComponent();
            // One instance serves as both binding context and ViewModel, so LoadData works on the
            // bound object.
            this.BindingContext = this.ViewModel = ((SerialErrorListVM.Factory)AppContainer.Container.
                Resolve(typeof(SerialErrorListVM.Factory)))(details);
            this.LoadData();
            }

        private async void LoadData()
            {
            // Passes true to the view model's LoadData.
            await this.ViewModel.LoadData(true);
            }
        }
    }
