/*
 * Lists the replenishments for the logged-in user's warehouse, filters them as the search text
 * changes and opens a ReplenishmentItems page for the one chosen. A tap reaches SelectItem through
 * ItemSelectedCommand and the shared SelectAction command. A scan reaches it through HandleScan
 * and SelectByReplenish, which looks the code up in ListItems. Errors in each stage go to the
 * IErrorHandler resolved from the container, not to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
	public class ReplenishmentSelectionVM : WHListWithSearchVM<ObbezoWABReplenish>, IScanHandler
	{
		/// <summary>
		/// Created once in the constructor and used by every command that ItemSelectedCommand
		/// returns, so all taps share its CanExecute state.
		/// </summary>
		private NoOverlapCommand SelectAction;

		public ReplenishmentSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
		{
			try
			{
				this.SelectAction = new NoOverlapCommand(new Command<ObbezoWABReplenish>(async item =>
				{
					await this.SelectItem(item);
				}));
				// The view model listens to its own property changes, so each edit of FilterText
				// reapplies the filter at once.
				PropertyChanged += ReplenishmentSelectionVM_PropertyChanged;


			}
			catch (Exception ex)
			{
				Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}
		
		public override string LoadingMessage => "Loading Replenishments";

		void ReplenishmentSelectionVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FilterText")
			{
				FilterList();

			}

		}

		protected override void FilterList()
		{

			// Null or empty search text removes the filter so that every loaded replenishment
			// shows.
			if (string.IsNullOrEmpty(FilterText))
			{
				ListItems.ClearFilter();
				return;
			}
			// Starts from an always-true predicate and ANDs in the item's own SearchFunction with
			// the current text.
			var predicate = PredicateBuilder.True<ObbezoWABReplenish>();
			
			if (!String.IsNullOrEmpty(FilterText))
			{
				predicate = predicate.And(c => c.SearchFunction(c, FilterText));
			}
			ListItems.Filter(predicate.Compile());

		}

		protected override async Task<IEnumerable<ObbezoWABReplenish>> LoadDataInternal()
		{
			try
			{
				// The warehouse comes from the current user login, and rows are sorted ascending
				// by ReplenishmentRef.
				return (await DataService.GetObbezoWABReplenishs(Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID)).OrderBy(c => c.ReplenishmentRef);
					
				
			}
			catch (Exception ex)
			{
				Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
				// After the error is reported, null goes back to the base loader in place of a
				// list.
				return null;
			}
		}

		public async Task HandleScan(Models.Infrastructure.Barcode barcode)
		{
			try
			{
				// Stock item and pallet labels are rejected with an alert and the error sound, and
				// every other barcode type is treated as a replenishment code.
				switch (barcode.Type)
				{
					
					case Models.Infrastructure.BarcodeType.StockItem:
					case Models.Infrastructure.BarcodeType.Pallet:
						RequestAlert("Invalid Selection",
							"Please scan a Replenishment to select it.", "OK", WMSoundPlayer.Sounds.Error);
						break;
					default:
						await this.SelectByReplenish(barcode.Value);
						break;
				}
			}
			catch (Exception ex)
			{
				Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

		private async Task SelectByReplenish(string value)
		{
			try
			{
				// Exact, case-sensitive match on either ReplenishmentRef or Description, and the
				// first match wins; with no match nothing happens and no alert is shown.
				var item = ListItems.FirstOrDefault(c => c.ReplenishmentRef == value || c.Description == value);
				if (item != null)
				{
					await SelectItem(item);
				}

			}
			catch (Exception ex)
			{
				Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

		private async Task SelectItem(ObbezoWABReplenish obbezoWABReplenish)
		{
			await this.PushAsync(new ReplenishmentItems(obbezoWABReplenish));
		}

		public override System.Windows.Input.ICommand ItemSelectedCommand
		{
			get
			{
				try
				{

					// Each read builds a new Command, but each one runs only when the shared
					// SelectAction allows it.
					return new Command<ObbezoWABReplenish>(async (item) =>
					{
						if (this.SelectAction?.CanExecute(item) == true)
						{
							this.SelectAction?.Execute(item);
						}
					});
				}
				catch (Exception ex)
				{
					Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
					return null;
				}
			}
		}
	}
}
