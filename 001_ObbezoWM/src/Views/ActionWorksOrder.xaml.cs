/*
 * Tabbed page for acting on a works order. The constructor stores the order on the view model,
 * binds four pages to the matching view-model sections, then starts loading data without awaiting
 * it. Scans go to the view model along with the context of the tab currently shown. Errors during
 * construction, loading and scanning go to the container's error handler instead of propagating.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using FormsToolkit;
using Plugin.Badge.Abstractions;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.WorksOrders;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActionWorksOrder : WMTabViewPage<ActionWorksOrderVM>, IScanHandler
	{
		/// <summary>
		/// Compares the current page's Id against each tab; any page other than Allocated, Picked
		/// or Issued yields FinishedItems.
		/// </summary>
		public ActionWorksOrderVM.Context Context
		{
			get
			{
				if (CurrentPage.Id == AllocatedPage.Id)
					return ActionWorksOrderVM.Context.Allocated;
				else if (CurrentPage.Id == PickedPage.Id)
					return ActionWorksOrderVM.Context.Picked;
				else if (CurrentPage.Id == IssuedPage.Id)
					return ActionWorksOrderVM.Context.Issued;

				return ActionWorksOrderVM.Context.FinishedItems;
			}
		}
		public ActionWorksOrder(WorksOrderBasic worksOrder)
		{
			try
			{
				InitializeComponent();				
				ViewModel.WorksOrder = worksOrder;
				AllocatedPage.BindingContext = ViewModel.Allocated;
				PickedPage.BindingContext = ViewModel.Picked;
				IssuedPage.BindingContext = ViewModel.Issued;
				FinishedItems.BindingContext = ViewModel.FinishedItems;

				// Not awaited, so the constructor returns before loading ends; LoadData catches
				// its own failures.
				LoadData();
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}
		private async Task LoadData()
		{
			try
			{
				await ViewModel.LoadData();
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

		public async Task HandleScan(Barcode barcode)
		{
			try
			{
				// Context is read at scan time, so one barcode is handled according to whichever
				// tab is showing.
				await ViewModel.HandleScan(barcode, this.Context);
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}
	}
}
