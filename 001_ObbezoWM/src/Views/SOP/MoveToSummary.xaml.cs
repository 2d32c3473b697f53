/*
 * Builds a page that passes a pick list and a completion callback to its view model, shows the
 * source bin name as the title, then starts the view model's data load.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.SOP;
using System.Collections.ObjectModel;
using Obbezo.WM.Models.Objects.Stock.Responses;

using Xamarin.Forms.Xaml;
using System;

namespace Obbezo.WM.Views.SOP
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveToSummary : ViewPage<MoveToSummaryVM>
    {
        public MoveToSummary (ObservableCollection<PickListItem> pickListItems, string BinNameFrom, Action<PickItemResult> SuccessHandler)
		{
			InitializeComponent ();

            ViewModel.PickListItems = pickListItems;
            ViewModel.SuccessHandler = SuccessHandler;

            Title = BinNameFrom;

            LoadData();
        }

        /// <summary>
        /// Being async void, this lets the constructor start the load without waiting for it, so
        /// the page can finish constructing while the load is still running.
        /// </summary>
        async void LoadData()
        {
            await ViewModel.LoadData(false);
        }
    }
}
