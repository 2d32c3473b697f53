/*
 * Builds a list of write-off lines from barcode scans and posts them on confirmation. A bin scan
 * sets BinName. An item scan, either direct or via a shipping-container lookup that is rewritten
 * into an item scan, finds the listed line for that item and bin or creates one. The bin is then
 * validated against the item's stock locations before the quantity is raised. ActiveRequest is the
 * shared working line: it starts as the header request passed in, and every new line copies its
 * category, date and references. A bin must be scanned before any item, and confirming posts every
 * line, then clears the bin and the list.
 */
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.WriteOff;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Web;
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
using StockItem = Obbezo.WM.Models.Stock.StockItem;
using TraceableType = Obbezo.WM.Models.Stock.TraceableType;

namespace Obbezo.WM.ViewModels.Issue
{
	public class ImmediateWriteOffVM : WHListVM<Models.Objects.WriteOff.Requests.WriteOff>, Classses.IScanHandler
	{
		/// <summary>
		/// Looks up stock items by the scanned barcode's foreign ID.
		/// </summary>
		IStockItemCoordinator mStockItemCoordinator;
		IStockItemCoordinator StockItemCoordinator
		{
			get => mStockItemCoordinator;
			set
			{
				if (Equals(mStockItemCoordinator, value)) return;

				mStockItemCoordinator = value;
				OnPropertyChanged();
			}
		}
		/// <summary>
		/// Read once in the constructor. It is true only when the local setting exists and its
		/// value parses as true, so "True" enables it, while a missing setting or "yes" disables
		/// it.
		/// </summary>
		bool _EnableShippingContainers;

