/*
 * Packing page that lists a pick-list item's child items and hands barcode scans to a picked-items
 * view model. The constructor takes that view model from the given despatch view model, replaces
 * the despatch view model's pick-list items with the children, binds, then starts loading without
 * waiting. The constructor, load and scan paths pass exceptions to the error handler resolved from
 * the container. Pressing back reloads the despatch data.
 */
using Autofac;
using Microsoft.AppCenter.Crashes;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.SOP;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Classses;
using AppCenter = Microsoft.AppCenter.Distribute;
using Obbezo.WM.Models.Infrastructure;
using Acr.UserDialogs;
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsToPack : ContentPage, IScanHandler
    {
        #region "ItemsToPack"

        public DespatchSOPPickedVM ViewModel;

        public ItemsToPack(PickListItem pickListItem, DespatchSOPVM DespatchSOPVM)
        {
            try
            {
                InitializeComponent();

                ViewModel = DespatchSOPVM.PickedVM;

                // A new collection of the children is set before binding and loading, so the page
                // starts with only this item's children.
                ViewModel.DespatchSOPVM.PickListItems = new System.Collections.ObjectModel.ObservableCollection<PickListItem>(pickListItem.ChildPickListItems);

                BindingContext = ViewModel;

                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Being async void lets the constructor start it without waiting, so its own catch is
        /// needed; the constructor's catch cannot see failures after the first await.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Passes true to the despatch reload, then lets default back navigation proceed.
            ViewModel.DespatchSOPVM.LoadData(true);
            return base.OnBackButtonPressed();
        }
        #endregion

    }
}
