/*
 * A page for one stock item: the constructor passes the stock code to the view model, and each
 * appearance asks the view model to load data, with any load error shown in an alert.
 */
using System;
using Obbezo.WM.Controls;
using Obbezo.WM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Models;
using FFImageLoading.Forms;
using FFImageLoading;
using System.Resources;
using FormsToolkit;
using Obbezo.WM.ViewModels.Stock;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewStockItemImage : ViewPage<ViewStockItemImageVM>
    {
        public ViewStockItemImage(string StockCode)
        {
            InitializeComponent();
            // Set in the constructor, so the code is in place before the first OnAppearing calls
            // LoadData.
            ViewModel.StockCode = StockCode;
        }

        protected override async void OnAppearing()
        {
            // Reloads on every appearance; base.OnAppearing runs only after LoadData completes or fails.
            try
            {
                await ViewModel.LoadData();
            }
            catch (Exception ex)
            {
                // An exception escaping an async void method could not be caught by any caller, so
                // it is shown here instead.
                await DisplayAlert("Error", ex.Message, "OK");
            }
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
