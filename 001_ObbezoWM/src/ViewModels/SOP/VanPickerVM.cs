/*
 * Lists warehouse zones, marks the zones already assigned to the current user as selected, and
 * lets the user toggle selections and confirm them. Confirm depends on the local setting
 * "EnableSOPZonePickingRestriction" and on the page just below this one in the navigation stack.
 * With the setting on and that page being Settings, WaveSelection or SOPSelection, the selected
 * zones are stamped with the user's login, posted, and the page is popped; for the two selection
 * pages their view model is then reloaded. In every other case the selected zones are used to
 * fetch a sales order and open a despatch page. Going back posts a van picker logout only when the
 * setting is not true.
 */
using System;
using Autofac;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Obbezo.WM.ViewModels.Base;
using System.Collections.Generic;
using Obbezo.WM.Models.Context;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using Obbezo.WM.Views.SOP;
using System.Linq;
using System.ComponentModel;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models;
using Obbezo.WM.Models.SOP;


namespace Obbezo.WM.ViewModels.SOP
{
	public class VanPickerVM : WHListWithSearchVM<ObbezoWABZone>, IScanHandler
	{

		public override string LoadingMessage => "Loading Zones";


		public VanPickerVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
			: base(ds, repo, errorHandler)
		{
			try
			{
				PropertyChanged += VanPickerVM_PropertyChanged;
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}


		protected override async Task<IEnumerable<ObbezoWABZone>> LoadDataInternal()
		{
			try
			{
				var zoneList =  await DataService.GetObbezoWABZones();
				var zoneUsers = await DataService.GetObbezoWABZoneUsers();
				foreach (var zone in zoneUsers)
				{
					// Usernames are compared in lower case, and the login is read synchronously
					// through Result. Each assigned zone ID is expected to be in zoneList;
					// otherwise Find yields null, the exception is reported and the load returns
					// null.
					if (zone.CurrentLoggedInUserName.ToLower() == AppContext.Instance.GetCurrentUserLogin().Result.Username.ToLower())
						zoneList.Find(x => x.ObbezoWABZoneID == zone.ObbezoWABZoneID).IsSelected = true;
				}
				return zoneList;
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
				return null;
			}
		}

		private void VanPickerVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{

				}
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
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
					RequestAlert("Invalid Selection", "Please scan a Zone to select it.", "OK", WMSoundPlayer.Sounds.Error);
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

		public void OnBackButtonPressed()
		{
			try
			{
				#region Custom Back Button Action
				// The work is queued to the main thread, so this method returns before the logout
				// and the pop have finished.
				Device.BeginInvokeOnMainThread(async () =>
				{
					bool esczpr;
					// A missing setting or an unparseable value leaves esczpr false, which counts
					// as restriction off and so triggers the logout.
					bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableSOPZonePickingRestriction", false))?.Value, out esczpr);

					if (!esczpr)
					{
						await DataService.PostVanPickerLogout();
					}

					await PopAsync();
				});
				#endregion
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
				return new Command(() =>
				{
				});
			}
		}


		public ICommand ConfirmCommand
		{
			get
			{
				try
				{
					return new Command(async () =>
					{
						try
						{
							// The three restricted branches below read NavigationStack[Count - 2],
							// the page beneath this one, so they need at least two pages on the
							// stack.
							var thisPickerSelectedZones = ListItems.Where(w => w.IsSelected).ToList();

							bool esczpr;
							bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableSOPZonePickingRestriction", false))?.Value, out esczpr);


							#region IN User Zones
							// Settings --> Zones
							if (esczpr && NavigationStack[NavigationStack.Count - 2].GetType() == typeof(Views.Settings)) //conifm action will send the users current selected zones and go back to //Setting
							{
								// The posted zones carry the lower-cased login, matching the
								// lower-case comparison used when zones are loaded.
								foreach (var item in thisPickerSelectedZones)
								{
									item.CurrentLoggedInUserName = AppContext.Instance.GetCurrentUserLogin().Result.Username.ToLower();
								}
								await DataService.PostUserCurrentZones(thisPickerSelectedZones);
								await PopAsync();
							}
							else if (esczpr && NavigationStack[NavigationStack.Count - 2].GetType() == typeof(Views.WaveSelection)) //confirm button needs to send the zones and force a refresh on wave selection
							{
								foreach (var item in thisPickerSelectedZones)
								{
									item.CurrentLoggedInUserName = AppContext.Instance.GetCurrentUserLogin().Result.Username.ToLower();
								}

								// The view model is captured before the pop, because after it the
								// index no longer points at that page.
								var _viewModel = (WaveSelectionVM)NavigationStack[NavigationStack.Count - 2].BindingContext;

								await DataService.PostUserCurrentZones(thisPickerSelectedZones);

								await PopAsync();

								// The reload runs after the post, so the wave list is rebuilt from
								// the zones just sent.
								await _viewModel.LoadData(true);

							}
							else if (esczpr && NavigationStack[NavigationStack.Count - 2].GetType() == typeof(Views.SOPSelection)) //confirm button needs to send the zones and force a refresh on sop selection
							{
								foreach (var item in thisPickerSelectedZones)
								{
									item.CurrentLoggedInUserName = AppContext.Instance.GetCurrentUserLogin().Result.Username.ToLower();
								}

								var _viewModel = (SOPSelectionVM)NavigationStack[NavigationStack.Count - 2].BindingContext;

								await DataService.PostUserCurrentZones(thisPickerSelectedZones);
								await PopAsync();

								await _viewModel.LoadData(true);

							}
							#endregion
							else
							{
								// With nothing selected, no sales order is requested and only the
								// alert is shown.
								if (thisPickerSelectedZones.Count() > 0)
								{
									var salesOrder = await DataService.GetVanPickerSalesOrder(true, thisPickerSelectedZones);

									if (salesOrder != null)
										await PushAsync(new DespatchSOP(salesOrder, false, true, thisPickerSelectedZones));
									else
									{
										// When no order is returned, a placeholder order with
										// empty strings, customer 0 and DateTime.MinValue is
										// passed, so the despatch page still opens with the chosen
										// zones.
										await PushAsync(new DespatchSOP(new SOPOrderReturn() {  BeingPickedBy = string.Empty, CustomerAccountNo = string.Empty,  CustomerID = 0, CustomerName = string.Empty, DocumentNo = string.Empty, HeaderPromisedDate =  DateTime.MinValue, Priority = string.Empty }, false, true, thisPickerSelectedZones));
									}
								}
								else
									RequestAlert("Van Pick", "Zone selection is required.", "OK", WMSoundPlayer.Sounds.Error);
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
		public ICommand SelectAllCommand
		{
			get
			{
				try
				{
					return new Command(async () =>
					{
						try
						{
							// The command toggles the whole list. If any zone is unselected, all
							// become selected; otherwise all are cleared. With 3 zones and 1
							// selected, one press selects all 3 and the next clears them.
							if (ListItems.Where(w => !w.IsSelected).Count() > 0)
							{
								foreach (ObbezoWABZone item in ListItems.Where(w => !w.IsSelected))
								{
									item.IsSelected = true;
								}
							}
							else
							{
								foreach (ObbezoWABZone item in ListItems.Where(w => w.IsSelected))
								{
									item.IsSelected = false;
								}
							}
							// The filter is cleared after either branch.
							ListItems.ClearFilter();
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
