/*
 * Runs the counting screen for one stocktake bin: it loads the bin's count items, applies scans
 * and taps to their counts, and posts the results back. StocktakeBin must be set before loading,
 * because LoadDataInternal passes it to the data service. Setting it also raises PropertyChanged,
 * which the constructor's handler uses to set AllowItemCounting from the bin's status.
 * AllowItemCounting in turn drives ViewMode and ShowExpectedQuantity. When counting is closed, a
 * scan goes through RecountCommand first, and ConfirmCommand checks traceable quantities before it
 * posts, closes the page and broadcasts completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

using Autofac;
using FormsToolkit;
using Acr.UserDialogs;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;


using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using Obbezo.WM.ViewModels;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Classses;

namespace Obbezo.WM.ViewModels.Stock
{
	/// <summary>
	/// Implements IScanHandler so that barcode scans arrive at HandleScan; the list items are the
	/// bin's StocktakeCountItem lines.
	/// </summary>
	public class StocktakeItemListVM : WHListWithSearchVM<StocktakeCountItem>, IScanHandler
    {
        private StocktakeBin stocktakeBin;
		public StocktakeBin StocktakeBin
		{
			get { return stocktakeBin; }
			set
			{
				// Assigning the same bin again raises no notifications and so does not reset
				// AllowItemCounting.
				if (Equals(stocktakeBin, value)) return;
				stocktakeBin = value;
                // ShowExpectedQuantity reads the bin, so it must be refreshed whenever the bin
                // changes.
                OnPropertyChanged("ShowExpectedQuantity");
				// This notification is what the handler at StocktakeItemListVM_PropertyChanged
				// reacts to, recomputing AllowItemCounting from the new bin's status.
				OnPropertyChanged(nameof(StocktakeBin));
			}
		}

        private bool allowItemCounting;
        public bool AllowItemCounting
        {
            get { return allowItemCounting; }
            set
            {
                if (allowItemCounting == value) 
                    return;
                allowItemCounting = value;
                // ViewMode and ShowExpectedQuantity are both derived from this flag, so bindings
                // to them are refreshed here.
                OnPropertyChanged("ViewMode");
                OnPropertyChanged("ShowExpectedQuantity");
                OnPropertyChanged(nameof(AllowItemCounting));
            }
        }

        public bool ViewMode
        {
            get { return !AllowItemCounting; }
        }

        public bool ShowExpectedQuantity
        {
            // Expected quantities show only when the bin's flag is set and counting is open; for
            // example, bin flag true with AllowItemCounting false gives false.
            get { return StocktakeBin.ShowExpectedQuantity && !ViewMode; }
        }

        private StockItem stockItem;
        public StockItem StockItem
        {
            get { return stockItem; }
            set
            {
                if (Equals(stockItem, value)) return;
                stockItem = value;
                OnPropertyChanged(nameof(StockItem));
            }
        }

        private List<TraceableItem> ExisitngTraceableItems = new List<TraceableItem>();

        public StocktakeItemListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {
            try
            {
                // Listening to its own PropertyChanged keeps the counting state tied to whichever
                // bin is assigned.
                this.PropertyChanged += StocktakeItemListVM_PropertyChanged;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Stocktake Items";
            }
        }

        void StocktakeItemListVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "StocktakeBin")
                {
                    // Only an Open bin allows counting; any other status leaves the screen
                    // read-only through ViewMode.
                    this.AllowItemCounting = this.StocktakeBin.Status == StocktakeBin.StocktakeBinStatus.Open;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

		protected override async Task<IEnumerable<StocktakeCountItem>> LoadDataInternal()
		{
			try
			{
				// Uses the current StocktakeBin, so the bin has to be assigned before data is
				// loaded.
				var items = await this.DataService.GetStocktakeItems(StocktakeBin);

				foreach (StocktakeCountItem item in items)
				{
					// The image flag is copied onto the stock item, and the view command is
					// attached only when an image exists.
					item.StockItem.StockImageExists = item.IsStockItemImageExist;
					if (item.StockItem.StockImageExists)
                    {
						item.ViewImageCommand = new Command(async () =>
							{
								try
								{
									await this.PushAsync(new ViewStockItemImage(item.StockItem.ItemCode));
								}
								catch (Exception ex)
								{
									AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
								}
							});
					}

					// Keeps only traceable entries that have a selected quantity; for example,
					// three serials of which one has QuantitySelected 1 become a new collection of
					// one.
					item.TraceableItems = new ObservableCollection<TraceableItem>(item.TraceableItems.Where(w => w.QuantitySelected > 0).ToList());
				}

				return items;
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
				// After the error is reported, null is returned instead of a list.
				return null;
			}
		}

		public async Task HandleScan(Barcode barcode)
		{
			try
			{
				bool proceed = true;

				// When counting is closed, a recount is offered first, and the scan is applied
				// only if AllowItemCounting is true once the command has been executed.
				if (!this.AllowItemCounting)
				{
					this.RecountCommand.Execute(null);

					proceed = this.AllowItemCounting; //if count allowed then proceed
				}

				if (proceed)
				{
					switch (barcode.Type)
					{
						// Stock item and stock bin barcodes are matched by ForeignID against
						// StockItemID, and only the first matching line is used.
						case BarcodeType.StockItem:
						case BarcodeType.StockBin:
							var lineToUpdate = this.ListItems.FirstOrDefault(w => w.StockItemID == barcode.ForeignID);

							if (lineToUpdate != null)
							{
								// The line is selected before its quantity changes, and the
								// traceable data is attached before the increase so the count and
								// its batch or serial records are updated together.
								this.SetSelectedItem(lineToUpdate);

								await lineToUpdate.AddComplexTraceableToStockQuantityRecord(barcode);

								lineToUpdate.IncreaseQuantityCommand.Execute(barcode);
								WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
							}
							else
								this.RequestAlert("Error", $"Item not under Stocktake in this location", "OK", WMSoundPlayer.Sounds.Error);
							break;
						// A location barcode is rejected because the bin is already fixed for this
						// screen.
						case BarcodeType.Location:
							this.RequestAlert("Error", $"Location {barcode.DisplayName} is not a valid selection, please scan a Stock Barcode", "OK", WMSoundPlayer.Sounds.Error);
							break;
						// Any other barcode type is rejected with a prompt to scan the stock
						// barcode first.
						default:
							this.RequestAlert("Error", "Please scan the Stock Barcode before the Serial Number.", "OK", WMSoundPlayer.Sounds.Error);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

        public System.Windows.Input.ICommand ConfirmCommand
        {
            get
            {
                try
                {
                    // A new Command is built on every read of this property.
                    return new Command(async () =>
                    {
                        bool proceed = false;
                        // The prompt text depends on whether any line has a count, so an empty bin
                        // needs an explicit confirmation.
                        if (!this.ListItems.Any(c => c.QuantitySelected > 0))
                        {
                            proceed = await RequestYesNo("Confirm", "No items have been recorded in this bin - is this correct?");
                        }
                        else
                        {
                            proceed = await RequestYesNo("Confirm", "Confirm Bin Stock Counts?");
                        }

                        if (proceed)
                        {
                            // A traceable line must have batch or serial quantities that add up to
                            // its counted quantity; for example, a count of 5 with 4 serials stops
                            // the confirmation, and only the first mismatched line is reported.
                            var firstInvalidSerialItem = this.ListItems.FirstOrDefault(w => w.IsTraceable && w.TraceableItemsQuantitySelected != w.QuantitySelected);
                            if (firstInvalidSerialItem != null)
                            {
                                RequestAlert("Error", $"Batch/serial quantity for item {firstInvalidSerialItem.StockItem.ItemCode} does not match the quantity counted.", "OK", WMSoundPlayer.Sounds.Error);
                                proceed = false;
                            }

                        }

                        if (proceed)
                        {
                            var isSuccess = false;
                            // isSuccess becomes true only if the post does not throw, because
                            // errors are handled inside the action.
                            await this.LoadAction(async () =>
                            {
                                try
                                {
                                    await this.DataService.PostStocktakeBinValues(this.StocktakeBin, this.ListItems);
                                    isSuccess = true;
                                }
                                catch (Exception ex)
                                {
                                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                                }
                            }, "Updating Stocktake Values");

                            if (isSuccess)
                            {
                                // On success a toast is shown, the page is popped, and then
                                // "BinStocktakeComplete" is sent to notify listeners.
                                MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Bin Stocktake Complete - {StocktakeBin.Name}", 3));

                                await this.PopAsync();

                                MessagingCenter.Send(new object(), "BinStocktakeComplete");
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }

        public System.Windows.Input.ICommand ContinueCountCommand
        {
            get
            {
                try
                {
                    return new Command(async () =>
                    {
                        // Reopens counting but keeps the existing counts, unlike RecountCommand.
                        this.AllowItemCounting = true;
                    });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }

        public System.Windows.Input.ICommand RecountCommand
        {
            get
            {
                try
                {
                    return new Command(async () =>
                    {
                        // Confirming calls ClearSelected and NotifySerialsChanged on every line
                        // and then reopens counting; answering no leaves everything unchanged.
                        if (await this.RequestYesNo("Confirm", "Item counts have been recorded already. Would you like to recount all items in this bin?"))
                        {
                            foreach (StocktakeCountItem item in this.ListItems)
                            {
                                item.ClearSelected();
                                item.NotifySerialsChanged();
                            }

                            this.AllowItemCounting = true;
                        }
                    });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }

		public override System.Windows.Input.ICommand ItemSelectedCommand
		{
			get
			{
				try
				{
					return new Command<object>(async (item) =>
					{
						try
						{
							// Taps are ignored while in ViewMode.
							if (!this.ViewMode)
							{
								var oStocktakeCountItem = (StocktakeCountItem)item;

								//check if the item can be tapped
								if (await oStocktakeCountItem.StockItem.ItemCanTapHandler.CanTapSelection(oStocktakeCountItem.StockItem))
								{
									//ask if they want to open serials
									if (oStocktakeCountItem.IsTraceable && oStocktakeCountItem.QuantitySelected != 0)
									{
										// A traceable line that already has a nonzero count opens
										// serial amendment before the tapped stock item becomes
										// current.
										await oStocktakeCountItem.AmendSerials(false);
									}
									// StockItem is set only when CanTapSelection allows the tap.
									this.StockItem = oStocktakeCountItem.StockItem;
								}
							}
						}
						catch (Exception ex)
						{
							AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
						}
					});
				}
				catch (Exception ex)
				{
					AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
					return null;
				}
			}
		}
    }
}
