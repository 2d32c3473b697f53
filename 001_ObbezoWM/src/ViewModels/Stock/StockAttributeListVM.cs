/*
 * Shows the batch attributes of an object that exposes them as a searchable list view model, built
 * on WHListWithSearchVM. The caller sets HasStockAttributes, and optionally StockAttributeMode and
 * OnAttributesSetAction, before the list loads. LoadDataInternal returns that object's own
 * attribute collection, and in Edit mode it also sets IsViewOnly. ConfirmCommand passes the
 * collection to OnAttributesSetAction and then pops the page. Errors in these paths go to the
 * IErrorHandler resolved from the app container.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
	public class StockAttributeListVM : WHListWithSearchVM<TraceItemBatchAttribute>
	{

		/// <summary>
		/// ConfirmCommand calls this with the attribute collection; when it is null, confirming
		/// only pops the page.
		/// </summary>
		public Action<ObservableCollection<TraceItemBatchAttribute>> OnAttributesSetAction;

		private IHasStockAttributes _hasStockAttributes;
		public IHasStockAttributes HasStockAttributes
		{
			get
			{
				return _hasStockAttributes;
			}
			set
			{
				// Equal values return early, so no PropertyChanged is raised when nothing changes;
				// the interface value is compared by reference.
				if (_hasStockAttributes == value)
					return;
				_hasStockAttributes = value;
				OnPropertyChanged("HasStockAttributes");
			}
		}
		private StockAttributeMode _stockAttributeMode;
		public StockAttributeMode StockAttributeMode
		{
			get
			{
				return _stockAttributeMode;
			}
			set
			{
				if (_stockAttributeMode == value)
					return;
				_stockAttributeMode = value;
				OnPropertyChanged("StockAttributeMode");
			}
		}

		private bool _isViewOnly;
		public bool IsViewOnly
		{
			get
			{
				return _isViewOnly;
			}
			set
			{
				if (_isViewOnly == value)
					return;
				_isViewOnly = value;
				OnPropertyChanged("IsViewOnly");
			}
		}

		public override string LoadingMessage
		{
			get
			{
				return "Loading Attributes";
			}
		}

		public StockAttributeListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
		{
			try
			{
				PropertyChanged += StocktakeItemListVM_PropertyChanged;
			}
			catch(Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

		

		private void StocktakeItemListVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			
		}

		public override System.Windows.Input.ICommand ItemSelectedCommand
		{
			get
			{
				// Tapping an item does nothing, and each read of this property creates a new
				// command.
				return new Command(() => {  });
			}
		}
		protected override async System.Threading.Tasks.Task<IEnumerable<TraceItemBatchAttribute>> LoadDataInternal()
		{
			try
			{
				// Only Edit mode sets IsViewOnly to true; other modes leave its earlier value in
				// place.
				if(StockAttributeMode == StockAttributeMode.Edit)
				{
					IsViewOnly = true;
				}
				// HasStockAttributes must be set before loading; if it is null, the exception is
				// handled and null is returned.
				return HasStockAttributes.TraceItemBatchAttributes;
			}
			catch(Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
				return null;
			}
			
		}

		public System.Windows.Input.ICommand ConfirmCommand
		{
			get
			{
				return new Command(async () => 
				{
					try
					{
						OnAttributesSetAction?.Invoke(HasStockAttributes.TraceItemBatchAttributes);
						// The page pops only after the callback returns; if the callback throws,
						// the page stays open.
						await PopAsync();
					}
					catch(Exception ex)
					{
						AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
					}
				});
			}
		}
	}
}
