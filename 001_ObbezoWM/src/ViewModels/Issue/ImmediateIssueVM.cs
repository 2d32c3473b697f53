/*
 * Builds a list of internal issue or return lines from scans and posts them together. A bin scan
 * sets BinName. A stock item scan either bumps the existing line for the same item and bin, or
 * fetches the item and its bin stock, creates a line that copies ActiveRequest's job, area, date
 * and references, and adds it to ListItems. ActiveRequest is switched to the line being scanned,
 * so each new line takes its header fields from the previous one. Confirm posts the lines one at a
 * time and removes each line that posted.
 */
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Issue.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;
using BarcodeType = Obbezo.WM.Models.Infrastructure.BarcodeType;
using Command = Xamarin.Forms.Command;

namespace Obbezo.WM.ViewModels.Issue
{
	/// <summary>
	/// Scanning screen of an internal issue or return: a bin scan sets the current bin, item scans
	/// add or bump lines for that bin, and confirm posts every line.
	/// </summary>
	public class ImmediateIssueVM : WHListVM<InternalIssue>, Classses.IScanHandler
	{
		readonly IStockItemCoordinator StockItemCoordinator;

		/// <summary>
		/// Serves both as the current line and as the template whose header fields new lines copy.
		/// </summary>
		InternalIssue mActiveRequest;
		public InternalIssue ActiveRequest
		{
			get => mActiveRequest;
			set
			{
				if (Equals(mActiveRequest, value)) return;
				mActiveRequest = value;
				OnPropertyChanged();
			}
		}

		SelectSerialsVM mSelectSerialsVM;
		public SelectSerialsVM SelectSerialsVM
		{
			get => mSelectSerialsVM;
			set
			{
				if (Equals(mSelectSerialsVM, value)) return;
				mSelectSerialsVM = value;
				OnPropertyChanged();
			}
		}

		string mBinName;
		public string BinName
		{
			get => mBinName;
			set
			{
				if (string.Equals(mBinName, value, StringComparison.Ordinal)) return;
				mBinName = value;
				// BinNameSelected is computed from BinName, so its change is raised here as well.
				OnPropertyChanged(nameof(BinNameSelected));
				OnPropertyChanged();
			}
		}

		public bool BinNameSelected => !string.IsNullOrEmpty(BinName);

		public string ActionText => $"Confirm {ActiveRequest.Action}";

		public override string LoadingMessage => "Loading lines to issue";

		public ImmediateIssueVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, InternalIssue oInternalIssue) : base(ds, repo, errorHandler)
		{
			try
			{
				StockItemCoordinator = sic;
				ActiveRequest = oInternalIssue;
				ActiveRequest.ShowUnAssignedTraceables = false;
				// IsIssue on the passed request decides between the issue and the return title.
				Title = ActiveRequest.IsIssue ? "Issue Stock" : "Return Stock";
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
			}
		}

		public async Task HandleScan(Barcode barcode)
		{
			try
			{
				switch (barcode.Type)
				{
					case BarcodeType.Location:
						BinName = barcode.DisplayName;
						// If the active request is already a listed line, it is replaced by a new
						// request that carries only the header fields. The listed line is left
						// untouched and stops being the active one when the bin changes.
						if (ListItems.Contains(ActiveRequest))
							ActiveRequest = new InternalIssue { Action = ActiveRequest.Action, SiJcJob = ActiveRequest.SiJcJob, SiJcChd = ActiveRequest.SiJcChd, SiJcPhaseID = ActiveRequest.SiJcPhaseID, SiJcStageID = ActiveRequest.SiJcStageID,
								SiJcActivityID = ActiveRequest.SiJcActivityID, InternalArea = ActiveRequest.InternalArea, IssueDate = ActiveRequest.IssueDate, Reference = ActiveRequest.Reference, SecondReference = ActiveRequest.SecondReference, ShowUnAssignedTraceables = false };
						break;
					// These three barcode types are handled alike; barcode.ForeignID is used as
					// the stock item ID.
					case BarcodeType.PlantScannedSageId:
					case BarcodeType.StockItemScannedSageId:
					case BarcodeType.StockItem:
						await HandleStockItemScan(barcode);
						break;
					default:
						// Unrecognised types raise an alert instead of throwing, so the catch
						// below only sees failures from the handlers.
						RequestAlert("Invalid Entry", $"The barcode '{barcode.Value}' was not recognised as a Bin or Stock Item.", "OK", WMSoundPlayer.Sounds.Error);
						break;
				}
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
			}
		}

		/// <summary>
		/// A reload returns the lines already in memory without fetching from the server, so a
		/// refresh keeps the scanned lines.
		/// </summary>
		protected override async Task<IEnumerable<InternalIssue>> LoadDataInternal() => ListItems.ToList();

