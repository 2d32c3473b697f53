/*
 * Shows and edits the serial or batch numbers held by one StockQuantityRecord. The record's
 * TraceableItems collection is the shared state: LoadDataInternal reads it directly, and its
 * CollectionChanged event runs RefreshCommand so the list follows every change. Scans add new
 * entries through TryAddSerial, RemoveCommand takes entries out, and both the item tap and
 * AmendSerials call the record's AmendSerials(false). AttributeDrillDownCommand opens an attribute
 * page whose mode depends on the record's goods type. The Factory delegate describes building the
 * view model from a record and the hide flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using MvvmHelpers;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
	public class SelectSerialsVM : WHListVM<TraceableItem>, IScanHandler
	{
		StockQuantityRecord _StockQuantityRecord;

		bool _IsHideTraceableItemsUntilSelected;

        /// <summary>
        /// The setter also notifies the empty-list text, loading message and remove command,
        /// because they all depend on the record; it is private and set only in the constructor.
        /// </summary>
        public StockQuantityRecord BinItemSelection
		{
			get => this._StockQuantityRecord;
			private set
			{
				if (Equals(_StockQuantityRecord, value))
				{
					return;
				}

				_StockQuantityRecord = value;
				OnPropertyChanged(nameof(EmptyTraceableItemsListText));
				OnPropertyChanged(nameof(LoadingMessage));
				OnPropertyChanged(nameof(RemoveCommand));
				OnPropertyChanged(nameof(BinItemSelection));
			}
		}

		/// <summary>
		/// When true, only entries with QuantitySelected above zero are listed.
		/// </summary>
		public bool IsHideTraceableItemsUntilSelected
		{
			get => this._IsHideTraceableItemsUntilSelected;
			private set
			{
				if (Equals(_IsHideTraceableItemsUntilSelected, value))
				{
					return;
				}

				_IsHideTraceableItemsUntilSelected = value;
				OnPropertyChanged(nameof(IsHideTraceableItemsUntilSelected));
			}
		}

		/// <summary>
		/// This flag and the two that follow default to true and only raise change notification.
		/// </summary>
		private bool _ShowCurrentStockQuantityFigure = true;
		public bool ShowCurrentStockQuantityFigure
		{
			get
			{
				return _ShowCurrentStockQuantityFigure;
			}
			set
			{
				if (Equals(_ShowCurrentStockQuantityFigure, value))
				{
					return;
				}

				_ShowCurrentStockQuantityFigure = value;
				OnPropertyChanged(nameof(ShowCurrentStockQuantityFigure));
			}
		}
		private bool _ShowQuantityAllocatedFigure = true;
		public bool ShowQuantityAllocatedFigure
		{
			get
			{
				return _ShowQuantityAllocatedFigure;
			}
			set
			{
				if (Equals(_ShowQuantityAllocatedFigure, value))
				{
					return;
				}

				_ShowQuantityAllocatedFigure = value;
				OnPropertyChanged(nameof(ShowQuantityAllocatedFigure));
			}
		}
		private bool _ShowQuantityPickedFigure = true;
		public bool ShowQuantityPickedFigure
		{
			get
			{
				return _ShowQuantityPickedFigure;
			}
			set
			{
				if (Equals(_ShowQuantityPickedFigure, value))
				{
					return;
				}

				_ShowQuantityPickedFigure = value;
				OnPropertyChanged(nameof(ShowQuantityPickedFigure));
			}
		}

		public string EmptyTraceableItemsListText
		{
			get
			{
				// Assumes the record and its StockItem are non-null. Auto-numbered items get empty
				// text, serial items the serial message, and any other type the batch message.
				if (BinItemSelection.StockItem.AutoGenerateNo)                
				{
					return "";
				}
				else if (BinItemSelection.StockItem.TraceableType == TraceableType.Serial)
				{
					return "No serial numbers selected.";
				}
				else
				{
					return "No batch numbers selected.";
				}
			}
		}

		public override string LoadingMessage
		{
			get
			{
				// A null record or StockItem falls through to the batch message.
				if (BinItemSelection?.StockItem?.TraceableType == Models.Stock.TraceableType.Serial)
				{
					return "Loading Serial Numbers";
				}
				else
				{
					return "Loading Batch Numbers";
				}
			}
		}

		public SelectSerialsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, StockQuantityRecord stockQuantityRecord, bool isHideTraceableItemsUntilSelected = true) : base(ds, repo, errorHandler)
		{
			try
			{
				// The record must be set before the subscription and the load, since both read it.
				this.BinItemSelection = stockQuantityRecord;

				this.IsHideTraceableItemsUntilSelected = isHideTraceableItemsUntilSelected;

                // Every addition or removal in the record's collection triggers a refresh,
                // including those made through TryAddSerial and RemoveCommand.
                this.BinItemSelection
                    .TraceableItems.CollectionChanged += TraceableItems_CollectionChanged;

                // The load starts without being awaited, so the constructor returns before the
                // list is filled.
                LoadData(true);

			}
			catch (Exception ex)
			{
				Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

        private void TraceableItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
			try
			{
				this.RefreshCommand.Execute(null);
			}
			catch (Exception ex)
			{

				Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
        }

        protected override Task<IEnumerable<TraceableItem>> LoadDataInternal()
		{
			IEnumerable<TraceableItem> result = null;

			try
			{
				if (IsHideTraceableItemsUntilSelected)
				{
					// The LINQ query is deferred, so QuantitySelected is checked each time the
					// result is enumerated, not once here.
					result = from w in BinItemSelection.TraceableItems where w.QuantitySelected > 0 select w;
				}
				else
				{
					// Otherwise the record's own collection is returned, and every entry is shown.
					result = BinItemSelection.TraceableItems;
				}



				return Task.FromResult(result);

			}
			catch (Exception ex)
			{
				Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
				// After the error is reported, null goes back in place of a Task.
				return null;
			}
		}

		public virtual async Task HandleScan(Barcode barcode)
		{
			try
			{
				switch (barcode.Type)
				{
					case BarcodeType.StockItem:
					case BarcodeType.Pallet:
						// Thrown messages are caught at the end of this method and shown through
						// the error handler, so a bad scan never reaches the caller.
						throw new DontLogWithAppCenterException("Please scan the serial barcode.");

					// Serial and batch labels arrive as known traceables, unknown codes or bin-like
					// codes, so those types are read as identification numbers.
					case BarcodeType.TraceableItem:
					case BarcodeType.Unknown:
					case BarcodeType.Location:
						// Collects existing entries whose IdentificationNo exactly equals the
						// scanned value.
						List<TraceableItem> traceableItems = new List<TraceableItem>(from c in BinItemSelection.TraceableItems where c.IdentificationNo == barcode.Value select c);

                        // A repeated serial is rejected, but a repeated batch number is passed to
                        // TryAddSerial again with quantity 1, and the record decides how to
                        // combine it.
                        if (BinItemSelection.StockItem.TraceableType == TraceableType.Serial && traceableItems.Count() > 0)
                        {
							throw new DontLogWithAppCenterException("You have already scanned this serial number.");
						}
						else
						{
							await this.BinItemSelection.TryAddSerial(new TraceableItem()
							{
								TraceableTypeEnum = BinItemSelection.StockItem.TraceableType,
								IdentificationNo = barcode.Value,
								QuantitySelected = 1
							}, true);
							// Refreshes after the add so the new entry appears even when the list
							// shows only selected entries.
							this.RefreshCommand.Execute(null);
						}

						break;
                    default:
                        throw new DontLogWithAppCenterException("Barcode not recognised");
				}
			}
			catch (Exception ex)
			{

				Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

		public ICommand RemoveCommand
		{
			get
			{
				// Removes the given entry from the record and then reloads the visible list.
				return new Command<TraceableItem>((item) =>
					{
						try
						{
                            this.BinItemSelection.TraceableItems.Remove(item);
                            this.RefreshCommand.Execute(null);

						}
						catch (Exception ex)
						{
							Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
						}
					});
			}
		}

		public override ICommand ItemSelectedCommand
		{
			get
			{
				// The tapped item is not used; a tap runs the same AmendSerials(false) as the
				// AmendSerials command.
				return new Command<TraceableItem>(async (item) =>
					{
						try
						{
                            await BinItemSelection.AmendSerials(false);
						}
						catch (Exception ex)
						{
							Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
						}
					});
			}
		}

		public ICommand AttributeDrillDownCommand
		{
			get
			{
				return new Command<TraceableItem>(async (TraceableItem) =>
				{
					try
					{
						StockAttributeList attributesPage = null;

						// In-rack goods open their attributes in picking mode, and any other goods
						// type uses Other mode.
						if (this.BinItemSelection.GoodsType == StockQuantityRecord.GoodsTypes.InRack)
						{
							attributesPage = new StockAttributeList(TraceableItem, StockAttributeMode.PickingMode);
						}
						else
						{
							attributesPage = new StockAttributeList(TraceableItem, StockAttributeMode.Other);
						}

						await this.PushAsync(attributesPage);


					}
					catch (Exception ex)
					{

						Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
					}
				});
			}
		}

        public ICommand AmendSerials
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await BinItemSelection.AmendSerials(false);
                    }
                    catch (Exception ex)
                    {

                        Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Delegate signature for creating this view model from a record and the hide flag, whose
        /// default is true as in the constructor, with the remaining constructor arguments supplied
        /// elsewhere.
        /// </summary>
        public delegate SelectSerialsVM Factory(StockQuantityRecord stockQuantityRecord, bool isHideSerialItemsUntilSelected = true);

	}
}
