/*
 * Builds the main menu list and routes taps to it. Each entry carries its own command, which
 * pushes a freshly built page, and ItemSelectedCommand just runs that command. Entries are
 * filtered by boolean flags in Xamarin.Essentials Preferences, keyed by permission name. Logging
 * out goes through one routine, whether the user confirms it, a failed login check triggers it or
 * a message requests it. That routine clears the login on a background thread and then rebuilds
 * the navigation stack on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
	/// <summary>
	/// The main menu: one entry for each screen the user starts a job from, shown when the entry's
	/// Permissions setting is on (entries without one always show), then Settings and Log Out.
	/// "ApplicationLogout" logs out and returns to the login page.
	/// </summary>
	public class MainMenuVM : WHListVM<MainMenuListItem>
	{
		/// <summary>
		/// Set by the page: the stored login is checked with the server when the menu appears.
		/// </summary>
		public bool CheckLogin { get; set; }

		private string _UserName;
		public string UserName
		{
			get => _UserName;
			set
			{
				// Equal values, including two nulls, raise no PropertyChanged.
				if (string.Equals(_UserName, value))
					return;

				_UserName = value;
				OnPropertyChanged();
			}
		}

		public MainMenuVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
		{
			// A "ApplicationLogout" message logs out straight away, skipping the confirmation that
			// the Log Out entry asks for.
			AddSubscription("ApplicationLogout", async (sender) => await ApplicationLogout());
		}

		public override string LoadingMessage => "";

		protected override Task<IEnumerable<MainMenuListItem>> LoadDataInternal()
		{
			// Entries that share a permission, such as Build Kit and Disassemble Kit under
			// AccessKitting, appear or disappear together.
			var items = new List<MainMenuListItem>
			{
				Item("Write Off Stock", Permissions.AccessWriteOffStock, () => new Views.WriteOff.BeginWriteOff()),
				Item("Internal Issue", Permissions.AccessInternalIssue, () => new Views.IssueReturn.BeginInternalIssue()),
				Item("Job Issue", Permissions.AccessJobIssue, () => new Views.JobCosting.SelectJob()),
				Item("Build Kit", Permissions.AccessKitting, () => new Views.Kitting.KitSelection(false)),
				Item("Disassemble Kit", Permissions.AccessKitting, () => new Views.Kitting.KitSelection(true)),
				Item("Works Orders", Permissions.AccessWOP, () => new WorksOrderSelection(false)),
				Item("Backflush", Permissions.AccessWOPBackflush, () => new WorksOrderSelection(true)),
				Item("Works Order Wave Pick", Permissions.AccessWOPPicking, () => new WOWaveSelection()),
				Item("Operations", Permissions.AccessWOP, () => new Operations()),
				Item("Despatch Hire Transfers", Permissions.AccessHireTransfer, () => new Views.Hire.DespatchHireTransfers()),
				Item("Receive Hire Transfers", Permissions.AccessHireTransfer, () => new Views.Hire.ReceiveHireTransfers()),
				Item("Receive PO", Permissions.AccessPOP, () => new POSelection()),
				Item("Receive Container", Permissions.AccessContainers, () => new ContainerSelection()),
				Item("PO Returns", Permissions.AccessPOPDespatch, () => new POReturnSelection()),
				Item("Despatch Stock Transfers", Permissions.AccessStockTransferDespatch, () => new DespatchStockTransfersList()),
				Item("Receive Stock Transfers", Permissions.AccessStockTransferReceipt, () => new ReceiveStockTransferSelection()),
				Item("Despatch Packages", Permissions.AccessDespatchPackages, () => new Views.SOP.SOPDespatchPackages()),
				Item("Stock Enquiry", null, () => new Views.Stock.StockAndLocationEnquiry(ShowShippingContainerSelection: true)),
				Item("Add Stock", Permissions.AccessAddStock, () => new Views.Stock.AddStock()),
				Item("Put Away", Permissions.AccessPutAway, () => new Views.Stock.TransferStockBinSelection(StockListReason.Putaway)),
				Item("Transfer Stock", Permissions.AccessSingleItemTransfer, () => new Views.Stock.TransferStockBinSelection(StockListReason.SingleItemStockTransfer)),
				Item("Warehouse Transfer", Permissions.AccessWarehouseTransfer, () => new TransfersList(StockListReason.WarehouseTransfer)),
				Item("Transfers", Permissions.AccessMultiItemTransfer, () => new TransfersList(StockListReason.TransferCreateOffline)),
				Item("Inspect Stock", Permissions.InspectStock, () => new Views.Stock.TransferStockBinSelection(StockListReason.InspectionRequired)),
				Item("Replenishment", Permissions.AccessReplenishment, () => new Views.Stock.ReplenishmentSelection()),
				Item("Stocktake", Permissions.AccessStocktake, () => new Views.Stock.StocktakeList()),
				Item("Dynamic Stocktake", Permissions.AccessDynamicStocktake, () => new Views.Stock.DynamicStocktakeList()),
				Item("Sales Orders", Permissions.AccessSOP, () => new SOPSelection()),
				Item("Amend Despatch", Permissions.AccessSOP, () => new SOPSelection(Models.Classes.Enums.SOPSelectionMode.AmendDespatch)),
				Item("Weighing Scales Despatch", Permissions.AccessWeighingScales, () => new SOPSelection(Models.Classes.Enums.SOPSelectionMode.WeighingScales)),
				Item("Wave Pick", Permissions.AccessWavePick, () => new WaveSelection(null)),
				Item("Wave Pack", Permissions.AccessWavePack, () => new WaveSelection(null, true)),
				Item("Tilted Wave Pick", Permissions.AccessTilted, () => new TiltedWaveSelection()),
				Item("Tote Pack", Permissions.AccessTotePack, () => new TotePackSelection()),
				Item("Van Picker", Permissions.AccessVanPicker, () => new Views.SOP.VanPicker("Van Picker")),
				Item("Van Packer", Permissions.AccessVanPacker, () => new Views.SOP.VanPacker()),
				Item("SOP Returns", Permissions.AccessSOPReturns, () => new SOPReturnSelection()),
				Item("Barcode Scan Tests", null, () => new Views.Infrastructure.BarcodeScanTests()),
				Item("Settings", null, () => new Settings()),
				new MainMenuListItem { Text = "Log Out", AutomationID = "Log Out", Command = LogOutCommand }
			};

			// A permission whose preference key was never stored reads as false, so its entry is
			// hidden. Entries with no permission, such as Settings and Log Out (which sets none),
			// are always kept.
			return Task.FromResult(items.Where(c => c.RequiredPermission == null || Preferences.Get(c.RequiredPermission.ToString(), false)));
		}

		/// <summary>
		/// The page delegate runs only when the command executes, so building the list creates no
		/// pages and each tap pushes a new instance.
		/// </summary>
		MainMenuListItem Item(string text, Permissions? permission, Func<Page> page) => new MainMenuListItem
		{
			Text = text,
			AutomationID = text,
			RequiredPermission = permission,
			Command = new Command(async () => await PushAsync(page()))
		};

		/// <summary>
		/// A new Command is returned on each read; selecting an entry whose Command is null does
		/// nothing.
		/// </summary>
		public override ICommand ItemSelectedCommand =>
			new Command((item) => (item as MainMenuListItem).Command?.Execute(null));

		/// <summary>
		/// Asks for confirmation first; only a yes runs the shared logout routine.
		/// </summary>
		public ICommand LogOutCommand => new Command(async () =>
		{
			if (await RequestYesNo("Confirm Log Out", "Are you sure you want to log out?"))
				await ApplicationLogout();
		});

		/// <summary>
		/// With CheckLogin set, a login the server no longer knows logs the user out.
		/// </summary>
		public async Task LoginIfRequired(UserLogin user)
		{
			if (!CheckLogin)
				return;

			// The flag is cleared before the query, so the check runs once per setting of
			// CheckLogin even if the query throws.
			CheckLogin = false;
			try
			{
				await DataService.QueryLogin(user);
			}
			catch (Exception ex)
			{
				ErrorHandler.HandleError(ex, "Login", false);
				// Any exception from QueryLogin, a network error as well as a rejected login, is
				// reported and then logs the user out.
				await ApplicationLogout();
			}
		}

		/// <summary>
		/// The login page goes in under the menu, which is the root, and the stack pops back to it.
		/// </summary>
		async Task ApplicationLogout()
		{
			// LogOut runs on a thread-pool thread and finishes before the navigation below is
			// queued.
			await Task.Run(() => AppContainer.Container.Resolve<LoginCoordinator>().LogOut());
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Skips the insert when the login page is already at the bottom. For a stack of
				// the menu and Settings, the login page goes under the menu, and popping to root
				// leaves just the login page.
				if (!(NavigationStack[0] is LoginPage))
					InsertPageBefore(new LoginPage(), NavigationStack[0]);
				await PopToRootAsync();
			});
		}
	}
}
