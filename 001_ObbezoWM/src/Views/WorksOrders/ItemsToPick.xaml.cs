/*
 * Shows the child items of one pick list item for a works order wave pick and forwards barcode
 * scans to them. The constructor gets a view model from the container's factory, swaps its
 * parent's item list for the children, turns on stock item scanning with automatic bin selection,
 * binds it and starts loading. Any exceptions are passed to the shared error handler rather than
 * thrown.
 */
namespace Obbezo.WM.Views.WorksOrders
{
	using System.Threading.Tasks;
	using Autofac;
	using Obbezo.WM.Classses;
	using Obbezo.WM.Models;
	using Obbezo.WM.Models.Infrastructure;
	using Obbezo.WM.Models.Stock;
	using Obbezo.WM.Models.Interfaces;
	using Obbezo.WM.ViewModels.WorksOrders;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ItemsToPick : ContentPage, IScanHandler
	{
		public WOWaveToPickVM ViewModel;
		public ItemsToPick(PickListItem pickListItem, WOWavePickParentVM DespatchWOPVM)
		{
			try
			{
				InitializeComponent();

				ViewModel = AppContainer.Container.Resolve<WOWaveToPickVM.Factory>()(DespatchWOPVM);
				// The parent's list is replaced with only this item's children, so the view model
				// sees just that subset.
				ViewModel.WOWavePickParentVM.PickListItems = new System.Collections.ObjectModel.ObservableCollection<PickListItem>(pickListItem.ChildPickListItems);
				ViewModel.WOWavePickParentVM.AutoSelectBinAfterStockItemScanOnPick = true;
				ViewModel.WOWavePickParentVM.AllowStockItemScanningOnPick = true;
				BindingContext = ViewModel;

				LoadData();
			}
			catch (System.Exception Ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(Ex);
			}
		}

		/// <summary>
		/// This is async void so the constructor can start loading without awaiting it; a failure
		/// is caught here because no caller could observe it.
		/// </summary>
		private async void LoadData()
        {
			try
			{
				await ViewModel.LoadData(false);
			}
			catch (System.Exception Ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(Ex);
			}
		}

		/// <summary>
		/// Scans go straight to the view model, and errors are reported instead of reaching the
		/// scanner caller.
		/// </summary>
		public async Task HandleScan(Barcode barcode)
		{
			try
			{
				await ViewModel.HandleScan(barcode);
			}
			catch (System.Exception Ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(Ex);
			}
		}
	}
}
