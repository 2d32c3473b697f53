/*
 * Receives the purchase-order lines of one distribution container, on top of the ReceivePOVM
 * receiving flow. Loading fetches the container's lines, applies local settings, attaches matching
 * labels and subscribes to each line's changes. A change to ShowAll or to a line's selected
 * quantity re-runs FilterList. Confirming posts the receipt, uploads GRN attachments against each
 * returned receipt ID, prints labels and finishes through AfterConfirmReceipt. ObbezoDistContainer
 * must be set before loading, because LoadDataInternal reads its IDs.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Distribution;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.Stock;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.POP
{
    public class ReceiveContainerVM : ReceivePOVM
    {
        #region Private variables and properties
        /// <summary>
        /// Its container ID and supplier account ID select the lines that LoadDataInternal fetches.
        /// </summary>
        private ObbezoDistContainer obbezoDistContainer;
        /// <summary>
        /// Starts false, so the list first shows only lines with a selected quantity.
        /// </summary>
        private bool showAll = false;
        private bool receiveAllExpected = false;

        public override string LoadingMessage { get => "Loading Container Items"; }

        /// <summary>
        /// Change notification fires only when the value differs by object.Equals, so assigning the
        /// same container again raises nothing.
        /// </summary>
        public ObbezoDistContainer ObbezoDistContainer { get => obbezoDistContainer; set { if (!object.Equals(obbezoDistContainer, value)) { obbezoDistContainer = value; OnPropertyChanged(); } } }

        public bool ShowAll { get => showAll; set { if (showAll == value) return; showAll = value; OnPropertyChanged(); } }
        public bool ReceiveAllExpected { get => receiveAllExpected; set { if (receiveAllExpected == value) return; receiveAllExpected = value; OnPropertyChanged(); } }
        #endregion

        #region Constructors
        public ReceiveContainerVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
               // The view model listens to its own notifications, so setting ShowAll refilters
               // through the same PropertyChanged path that the view uses.
               PropertyChanged += (sender, e) => ReceiveContainerVM_PropertyChanged(sender, e);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion

        #region Private and Protected Functions
        private void ReceiveContainerVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The match is on the literal name, so renaming ShowAll without changing this
                // string stops the list from refiltering.
                if (e.PropertyName == "ShowAll")
                {
                    FilterList();
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private void PopLine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change to StockUnitQuantitySelected on a line refilters the list; other
                // line changes are ignored here.
                if (e.PropertyName == "StockUnitQuantitySelected")
                {
                    FilterList();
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
                // With ShowAll false, lines with 3 and 0 selected leave only the first visible;
                // with ShowAll true, every line shows again.
                if (!ShowAll)
                {
                    ListItems.Filter(c => c.QuantitySelected > 0);
                }
                else
                {
                    ListItems.ClearFilter();
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Protected and Public base class method overrides
        protected async override Task<IEnumerable<POPOrderReturnLine>> LoadDataInternal()
        {
            try
            {
                // An existing return object is reused, and its lines are cleared before the fresh
                // list replaces them.
                if (POPOrderReturn == null)
                {
                    POPOrderReturn = new Models.POP.POPOrderReturn();
                }
                else
                {
                    POPOrderReturn.POPOrderReturnLines.Clear();
                }
                POPOrderReturn.POPOrderReturnLines = await DataService.GetPurchaseOrderLinesByContainerAsync(ObbezoDistContainer.ObbezoDistContainerID, ObbezoDistContainer.PLSupplierAccountID);

                // Only a value that parses to true clears RequiresScan; a missing or unparsable
                // setting leaves scanning as loaded. Lines with no StockItem pass through
                // unchanged, and ToList materialises the mutated lines.
                var ignoreEnforcementOnReceive = LocalRepo.SingleOrDefault<Models.Infrastructure.Setting>(s => s.Key == "IgnoreEnforcementOnReceive").Result?.Value;
                if (bool.TryParse(ignoreEnforcementOnReceive, out bool ignoreEnforcement) && ignoreEnforcement)
                {
                    POPOrderReturn.POPOrderReturnLines = POPOrderReturn.POPOrderReturnLines.Select(s => { if (s.StockItem != null) { s.StockItem.RequiresScan = false; } return s; }).ToList();
                }

                //Load Labels;
                var popLabels = await LocalRepo.QueryList<Models.Infrastructure.LabelDefinition>(c => (c.Context == Models.Classes.LabelContext.POPReceipt), false);
                // When the setting is missing, aorVal is null and TryParse fails, so allowOR is
                // false and over-receiving stays off.
                var aorVal = await LocalRepo.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "AllowOverReceive");

                bool.TryParse(aorVal?.Value, out bool allowOR);

                //Check for DMS Available
                var isDMSAvailable = LocalRepo.SingleOrDefault<Models.Infrastructure.Setting>(s => s.Key == "IsDMSAvailable").Result?.Value;
                // IsDMSAvailable follows the same rule and is false unless the setting parses to
                // true.
                bool.TryParse(isDMSAvailable, out bool dmsA);
                IsDMSAvailable = dmsA;

                foreach (var returnLine in POPOrderReturn.POPOrderReturnLines)
                {
                    // The expression picks which of the loaded POP receipt labels apply to this
                    // line.
                    var labelSearchExp = Models.Classes.LabelTools.GetLabelSearchExpression(returnLine);
                    // Most specific labels come first: by StockItemID, then ProductGroupID,
                    // then the numeric Target.
                    returnLine.Labels = popLabels.Where(labelSearchExp).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ThenByDescending(c => (int)c.Target).ToList();
                    returnLine.AllowOverReceive = allowOR;
                    returnLine.GoodsType = StockQuantityRecord.GoodsTypes.Receipt;
                    // This subscription links each line's quantity edits back to FilterList
                    // through PopLine_PropertyChanged.
                    returnLine.PropertyChanged += PopLine_PropertyChanged;
                }
                return POPOrderReturn.POPOrderReturnLines;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // The error is reported and null is returned instead of being rethrown, so callers
                // get no lines.
                return default;
            }
        }

        public async override Task<bool> ValidatePOPReceive()
        {
            try
            {
                // Confirmation stops with an attention alert when no line has a positive quantity,
                // before the base checks run.
                if (POPOrderReturn.POPOrderReturnLines.Where(c => c.QuantitySelected > 0).Count() == 0)
                {
                    RequestAlert("Confirm Receipt", "No items have been selected for receipt.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
                return await base.ValidatePOPReceive();

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return false;
            }
        }

        internal async override Task ConfirmReceiptInternal(string binTargetOverride)
        {
            // It is declared outside the lambda so that it stays false when every line meets its
            // expected quantity and no question is asked.
            bool isPartReceive = false;

            try
            {
                await LoadAction(async () =>
                {
                    // For example, expected 10 and selected 6 triggers the question, and the
                    // answer is posted as isPartReceive.
                    if (POPOrderReturn.POPOrderReturnLines.Any(c => c.QuantitySelected < c.ExpectedQuantity))
                    {
                        isPartReceive = await RequestYesNo("Confirm", "Would you like to partially receive this container?");
                    }
                    var result = await DataService.PostPOPContainerGoodsReceived(POPOrderReturn, binTargetOverride, ObbezoDistContainer, isPartReceive);

                    // Starting at -1 and incrementing first gives index 0 for the first receipt
                    // ID. The same index reads ReceivedPOPOrderReturnIDs, so both lists are taken
                    // as aligned.
                    var thisPOPReceiptReturnIndex = -1;
                    //Added to support management of GRN attachments
                    foreach (var thisPOPReceiptReturnIDs in result.POPReceiptReturnIDs)
                    {
                        thisPOPReceiptReturnIndex = thisPOPReceiptReturnIndex + 1;
                        // Every attachment, keyed by file path, is reopened and uploaded once for
                        // each receipt ID. Two receipts and three attachments give up to six
                        // uploads.
                        foreach (var kvp in POPOrderReturn.GRNAttachments)
                        {
                            var tempFile = await StorageEverywhere.FileSystem.Current.GetFileFromPathAsync(kvp.Key);
                            using (Stream readStream = await tempFile.OpenAsync(StorageEverywhere.FileAccess.Read))
                            {
                                // An empty or null receipt ID skips the upload, but the file is
                                // still opened.
                                if (!String.IsNullOrEmpty(result.POPReceiptReturnIDs[thisPOPReceiptReturnIndex]))
                                {
                                    // The temporary return carries only the received order ID,
                                    // converted to Int64, and the supplier GRN number for the
                                    // upload.
                                    var tempPop = new POPOrderReturn()
                                    {
                                        POPOrderReturnID = Convert.ToInt64(result.ReceivedPOPOrderReturnIDs[thisPOPReceiptReturnIndex]),
                                        SupplierGRNNo = POPOrderReturn.SupplierGRNNo
                                    };
                                    await DataService.AddGoodsReceivedNote(tempPop, readStream, thisPOPReceiptReturnIDs);
                                }
                            }
                        }
                    }

                    // Labels print before AfterConfirmReceipt runs, and subscribers get
                    // "POReceived" only after both finish.
                    await PrintAutoGeneratedLabels(result);
                    await AfterConfirmReceipt(result, binTargetOverride);
                    MessagingCenter.Send(new object(), "POReceived");
                }, "Receiving Container Items", null);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public ICommand OnSetAllExpectedReceivedCommand => new Command(() => SetAllExpectedReceivedCommand());
        private async void SetAllExpectedReceivedCommand()
        {
            try
            {
                foreach(var poline in POPOrderReturn.POPOrderReturnLines)
                {
                    // Every line takes its expected quantity, so the following FilterList shows
                    // each line whose expected quantity is above zero.
                    poline.QuantitySelected = poline.ExpectedQuantity;
                }
                FilterList();
            }
            catch(Exception ex)
            {
                // Errors here are shown as an alert with the error sound rather than passed to the
                // error handler.
                RequestAlert("Error", ex.Message, "OK", Classses.WMSoundPlayer.Sounds.Error);
            }
        }
        #endregion
    }
}
