/*
 * A view model that lists one hire transfer's items, lets the user toggle them by scanning
 * fixed-asset barcodes, and then despatches or receives the selected items. IsReceiveMode picks
 * the texts and which quantity is sent. ObbezoHMTransfer must be set before loading, because the
 * items come from it and ConfirmOKCommand reads IsSelected from that same collection.
 * ConfirmOKCommand builds one request, sends it, pops the page and broadcasts a list refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Hire;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Hire.Requests;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Hire
{
    public class ProcessHireTransferVM
        : WM.ViewModels.Base.WHListVM<WM.Models.Hire.ObbezoHMTransferItem>, IScanHandler
    {
        /// <summary>
        /// The transfer being processed; LoadDataInternal and ConfirmOKCommand both read its items.
        /// </summary>
        public ObbezoHMTransfer ObbezoHMTransfer;
        /// <summary>
        /// Switches the title, empty-list text and progress message, and decides whether
        /// QuantityReceived or QuantityDespatched is filled.
        /// </summary>
        public bool IsReceiveMode;
        public string ProcessHireTransferTitle
        {
            get
            {
                if (IsReceiveMode)
                    return "Receive Hire Transfers";
                else
                    return "Despatch Hire Transfers";
            }
        }

        public string NoItemsToDespatchReceive
        {
            get
            {
                if (IsReceiveMode)
                    return "No items to receive.";
                else
                    return "No items to despatch.";
            }
        }
        public override string LoadingMessage
        {
            get
            {
                return "Loading Hire Transfer Items";
            }
        }

        public ProcessHireTransferVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler) { }

		/// <summary>
		/// Left empty, so this override filters nothing.
		/// </summary>
		protected override void FilterList()
        {

        }

		protected override async Task<IEnumerable<ObbezoHMTransferItem>> LoadDataInternal()
		{
			try
			{
				// ObbezoHMTransfer must be set before loading. Otherwise the error is handled
				// here and null is returned.
				return ObbezoHMTransfer.ObbezoHMTransferItems;
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
				return null;
			}
		}

		public async Task HandleScan(Barcode barcode)
		{
			try
			{
				// Stock item and container barcodes are rejected with an error sound. Every other
				// type is matched against fixed-asset codes.
				if (barcode.Type == BarcodeType.StockItem || barcode.Type == BarcodeType.Container)
				{
					RequestAlert("Invalid Selection", "Please scan a Fixed Asset to select it.", "OK", WMSoundPlayer.Sounds.Error);
					return;
				}

				// Matches on exact FixedAssetCode. A barcode with no match is ignored, and if
				// codes repeat only the first match is toggled.
				var listItem = ListItems.FirstOrDefault(li => li.FixedAssetCode == barcode.Value);

                if (listItem != null)
                {
					// Each scan flips the selection, so scanning the same asset twice deselects
					// it.
					if (listItem.IsSelected)
					{
						listItem.IsSelected = false;
					}
                    else
                    {
						listItem.IsSelected = true;
                    }

				}
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
			}
		}


		public override ICommand ItemSelectedCommand
		{
			get
			{
				// Tapping a row runs a command that does nothing.
				return new Command(() => { return; });
			}
		}

		public ICommand ConfirmOKCommand
		{
			get
			{
				return new Command(async () => {

					try
					{
						var processingMessage = "Despatching Hire Transfers";
						if (IsReceiveMode)
							processingMessage = "Receiving Hire Transfers";

						await LoadAction(async () => {
							var request = new ObbezoHMTransferItemRequest();
							// Adds one line for each selected item, always with its full
							// ExpectedQuantity. If nothing is selected, the request is sent with
							// no lines.
							foreach (var line in ObbezoHMTransfer.ObbezoHMTransferItems)
                            {
								if (line.IsSelected)
								{
									var requestLine = new ObbezoHMTransferItemRequestLine();
									requestLine.ObbezoHMTransferItemID = line.ObbezoHMTransferItemID;
									if (IsReceiveMode)
										requestLine.QuantityReceived = line.ExpectedQuantity;
                                    else
										requestLine.QuantityDespatched = line.ExpectedQuantity;

									request.Lines.Add(requestLine);
								}
                            }

							// PopAsync and the refresh message run only after this call returns;
							// if it throws, neither runs.
							await DataService.DespatchReceiveObbezoHMTransfers(request);
							await PopAsync();
							// Broadcasts "HireTransferListRefresh" so any subscriber can reload
							// the transfer list.
							MessagingCenter.Send<object>(new object(), "HireTransferListRefresh");
						}, processingMessage, null);
					}
					catch (Exception e)
					{
						AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
					}
				});
			}
		}
    }
}