		/// <summary>
		/// The line being edited. New lines copy header fields from it, so it must never be null
		/// when an item is scanned.
		/// </summary>
		Models.Objects.WriteOff.Requests.WriteOff mActiveRequest;
		public Models.Objects.WriteOff.Requests.WriteOff ActiveRequest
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
				// BinNameSelected is derived from BinName, so its change is raised here as well.
				OnPropertyChanged(nameof(BinNameSelected));
				OnPropertyChanged();
			}
		}

		public bool BinNameSelected => !string.IsNullOrEmpty(BinName);

		public override string LoadingMessage => "Loading lines to write off";

		ImmediateWriteOffVM mParentVM;

		public ImmediateWriteOffVM ParentVM
		{
			get => mParentVM;
			internal set
			{
				if (Equals(mParentVM, value)) return;

				mParentVM = value;
				OnPropertyChanged();
			}
		}

		public ImmediateWriteOffVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, Models.Objects.WriteOff.Requests.WriteOff oWriteOff) : base(ds, repo, errorHandler)
		{
			try
			{
				StockItemCoordinator = sic;
				ActiveRequest = oWriteOff;
				ActiveRequest.ShowUnAssignedTraceables = false;
				Title = "Write Off Stock";
				// Constructors cannot await, so the repository lookup blocks on Result.
				_EnableShippingContainers = bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnableShippingContainers").Result?.Value, out var esc) && esc ? true : false;
			}
			catch (Exception e)
			{
				// Errors are reported rather than thrown, so the view model is still created with
				// whatever was set before the failure.
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
			}
		}

		public async Task HandleScan(Barcode barcode)
		{
			try
			{
				switch (barcode.Type)
				{
					// A new bin starts a new line (a listed line keeps its item) so the next item
					// scan is looked up fresh against that bin.
					case BarcodeType.Location:
						BinName = barcode.DisplayName;
						// The current line is replaced only if it is already listed. An unlisted
						// one, such as the initial header request, is kept and reused.
						if (ListItems.Contains(ActiveRequest))
							ActiveRequest = new Models.Objects.WriteOff.Requests.WriteOff { WriteOffCategory = ActiveRequest.WriteOffCategory, WriteOffDate = ActiveRequest.WriteOffDate, Reference = ActiveRequest.Reference, SecondReference = ActiveRequest.SecondReference, ShowUnAssignedTraceables = false };
						break;
					// For these types ForeignID carries the stock item ID.
					case BarcodeType.PlantScannedSageId:
					case BarcodeType.StockItemScannedSageId:
					case BarcodeType.StockItem:
						await HandleStockItemScan(barcode);
						break;
					case BarcodeType.Bag:
					case BarcodeType.Box:
					case BarcodeType.Pallet:
					case BarcodeType.Container:
					case BarcodeType.Vehicle:
					case BarcodeType.Tote:
						if (_EnableShippingContainers)
						{
							// Relies on the container barcode types being declared in the same
							// order as ShippingContainerType, offset from Bag;
							// reordering either enum maps to the wrong container type.
							List<BinItemSelection> lines = await new RestService().GetShippingContainerDetails(barcode.DisplayName, (Models.Classes.Enums.ShippingContainerType)(barcode.Type - BarcodeType.Bag));
							// Only the first container line is used. With no lines, the container
							// is treated as unrecognised.
							if (lines.Count > 0)
							{
								// The scan is rewritten to look like an item scan. It takes the
								// container's bin and item and, for traceable items, the quantity
								// and the first traceable's ID. Complex items set the batch number
								// and Serial items set the serial number. Other traceable types
								// change only the barcode type and quantity.
								BinName = lines.First().BinName;
								barcode.ForeignID = lines.First().StockItemID;
								if (lines.First().StockItem.TraceableType != TraceableType.None)
								{
									barcode.Type = BarcodeType.PlantScannedSageId;
									barcode.BarCodeQuantity = lines.First().QuantitySelected;
									switch (lines.First().StockItem.TraceableType)
									{
										case TraceableType.Complex:
											barcode.BarCodeBatchNumber = lines.First().TraceableItems.First().IdentificationNo;
											barcode.BarCodeBatchSerialNumber = barcode.BarCodeBatchNumber;
											break;
										case TraceableType.Serial:
											barcode.BarCodeSerialNumber = lines.First().TraceableItems.First().IdentificationNo;
											barcode.BarCodeBatchSerialNumber = barcode.BarCodeSerialNumber;
											break;
									}
								}
								// BinName was set just above, so the bin check in
								// HandleStockItemScan passes.
								await HandleStockItemScan(barcode);
							}
							else
								RequestAlert("Invalid Entry", $"The barcode '{barcode.Value}' was not recognised as a Shipping Container.", "OK", WMSoundPlayer.Sounds.Error);
						}
						else
							RequestAlert("Invalid Entry", $"Shipping containers are not enabled, this barcode type is not recognised.", "OK", WMSoundPlayer.Sounds.Error);
						break;
					default:
						RequestAlert("Invalid Entry", $"The barcode '{barcode.Value}' was not recognised as a Bin or Stock Item.", "OK", WMSoundPlayer.Sounds.Error);
						break;
				}
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
			}
		}

		protected override async Task<IEnumerable<Models.Objects.WriteOff.Requests.WriteOff>> LoadDataInternal()
		{
			try
			{
				// Returns a copy of the already scanned lines, so a refresh re-lists only what is
				// in memory. A failure yields null.
				return ListItems.ToList();
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
				return null;
			}
		}

		async Task HandleStockItemScan(Barcode barcode)
		{
			try
			{
				bool addToList = false;

				if (string.IsNullOrEmpty(BinName))
				{
					RequestAlert("No Bin", "Please check-in to a bin before scanning items", "OK", WMSoundPlayer.Sounds.Error);
					return;
				}

				// A line matches on both item ID and bin name, so the same item in two bins gives
				// two lines.
				Models.Objects.WriteOff.Requests.WriteOff Request = ListItems.Where(l => l.StockItemID == barcode.ForeignID && l.BinItem.Name == BinName).FirstOrDefault();

				if (Request != null)
				{
					ActiveRequest = Request;
				}
				else
				{
					addToList = true;
					// The new line starts with a quantity of 1 and is not listed until its bin has
					// been validated below.
					Request = new Models.Objects.WriteOff.Requests.WriteOff()
					{
						WriteOffCategory = ActiveRequest.WriteOffCategory,
						WriteOffDate = ActiveRequest.WriteOffDate,
						Reference = ActiveRequest.Reference,
						SecondReference = ActiveRequest.SecondReference,
						WarehouseID = ActiveRequest.WarehouseID,
						QuantitySelected = 1,
						ShowUnAssignedTraceables = false
					};
					ActiveRequest = Request;
				}

				//if the requested stock item is already there, just increase the quantity
				if (Request.StockItem != null && barcode.ForeignID == Request.StockItem?.StockItemID)
				{
					// A line with no bin cannot be increased, so the scan is ignored silently.
					if (Request.BinItem == null)
						return;

					ActiveRequest.StockItem.RecordNosOnGoodsReceived = true;//no validations currently
					await ActiveRequest.AddComplexTraceableToStockQuantityRecord(barcode);
					await TryIncreaseQuantity(barcode);
					return;
				}
				else
				{
					//load the item
					var si = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);
					if (si != null)
					{
						si.RecordNosOnGoodsReceived = true;
						//is it in a bin I am binning to... 
						IEnumerable<BinItem> binItems = null;
						await LoadAction(async () => 
						{
							binItems = await DataService.GetBinItems(si.StockItemID);
						},"Validating Stock Location");

						// Bin names must match exactly, including case.
						var matchingBins = binItems.Where(c => c.Name == BinName);

						if (matchingBins.Count() > 0)
						{
							// The lambda is not awaited, so this method returns before the line is
							// filled in and listed. Errors inside are handled within the lambda.
							Device.BeginInvokeOnMainThread(async () =>
							{
								try
								{
								Request.StockItem = si;
								Request.BinItem = matchingBins.First();
								// The requested quantity is the bin's current stock, or 0 when
								// that is unknown.
								Request.StockUnitQuantityRequested = Request.BinItem.CurrentQuantity.GetValueOrDefault();
								Request.ClearSelected();
								if (Request.IsTraceable)
									SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>().Invoke(Request, true);
								
								await ActiveRequest.AddComplexTraceableToStockQuantityRecord(barcode);
								await TryIncreaseQuantity(barcode);

								// Listing happens last, so a failed bin check leaves the list
								// unchanged. ActiveRequest still points to the unlisted new line.
								if (addToList)
									ListItems.Add(Request);
								}
								catch (Exception ex)
								{
									AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
								}
							});
						}
						else
						{
							RequestAlert("Error", $"Stock Item '{si.ItemCode}' not found in bin '{BinName}'", "Ok", WMSoundPlayer.Sounds.Error);
						}
					}
					else
						RequestAlert("Error", "Could not find a Stock Item with barcode " + barcode.Value, "Ok", WMSoundPlayer.Sounds.Error);
				}
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
			}
		}

		/// <summary>
		/// Delegates to the active line's IncreaseQuantityCommand and passes the barcode. The user
		/// is alerted when the command refuses.
		/// </summary>
		async Task TryIncreaseQuantity(Barcode barcode)
		{
			try
			{
				if (ActiveRequest.IncreaseQuantityCommand.CanExecute(null))
				{
					ActiveRequest.IncreaseQuantityCommand.Execute(barcode);
				}
				else
				{
					RequestAlert("Invalid Action", $"Cannot increase quantity, ensure there is sufficient free stock.", "OK", WMSoundPlayer.Sounds.Error);
				}
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
			}
		}

		public override ICommand ItemSelectedCommand => new Command(() =>
		{
			
		});

		/// <summary>
		/// Passing ListItems lets the command re-evaluate whether it can run as lines are added or
		/// cleared, so it is enabled only while the list is non-empty.
		/// </summary>
		public ICommand ConfirmWriteOffCommand =>
			new RelayCommand(
				() => ConfirmWriteOff(),
				() => ListItems.Count > 0,
				ListItems);

		/// <summary>
		/// Async void because it is invoked from a command. Every exception is caught here.
		/// </summary>
		async void ConfirmWriteOff()
		{
			try
			{
				Models.Objects.WriteOff.Requests.WriteOff currectWriteOff = null;
				try
				{
					bool allGood;
					// With a single line, the prompt names the active line's item code and
					// selected quantity. With more, it is generic.
					if (ListItems.Count > 1)
					{
						allGood = await RequestYesNo("Confirm", "Are you sure you want to write off stock the items listed?");
					}
					else
					{
						allGood = await RequestYesNo("Confirm Write Off", $"Are you sure you want to write off stock " +
							$"item {ActiveRequest.StockItem.ItemCode} ({ActiveRequest.QuantitySelected})?");
					}

					if (allGood)
					{
						await LoadAction(async () =>
						{

							// Lines are posted one at a time in list order. If a post throws, the
							// loop stops at that line and lines already posted stay posted.
							foreach (var line in ListItems)
							{
								currectWriteOff = line;
								await DataService.PostStockWriteOff(line);
							}

							var success = ListItems.Count == 1 ? $"Stock Writen Off - {ActiveRequest.StockItem.ItemCode} ({ActiveRequest.QuantitySelected})" : "Stock Written Off";
							MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", success, 3));
						
						}, "Writting Off Stock");

						// After posting, the active line is reset, the bin is cleared and the list
						// is emptied, so the next scan must be a bin.
						ActiveRequest.Reset();
						BinName = "";
						ListItems.Clear();
					}
				}
				catch (Exception e)
				{
					// Failures while confirming or posting are shown to the user. The outer
					// handler catches anything thrown while showing that alert.
					RequestAlert("Error", $"Write Off Failed - {e.Message}", "Ok", WMSoundPlayer.Sounds.Error);
				}
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
			}
		}
		/// <summary>
		/// The caller supplies the write-off request, and the container resolves the remaining
		/// constructor arguments.
		/// </summary>
		public delegate ImmediateWriteOffVM Factory(Models.Objects.WriteOff.Requests.WriteOff oWriteOff);
	}
}
