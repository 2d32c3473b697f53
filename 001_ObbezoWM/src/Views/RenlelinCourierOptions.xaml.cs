/*
 * Shows a Xamarin.Forms page that resolves its view model from the Autofac container and hands the
 * view model's option dictionary to the caller's callback when the view model signals completion.
 * Data loads asynchronously, and binding happens only after loading succeeds.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Obbezo.WM.ViewModels.SOP;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RenlelinCourierOptions : ContentPage
    {
        public RenlelinCourierOptionsVM ViewModel;

        public RenlelinCourierOptions(Action<Dictionary<string, string>> onComplete)
        {
            InitializeComponent();

            ViewModel = AppContainer.Container.Resolve<RenlelinCourierOptionsVM.Factory>()();
            // A null callback is skipped. The options are read when the event fires, not when the
            // page is built.
            ViewModel.OnCompletion += (sender, e) => onComplete?.Invoke(ViewModel.RenlelinOptions);

            LoadData();
        }

        /// <summary>
        /// This is async void, so the constructor returns before loading ends. If loading fails,
        /// BindingContext stays unset and the exception goes to the resolved error handler.
        /// </summary>
        async void LoadData()
        {
            try
            {
                await ViewModel.LoadData();
                BindingContext = ViewModel;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
