/*
 * A stock page that passes a bin's item selections, container type and bin name to its view model,
 * then starts the view model's data load.
 */
using System;
using System.Collections.Generic;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AmendShippingContainerContents : Obbezo.WM.Controls.ViewPage<AmendShippingContainerContentsVM>
    {
        public AmendShippingContainerContents (List<Models.Stock.BinItemSelection> BinItemSelections, Models.Classes.Enums.ShippingContainerType ShippingContainerType, string BinName)
        {
            InitializeComponent();

            // These are assigned before LoadData so the load sees them.
            ViewModel.BinItemSelections = BinItemSelections;
            ViewModel.ShippingContainerType = ShippingContainerType;
            ViewModel.BinName = BinName;

            LoadData();
        }

        /// <summary>
        /// Being async void lets the constructor start the load without waiting, so construction
        /// can return before loading finishes.
        /// </summary>
        private async void LoadData()
        {
            await ViewModel.LoadData(true);
        }
    }
}
