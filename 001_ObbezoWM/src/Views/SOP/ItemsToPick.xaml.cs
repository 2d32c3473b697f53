/*
 * Shows the child items of one pick list item for picking, reusing the despatch view model's
 * ToPick view model as binding context. The constructor swaps the shared PickListItems for the
 * children, enables stock item scanning with automatic bin selection, then starts an unawaited
 * load. Scans go to the view model, and exceptions go to the container's error handler.
 */
namespace Obbezo.WM.Views.SOP
{
    using System;
    using Xamarin.Forms;

    using Autofac;
    using System.Threading.Tasks;
    using Obbezo.WM.Classses;
    using Obbezo.WM.Models;
    using Obbezo.WM.ViewModels.SOP;
    using Obbezo.WM.Models.Infrastructure;
    using Obbezo.WM.Models.Stock;
    using Obbezo.WM.Models.Interfaces;
    using System.Collections.ObjectModel;

    public partial class ItemsToPick : ContentPage, IScanHandler
    {
        public DespatchSOPToPickVM ViewModel;
        public ItemsToPick(PickListItem pickListItem, DespatchSOPVM DespatchSOPVM)
        {
            try
            {
                InitializeComponent();
                
                ViewModel = DespatchSOPVM.ToPickVM;
                // This overwrites the parent view model's collection, so the parent's list stays
                // replaced until something reloads it.
                ViewModel.DespatchSOPVM.PickListItems = new ObservableCollection<PickListItem>(pickListItem.ChildPickListItems);
                ViewModel.AutoSelectBinAfterStockItemScanOnPick = true;
                ViewModel.AllowStockItemScanningOnPick = true;

                this.BindingContext = ViewModel;

                // LoadData is async void, so the constructor returns before loading ends, and load
                // errors are caught inside LoadData rather than here.
                LoadData();
            }
            catch (Exception err)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(err, "", false);
            }
            
        }

        async private void LoadData()
        {
            try
            {
                await ViewModel.LoadData(false);
            }
            catch (Exception err)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(err, "", false);
            }
        }

        async public Task HandleScan(Barcode barcode)
        {
            try
            {
                await this.ViewModel.HandleScan(barcode);
            }
            catch (Exception err)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(err, "", false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // This reload is not awaited, so it still runs while the page closes.
            ViewModel.DespatchSOPVM.LoadData(true);    //Force re-visit from SOP menu
            return base.OnBackButtonPressed();

        }
    }
}