		async Task HandleStockItemScan(Barcode barcode)
		{
			if (string.IsNullOrEmpty(BinName))
			{
				RequestAlert("No Bin", "Please check-in to a bin before scanning items", "OK", WMSoundPlayer.Sounds.Error);
				return;
			}

			// A line is keyed by stock item and bin name, as in the write-off screen.
			var request = ListItems.FirstOrDefault(l => l.StockItemID == barcode.ForeignID && l.BinItem.Name == BinName);
			// ActiveRequest is switched before the lookups below. After a failed lookup, it holds
			// the new request that was never added to the list.
			bool addToList = request == null;
			if (addToList)
				request = new InternalIssue
				{
					Action = ActiveRequest.Action, SiJcJob = ActiveRequest.SiJcJob, SiJcChd = ActiveRequest.SiJcChd,
					SiJcPhaseID = ActiveRequest.SiJcPhaseID, SiJcStageID = ActiveRequest.SiJcStageID, SiJcActivityID = ActiveRequest.SiJcActivityID,
					InternalArea = ActiveRequest.InternalArea, IssueDate = ActiveRequest.IssueDate, Reference = ActiveRequest.Reference,
					SecondReference = ActiveRequest.SecondReference, QuantitySelected = 1, ShowUnAssignedTraceables = false
				};
			ActiveRequest = request;

			// A repeat scan of a listed item and bin does not fetch the item again; it only
			// records any traceable in the barcode and adds one to the quantity.
			if (!addToList)
			{
				await ActiveRequest.AddComplexTraceableToStockQuantityRecord(barcode);
				TryIncreaseQuantity(barcode);
				return;
			}

			// A null result ends the scan with an alert, and no line is added.
			var si = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);
			if (si == null)
			{
				RequestAlert("Error", "Could not find a Stock Item with barcode " + barcode.Value, "Ok", WMSoundPlayer.Sounds.Error);
				return;
			}
			si.RecordNosOnGoodsReceived = true;
			IEnumerable<BinItem> binItems = null;
			// binItems is assigned only inside the lambda. If it was never assigned, the ?. below
			// treats that as the bin not being found.
			await LoadAction(async () => binItems = await DataService.GetBinItems(si.StockItemID), "Validating Stock Location");
			// The bin is matched by exact name against the scanned BinName.
			var bin = binItems?.FirstOrDefault(c => c.Name == BinName);
			if (bin == null)
			{
				RequestAlert("Error", $"Stock Item '{si.ItemCode}' not found in bin '{BinName}'", "Ok", WMSoundPlayer.Sounds.Error);
				return;
			}

			request.StockItem = si;
			request.BinItem = bin;
			// The requested quantity is the bin's whole current quantity, with null treated as 0.
			// A bin holding 12 gives 12.
			request.StockUnitQuantityRequested = bin.CurrentQuantity.GetValueOrDefault();
			request.ClearSelected();
			// Traceable items also get a serial selection view model, built by the container
			// factory from this request.
			if (request.IsTraceable)
				SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>().Invoke(request, true);
			await request.AddComplexTraceableToStockQuantityRecord(barcode);
			TryIncreaseQuantity(barcode);
			// The line is added last, so the list only gains lines that passed every check above.
			ListItems.Add(request);
		}

		/// <summary>
		/// The line's own IncreaseQuantityCommand decides whether another unit may be added; the
		/// barcode is passed as its parameter.
		/// </summary>
		void TryIncreaseQuantity(Barcode barcode)
		{
			if (ActiveRequest.IncreaseQuantityCommand.CanExecute(null))
				ActiveRequest.IncreaseQuantityCommand.Execute(barcode);
			else
				RequestAlert("Invalid Action", "Cannot increase quantity, ensure there is sufficient free stock.", "OK", WMSoundPlayer.Sounds.Error);
		}

		/// <summary>
		/// Tapping a line does nothing.
		/// </summary>
		public override ICommand ItemSelectedCommand => new Command(() => { });

		public ICommand ItemRemoveCommand => new Command<InternalIssue>(line => ListItems.Remove(line));

		/// <summary>
		/// The command is enabled only while ListItems has at least one line.
		/// </summary>
		public ICommand ConfirmIssueCommand => new RelayCommand(() => ConfirmIssue(), () => ListItems.Count > 0, ListItems);

		/// <summary>
		/// This is async void, so every failure must be caught inside; the outer catch reports them
		/// as an alert.
		/// </summary>
		async void ConfirmIssue()
		{
			try
			{
				if (!await RequestYesNo("Confirm", $"Are you sure you want to {ActiveRequest.Action.ToString().ToLower()} the items listed?"))
					return;

				// Lines are posted one at a time; a failure leaves the lines not yet posted listed.
				var posted = new List<InternalIssue>();
				try
				{
					await LoadAction(async () =>
					{
						foreach (var line in ListItems.ToList())
						{
							await DataService.PostStockIssueAsync(line, false);
							posted.Add(line);
						}
					}, "Posting Stock");
				}
				finally
				{
					// Removal runs in finally, so lines that posted are taken off even when a
					// later one fails. With 5 lines and a failure on the third, 2 are removed and
					// 3 stay. If the exception escapes LoadAction, the toast and reset below are
					// skipped.
					posted.ForEach(l => ListItems.Remove(l));
				}
				MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Stock {ActiveRequest.Action} posted", 3));

				// Clearing the bin means the next batch must start with a bin scan.
				ActiveRequest.Reset();
				BinName = "";
			}
			catch (Exception e)
			{
				RequestAlert("Error", $"{ActiveRequest.Action} Failed - {e.Message}", "Ok", WMSoundPlayer.Sounds.Error);
			}
		}

		/// <summary>
		/// This is an Autofac delegate factory: callers supply the InternalIssue, and the container
		/// fills the other constructor parameters.
		/// </summary>
		public delegate ImmediateIssueVM Factory(InternalIssue oInternalIssue);
	}
}
