/*
 * Amends the despatch lines of a sales order return. Loading reads the IsDMSAvailable flag from
 * local settings, fetches the return's despatch lines into ReceiptItems and hands them to the base
 * list loader. HandleScan routes each barcode by type: single item barcodes bump one matching
 * line, and container barcodes spread their contents over matching lines, recording package IDs so
 * a repeat scan is refused. ConfirmCommand validates the lines, asks for confirmation through the
 * messenger, posts the lines, closes the page and asks the sales order list to refresh, while
 * ActionPhoto adds captured photos to the return's attachments. SOPOrderReturn is read by loading,
 * scanning, confirming and photographing, and each member catches its own errors and passes them
 * to IErrorHandler instead of throwing to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using CommunityToolkit.Mvvm.Messaging;

using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.Classes.Messaging;

using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using System.IO;

namespace Obbezo.WM.ViewModels.SOP
{
    public class SOPDespatchSelectVM : WHListVM<ReceiveListItem>, IScanHandler
    {

        #region Factory
        /// <summary>
        /// Delegate that produces an instance with no arguments; its dependencies come in through
        /// the constructor.
        /// </summary>
        public delegate SOPDespatchSelectVM Factory();
        #endregion

        #region Variables
        /// <summary>
        /// The order return being amended; its ID drives the line fetch and its GRNAttachments back
        /// the photo properties.
        /// </summary>
        private SOPOrderReturn _sopOrderReturn;
        private SOPSelectionMode _sopSelectionMode;
        private List<ReceiveListItem> _receiptItems;
        /// <summary>
        /// Set on each load from the local IsDMSAvailable setting.
        /// </summary>
        private bool _isDMSAvailable;
        #endregion

        #region Properties
        public SOPOrderReturn SOPOrderReturn
        {
            get => _sopOrderReturn;
            set
            {
                // The equality check stops repeat notifications; the two photo properties are
                // raised as well because they are computed from this object, not stored.
                if (Equals(_sopOrderReturn, value)) return;
                _sopOrderReturn = value;
                OnPropertyChanged(nameof(IsPhotoTaken));
                OnPropertyChanged(nameof(NumberOfPhotos));
                OnPropertyChanged(nameof(SOPOrderReturn));
            }
        }
        public SOPSelectionMode SOPSelectionMode
        {
            get => _sopSelectionMode;
            set
            {
                if (_sopSelectionMode == value)
                    return;
                _sopSelectionMode = value;
                // IsSOPDespatchPODMode, IsListItemsDisabled and IsDMSAvailableAndPOD are all
                // derived from the mode, so each is raised here for bound views to re-read.
                OnPropertyChanged(nameof(IsSOPDespatchPODMode));
                OnPropertyChanged(nameof(IsListItemsDisabled));
                OnPropertyChanged(nameof(IsDMSAvailableAndPOD));
                OnPropertyChanged(nameof(SOPSelectionMode));
            }
        }
        public List<ReceiveListItem> ReceiptItems
        {
            get => _receiptItems;
            set
            {
                // List equality is by reference, so assigning a new list always notifies while
                // changing items inside the same list raises nothing here.
                if (Equals(_receiptItems, value))
                    return;
                _receiptItems = value;
                OnPropertyChanged(nameof(ReceiptItems));
            }
        }
        public bool IsSOPDespatchPODMode => SOPSelectionMode == SOPSelectionMode.SOPDespatchPOD;
        /// <summary>
        /// While in the despatch POD mode, taps on list items are ignored by ItemSelectedCommand.
        /// </summary>
        public bool IsListItemsDisabled => IsSOPDespatchPODMode;
        public bool IsDMSAvailable
        {
            get => _isDMSAvailable;
            set
            {
                if (_isDMSAvailable == value)
                    return;
                _isDMSAvailable = value;
                // IsDMSAvailableAndPOD depends on this flag as well as on the mode, so it is
                // raised from both setters.
                OnPropertyChanged(nameof(IsDMSAvailableAndPOD));
                OnPropertyChanged(nameof(IsDMSAvailable));
            }
        }
        public bool IsDMSAvailableAndPOD => (IsDMSAvailable && IsSOPDespatchPODMode) ? true : false;
        public bool IsPhotoTaken
        {
            get
            {
                // No order return and an empty attachment collection both count as no photo taken.
                if (SOPOrderReturn == null || SOPOrderReturn.GRNAttachments.Count <= 0) return false;
                return true;
            }
        }
        public int NumberOfPhotos
        {
            get
            {
                // Gives 0 in the same cases where IsPhotoTaken is false, otherwise the attachment
                // count.
                if (SOPOrderReturn == null || SOPOrderReturn.GRNAttachments.Count <= 0) return 0;
                return SOPOrderReturn.GRNAttachments.Count;
            }
        }
        public override string LoadingMessage => "Loading Despatched Items";
        #endregion

        public SOPDespatchSelectVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                PropertyChanged += SOPDespatchSelectVM_PropertyChanged;
            }
            catch (Exception ex)
            {
                MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private void SOPDespatchSelectVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                }
            }
            catch (Exception ex)
            {
                MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        protected override void FilterList()
        {
            try
            {

                // No criteria are applied here; the only filtering step is clearing any filter on
                // ListItems.
                ListItems.ClearFilter();

            }
            catch (Exception ex)
            {
                MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        protected override async Task<IEnumerable<ReceiveListItem>> LoadDataInternal()
        {
            try
            {
                // A missing setting, or a value bool.TryParse cannot read, leaves result false, so
                // DMS counts as unavailable; "True" or "true" gives true.
                bool.TryParse((await LocalRepo.SingleOrDefault<Obbezo.WM.Models.Infrastructure.Setting>(s => s.Key == "IsDMSAvailable"))?.Value, out bool result);
                IsDMSAvailable = result;


                // Lines are fetched by the return's ID and kept in ReceiptItems, which the single
                // item scan and the confirm step both read.
                ReceiptItems = await DataService.GetAmendDespatchLines(SOPOrderReturn.SOPOrderReturnID);

                return ReceiptItems;
            }
            catch (Exception ex)
            {
                MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
                // On any failure the error is reported and null is returned in place of the list.
                return null;
            }
        }

        /// <summary>
        /// Wrong barcodes throw ExceptionNoExternalLogging or Exception, which the catch at the
        /// bottom sends to the error handler, so a bad scan never reaches the caller. Barcode types
        /// not listed in the switch pass through with no action.
        /// </summary>
        public async Task HandleScan(Barcode Barcode)
        {
            try
            {
                switch (Barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.UPC:
                        // Lines are matched by StockItemID against the barcode's ForeignID.
                        var matchingLines = ReceiptItems.Where(w => w.StockItemID == Barcode.ForeignID).ToList();
                        ReceiveListItem lineToUpdate = null;

                        if (matchingLines.Count > 0)
                        {
                            // A line still short of its expected quantity is preferred; only when
                            // every matching line is full does the scan go to the first one,
                            // taking it past expected. E.g. with expected/selected of 5/5 and 3/1
                            // the second line gets the scan; with 5/5 and 3/3 the first does.
                            var matchingUnsatisfiedLines = matchingLines.Where(c => c.ExpectedQuantity > c.QuantitySelected);
                            if (matchingUnsatisfiedLines.Count() > 0)
                            {
                                lineToUpdate = matchingUnsatisfiedLines.First();
                            }
                            else
                            {
                                lineToUpdate = matchingLines.First();
                            }
                        }
                        if (lineToUpdate != null)
                        {
                            // The barcode's traceable data is recorded on the line before the
                            // quantity increase runs with the same barcode.
                            await lineToUpdate.AddComplexTraceableToStockQuantityRecord(Barcode);
                            lineToUpdate.IncreaseQuantityCommand.Execute(Barcode);
                            WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                        }
                        else
                        {
                            // The local stock lookup only supplies the item code for the message;
                            // if the item is not found the quotes are left empty.
                            var _stockItem = await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == Barcode.ForeignID);
                            var item = _stockItem?.ItemCode;
                            throw new ExceptionNoExternalLogging("Stock Item '" + item + "' not found on this order.");
                        }
                        // Reached only when a line was found, since the other branch throws.
                        SetSelectedItem(lineToUpdate);
                        break;
                    case BarcodeType.Location:
                        throw new ExceptionNoExternalLogging("Location " + Barcode.DisplayName + " is not a valid selection.");
                    case BarcodeType.StockTake:
                    case BarcodeType.Order:
                        throw new ExceptionNoExternalLogging("Barcode '" + Barcode.DisplayName + "' not recognised for this order return.");
                    case BarcodeType.Package:
                    case BarcodeType.Pallet:
                    case BarcodeType.WIP:
                    case BarcodeType.SalesOrder:
                    case BarcodeType.ProductionOrder:
                        // The container type is taken as the barcode type's integer value minus that of Bag,
                        // so the BarcodeType and ShippingContainerType enums must keep their
                        // relative order for Package through ProductionOrder, or scans will query
                        // the wrong container type.
                        List<BinItemSelection> pallet = await DataService.GetShippingContainerDetails(Barcode.DisplayName, (ShippingContainerType)((int)Barcode.Type - (int)BarcodeType.Bag));
                        // Each returned entry carries a stock item, a quantity, a package ID and
                        // number, and any serials; an empty list is reported as a container that
                        // is not in this warehouse or does not exist.
                        if (pallet.Count > 0)
                        {
                            // A container already counted on a line of this despatch is refused
                            // before any of its entries is added again.
                            if (ListItems.Any(l => l.ObbezoWABBoxIDs.Contains(pallet.First().PackageID)))
                            {
                                // The break leaves the switch, so nothing from this container is
                                // applied.
                                RequestAlert("Invalid Entry", "Shipping Container '" + Barcode.Value + "' has already been scanned.", "OK", WMSoundPlayer.Sounds.Error);
                                break;
                            }
                            foreach (var oPalletItem in pallet)
                            {
                                // Matching here runs over ListItems by each line's StockItem, not
                                // over ReceiptItems as the single item scan does.
                                List<ReceiveListItem> matchingLinesP = ListItems.Where(c => c.StockItem.StockItemID == oPalletItem.StockItemID).ToList();
                                // What is still left of this entry to place; it is drawn down
                                // across the matching lines in list order.
                                decimal quantityScanned = oPalletItem.QuantityRequested;

                                if (matchingLinesP.Count > 0)
                                    foreach (var line in matchingLinesP)
                                    {
                                        // Lines already at or above expected are skipped, so a
                                        // container never takes a line past expected; any
                                        // remainder left once every matching line is full is not
                                        // placed.
                                        if (line.QuantitySelected < line.ExpectedQuantity)
                                        {

                                            decimal QuantityToSetOn;
                                            QuantityToSetOn= new decimal();

                                            // The amount added is the scanned remainder, capped at
                                            // what the line still needs to reach its expected quantity.
                                            if (line.ExpectedQuantity - line.QuantitySelected >= quantityScanned)
                                            {
                                                QuantityToSetOn = quantityScanned;
                                                
                                            }
                                            else
                                            {
                                                QuantityToSetOn = line.ExpectedQuantity - line.QuantitySelected;
                                            }

                                            // A line that already holds this package ID is left
                                            // unchanged; the alert is raised and the loop moves on
                                            // to the next matching line.
                                            if (!line.ObbezoWABBoxIDs.Contains(oPalletItem.PackageID))
                                            {
                                                line.QuantitySelected = line.QuantitySelected + QuantityToSetOn;

                                                line.ObbezoWABBoxIDs.Add(oPalletItem.PackageID);

                                                // Package numbers build up on the line as a
                                                // newline-separated list, with the separator added
                                                // only when the field already has text.
                                                if (line.PackageNumber.Trim() != "")
                                                {
                                                    line.PackageNumber = line.PackageNumber + Environment.NewLine;
                                                }
                                                line.PackageNumber = line.PackageNumber + oPalletItem.PackageNumber;

                                                // Each serial in the entry becomes a new
                                                // TraceableItem marked validated, tagged with the
                                                // entry's box ID, box number and bin item, and with
                                                // its box, expected and selected quantities all
                                                // taken from the serial's QuantitySelected.
                                                if (oPalletItem.IsTraceable)
                                                {
                                                    foreach (var serial in oPalletItem.TraceableItems)
                                                    {
                                                        TraceableItem t = new TraceableItem
                                                        {
                                                            TraceableTypeEnum = serial.TraceableTypeEnum,
                                                            TraceableItemID = serial.TraceableItemID,
                                                            TraceableBinItemID = serial.TraceableBinItemID,
                                                            TraceableItemStatusID = serial.TraceableItemStatusID,
                                                            TraceItemBatchAttributes = serial.TraceItemBatchAttributes,
                                                            CurrentBinItem = oPalletItem.BinItem,
                                                            BoxID = oPalletItem.PackageID,
                                                            BoxNumber = oPalletItem.PackageNumber,
                                                            BoxQuantity = serial.QuantitySelected,
                                                            ExpectedQuantity = serial.QuantitySelected,
                                                            QuantitySelected = serial.QuantitySelected,
                                                            IdentificationNo = serial.IdentificationNo,
                                                            Validated = true
                                                        };

                                                        line.TraceableItems.Add(t);
                                                    }
                                                    // Called once per entry after its serials are added,
                                                    // passing the line's whole TraceableItems
                                                    // collection.
                                                    line.AddValidatedSerialsToCollection(line.TraceableItems, true);

                                                }

                                                // E.g. an entry of 10 over lines needing 3 and 8:
                                                // the first gets 3 leaving 7, the second gets 7
                                                // leaving 0, and the inner loop stops.
                                                quantityScanned = quantityScanned - QuantityToSetOn;
                                                // This break only leaves the loop over lines; the
                                                // next container entry is still processed.
                                                if (quantityScanned <= 0) { break; }
                                            }
                                            else
                                            {
                                                RequestAlert("Invalid Entry", "Shipping Container '" + Barcode.Value + "' has already been scanned.", "OK", WMSoundPlayer.Sounds.Error);
                                            }
                                        }

                                    }
                                else
                                {
                                    // An entry with no matching line throws, which stops the
                                    // remaining entries; quantities already added from earlier
                                    // entries stay on their lines.
                                    throw new Exception($"{Barcode.Type} '{Barcode.DisplayName}' does not contain stock on this despatch.");
                                }

                            }
                        }
                        else
                        {
                            throw new Exception($"{Barcode.Type} '{Barcode.DisplayName}' is not in this warehouse or does not exist.");
                        }
                        break;
                }
            }
            catch (Exception ex)
            {

                MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);

            }
        }
        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    // A new Command is built each time the property is read.
                    return new Command(async (object item) =>
                    {
                        if (!IsListItemsDisabled)
                        {
                            var tappedItem = (ReceiveListItem)item;

                            // Outside POD mode, only a traceable line with a non-zero selected
                            // quantity opens serial amendment; other taps do nothing.
                            if (tappedItem.IsTraceable && tappedItem.QuantitySelected != 0)
                            {
                                await tappedItem.AmendSerials();
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
                    return null;
                }
            }
        }
        public ICommand ConfirmCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Both checks run over ReceiptItems; an empty selection is reported before
                        // missing serials, and either one stops before the question is asked.
                        var nonZeroSelected = ReceiptItems.Any(c => c.QuantitySelected > 0);
                        var invalidSerials = ReceiptItems.Any(c => c.InvalidSerials == true);

                        if (!nonZeroSelected)
                        {
                            RequestAlert("Validation Error", "No items selected for amend despatch.", "OK", WMSoundPlayer.Sounds.Attention);
                            return;
                        }
                        if (invalidSerials)
                        {
                            RequestAlert("Validation Error", "Some items require serial numbers.", "OK", WMSoundPlayer.Sounds.Attention);
                            return;
                        }

                        // The answer comes back through OnCompleted; a No answer does nothing and
                        // the lines stay as they are.
                        WeakReferenceMessenger.Default.Send(new MessagingServiceQuestion
                        {
                            Title = "Confirm",
                            Question = "Would you like to amend despatch of these items?",
                            Positive = "Yes",
                            Negative = "No",
                            OnCompleted = async (proceed) =>
                            {
                                if (proceed)
                                {
                                    try
                                    {
                                        await LoadAction(async () =>
                                                {
                                                    // The page pop and the list refresh follow the
                                                    // awaited post, so they run only after it returns
                                                    // without throwing.
                                                    await DataService.PostAmendDespatchLines(SOPOrderReturn, ReceiptItems);

                                                    await PopAsync();
                                                    WeakReferenceMessenger.Default.Send(new MessageKeys.SalesOrdersListRefresh());
                                                },
                                                "Amending Despatch");
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors from the post are handled here, inside the
                                        // callback, because the outer catch has already returned
                                        // by the time the answer arrives.
                                        ErrorHandler.HandleError(ex);
                                    }
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
                    }
                });
            }
        }
        public ICommand ActionPhoto
        {
            get
            {
                try
                {
                    return new Command(async () =>
                    {
                        try
                        {
                            // Devices that cannot capture get an error alert instead of the
                            // camera.
                            if (MediaPicker.Default.IsCaptureSupported)
                            {
                                FileResult photo = await MediaPicker.Default.CapturePhotoAsync();

                                // A cancelled capture gives null and nothing is saved or sent.
                                if (photo != null)
                                {
                                    // save the file into local storage
                                    string localFilePath = Path.Combine(FileSystem.CacheDirectory, photo.FileName);

                                    using (Stream sourceStream = await photo.OpenReadAsync())
                                    {
                                        // The photo is copied into the cache directory under its
                                        // own file name before the attachment is recorded.
                                        using (FileStream localFileStream = File.OpenWrite(localFilePath))
                                        {
                                            await sourceStream.CopyToAsync(localFileStream);
                                            localFileStream.Close();
                                            // Rewinding after the copy puts the stream back at its
                                            // start before it is stored with the cache path and
                                            // sent with AddSOPPhoto.
                                            sourceStream.Position = 0;
                                            SOPOrderReturn.GRNAttachments.Add(localFilePath, sourceStream);
                                        }

                                        await DataService.AddSOPPhoto(SOPOrderReturn, sourceStream);

                                        WeakReferenceMessenger.Default.Send(new ToastRequest(ToastRequest.ToastType.Success, "Success", "Sales Order Photo Added"));

                                        // Both photo properties are computed from GRNAttachments,
                                        // so they are raised here after a photo is added.
                                        OnPropertyChanged("IsPhotoTaken");
                                        OnPropertyChanged("NumberOfPhotos");
                                    }


                                }
                            }
                            else
                            {
                                RequestAlert("Error", "No media options are available.", "OK", WMSoundPlayer.Sounds.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
                        }
                    });
                }

                catch (Exception ex)
                {
                    // If building the command fails, the error is reported and the property
                    // returns null.
                    MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
                    return null;
                }

            }

        }
    }
}
