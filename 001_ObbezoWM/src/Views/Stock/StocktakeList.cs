/*
 * Builds the page's controls, then starts the view model's data load without waiting for it to
 * finish.
 */
using System;
using Xamarin.Forms;

using Obbezo.WM.Behaviors;

namespace Obbezo.WM.Views.Stock
{
    public partial class StocktakeList
    {
        public StocktakeList()
        {
            InitializeComponent();

            // The constructor cannot await, so it returns before loading completes.
            LoadData();
        }

        private async void LoadData()
        {
            await ViewModel.LoadData(true);
        }
    }
}
