/*
 * Drives the despatch screen for a purchase order return. POPOrderReturn must be set before
 * loading, because LoadDataInternal fetches that return's lines and stores them on it. HandleScan
 * and OnConfirm both read that list. Scanning a known item raises the selected quantity on one of
 * its lines. An unrecognised barcode is looked up remotely, or the user is offered the chance to
 * create it as a supplier barcode, and the scan is then handled again. The despatch command first
 * asks for confirmation, and only a Yes answer leads to ConfirmDespatch posting the lines and
 * reacting to full, partial or no success.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.POP.Responses;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.POP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.POP
{
    public class DespatchPOReturnVM : WHListVM<POPOrderReturnLine>, IScanHandler
    {

        public DespatchPOReturnVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)

        {
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading PO Return Lines";
            }
        }

        POPOrderReturn _POPOrderReturn;
        /// <summary>
        /// The setter ignores a value equal to the current one, so the property-changed
        /// notification is raised only on a real change.
        /// </summary>
        public POPOrderReturn POPOrderReturn { get { return _POPOrderReturn; } internal set { if (Equals(_POPOrderReturn, value)) return; _POPOrderReturn = value; OnPropertyChanged(); } }

        /// <summary>
        /// Throws if POPOrderReturn has not been assigned, since its ID is read before anything
        /// else.
        /// </summary>
        protected override async Task<IEnumerable<POPOrderReturnLine>> LoadDataInternal()
        {
            
            List<POPOrderReturnLine> returnLines = await DataService.GetPOReturnLinesAsync(POPOrderReturn.POPOrderReturnID);

            // Replaces the return's line list with the fresh server copy, so later scans and the
            // confirmation summary work on these line objects.
            POPOrderReturn.POPOrderReturnLines = returnLines;

            await LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.Goods_In_PO, false);
            var fetchAmendAllowance = LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AllowOverReceive", false); //get Preference for allow over receive so we know later on
            bool allowOverReceive;
            // TryParse leaves the flag false when the setting is absent (a null value) or is not a
            // valid boolean string.
            bool.TryParse((await fetchAmendAllowance)?.Value, out allowOverReceive);

            return POPOrderReturn.POPOrderReturnLines;
        }

        /// <summary>
        /// Each read builds a new Command, and tapping a line awaits that line's AmendSerials.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command<POPOrderReturnLine>(async (popLine) =>
                {
                   await popLine.AmendSerials();
                });
            }
        }


        public ICommand ActionDespatchItems
        {
            get
            {
                // OnConfirm is async void and is not awaited here, so it catches its own
                // exceptions and passes them to ErrorHandler.
                return new Xamarin.Forms.Command(() =>
                {
                    OnConfirm();
                });
            }
        }

        async void OnConfirm()
        {
            try
            {
                string confirmMessage;

                // A line counts as over-despatched when its selected quantity is positive and
                // above the expected quantity. For example, expected 2 and selected 3 gives the
                // warning text instead of the itemised list.
                if (POPOrderReturn.POPOrderReturnLines.Any(c => c.QuantitySelected > c.ExpectedQuantity && c.QuantitySelected > 0))
                {
                    confirmMessage = "Some items will be over-despatched, do you wish to proceed?";
                }
                else
                {
                    confirmMessage = "Despatch: " + Environment.NewLine;

                    foreach (POPOrderReturnLine ll in POPOrderReturn.POPOrderReturnLines)
                    {
                        // Descriptions longer than 25 characters are cut to their first 25, so a
                        // 40-character description shows only characters 0 to 24. A null
                        // Description throws, and the catch block hands that to ErrorHandler.
                        if (ll.Description.Length <= 25)
                            confirmMessage += ll.QuantitySelected + " x " + ll.Description + Environment.NewLine;
                        else
                            confirmMessage += ll.QuantitySelected + " x " + ll.Description.Substring(0, 25) + Environment.NewLine;
                    }
                }

                // The question is sent through the messaging service, and the despatch itself
                // happens only when OnConfirmAnswered later receives the user's answer.
                FormsToolkit.MessagingService.Current.SendMessage<MessagingServiceQuestion>(MessageKeys.DisplayQuestion, new MessagingServiceQuestion
                {
                    Title = "Confirm",
                    Question = confirmMessage,
                    Positive = "Yes",
                    Negative = "No",
                    OnCompleted = new Action<bool>(OnConfirmAnswered)
                });
               
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);

            }
        }


        async Task ConfirmDespatch()
        {

            // LoadAction wraps the server call and shows "Despatching Purchase Order Items" while
            // it runs.
            await LoadAction(async () =>
             {

                 // Sends the whole return, including every line's selected quantity, stamped with
                 // the device's local time.
                 PODespatchResult result = await DataService.DespatchPOPReturnLines(POPOrderReturn, DateTime.Now);

                 switch (result.Result)
                 {
                     case PODespatchResult.SuccessResult.Full:
                         FormsToolkit.MessagingService.Current.SendMessage<ToastRequest>(Classses.MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", "PO " + POPOrderReturn.DocumentNo + " Despatched"));
                         // Reloads with the refresh flag set so the list reflects the server state
                         // after despatch, and only then broadcasts "PODespatched" through
                         // MessagingCenter.
                         await LoadData(true);
                         MessagingCenter.Send(new object(), "PODespatched");

                         break;
                     case PODespatchResult.SuccessResult.Partial:
                         RequestAlert("Partial Despatch", "Some items did could not be despatched, refreshing.", "Ok", WMSoundPlayer.Sounds.Error);
                         // A partial result also reloads, so lines that were not despatched show
                         // their current server quantities.
                         await LoadData(true);
                         break;
                     case PODespatchResult.SuccessResult.None:
                         // With nothing despatched there is no reload, so the user's selections
                         // stay as they were.
                         RequestAlert("Error", "No items were despatched.", "Ok", WMSoundPlayer.Sounds.Error);
                         break;

                 }

             }, "Despatching Purchase Order Items");
        }


        /// <summary>
        /// Handle an order barcode. Finding the first relevant non received item
        /// in the list and auto populating it.. If no relevant unreceived item is found,
        /// finds any relevant item matching and either receive or trigger amends.
        /// </summary>
        public async Task HandleScan(Barcode Barcode)
        {
            try
            {

                // Barcode types with no case here are ignored without any message.
                switch (Barcode.Type)
                {
                    //Scan a location now comes back as a plain location barcode as we're not swapping.
                    case BarcodeType.Location:
                        // Location scans are rejected by throwing, and the catch at the end
                        // reports the error through ErrorHandler.
                        throw new DontLogWithAppCenterException("Location " + Barcode.DisplayName + " is not a valid selection.");

                    case BarcodeType.Supplier:
                    case BarcodeType.StockItem:
                        {
                            // Supplier and stock item barcodes are handled the same way: the
                            // barcode's ForeignID is matched against each line's StockItemID.
                            List<POPOrderReturnLine> match = POPOrderReturn.POPOrderReturnLines.Where(w => w.StockItemID == Barcode.ForeignID).ToList();

                            POPOrderReturnLine matchStockItem = null;

                            if (match.Count > 0)
                            {
                                // Lines that still have expected quantity outstanding take
                                // priority. For example, with two lines for one item, one at
                                // expected 2 and selected 2 and another at expected 5 and selected
                                // 1, the second line is chosen.
                                IEnumerable<POPOrderReturnLine> unRec = match.Where(c => c.ExpectedQuantity > c.QuantitySelected);

                                if (unRec.Count() > 0)
                                {
                                    matchStockItem = unRec.First(); //match an unreceived item this has first priority
                                }
                                else
                                {
                                    matchStockItem = match.First(); //if we dont find an unreceived linked item just get first we find to trigger the amend.
                                }
                            }

                            if (matchStockItem != null) //we've got a match now handle it
                            {
                                // Only when the line allows an increase are traceable details
                                // recorded from the barcode before IncreaseQuantityCommand runs
                                // with that same barcode.
                                if (matchStockItem.IncreaseQuantityAllowed)
                                {
                                    await matchStockItem.AddComplexTraceableToStockQuantityRecord(Barcode);

                                    matchStockItem.IncreaseQuantityCommand.Execute(Barcode);
                                    WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                                }
                                else if (!matchStockItem.AllowOverReceive)
                                {
                                    string itemCode = (await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == matchStockItem.StockItemID))?.ItemCode;
                                    RequestAlert("Over Receiving", "Stock Item '" + itemCode + "' cannot be over received.", "OK", WMSoundPlayer.Sounds.Attention);
                                    return;
                                }
                                else
                                {
                                    string itemCode = (await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == matchStockItem.StockItemID))?.ItemCode;
                                    RequestAlert("Over Receiving", "Stock Item '" + itemCode + "' cannot be received.", "OK", WMSoundPlayer.Sounds.Attention);
                                    return;
                                }


                                // The line is selected only after its quantity has been increased.
                                SetSelectedItem(matchStockItem);

                            }
                            else
                            {
                                // A stock item that has no line on this return is reported by
                                // throwing, using the locally stored item code.
                                throw new DontLogWithAppCenterException("Stock Item '" + (await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == Barcode.ForeignID))?.ItemCode + "' not found on this order.");
                            }
                            break;
                        }

                    case BarcodeType.Unknown:
                    case BarcodeType.Custom:
                        {
                            // Unknown and custom barcodes are looked up by their raw value through
                            // the data service.
                            List<Barcode> supBarcode = await DataService.GetStockBarcode(Barcode.Value);
                            if (supBarcode.Count == 0) //attempt to create a supplier barcode
                            {

                                // When no barcode is found, a Yes answer opens SelectPOLine, and
                                // the chosen line is passed to CreateSupplierBarcode with the
                                // scanned barcode.
                                MessagingService.Current.SendMessage<MessagingServiceQuestion>(MessageKeys.DisplayQuestion, new MessagingServiceQuestion
                                {
                                    Question = "Barcode '" + Barcode.DisplayName + "' not recognised for this order. Would you like to create it as a 'Supplier Barcode' for an item on this order? ",
                                    Negative = "No",
                                    Positive = "Yes",
                                    Title = "Not Recognised",
                                    OnCompleted = new Action<bool>(async create =>
                                    { if (create)
                                            await PushAsync(new SelectPOLine(POPOrderReturn, async (popLine) => await CreateSupplierBarcode(popLine, Barcode), title: "Assign Barcode To Item"));
                                    })
                                });


                                return;
                            }

                            await LocalRepo.InsertAll(supBarcode);
                            // The returned barcodes are saved locally and the first one goes back
                            // through HandleScan, so it follows the stock item or supplier path
                            // above.
                            await HandleScan(supBarcode.First());
                            break;
                        }
                }

            }
            catch (Exception ex)
            {
                // Every exception raised in this method, including the deliberate rejections, ends
                // up here.
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Registers the scanned DisplayName as a barcode for the line on the server and stores a
        /// local Supplier barcode pointing at the line's stock item. It then resolves the original
        /// value through the container's IBarcodeService.
        /// </summary>
        public async Task CreateSupplierBarcode(POPOrderReturnLine popLine, Barcode barcode)
        {
            Barcode barcodeObj = null;
            Barcode match = null;
            await LoadAction(async () =>
              {
                  await DataService.CreateSupplierBarcode(popLine.POPOrderReturnLineID, barcode.DisplayName);
                  barcodeObj = new Barcode() { DisplayName = barcode.DisplayName, Value = barcode.DisplayName, ForeignID = popLine.StockItemID, Type = BarcodeType.Supplier };
                  await LocalRepo.Insert(barcodeObj);

                  IBarcodeService BarcodeService = AppContainer.Container.Resolve<IBarcodeService>();

                  match = await BarcodeService.Resolve(barcode.Value);
              }, "Creating Supplier Barcode");
            // The match is assigned inside LoadAction and rescanned on the main thread, so the
            // newly linked barcode immediately raises the chosen line's quantity.
            Device.BeginInvokeOnMainThread(async () => { await HandleScan(match); });


        }

        /// <summary>
        /// Receives the answer from the confirmation dialog, and only a positive answer starts the
        /// despatch.
        /// </summary>
        async void OnConfirmAnswered(bool proceed)
        {
            if (proceed)
                await ConfirmDespatch();
        }
    }
}
