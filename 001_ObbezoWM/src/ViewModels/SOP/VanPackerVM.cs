/*
 * Shows a searchable list of van picks loaded from the data service and reloads it whenever a
 * "VanPicksListRefresh" message arrives. A tap or a scan opens a pick, and both go through
 * ItemSelectedCommand: a scan of the ObbeZo barcode type is matched against item names and then
 * executed as if tapped. Opening a pick fetches its first sales order and pushes a despatch page
 * for it. Exceptions in each member are passed to the container's error handler instead of being
 * thrown.
 */
using System;
using Autofac;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Obbezo.WM.ViewModels.Base;
using System.Collections.Generic;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Views.SOP;
using System.Linq;
using System.ComponentModel;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models;


namespace Obbezo.WM.ViewModels.SOP
{
	public class VanPackerVM : WHListWithSearchVM<ObbezoWABVanPick>, IScanHandler
	{

		public override string LoadingMessage => "Loading Vans";

		public VanPackerVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
			:base(ds, repo, errorHandler)
		{
			try
			{
				#region Pubsub messages

				// The reload passes true to LoadData, so each published message fetches the van
				// picks again.
				AddSubscription("VanPicksListRefresh", async service => await LoadData(true));

				#endregion
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}

		}



		protected override async Task<IEnumerable<ObbezoWABVanPick>> LoadDataInternal()
		{
			try
			{
				return await DataService.GetObbezoWABVanPicks();
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
				// After reporting an error the method yields null instead of a list.
				return null;
			}
		}

		protected override void FilterList()
		{
			try
			{
				base.FilterList();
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
				if (barcode.Type == BarcodeType.ObbeZo)
				{
					SelectByFilter(barcode.Value);
				}
				else
				{
					RequestAlert("Invalid Selection", "Please scan a Van to select it.", "OK", WMSoundPlayer.Sounds.Error);
				}
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

		private void SelectByFilter(string value)
		{
			try
			{
				// The match is exact and case-sensitive, and the first pick with that name wins; a
				// scan that matches nothing is ignored without an alert.
				var itemToSelect = ListItems.FirstOrDefault(c => c.Name == value);
				if (itemToSelect != null)
				{
					ItemSelectedCommand.Execute(itemToSelect);
				}

			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

		public override ICommand ItemSelectedCommand
		{
			get
			{
				try
				{
					// The getter builds a new Command on each read, so each access returns a
					// separate instance.
					return new Command<ObbezoWABVanPick>(async (item) =>
					{
						try
						{
							// A pick may be opened when no other pick is ReadyToPick, or when it
							// is ready itself. With A ready and B not, selecting B alerts, while
							// selecting A goes ahead.
							if (ListItems.Where(w => w.ReadyToPick && w.ObbezoWABVanPickID != item.ObbezoWABVanPickID).FirstOrDefault() == null || item.ReadyToPick)
							{
								SOPOrderReturn firstSalesOrder = await DataService.GetVanPackerFirstSalesOrder(item.ObbezoWABVanPickID);
								// A null result means the pick has no sales order, so the alert
								// replaces navigation.
								if (firstSalesOrder != null)
									await PushAsync(new DespatchSOP(firstSalesOrder, true));
								else
									RequestAlert("Van Pack", "No sales orders have been selected.", "OK", WMSoundPlayer.Sounds.Error);
							}
							else
							{
								RequestAlert("Van Pack", "Current van pick(s) must be completed.", "OK", WMSoundPlayer.Sounds.Error);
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
