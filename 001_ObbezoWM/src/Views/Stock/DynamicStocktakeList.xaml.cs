/*
 * Page that builds its XAML layout, then starts its view model's data load with the argument true
 * during construction.
 */
using System;
using Obbezo.WM.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicStocktakeList : ViewPage<ViewModels.Stock.DynamicStocktakeListVM>
    {
        public DynamicStocktakeList()
        {
            InitializeComponent();
            LoadData();
        }

        /// <summary>
        /// Being async void, the constructor returns before the load finishes, and the constructor
        /// cannot catch exceptions from the load.
        /// </summary>
        private async void LoadData()
        {
            await ViewModel.LoadData(true);
        }        
    }
}
