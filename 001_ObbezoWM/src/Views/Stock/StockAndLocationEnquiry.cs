/*
 * A Xamarin.Forms scan page takes barcodes and opens the enquiry page that matches each one: a
 * stock item, a bin, a shipping container's contents, or the traceable items found by batch or
 * serial number. The constructor decides which scan kinds are allowed, and HandleScan reads those
 * flags. HandleScan routes each barcode by its type and hands batch and serial lookups to
 * OpenTraceableEnquiry. That helper falls back to a local barcode lookup and rethrows any failure,
 * which HandleScan turns into an alert through RequestAlert.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAndLocationEnquiry : IScanHandler
    {
        /// <summary>
        /// When set, every scan goes to this callback and no enquiry lookups run, so the page acts
        /// as a barcode picker.
        /// </summary>
        private System.Action<Barcode> SelectedCallBack;
        /// <summary>
        /// These keep the constructor's final visibility decisions so HandleScan can ignore bin and
        /// container scans the page was not set up for.
        /// </summary>
        private bool _showLocationSelection = true, _showShippingContainerSelection = false;

        /// <summary>
        /// The prompt text is built up step by step to list only the scan kinds this page accepts.
        /// </summary>
        public StockAndLocationEnquiry(System.Action<Barcode> barcodeSelectedCallBack = null, bool ShowLocationSelection = true, bool ShowShippingContainerSelection = false, bool ShowTraceableItemSelection = false)
        {
            InitializeComponent();

            SelectedCallBack = barcodeSelectedCallBack;

            scanLabelText.Text = "Scan a stock item ";

            _showLocationSelection = ShowLocationSelection;
            LocationLabel.IsVisible = ShowLocationSelection;

            if (ShowLocationSelection)
            {
                scanLabelText.Text += " or bin";
            }

            traceableItemLabel.IsVisible = ShowTraceableItemSelection;

            bool resVal = false;
            // This blocks on the local repository's result. A missing setting gives a null Value,
            // and a null or unparsable value leaves resVal false.
            bool.TryParse(AppContainer.Container.Resolve<Models.Interfaces.IAsyncLocalRepository>().SingleOrDefault<Setting>(s => s.Key == "EnableShippingContainers", false).Result?.Value, out resVal);

            // The setting can only turn container support off. For example, "True" keeps the
            // caller's flag, while "false" or a missing setting forces it to false.
            ShowShippingContainerSelection = !resVal ? false : ShowShippingContainerSelection;

            _showShippingContainerSelection = ShowShippingContainerSelection;
            shippingContainerLabel.IsVisible = ShowShippingContainerSelection;

            if (ShowShippingContainerSelection)
            {
                scanLabelText.Text += " or shipping container";
            }

            // With bins and containers both enabled, the label is the base prompt followed by " or
            // bin", " or shipping container" and an ellipsis.
            scanLabelText.Text += "...";
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                StockItemEnquiry enquiry = null;
                TransferStockGrouped stockGroupWindow = null;

                if (SelectedCallBack != null)
                {
                    // The callback gets the barcode whatever its type, and returning here skips
                    // all routing below.
                    SelectedCallBack?.Invoke(barcode);
                    return;
                }

                switch (barcode.Type)
                {
                    // Unrecognised, batch/serial and capacity barcodes are tried as batch or serial numbers,
                    // which falls back to a local barcode lookup when no traceable item matches.
                    case BarcodeType.Unknown:
                    case BarcodeType.TraceableItem:
                    case BarcodeType.Capacity:
                        
                        await OpenTraceableEnquiry(barcode);
                        break;

                    case BarcodeType.StockItem:
                        // For stock item barcodes ForeignID holds the stock item's ID, which the
                        // enquiry page loads.
                        enquiry = new StockItemEnquiry(barcode.ForeignID);
                        await Navigation.PushAsync(enquiry);
                        break;
                    case BarcodeType.Complex:

                        // A complex barcode is checked for a container code first, then a batch or
                        // serial number, and otherwise treated as its stock item.
                        if (!string.IsNullOrEmpty(barcode.BarCodeShippingContainer) && _showShippingContainerSelection)
                        {
                            RestService restService = new RestService();

                            barcode.Type = barcode.Type == BarcodeType.Complex ? BarcodeType.EnquirySC : barcode.Type;

                            // The shipping container type is the barcode type's offset from
                            // BarcodeType.Bag, so the container members (Bag to Tote) must stay contiguous and
                            // in the same order as ShippingContainerType. EnquirySC is set just
                            // above so this offset lands on the enquiry container type.
                            List<Models.Stock.BinItemSelection> shippingResults = await restService.GetShippingContainerDetails(barcode.BarCodeShippingContainer, (ShippingContainerType)barcode.Type - (int)BarcodeType.Bag);

                            // With no results nothing opens and no alert is shown in this branch.
                            if (shippingResults.Count > 0)
                            {
                                // This copies the results into a new list with the same elements
                                // before they are passed on.
                                List<Models.Stock.BinItemSelection> selections = shippingResults.Select(s => s).ToList();

                                // The Count check above ensures element 0 exists; its bin name
                                // goes to the contents page.
                                await Navigation.PushAsync(new ShippingContainerContents(selections, (ShippingContainerType)barcode.Type - (int)BarcodeType.Bag, selections[0].BinName));
                            }

                        }
                        else if (!string.IsNullOrEmpty(barcode.BarCodeBatchSerialNumber))
                        {
                            await OpenTraceableEnquiry(barcode);
                        }
                        else
                        {
                            enquiry = new StockItemEnquiry(barcode.ForeignID);
                            await Navigation.PushAsync(enquiry);
                        }
                        break;

                    case BarcodeType.Location:

                        // Bin scans are ignored when the page was opened without location
                        // selection.
                        if (_showLocationSelection)
                        {
                            stockGroupWindow = new TransferStockGrouped(barcode.DisplayName, "Bin Enquiry", StockListReason.ViewingStockBin);
                            await Navigation.PushAsync(stockGroupWindow);
                        }
                        break;

                    case BarcodeType.Bag:
                    case BarcodeType.Box:
                    case BarcodeType.Pallet:
                    case BarcodeType.Container:
                    case BarcodeType.Vehicle:
                    case BarcodeType.Tote:
                        if(_showShippingContainerSelection)
                        {
                            RestService restService = new RestService();
                            // Dedicated container barcodes carry the container code in
                            // DisplayName; a Bag barcode maps to offset zero.
                            List<Models.Stock.BinItemSelection> shippingResults = await restService.GetShippingContainerDetails(barcode.DisplayName, (ShippingContainerType)barcode.Type - (int)BarcodeType.Bag);

                            if (shippingResults.Count > 0)
                            {
                                List<Models.Stock.BinItemSelection> selections = shippingResults.Select(s => s).ToList();

                                await Navigation.PushAsync(new ShippingContainerContents(selections, (ShippingContainerType)barcode.Type - (int)BarcodeType.Bag, selections[0].BinName));
                            }
                            else
                            {
                                // An empty container result may still be a batch or serial number,
                                // so the same display name is tried as one.
                                await OpenTraceableEnquiry(barcode);
                            }
                        }
                        // When container support is off, these scans are ignored without any
                        // message.
                        break;
                }
            }
            catch(Exception e)
            {
                // Errors from lookups, navigation and OpenTraceableEnquiry all end up here as an
                // error alert with a sound.
                RequestAlert("Error", e.Message, "Ok", WMSoundPlayer.Sounds.Error);
            }  
        }

        /// <summary>
        /// This looks up traceable items by batch or serial number and opens their enquiry, asking
        /// first which stock item to show when they span more than one. When nothing matches, it
        /// falls back to stock item and local barcode lookups.
        /// </summary>
        private async Task OpenTraceableEnquiry(Barcode barcode)
        {
            try
            {
                RestService restService = new RestService();
                // A complex barcode's batch or serial part is preferred; otherwise the whole
                // scanned text is used.
                string lookUpValue = string.IsNullOrEmpty(barcode.BarCodeBatchSerialNumber) ? barcode.DisplayName : barcode.BarCodeBatchSerialNumber;

                var items = await restService.GetTraceableItemsByIdentificationNo(lookUpValue, 0);

                IEnumerable<TraceableItem> TraceableItems = items;

                // When the barcode also names a stock code, only items whose current bin holds
                // that stock item are kept. For example, with items for stock items 5 and 7 and
                // ForeignID 5, only the items for 5 remain.
                if (!string.IsNullOrEmpty(barcode.BarCodeStockCode))
                {
                    TraceableItems = TraceableItems.Where(w => w.CurrentBinItem.StockItemID == barcode.ForeignID);
                }

                // If the sequence is null, the lifted comparison is false and control goes to the
                // fallback branch.
                if (TraceableItems?.Count() > 0)
                {
                    foreach (var ti in TraceableItems)
                    {
                        // This is set before the enquiry opens so the attributes show whichever
                        // path opens it.
                        ti.ShowAttributesOverride = true;
                    }

                    //if more than one stock item then we need to prompt for which one to show
                    if (TraceableItems.GroupBy(g => g.CurrentBinItem.StockItemID).Count() > 1)
                    {
                        // The callback narrows the captured items to the chosen stock item and
                        // opens their enquiry on top of the picker. The picker gets one ID per
                        // item, so IDs repeat when several items share a stock item.
                        var si = new SelectStockItem(async (item) =>
                        {
                            TraceableItems = TraceableItems.Where(w => w.CurrentBinItem.StockItemID == item.StockItem.StockItemID);
                            TraceableItemEnquiry enquiry = null;
                            enquiry = new TraceableItemEnquiry(TraceableItems.ToList());
                            await Navigation.PushAsync(enquiry);

                        }, "", false, TraceableItems.Select(s => s.CurrentBinItem.StockItemID).ToList(), false, "", false);
                        await Navigation.PushAsync(si);
                        return;
                    }

                    // All matching items share one stock item here, so they open together without
                    // a prompt.
                    TraceableItemEnquiry enquiryResult = null;
                    enquiryResult = new TraceableItemEnquiry(TraceableItems.ToList());
                    await Navigation.PushAsync(enquiryResult);
                    return;
                }
                else
                {
                    // A complex barcode with a stock item ID but no traceable match opens that
                    // stock item directly.
                    if(barcode.Type == BarcodeType.Complex && barcode.ForeignID > 0)
                    {
                        StockItemEnquiry enquiry = new StockItemEnquiry(barcode.ForeignID);
                        await Navigation.PushAsync(enquiry);
                        return;
                    }

                    // This compares display names case-insensitively by lowercasing both sides and
                    // takes the first local match.
                    var bar = (await AppContainer.Container.Resolve<Models.Interfaces.IAsyncLocalRepository>().QueryList<Barcode>(c => c.DisplayName.ToLower() == barcode.DisplayName.ToLower())).FirstOrDefault();

                    if (bar != null)
                    {
                        if (bar.Type == BarcodeType.StockItem)
                        {
                            StockItemEnquiry enquiry = new StockItemEnquiry(bar.ForeignID);
                            await Navigation.PushAsync(enquiry);
                            return;
                        }
                        else
                        {
                            // A known barcode of any other type, such as a bin, is not accepted on
                            // this path.
                            RequestAlert("Barcode", "Barcode not recognised as a stock item", "OK", WMSoundPlayer.Sounds.Attention);
                            return;
                        }
                    }

                    RequestAlert("Barcode", "Barcode not recognised", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }
            }
            catch
            {
                // The rethrow keeps the original stack so the caller's catch can report the
                // failure.
                throw;
            }
        }
        /// <summary>
        /// The alert and sound go out as messages for the messaging service's subscribers, keyed
        /// "DisplayAlert" and "PlaySound".
        /// </summary>
        protected void RequestAlert(string title, string message, string cancelText, WMSoundPlayer.Sounds sound)
        {
            FormsToolkit.MessagingService.Current.SendMessage<FormsToolkit.MessagingServiceAlert>("DisplayAlert", new FormsToolkit.MessagingServiceAlert { Title = title, Message = message, Cancel = cancelText });

            //must be sent after the above message
            FormsToolkit.MessagingService.Current.SendMessage("PlaySound", WMSoundPlayer.GetSoundFile(sound));
        }
    }
}
