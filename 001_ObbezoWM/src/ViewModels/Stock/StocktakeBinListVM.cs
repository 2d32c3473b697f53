/*
 * Lists the bins of one stocktake, lets the user search them and hide bins already counted, and
 * opens a bin's item list when it is tapped or its location barcode is scanned. Stocktake must be
 * set before loading, because LoadDataInternal reads its StocktakeID. A "BinStocktakeComplete"
 * message triggers a reload of the bins. Toggling HideRecorded reaches FilterList through the view
 * model's own PropertyChanged event. The filter combines the search text and the hide-recorded
 * condition into one compiled predicate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obbezo.WM.ViewModels.Base;
using System.Linq;
using System.Linq.Expressions;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Classes;
using Xamarin.Forms;
using System.Windows.Input;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Autofac;
using Obbezo.WM.Classses;
using System.ComponentModel;

namespace Obbezo.WM.ViewModels.Stock
{
    public class StocktakeBinListVM : WHListWithSearchVM<StocktakeBin>, IScanHandler
	{
		/// <summary>
		/// Defaults to true, so bins with status Checked are hidden as soon as FilterList runs.
		/// </summary>
		private bool _hideRecorded = true;
		public bool HideRecorded
		{
			get { return _hideRecorded; }
			set
			{
				if (_hideRecorded == value) return;
				_hideRecorded = value;
				this.OnPropertyChanged("HideRecorded");
			}
		}

		private Stocktake _Stocktake;
		public Stocktake Stocktake
		{
			get { return _Stocktake; }
			set
			{
				if (object.Equals(_Stocktake, value)) return;
				_Stocktake = value;
				this.OnPropertyChanged("Stocktake");
			}
		}

		public override string LoadingMessage
        {
            get
            {
                return "Loading Stocktake Bins";
            }
        }

        public StocktakeBinListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
				// The HideRecorded setter only raises the notification, so subscribing to its own
				// event is how a toggle reaches FilterList.
				PropertyChanged += StocktakeBinListVM_PropertyChanged;
				// When a bin's stocktake is completed elsewhere, the list reloads with true passed
				// to LoadData so the bins' new statuses appear.
				AddSubscription("BinStocktakeComplete", async (service) =>
				{
					await LoadData(true);
				});
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

		private void StocktakeBinListVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == "HideRecorded")
                    FilterList();
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}

		}

		protected override void FilterList()
        {
            try
            {
                // Cleared only when there is no search text and recorded bins are shown; for
                // example, empty text with HideRecorded true still filters out Checked bins.
                if (string.IsNullOrEmpty(FilterText) && !HideRecorded)
                {
                    ListItems.ClearFilter();
                }
                else
                {
                    Expression<Func<StocktakeBin, bool>> filter = PredicateBuilder.True<StocktakeBin>();

                    if (!string.IsNullOrEmpty(FilterText))
                        filter = filter.And(c => c.SearchFunction(c, this.FilterText));

					// Bins whose status is Checked are the ones treated as recorded and hidden.
					if (HideRecorded)
						filter = filter.And(c => (c.Status != StocktakeBin.StocktakeBinStatus.Checked));

                    ListItems.Filter(filter.Compile());
                }
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }

        }

        protected override async Task<IEnumerable<StocktakeBin>> LoadDataInternal()
        {
            try
            {
                // Depends on Stocktake having been set; if it is null the exception is caught
                // below and null is returned.
                return await DataService.GetStocktakeBins(Stocktake.StocktakeID);
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                return null;
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Only Location barcodes are accepted; any other type brings up an alert asking
                // for a bin.
                if (barcode.Type == BarcodeType.Location)
                {
                    // Matches the bin by exact Name against the barcode's DisplayName within
                    // ListItems.
                    var oBin = ListItems.FirstOrDefault(c => c.Name == barcode.DisplayName);

					if (oBin == null)
					{
						// Equal counts mean no filter is hiding bins, so the bin is truly absent.
						// Otherwise it may just be filtered out; for example, with 40 of 55 bins
						// shown, the message mentions the filtered list.
						var sMessage = ListItems.Count == ListItems.AllItemsCount ? "Bin not found in the current stocktake list." : "Bin not found in the current filtered stocktake list.";

						RequestAlert("Not found", sMessage, "OK", WMSoundPlayer.Sounds.Error);
					}
					else
                    	await BinSelected(oBin);
                }
                else
                {
                    RequestAlert("Unexpected input", "Please scan a bin you want to Stocktake.", "OK", WMSoundPlayer.Sounds.Error);
                }
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }

        }

        /// <summary>
        /// A new command is built on each get. A bin with a BinItem opens its item list only when
        /// that item's tap handler allows the selection; a bin without one opens directly.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Xamarin.Forms.Command<StocktakeBin>(async (item) =>
                {
                    try
                    {
						if (item?.BinItem != null)
						{
							if (await item?.BinItem.ItemCanTapHandler.CanTapSelection(item?.BinItem))
							await PushAsync(new Views.Stock.StocktakeItemList(item));
						}
						else
						{ 
							await PushAsync(new Views.Stock.StocktakeItemList(item));
						}
                    }
                    catch (System.Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                    }
                });
            }
        }

        /// <summary>
        /// Runs the navigation inside LoadAction with the message "Loading Items"; tap selection
        /// pushes the same page without this wrapper.
        /// </summary>
        private async Task BinSelected(StocktakeBin oBin)
        {
            await LoadAction(async () =>
            {
                try
                {
                    await PushAsync(new Views.Stock.StocktakeItemList(oBin));
                }
                catch (System.Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                }
            }, "Loading Items");

        }


    }
}
