/*
 * Lets the user pick a warehouse from a searchable list, loading either every warehouse or only
 * those of the last stored username, depending on IsAllWarehouses. What a selection does depends
 * on OnChangeWarehouse. When it is set, the chosen item (or null on back) goes to that callback,
 * and the page pops only if the callback returns true. When it is unset, the choice is written
 * into the current user login, refreshed through the data service and saved locally. The warehouse
 * item cache is then rebuilt before the main menu is pushed. IsAllWarehouses is read when data
 * loads, so it needs setting before then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FormsToolkit;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq.Expressions;
using FFImageLoading;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using EL = Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Classes;
using Xamarin.Essentials;
using Obbezo.WM.Models.Interfaces;
using Autofac;
using Obbezo.WM.Models;

namespace Obbezo.WM.ViewModels.Infrastructure
{
	public class SelectWarehouseVM : WHListWithSearchVM<ObbezoWABUserWarehouse>
	{
		IAppDataCoordinator AppDataCoordinator;

		private Func<ObbezoWABUserWarehouse, Task<bool>> soa;

		public bool IsAllWarehouses;
		/// <summary>
		/// Setting a different callback also raises change notification for ItemSelectedCommand, so
		/// bindings re-read the getter and receive a command built for the new mode.
		/// </summary>
		public Func<ObbezoWABUserWarehouse, Task<bool>> OnChangeWarehouse
        {
			get { return soa; }
			set
			{
				var nv = value;

				if (Equals(soa, nv))
					return;

				soa = nv;

				OnPropertyChanged(nameof(ItemSelectedCommand));
				OnPropertyChanged(nameof(OnChangeWarehouse));
			}
		}

		private string sob = "Select Warehouse";
		public string SelectWarehouseTitle
		{
			get { return sob; }
			set
			{
				if (string.Equals(sob,value, StringComparison.Ordinal))
					return;

				sob = value;

				OnPropertyChanged("SelectWarehouseTitle");
			}
		}

		public SelectWarehouseVM(
		  IWABDataService ds,
		 IAsyncLocalRepository repo,
			IErrorHandler errorHandler,
			IAppDataCoordinator appData)
			: base(ds, repo, errorHandler)
		{
			try
			{
				AppDataCoordinator = appData;

			}
			catch(Exception ex)
            {
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }

			
		}

		public override string LoadingMessage
		{
			get
			{
				if (IsAllWarehouses)
					return "Loading Warehouses";

				return "Loading User Warehouses";
			}
		}

		protected async override Task<IEnumerable<ObbezoWABUserWarehouse>> LoadDataInternal()
		{
			try
			{
				if (IsAllWarehouses)
				{
					return await DataService.GetAllObbezoWABUserWarehouses();
				}
				else
				{
					// Falls back to an empty username when nothing is stored under "LastUsername".
					var u = Xamarin.Essentials.Preferences.Get("LastUsername", "");
					return await DataService.GetObbezoWABUserWarehouses(u);
				}
			}
			catch(Exception ex)
            {
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
				// A failed load is reported without rethrowing, and null is returned as the load
				// result.
				return null;
            }
		}

		protected override void FilterList()
		{
			// Null or empty filter text removes any filter so the full list shows again.
			if (string.IsNullOrEmpty(FilterText))
			{
				ListItems.ClearFilter();
				return;
			}

			// Starts from an always-true predicate and ANDs in each item's own SearchFunction
			// applied to the filter text, then compiles it for the list filter.
			Expression<Func<ObbezoWABUserWarehouse, bool>> f = PredicateBuilder.True<ObbezoWABUserWarehouse>();

			if (!string.IsNullOrEmpty(FilterText))
				f = f.And(c => c.SearchFunction.Invoke(c, FilterText));

			ListItems.Filter(f.Compile());
		}

		public async void OnBackButtonPressed()
		{
			try
			{
				// Passing null to the callback signals that no warehouse was chosen; with no
				// callback set, the back press does nothing here.
				if (OnChangeWarehouse != null)
					await OnChangeWarehouse.Invoke(null);
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

		public override ICommand ItemSelectedCommand
		{
			get
			{
				try
				{
					// A new command is built on every read, capturing whichever mode the callback
					// currently selects.
					if(OnChangeWarehouse != null)
						return new Command<ObbezoWABUserWarehouse>(async item =>
						{
							try
							{
								// The page pops only when the callback accepts the chosen
								// warehouse.
								if (await OnChangeWarehouse.Invoke(item))
									await PopAsync();
							}
							catch (Exception ex)
							{
								AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
							}
						});

					return new Command<ObbezoWABUserWarehouse>(async item =>
					{
						try
						{
							var UserInfo = await Models.Context.AppContext.Instance.GetCurrentUserLogin();
							UserInfo.WarehouseID = item.WarehouseID;
							UserInfo.WarehouseName = item.WarehouseName;

							// The server's answer for the new warehouse supplies the company name
							// and encrypted integrated user name, which are copied back before the
							// login is saved.
							var newInfo = await DataService.QueryLogin(UserInfo);

							UserInfo.CompanyName = newInfo.CompanyName;
							UserInfo.IntegratedUserNameEncrypted = newInfo.IntegratedUserNameEncrypted;

							await LocalRepo.Update(UserInfo, true);

							
							App.AppCenterSetUserId($"{UserInfo.Username}|{UserInfo.CompanyName}");

							// If a cache refresh is already running, this whole step is skipped,
							// including navigation to the main menu.
							if (AppDataCoordinator.IsUpdateCacheRunning == false)
							{
								// The session option "*BypassLoadingApplicationData" skips only
								// the cache refresh; navigation still happens.
								if (!UserInfo.SessionOptions.Contains("*BypassLoadingApplicationData"))
								{
									// Raising the flag before the await makes a second selection
									// during the refresh fall through the check above.
									AppDataCoordinator.IsUpdateCacheRunning = true;
									try
									{
										await AppDataCoordinator.UpdateWarehouseItemsCache();
									}
									finally
									{
										// The flag is cleared whether or not the refresh throws.
										AppDataCoordinator.IsUpdateCacheRunning = false;
									}

								}											

								await PushAsync(new MainMenuPage(false));

							}
						}
						catch (Exception ex)
						{
							AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
						}
					});
				}
				catch (Exception ex)
				{
					AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
					return null;
				}
			}
		}
	}
	
}
