/*
 * Drives the screen for receiving goods against a purchase order, from loading its lines through
 * scanning, label printing and posting the receipt. LoadDataInternal fetches the lines and applies
 * local settings to each one. Barcode scans through HandleScan, and selections on the list, raise
 * the selected quantity and serials on a matched line. Confirming runs a fixed sequence: get a
 * supplier GRN number, validate, ask the user, post the lines and upload photos, print labels for
 * auto-numbered items, then close or reload the page. Shared state such as the order, the
 * last-receipt flag and the bin target links these steps together.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using Autofac;
using FormsToolkit;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Plugin.Badge.Abstractions;
using SQLiteNetExtensionsAsync.Extensions;
using Obbezo.WM.Classses;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;
using Obbezo.WM.Models.Objects.POP;
using Obbezo.WM.Views.POP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Controls;
using Obbezo.WM.Views.Stock;
using Obbezo.WM.Views.WorksOrders;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Views.NonConformance;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Objects.POP.Responses;
using System.IO;
using StorageEverywhere;

namespace Obbezo.WM.ViewModels.POP
{
    /// <summary>
    /// List view model over the order's lines that also takes scanner input through IScanHandler.
    /// The list items come from LoadDataInternal, and the visible subset is set by FilterList.
    /// </summary>
    public class ReceivePOVM : WHListVM<POPOrderReturnLine>, IScanHandler
    {
        /// <summary>
        /// When set, supplies default use-by and sell-by dates and batch attributes to each serial
        /// announced on the "SerialAdded" message. While it is null, that handler changes nothing.
        /// </summary>
        public IHasStockAttributes _HasStockAttributes;
        /// <summary>
        /// Set to true just before a confirm action starts, and set back to false by
        /// AfterConfirmReceipt whatever the outcome of the post.
        /// </summary>
        public bool GRNScanShowing = false;
        /// <summary>
        /// Only AfterConfirmReceipt sets this to true, and only on full success.
        /// ConfirmAndAllocateIssueToWOCommand clears it, awaits the confirm, then reads it to
        /// decide whether to open the works-order bin picker.
        /// </summary>
        private bool _lastReceiptSucceeded;

        /// <summary>
        /// Wires the property-change hook that refilters the list and registers the
        /// serial-defaulting message handler. Any failure during wiring goes to the container's
        /// error handler rather than out of the constructor.
        /// </summary>
        public ReceivePOVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                PropertyChanged += ReceivePOVM_PropertyChanged;
                // Removing the existing subscription first means that building the view model
                // again leaves one handler on "SerialAdded" rather than several.
                MessagingService.Current.Unsubscribe<TraceableItem>("SerialAdded");
                // Fills gaps on a newly added serial without overwriting anything it already
                // carries. For example, a serial with its own use-by date but no sell-by date
                // keeps its use-by date and takes only the sell-by date from _HasStockAttributes.
                MessagingService.Current.Subscribe<TraceableItem>("SerialAdded", async (service, newSerial) =>
                {
                    if (_HasStockAttributes != null)
                    {
                        if (!newSerial.UseByDate.HasValue)
                        {
                            if (_HasStockAttributes.UseByDate.HasValue)
                            {
                                newSerial.UseByDate = _HasStockAttributes.UseByDate;
                            }
                        }
                        if (!newSerial.SellByDate.HasValue)
                        {
                            if (_HasStockAttributes.SellByDate.HasValue)
                            {
                                newSerial.SellByDate = _HasStockAttributes.SellByDate;
                            }
                        }
                        // The batch attributes are assigned by reference, so the serial and the
                        // source share one collection. AttributeDrillDownCommand clones attributes
                        // instead.
                        if (newSerial.TraceItemBatchAttributes == null && _HasStockAttributes.TraceItemBatchAttributes != null)
                        {
                            newSerial.TraceItemBatchAttributes = _HasStockAttributes.TraceItemBatchAttributes;
                        }
                    }

                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Removes the "SerialAdded" handler so that serials added from other screens are not given
        /// this order's defaults after the page has gone.
        /// </summary>
        public void OnDisappearing()
        {
            try
            {
                MessagingService.Current.Unsubscribe<TraceableItem>("SerialAdded");
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #region Constants
        /// <summary>
        /// Each string serves both as the option text shown in the action sheet and as the key
        /// matched in ActionReceiptItems' switch. Changing the wording therefore changes both at
        /// once. LABELS also serves as an alert title in ValidatePOPReceive.
        /// </summary>
        const string CANCEL = "Cancel";
        const string RAISENC = "Raise NC";
        const string LABELS = "Print Labels";
        const string CONFIRM = "Confirm Receipt";
        const string CONFIRM_INTO_BIN = "Confirm Receipt (Direct to Bin)";
        const string CONFIRM_ALLOCATEISSUE_WOP = "Confirm Receipt and Allocate/Issue to Works Order";
        #endregion

        public override string LoadingMessage => "Loading Purchase Order Lines";

        /// <summary>
        /// Derived from SupplierGRN. It changes whenever SupplierGRN or POPOrderReturn changes, so
        /// both setters raise a notification for it.
        /// </summary>
        public bool SupplierGRNVisible
        {
            get { return !string.IsNullOrEmpty(SupplierGRN); }
        }

        /// <summary>
        /// Reads and writes straight through to the order's SupplierGRNNo, with no field of its
        /// own. When POPOrderReturn is null, the new value is dropped but notifications are still
        /// raised, and the getter keeps returning null.
        /// </summary>
        public string SupplierGRN
        {
            get { return POPOrderReturn?.SupplierGRNNo; }
            set
            {
                // Setting the same value again returns early, so no notification fires and no
                // refilter or binding update follows.
                if (string.Equals(SupplierGRN, value))
                {
                    return;
                }
                if (POPOrderReturn != null)
                {
                    POPOrderReturn.SupplierGRNNo = value;
                }
                OnPropertyChanged(nameof(SupplierGRNVisible));
                OnPropertyChanged(nameof(SupplierGRN));
            }
        }

        /// <summary>
        /// Pass-through to the order's narrative, with the same null-order behaviour as
        /// SupplierGRN. It is filled from the second field of the GRN input box.
        /// </summary>
        public string POPReceiptReturnNarrative
        {
            get { return POPOrderReturn?.POPReceiptReturnNarrative; }
            set
            {
                if (string.Equals(POPReceiptReturnNarrative, value))
                {
                    return;
                }
                if (POPOrderReturn != null)
                {
                    POPOrderReturn.POPReceiptReturnNarrative = value;
                }
                OnPropertyChanged(nameof(POPReceiptReturnNarrative));
            }
        }

        POPOrderReturn _popOrderReturn;
        /// <summary>
        /// The order being received. Every value derived from it, including the GRN, the narrative
        /// and the photo count, reads through this property. That is why the setter raises a
        /// notification for each of them.
        /// </summary>
        public POPOrderReturn POPOrderReturn
        {
            get { return _popOrderReturn; }
            internal set
            {
                if (Equals(_popOrderReturn, value))
                {
                    return;
                }
                _popOrderReturn = value;

                OnPropertyChanged(nameof(SupplierGRN));
                OnPropertyChanged(nameof(SupplierGRNVisible));
                OnPropertyChanged(nameof(POPReceiptReturnNarrative));
                OnPropertyChanged(nameof(IsPhotoTaken));
                OnPropertyChanged(nameof(NumberOfPhotos));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as true, so lines with nothing left to receive are hidden on first display. A
        /// change raises PropertyChanged, which ReceivePOVM_PropertyChanged turns into a FilterList
        /// call.
        /// </summary>
        private bool _hideFullyReceivedLines = true;
        public bool HideFullyReceivedLines
        {
            get { return _hideFullyReceivedLines; }
            set
            {
                if (_hideFullyReceivedLines == value)
                {
                    return;
                }
                _hideFullyReceivedLines = value;
                OnPropertyChanged(nameof(HideFullyReceivedLines));
            }
        }

        /// <summary>
        /// Copied from the "IsDMSAvailable" local setting on every data load. A missing or
        /// unparsable value becomes false.
        /// </summary>
        bool _isDMSAvailable;
        public bool IsDMSAvailable
        {
            get { return _isDMSAvailable; }
            set
            {
                if (_isDMSAvailable == value)
                {
                    return;
                }
                _isDMSAvailable = value;
                OnPropertyChanged(nameof(IsDMSAvailable));
            }
        }

        /// <summary>
        /// True only when an order is set and it holds at least one GRN attachment. ActionPhoto and
        /// TakeGRNPhoto raise a notification for it after each photo.
        /// </summary>
        public bool IsPhotoTaken
        {
            get
            {
                if (POPOrderReturn == null)
                {
                    return false;
                }
                else if (POPOrderReturn.GRNAttachments.Count <= 0)
                {
                    return false;
                }

                return true;

            }
        }

        /// <summary>
        /// The count of GRN photos attached to the order, or 0 when there is no order.
        /// </summary>
        public int NumberOfPhotos
        {
            get
            {
                if (POPOrderReturn == null)
                {
                    return 0;
                }
                else if (POPOrderReturn.GRNAttachments.Count <= 0)
                {
                    return 0;
                }

                return POPOrderReturn.GRNAttachments.Count;
            }
        }

        /// <summary>
        /// DateTime.MinValue is the sentinel for no date filter. Any other value limits the list to
        /// lines with that exact delivery date. Changes to this property trigger FilterList through
        /// the PropertyChanged hook.
        /// </summary>
        DateTime _requestedDateFilter = DateTime.MinValue;
        private DateTime RequestedDateFilter
        {
            get { return _requestedDateFilter; }
            set
            {
                if (DateTime.Equals(_requestedDateFilter, value))
                {
                    return;
                }
                _requestedDateFilter = value;
                OnPropertyChanged(nameof(RequestedDateFilter));
            }
        }

        /// <summary>
        /// Switched between the outline and filled icons by ActionFilter, so the toolbar shows
        /// whether a date filter is active.
        /// </summary>
        string _filterIconSource = "resource://Obbezo.WM.Resources.filter-outline.svg";
        public string FilterIconSource
        {
            get { return _filterIconSource; }
            set
            {
                if (string.Equals(_filterIconSource, value))
                {
                    return;
                }
                _filterIconSource = value;
                OnPropertyChanged(nameof(FilterIconSource));
            }
        }

        /// <summary>
        /// Either filter input changing reapplies the filter at once. Other property changes are
        /// ignored here.
        /// </summary>
        private void ReceivePOVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(HideFullyReceivedLines):
                case nameof(RequestedDateFilter):
                    {
                        FilterList();
                        break;
                    }
            }
        }

        /// <summary>
        /// Combines the two filters into four cases. Position lines always stay visible because
        /// &amp;&amp; binds tighter than ||. For example, with hiding on and a date of 3 May, a
        /// stock line expected 0 on 3 May is hidden, a line expected 2 on 3 May shows, and every
        /// Position line shows. With both filters off, the filter is cleared entirely.
        /// </summary>
        protected override void FilterList()
        {
            if (HideFullyReceivedLines)
            {
                if (RequestedDateFilter != DateTime.MinValue)
                {
                    ListItems.Filter(c => (c.ExpectedQuantity > 0 && c.DeliveryDate == RequestedDateFilter || c.Type == ReceiveListItem.LineType.Position));
                }
                else
                {
                    ListItems.Filter(c => (c.ExpectedQuantity > 0 || c.Type == ReceiveListItem.LineType.Position));
                }
            }
            else
            {
                if (RequestedDateFilter != DateTime.MinValue)
                {
                    ListItems.Filter(c => (c.DeliveryDate == RequestedDateFilter || c.Type == ReceiveListItem.LineType.Position));
                }
                else
                {
                    ListItems.ClearFilter();
                }
            }
        }

        /// <summary>
        /// Replaces the order's lines with fresh ones from the data service, then sets each line's
        /// labels, over-receive flag, goods type and, for auto-numbered items, batch attributes.
        /// The same list is returned to the base class as the list source.
        /// </summary>
        protected override async Task<IEnumerable<POPOrderReturnLine>> LoadDataInternal()
        {
            // Requires POPOrderReturn to be set before loading. The lines are fetched by the
            // order's ID and replace any lines loaded before.
            POPOrderReturn.POPOrderReturnLines = await DataService.GetPOLinesAsync(POPOrderReturn.POPOrderReturnID);

            bool isWarehouseExcluded;
            // A missing setting gives a null value, so TryParse fails and the flag stays false.
            // Scanning is then still enforced.
            bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IgnoreEnforcementOnReceive").Result?.Value, out isWarehouseExcluded);
            if (isWarehouseExcluded)
            {
                // The Select both changes each line's stock item in place and returns that same
                // line. ToList forces it to run once, so every line with a stock item has
                // RequiresScan set to false.
                POPOrderReturn.POPOrderReturnLines = POPOrderReturn.POPOrderReturnLines.Select(s => { if (s.StockItem != null) { s.StockItem.RequiresScan = false; } return s; }).ToList();
            }

            // Loads every label definition for the POP receipt context once. Each line then keeps
            // the subset that its own search expression matches.
            var ListPrintLabels = await LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.POPReceipt);
            // Read once here and copied onto every line. HandleScan relies on the per-line copy to
            // choose its alert text.
            bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AllowOverReceive"))?.Value, out var AllowOverReceive);
            bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsDMSAvailable").Result?.Value, out var isDMSAvailable);
            IsDMSAvailable = isDMSAvailable;

            foreach (var popLine in POPOrderReturn.POPOrderReturnLines)
            {
                Func<LabelDefinition, bool> selectExpression = Obbezo.WM.Models.Classes.LabelTools.GetLabelSearchExpression(popLine);
                // Label definitions that name a stock item sort first, then those that name a
                // product group, then by target.
                popLine.Labels = ListPrintLabels.Where(selectExpression).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ThenByDescending(c => (int)c.Target).ToList();
                popLine.AllowOverReceive = AllowOverReceive;
                popLine.GoodsType = StockQuantityRecord.GoodsTypes.Receipt;
                // Lines whose stock item auto-generates numbers get their product group's batch
                // attribute definitions, which attribute entry for those serials draws on. A null
                // stock item counts as false.
                if (popLine.StockItem?.AutoGenerateNo ?? false)
                {
                    popLine.StockItem.ProductGroupBatchAttributes = await LocalRepo.QueryList<ProductGroupBatchAttribute>(c => c.ProductGroupID == popLine.StockItem.ProductGroupID);
                }
            }

            return POPOrderReturn.POPOrderReturnLines;
        }

        /// <summary>
        /// Builds and shows the action sheet, with options depending on settings and the current
        /// selection. The sheet's answer is routed to one of the commands below. Print Labels and
        /// Confirm Receipt are always offered.
        /// </summary>
        public ICommand ActionReceiptItems
        {
            get
            {
                return new NoOverlapCommand(new Command(async () =>
                {
                    var optionsList = new List<string> { LABELS, CONFIRM };

                    // Direct-to-bin is offered only when this setting parses as true and at least
                    // one stock line has a selected quantity above zero.
                    bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AllowReceiptIntoSelectedBin"))?.Value, out var allowReceiptIntoSelectedBin);
                    if (allowReceiptIntoSelectedBin)
                    {
                        var anyItemsWhichCanBeReceivedDirectlyIntoBinCount = POPOrderReturn.POPOrderReturnLines.Where(w => w.Type == ReceiveListItem.LineType.Stock && w.QuantitySelected > 0).ToList().Count();

                        if (anyItemsWhichCanBeReceivedDirectlyIntoBinCount > 0)
                        {
                            optionsList.Add(CONFIRM_INTO_BIN);
                        }
                    }

                    // Raise NC appears only when a non-empty "NCUserID" setting exists.
                    if (!string.IsNullOrEmpty((await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "NCUserID"))?.Value))
                    {
                        optionsList.Add(RAISENC);
                    }

                    // When the preference has never been set, Preferences.Get returns the supplied
                    // default of true, so this option shows by default.
                    if (Xamarin.Essentials.Preferences.Get("AllocateIssueToWorksOrderLine", true))
                    {
                        optionsList.Add(CONFIRM_ALLOCATEISSUE_WOP);
                    }

                    // OnCompleted receives the chosen text, or Cancel, which matches no case, so
                    // nothing runs. Each command is looked up and checked with CanExecute before
                    // it runs.
                    MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice
                    {
                        Title = "Action",
                        Cancel = CANCEL,
                        Items = optionsList.ToArray(),
                        OnCompleted = result =>
                        {
                            switch (result)
                            {
                                case LABELS:
                                    {
                                        if (PrintLabelsCommand.CanExecute(null))
                                        {
                                            PrintLabelsCommand.Execute(null);
                                        }
                                        break;
                                    }
                                case CONFIRM:
                                    {
                                        if (ConfirmCommand.CanExecute(null))
                                        {
                                            // The flag is raised only on the two paths that may
                                            // prompt for a GRN number and post a standard receipt.
                                            // The direct-to-bin path leaves it unchanged here.
                                            GRNScanShowing = true;
                                            ConfirmCommand.Execute(null);
                                        }
                                        break;
                                    }
                                case CONFIRM_INTO_BIN:
                                    {
                                        if (ConfirmIntoBinCommand.CanExecute(null))
                                        {
                                            ConfirmIntoBinCommand.Execute(null);
                                        }
                                        break;
                                    }
                                case RAISENC:
                                    {
                                        if (RaiseNCCommand.CanExecute(null))
                                        {
                                            RaiseNCCommand.Execute(null);
                                        }
                                        break;
                                    }
                                case CONFIRM_ALLOCATEISSUE_WOP:
                                    {
                                        if (ConfirmAndAllocateIssueToWOCommand.CanExecute(null))
                                        {
                                            GRNScanShowing = true;
                                            ConfirmAndAllocateIssueToWOCommand.Execute(null);
                                        }
                                        break;
                                    }
                            }
                        },
                    });
                }));
            }
        }

        /// <summary>
        /// Takes a photo with the device camera and attaches it to the order as GRN evidence. The
        /// attachment is keyed by the photo's file path, which ConfirmReceiptInternal later uses to
        /// reopen the file for upload.
        /// </summary>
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
                            await CrossMedia.Current.Initialize();

                            // Stops with an error alert when the device has no camera or cannot
                            // take photos. The attachment list is left untouched.
                            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                            {
                                RequestAlert("Error", "No media options are available.", "OK", WMSoundPlayer.Sounds.Error);
                                return;
                            }

                            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                SaveToAlbum = true,
                                CompressionQuality = 92,
                                AllowCropping = true,
                                Directory = "Obbezo Barcoding"
                            });

                            // A null file means the user backed out of the camera, so nothing is
                            // attached.
                            if (file == null)
                            {
                                return;
                            }

                            // Stores the path together with an open stream, then notifies the
                            // photo indicators so the count shown updates.
                            POPOrderReturn.GRNAttachments.Add(file.Path, file.GetStream());
                            OnPropertyChanged(nameof(IsPhotoTaken));
                            OnPropertyChanged(nameof(NumberOfPhotos));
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

        /// <summary>
        /// Offers the distinct delivery dates as choices and applies the chosen date as
        /// RequestedDateFilter. Choosing "Clear Filter" resets the filter to the MinValue sentinel.
        /// </summary>
        public ICommand ActionFilter
        {
            get
            {
                return new Command(async () =>
                    {
                        // Clearing the filter first makes ListItems hold every line, so dates from
                        // hidden lines are offered too.
                        ListItems.ClearFilter();
                        // Null delivery dates are dropped, because each choice is formatted
                        // through .Value.
                        var dates = ListItems.Select(c => c.DeliveryDate).Distinct().Where(c => c != null);
                        MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice
                        {
                            Items = dates.Select(c => c.Value.ToString("dd MMM yyyy")).ToArray(),
                            Cancel = "Clear Filter",
                            Title = "Filter by requested;",
                            OnCompleted = result =>
                            {
                                // The Cancel text doubles as the clear action, so it must match
                                // the literal compared here.
                                if (result == "Clear Filter")
                                {
                                    RequestedDateFilter = DateTime.MinValue;
                                    FilterIconSource = "resource://Obbezo.WM.Resources.filter-outline.svg";
                                }
                                else
                                {
                                    // The text formatted as "dd MMM yyyy" is parsed back into a
                                    // date at midnight. FilterList compares by exact equality, so
                                    // a match needs the line's delivery date to carry no time of
                                    // day.
                                    RequestedDateFilter = DateTime.Parse(result);
                                    FilterIconSource = "resource://Obbezo.WM.Resources.filter.svg";
                                }
                            }
                        });
                    });
            }
        }

        /// <summary>
        /// Tapping a stock line opens attribute entry when its item auto-generates numbers and some
        /// serial already has attributes. Any other stock line goes to serial amendment. Lines of
        /// other types do nothing.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command<POPOrderReturnLine>(async (popLine) =>
                {
                    if (popLine.Type == ReceiveListItem.LineType.Stock)
                    {
                        if (popLine.StockItem.AutoGenerateNo && popLine.TraceableItems.Any(a => a.AttributesExist))
                        {
                            AttributeDrillDownCommand.Execute(popLine);
                        }
                        else
                        {
                            await popLine.AmendSerials();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Wraps OnPrintLabels. This is the path for lines whose items do not auto-generate
        /// numbers; labels for auto-numbered items print after posting.
        /// </summary>
        public ICommand PrintLabelsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await OnPrintLabels();
                });
            }
        }

        /// <summary>
        /// Starts OnConfirm without awaiting it. OnConfirm handles its own exceptions.
        /// </summary>
        public ICommand ConfirmCommand
        {
            get
            {
                return new Command(() =>
                {
                    OnConfirm();
                });
            }
        }

        /// <summary>
        /// Confirms the receipt and then, on full success, lets the user pick a bin holding one of
        /// the received items and allocate or issue it to a works-order line.
        /// </summary>
        public ICommand ConfirmAndAllocateIssueToWOCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The receipt is confirmed first. The works-order bin picker opens only when
                    // the receipt succeeded.
                    _lastReceiptSucceeded = false;
                    await OnConfirm();
                    if (!_lastReceiptSucceeded)
                    {
                        return;
                    }
                    // A missing "ReceivePOsIntoBin" row passes a null value.
                    var ReceivePOsIntoBin = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ReceivePOsIntoBin");

                    // Limits the bin picker to stock items that had a quantity selected on this
                    // receipt.
                    List<long> restrictToItems = POPOrderReturn.POPOrderReturnLines.Where(c => c.StockItemID > 0 && c.QuantitySelected > 0).Select(s => s.StockItemID).ToList();
                    // The callback opens the works-order lines page for the item and bin the user
                    // picked. The setting value, possibly null, is passed through to the picker as
                    // it is.
                    await PushAsync(new SelectBinItemSelection(async (onSelectionMade) =>
                      {
                          await PushAsync(new WorksOrderLines(onSelectionMade.StockItem.StockItemID, onSelectionMade.BinItem));
                      }, "", false, restrictToItems, true, ReceivePOsIntoBin?.Value, true));
                });
            }
        }

        /// <summary>
        /// Opens the pre-allocations page for the given order line IDs. Failures go to the
        /// container's error handler.
        /// </summary>
        public ICommand PreAllocationDrillDownCommand
        {
            get
            {
                return new Command<List<long>>(async (POPOrderReturnLineIDs) =>
                {
                    try
                    {
                        var preAll = new PreAllocations(POPOrderReturnLineIDs);
                        await PushAsync(preAll);
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Runs OnRaiseNC, which is async void, so the command returns before the pages open.
        /// </summary>
        public ICommand RaiseNCCommand
        {
            get
            {
                return new Command(() =>
                {
                    OnRaiseNC();
                });
            }
        }

        /// <summary>
        /// Same flow as ConfirmCommand, except that ConfirmReceipt asks for a target bin before
        /// posting.
        /// </summary>
        public ICommand ConfirmIntoBinCommand
        {
            get
            {
                return new Command(() =>
                {
                    OnConfirm(true);
                });
            }
        }

        /// <summary>
        /// Lets the user edit the GRN number and narrative on demand. InputBox returns the first
        /// field, and the second field is read from InputControls.Text1InputValue straight after
        /// the await.
        /// </summary>
        public ICommand GRNTapCommand
        {
            get
            {
                return new RelayCommand(async () =>
                    {
                        SupplierGRN = await InputControls.InputBox(_Navigation, "Supplier GRN Number", "", SupplierGRN, "Narrative", POPReceiptReturnNarrative);
                        POPReceiptReturnNarrative = InputControls.Text1InputValue;
                    });
            }
        }

        /// <summary>
        /// Prints labels for lines marked for printing that still have unprinted quantity. When
        /// printing is confirmed, every non-auto-numbered line is marked as fully printed, which
        /// lets ValidatePOPReceive's label check pass.
        /// </summary>
        private async Task OnPrintLabels()
        {
            try
            {
                // Lazy query, so it is enumerated again by Count and by Select. Both see the same
                // lines because nothing changes in between.
                var labelsRequired = POPOrderReturn.POPOrderReturnLines.Where(c => c.PrintLabels && c.PrintedLabelQuantity < c.QuantitySelected);

                if (labelsRequired.Count() == 0)
                {
                    RequestAlert("Error", "No items have been selected for label printing or labels have already been printed.", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }

                var DefaultUserLabelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                // Quantity for a single-label line is the count of distinct serial numbers, so
                // serials A, A and B give 2. Otherwise it is the whole part of the unprinted
                // quantity, so 7.5 selected with 2 printed gives 5. OverrideLabel takes the first,
                // highest-priority definition, and an empty label list makes First throw into the
                // catch below.
                var images = labelsRequired.Select(c => new PrintLabelRequest
                {
                    Description = c.Description,
                    Detail = c.StockItem?.ItemName,
                    IsTraceable = c.IsTraceable,
                    TraceableType = c.StockItem?.TraceableType ?? TraceableType.None,
                    Serials = c.TraceableItems.Select(d => new PrintLabelRequest.LabelTraceInfo
                    {
                        IdentificationNo = d.IdentificationNo,
                        Quantity = d.QuantitySelected,
                        TraceableType = d.TraceableTypeEnum,
                        UseByDate = d.UseByDate,
                        SellByDate = d.SellByDate,
                        TraceItemBatchAttributes = d.TraceItemBatchAttributes
                    }).ToList(),
                    ForeignID = c.POPOrderReturnLineID,
                    StockQuantitySelected = c.QuantitySelected,
                    Quantity = c.SingleLabel ? c.TraceableItems.GroupBy(g => g.IdentificationNo).Count() : (int)Math.Floor(c.QuantitySelected - c.PrintedLabelQuantity),
                    QuantityMultiple = (int)Math.Floor(c.QuantitySelected - c.PrintedLabelQuantity),
                    StockItemCode = c.StockItem?.ItemCode ?? "",
                    WarehouseID = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                    Source = PrintLabelRequest.SourceType.POL,
                    Labels = c.Labels,
                    OverrideLabel = c.Labels.First(),
                    SingleLabel = c.SingleLabel,
                    IsLabelRequiredPerBatch = c.IsLabelRequiredPerBatch,
                    LabelQuantityOnGoodsReceived = c.LabelQuantityOnGoodsReceived,
                    AutoGenerateNo = c.StockItem?.AutoGenerateNo ?? false,
                    PrinterName = DefaultUserLabelPrinter?.Value
                }).ToList();

                await PushAsync(new ConfirmLabelPrinting(images, () =>
                {
                    // Runs over every list item, not only those just printed. Each
                    // non-auto-numbered line's printed quantity becomes its selected quantity.
                    foreach (var pol in ListItems)
                    {
                        if (!(pol.StockItem?.AutoGenerateNo ?? false))
                        {
                            pol.PrintedLabelQuantity = pol.QuantitySelected;
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Uses the existing supplier GRN when there is one, and otherwise asks for it. The return
        /// value reports whether a GRN is now set, but OnConfirm ignores it because
        /// ValidatePOPReceive checks the GRN again.
        /// </summary>
        private async Task<bool> CheckGRNNumber()
        {
            var tcs = new TaskCompletionSource<string>();
            if (!string.IsNullOrEmpty(SupplierGRN))
            {
                tcs.TrySetResult(SupplierGRN);
            }
            else
            {
                var grnNumber = await InputControls.InputBox(_Navigation, "Supplier GRN Number", "", SupplierGRN, "Narrative", POPReceiptReturnNarrative);
                if (!string.IsNullOrEmpty(grnNumber))
                {
                    tcs.TrySetResult(grnNumber);
                }
            }

            // Writing back through SupplierGRN updates the order and raises the GRN notifications.
            SupplierGRN = await tcs.Task;
            // The narrative is taken from the input control's shared second field in both
            // branches, including when no prompt was shown.
            POPReceiptReturnNarrative = InputControls.Text1InputValue;
            return !string.IsNullOrEmpty(SupplierGRN);
        }

        /// <summary>
        /// Lets the user pick a line on this order and opens a non-conformance form for its stock
        /// item, with a title built from "Non conformance: PO " plus the document number.
        /// </summary>
        private async void OnRaiseNC()
        {
            try
            {
                await PushAsync(new SelectPOLine(POPOrderReturn, async (popLine) =>
                {
                    var nonConformance = new Obbezo.WM.Views.NonConformance.NonConformance(popLine.StockItemID, "Non conformance: PO " + POPOrderReturn.DocumentNo, "StockItem", null);
                    await PushAsync(nonConformance);
                }, "Select item for NC"));
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// The shared confirm path. It gets a GRN, validates, asks Yes or No, then posts through
        /// ConfirmReceipt. With intoSpecificBin set, a target bin is requested before posting.
        /// </summary>
        private async Task OnConfirm(bool intoSpecificBin = false)
        {
            try
            {
                await CheckGRNNumber();
                if (!await ValidatePOPReceive())
                {
                    return;
                }

                // Completed inside the question's callback, so OnConfirm does not return until the
                // receipt attempt has finished. ConfirmAndAllocateIssueToWOCommand depends on this
                // to read _lastReceiptSucceeded.
                var tcs = new TaskCompletionSource<bool>();
                string question;
                // The wording changes only for a line that is both positive and above its expected
                // quantity. For example, expected 5 with 6 selected asks about over-receiving,
                // while expected 0 with 0 selected does not.
                if (POPOrderReturn.POPOrderReturnLines.Any(c => c.QuantitySelected > c.ExpectedQuantity && c.QuantitySelected > 0))
                {
                    question = "Some items will be over-received, do you wish to proceed?";
                }
                else
                {
                    question = "Would you like to receive these items?";
                }

                MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
                {
                    Title = "Confirm",
                    Question = question,
                    Positive = "Yes",
                    Negative = "No",
                    OnCompleted = async (proceed) =>
                    {
                        if (proceed)
                        {
                            try
                            {
                                // A receipt error is reported here and the wait is released with
                                // false. The callback itself never lets the exception escape.
                                await ConfirmReceipt(intoSpecificBin);
                                tcs.TrySetResult(true);
                            }
                            catch (Exception ex)
                            {
                                ErrorHandler.HandleError(ex);
                                tcs.TrySetResult(false);
                            }
                        }
                    }
                });
                await tcs.Task;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Runs the checks in order, and the first failure alerts and returns false. The use-by or
        /// sell-by date check is the only one the user can override by answering Yes.
        /// </summary>
        public virtual async Task<bool> ValidatePOPReceive()
        {
            if (string.IsNullOrEmpty(POPOrderReturn.SupplierGRNNo))
            {
                RequestAlert("Validation Error", "A Supplier GRN Number must be supplied.", "OK", WMSoundPlayer.Sounds.Attention);
                return false;
            }

            // A line needs serials covering its whole selected quantity. For example, 10 selected
            // with serial quantities summing to 8 fails.
            if (POPOrderReturn.POPOrderReturnLines.Where(c => c.StockItem != null && c.StockItem.SerialEntryRequiredOnReceive && c.QuantitySelected > c.TraceableItems.Sum(d => d.QuantitySelected)).Count() > 0)
            {
                RequestAlert("Validation Error", "Some items require serial numbers.", "OK", WMSoundPlayer.Sounds.Attention);
                return false;
            }

            // Printed quantity must equal selected quantity for label lines, except auto-numbered
            // items, whose labels are printed after posting by PrintAutoGeneratedLabels.
            if (POPOrderReturn.POPOrderReturnLines.Any(c => c.PrintLabels && c.PrintedLabelQuantity != c.QuantitySelected && c.StockItem?.AutoGenerateNo != true))
            {
                RequestAlert(LABELS, "Some items require label printing.", "OK", WMSoundPlayer.Sounds.Attention);
                return false;
            }

            // A missing or unparsable setting counts as false, so any over-received line blocks
            // the receipt.
            bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AllowOverReceive"))?.Value, out var allowOverReceive);
            if (!allowOverReceive)
            {
                if (POPOrderReturn.POPOrderReturnLines.Any(c => c.QuantitySelected > c.ExpectedQuantity && c.QuantitySelected > 0))
                {
                    RequestAlert("Over Receiving", "Some items will be over received. Please review the list of items to receive.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
            }

            // Looks for traceable lines with any serial flagged for an invalid sell-by or use-by
            // date.
            if (POPOrderReturn.POPOrderReturnLines.Where(w => w.StockItem != null && w.StockItem.IsTraceable && w.TraceableItems.Any(a => a.IsInvaidSellByOrUseByDate)).FirstOrDefault() != null)
            {
                if (!await RequestYesNo("Sell By or Use By Date Invalid", "This stock item is set to use Sell By or Use by dates. One or more items do not have a date specified." + Environment.NewLine + Environment.NewLine + "Do you wish to continue?"))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides where the stock goes before posting. An empty bin target means the standard
        /// receipt. The direct-to-bin path asks for a bin through a different page depending on how
        /// many lines are being received.
        /// </summary>
        private async Task ConfirmReceipt(bool intoSpecificBin)
        {
            if (intoSpecificBin)
            {
                // Lines with a stock item and a selected quantity above zero are the ones that go
                // into the chosen bin.
                var linesToReceive = POPOrderReturn.POPOrderReturnLines.Where(c => c.StockItemID > 0 && c.QuantitySelected > 0);
                // With several lines, one bin chosen from a picker receives all of them.
                if (linesToReceive.Count() > 1)
                {
                    await PushAsync(new SelectSingleBin(async (result) =>
                    {
                        await ConfirmReceiptInternal(result.BinName);
                    }, false, true, false, 0, "", 0, "", "Select Target Bin", "Scan a Bin Location"));
                }
                else
                {
                    // With exactly one line, the user picks a bin from that item's stock enquiry.
                    // Returning CloseForm as true closes the enquiry once the receipt has run.
                    var popLine = linesToReceive.FirstOrDefault();
                    if (popLine != null)
                    {
                        await PushAsync(new StockItemEnquiry(async (binItem) =>
                        {
                            await ConfirmReceiptInternal(binItem.Name);
                            return new BinActionResult { CloseForm = true };
                        }, "Confirming Receipt", popLine.StockItemID, 0));
                    }
                    else
                    {
                        RequestAlert("No Action Taken", "No applicable items to receive.", "OK", WMSoundPlayer.Sounds.Error);
                    }
                }
            }
            else
            {
                // An empty bin target also tells AfterConfirmReceipt to close the page rather than
                // reload it.
                await ConfirmReceiptInternal("");
            }
        }

        /// <summary>
        /// Posts inside LoadAction with a busy message. It checks compulsory batch attributes
        /// first, then posts the lines, uploads GRN photos, prints auto-numbered labels and applies
        /// the outcome. Errors from any step go to ErrorHandler.
        /// </summary>
        internal virtual async Task ConfirmReceiptInternal(string binTargetOverride = "")
        {
            await LoadAction(async () =>
            {
                try
                {
                    // Stops before anything is posted if any serial on a traceable line lacks a
                    // compulsory attribute. The alert names the first such serial.
                    foreach (var popLine in POPOrderReturn.POPOrderReturnLines.Where(w => w.IsTraceable))
                    {
                        if (popLine.TraceableItems.Any(w => !w.AllCompulsoryAttributesHaveValues))
                        {
                            var identificationNo = popLine.TraceableItems.Where(w => !w.AllCompulsoryAttributesHaveValues).FirstOrDefault().IdentificationNo;
                            RequestAlert("Invalid Batch Attributes", "For item " + identificationNo + ", one or more of the batch attributes for the product group are marked as compulsory." + Environment.NewLine + Environment.NewLine + "You must enter values for all compulsory attributes.", "OK", WMSoundPlayer.Sounds.Attention);
                            return;
                        }
                    }

                    var result = await DataService.PostPurchaseOrderLines(POPOrderReturn, binTargetOverride);
                    // Each attachment key is the photo's file path. The file is reopened by that
                    // path for reading, and the stream stored with it is not used here.
                    foreach (KeyValuePair<string, Stream> attachment in POPOrderReturn.GRNAttachments)
                    {
                        var file = await FileSystem.Current.GetFileFromPathAsync(attachment.Key);
                        using (var stream = await file.OpenAsync(StorageEverywhere.FileAccess.Read))
                        {
                            // Every photo is attached against the first receipt ID in the result.
                            await DataService.AddGoodsReceivedNote(POPOrderReturn, stream, result.POPReceiptReturnIDs[0]);
                        }
                    }

                    // Labels are printed after posting because they need the result's SessionGuid.
                    // This call waits until the print page is done before the outcome is applied.
                    await PrintAutoGeneratedLabels(result);
                    await AfterConfirmReceipt(result, binTargetOverride);
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleError(ex);
                }
            }, "Receiving Purchase Order");
        }

        /// <summary>
        /// Applies the server's verdict. On full success it records the flag, shows a toast, closes
        /// the page or reloads it for a bin receipt, and broadcasts "POReceived". A partial success
        /// reloads the list, and a failure leaves it as it was.
        /// </summary>
        internal async Task AfterConfirmReceipt(POReceiptResult result, string binTargetOverride = "")
        {
            switch (result.Result)
            {
                case ReceiptResult.SuccessResult.Success:
                    _lastReceiptSucceeded = true;
                    MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "PO " + POPOrderReturn.DocumentNo + " Received", 3));
                    // A bin-targeted receipt keeps the page open and reloads its lines. A standard
                    // receipt pops the page.
                    if (string.IsNullOrEmpty(binTargetOverride))
                    {
                        await PopAsync();
                    }
                    else
                    {
                        await LoadData(true);
                    }
                    // Sent through Xamarin.Forms MessagingCenter with a throwaway sender, so
                    // subscribers listen on the message name alone.
                    MessagingCenter.Send<object>(new object(), "POReceived");
                    GRNScanShowing = false;
                    break;
                case ReceiptResult.SuccessResult.PartialSuccess:
                    RequestAlert("Partial Receipt", "Some items did could not be received, refreshing the list.", "Ok", WMSoundPlayer.Sounds.Error);
                    GRNScanShowing = false;
                    await LoadData(true);
                    break;
                case ReceiptResult.SuccessResult.Failure:
                    RequestAlert("Error", "No items were received.", "Ok", WMSoundPlayer.Sounds.Error);
                    GRNScanShowing = false;
                    break;
            }
        }

        /// <summary>
        /// Prints labels for auto-numbered lines after posting, and completes only when the print
        /// page reports done or disappears. With no such lines, or none with unprinted quantity, it
        /// completes at once.
        /// </summary>
        internal async Task PrintAutoGeneratedLabels(POReceiptResult result)
        {
            // Completed by whichever happens first: the print callback or the page disappearing.
            // TrySetResult ignores the second. Without the Disappearing hook, leaving the page
            // without printing would keep this awaiting.
            var tcs = new TaskCompletionSource<bool>();
            if (POPOrderReturn.POPOrderReturnLines.Any(a => a.PrintLabels && (a.StockItem?.AutoGenerateNo ?? false)))
            {
                // Same selection as the outer check, plus a requirement for unprinted quantity.
                var labelsRequired = POPOrderReturn.POPOrderReturnLines.Where(c => c.PrintLabels && (c.StockItem?.AutoGenerateNo ?? false) && c.PrintedLabelQuantity < c.QuantitySelected);
                if (labelsRequired.Count() > 0)
                {
                    var DefaultUserLabelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                    var confirmLabelPrinting = new ConfirmLabelPrinting(labelsRequired.Select(c => new PrintLabelRequest
                    {
                        Description = c.Description,
                        Detail = c.StockItem?.ItemName,
                        IsTraceable = c.IsTraceable,
                        TraceableType = c.StockItem?.TraceableType ?? TraceableType.None,
                        Serials = c.TraceableItems.Select(d => new PrintLabelRequest.LabelTraceInfo
                        {
                            IdentificationNo = d.IdentificationNo,
                            Quantity = d.QuantitySelected,
                            TraceableType = d.TraceableTypeEnum,
                            UseByDate = d.UseByDate,
                            SellByDate = d.SellByDate,
                            TraceItemBatchAttributes = d.TraceItemBatchAttributes
                        }).ToList(),
                        ForeignID = c.POPOrderReturnLineID,
                        Quantity = (c.SingleLabel && c.StockItem?.TraceableType == TraceableType.NonSerial) ? 1 : (int)Math.Floor(c.QuantitySelected - c.PrintedLabelQuantity),
                        QuantityMultiple = (int)Math.Floor(c.QuantitySelected - c.PrintedLabelQuantity),
                        StockItemCode = c.StockItem?.ItemCode ?? "",
                        WarehouseID = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                        Source = PrintLabelRequest.SourceType.POL,
                        Labels = c.Labels,
                        OverrideLabel = c.Labels.First(),
                        SingleLabel = c.SingleLabel,
                        IsLabelRequiredPerBatch = c.IsLabelRequiredPerBatch,
                        LabelQuantityOnGoodsReceived = c.LabelQuantityOnGoodsReceived,
                        SessionGuid = result.SessionGuid,
                        PrinterName = DefaultUserLabelPrinter?.Value
                    }).ToList(), () =>
                    {
                        tcs.TrySetResult(true);
                    });
                    // Subscribed before the push so that closing the page always releases the
                    // wait.
                    confirmLabelPrinting.Disappearing += (sender, args) =>
                    {
                        tcs.TrySetResult(true);
                    };
                    await PushAsync(confirmLabelPrinting);
                }
                else
                {
                    tcs.TrySetResult(true);
                }
            }
            else
            {
                tcs.TrySetResult(true);
            }

            await tcs.Task;
        }

        /// <summary>
        /// Routes a scanned barcode by type. Stock and supplier codes add quantity to a matching
        /// line, location codes are rejected, and unknown codes are looked up on the server and
        /// either replayed or offered for creation. Any exception, including the ones thrown
        /// deliberately, is reported through ErrorHandler. Other barcode types do nothing.
        /// </summary>
        public async Task HandleScan(Barcode Barcode)
        {
            try
            {
                switch (Barcode.Type)
                {
                    // a stock barcode or supplier barcode
                    case BarcodeType.StockItem:
                    case BarcodeType.Supplier:
                        {
                            // Several lines can carry the same stock item. For example, with one
                            // line expected 5 and selected 5 and another expected 3 and selected
                            // 1, the second line is chosen.
                            var matchedItems = POPOrderReturn.POPOrderReturnLines.Where(w => w.StockItemID == Barcode.ForeignID).ToList();
                            POPOrderReturnLine popLine = null;
                            if (matchedItems.Count > 0)
                            {
                                // find the first matching line where you can still receive some of the items (i.e. still expecting a quantity)
                                var items = matchedItems.Where(c => c.ExpectedQuantity > c.QuantitySelected);
                                if (items.Count() > 0)
                                {
                                    popLine = items.First();
                                }
                                else
                                {
                                    // if there's no matching line, use the first matching line
                                    popLine = matchedItems.First();
                                }
                            }

                            // if the quantity has been reached, just inform and return
                            if (popLine != null)
                            {
                                // The line decides whether more may be added. When it allows more,
                                // the scan's trace details are added before the quantity increase,
                                // which uses the same barcode.
                                if (popLine.IncreaseQuantityAllowed)
                                {
                                    await popLine.AddComplexTraceableToStockQuantityRecord(Barcode);
                                    popLine.IncreaseQuantityCommand.Execute(Barcode);
                                    // When the line has no use-by date, it takes the newest
                                    // serial's use-by date, ignoring null and MinValue.
                                    if (popLine.UseByDate == null)
                                    {
                                        if (popLine.TraceableItems.Count > 0)
                                        {
                                            if (popLine.TraceableItems[popLine.TraceableItems.Count - 1].UseByDate != null && popLine.TraceableItems[popLine.TraceableItems.Count - 1].UseByDate != DateTime.MinValue)
                                            {
                                                popLine.UseByDate = popLine.TraceableItems[popLine.TraceableItems.Count - 1].UseByDate;
                                            }
                                        }
                                    }
                                    WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                                }
                                else
                                {
                                    // The item code is looked up only to name the item in the
                                    // alert. Nothing changes on the line, and the selection is not
                                    // moved.
                                    var stockItemCode = (await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == Barcode.ForeignID))?.ItemCode;
                                    if (!popLine.AllowOverReceive)
                                    {
                                        RequestAlert("Over Receiving", $"Stock Item '{stockItemCode}' cannot be over received.", "OK", WMSoundPlayer.Sounds.Attention);
                                    }
                                    else
                                    {
                                        RequestAlert("Over Receiving", $"Stock Item '{stockItemCode}' cannot be received.", "OK", WMSoundPlayer.Sounds.Attention);
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                // stock barcode for this order, but the item can't be located
                                var stockItemCode = (await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == Barcode.ForeignID))?.ItemCode;
                                // Thrown so the outer catch reports it. The exception type marks
                                // it as a user-facing message.
                                throw new DontLogWithAppCenterException($"Stock Item '{stockItemCode}' not found on this order.");
                            }

                            SetSelectedItem(popLine);
                            break;
                        }
                    case BarcodeType.Location:
                        throw new DontLogWithAppCenterException($"Location {Barcode.DisplayName} is not a valid selection.");
                    // unrecognised barcode - look it up, otherwise ask user if they wish to create it
                    case BarcodeType.Unknown:
                    case BarcodeType.LongCode128:
                        {
                            // The server's matches are cached locally, and the first is replayed
                            // through HandleScan so that it goes through the typed cases above.
                            var matches = await DataService.GetStockBarcode(Barcode.Value);
                            if (matches.Count == 0)
                            {
                                MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
                                {
                                    Question = $"Barcode '{Barcode.DisplayName}' not recognised for this order. Would you like to create it as a 'Supplier Barcode' for an item on this order? ",
                                    Negative = "No",
                                    Positive = "Yes",
                                    Title = "Not Recognised",
                                    OnCompleted = async (create) =>
                                    {
                                        // On Yes, the user picks a line on this order, and the
                                        // unknown code is registered as a supplier barcode for
                                        // that line's stock item.
                                        if (create)
                                        {
                                            await PushAsync(new SelectPOLine(POPOrderReturn, async (popLine) =>
                                            {
                                                await CreateSupplierBarcode(popLine, Barcode);
                                            }, "Assign Barcode To Item"));
                                        }
                                    }
                                });

                            }
                            else
                            {
                                await LocalRepo.InsertAll(matches, true);
                                await HandleScan(matches.First());
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Creates the supplier barcode on the server, stores a matching Supplier barcode locally
        /// for the line's stock item, then resolves the scanned value again and replays it. The
        /// item that was just linked therefore gets its quantity raised as if freshly scanned.
        /// </summary>
        public async Task CreateSupplierBarcode(POPOrderReturnLine popLine, Barcode barcode)
        {
            Barcode barcodeObj = null;
            Barcode match = null;

            await LoadAction(async () =>
            {
                await DataService.CreateSupplierBarcode(popLine.POPOrderReturnLineID, barcode.DisplayName);
                barcodeObj = new Barcode
                {
                    DisplayName = barcode.DisplayName,
                    Value = barcode.DisplayName,
                    ForeignID = popLine.StockItemID,
                    Type = BarcodeType.Supplier
                };
                await LocalRepo.Insert(barcodeObj, true);

                var BarcodeService = AppContainer.Container.Resolve<IBarcodeService>();
                // Resolving after the local insert lets the barcode service find the new record.
                match = await BarcodeService.Resolve(barcode.Value);
            }, "Creating Supplier Barcode");

            // The replay is queued on the main thread because HandleScan updates bound line state
            // and may show alerts.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HandleScan(match);
            });
        }

        /// <summary>
        /// Opens batch attribute entry for a line. For auto-numbered serials, the attributes
        /// entered are copied to every serial. Otherwise line-level defaults are built from the
        /// product group and can then be pushed down to existing serials. Lines matching neither
        /// case open nothing.
        /// </summary>
        public ICommand AttributeDrillDownCommand
        {
            get
            {
                return new Command<ReceiveListItem>(async (ReceiveListItem) =>
                {
                    // A serial whose identification contains "(Auto" is taken as auto-numbered.
                    // The first such serial is the one edited.
                    if (ReceiveListItem.TraceableItems?.Any(a => a.IdentificationNo.Contains("(Auto")) == true)
                    {
                        var frmStock = new StockAttributeList(ReceiveListItem.TraceableItems.Where(w => w.IdentificationNo.Contains("(Auto")).FirstOrDefault(), StockAttributeMode.SerialEntry, this, (traceItemBatchAttributes) =>
                        {
                            try
                            {
                                if (ReceiveListItem.TraceableItems?.Count > 0)
                                {
                                    if (ReceiveListItem.TraceableItems?.Any(a => a.AttributesExist) == true)
                                    {
                                        foreach (TraceableItem t in ReceiveListItem.TraceableItems)
                                        {
                                            // Each serial gets its own cloned attribute objects,
                                            // so editing one serial later does not change the
                                            // others. The reference, use-by and sell-by values are
                                            // copied from the first serial in the list.
                                            t.TraceItemBatchAttributes = new ObservableCollection<TraceItemBatchAttribute>();

                                            foreach (TraceItemBatchAttribute at in traceItemBatchAttributes.ToList())
                                            {
                                                t.TraceItemBatchAttributes.Add(at.Clone());
                                            }
                                            t.AlternateReference = ReceiveListItem.TraceableItems.First().AlternateReference;
                                            t.UseByDate = ReceiveListItem.TraceableItems.First().UseByDate;
                                            t.SellByDate = ReceiveListItem.TraceableItems.First().SellByDate;
                                            t.StockQuantityRecord.NotifySerialsChanged();
                                        }
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                            }
                        });
                        await PushAsync(frmStock);
                    }
                    else if (ReceiveListItem.AllowDefaultAttributeInputFromStockItem)
                    {
                        // Line-level attributes are built only once, from the product group's
                        // definitions, with each value starting at its default. Later visits reuse
                        // what was entered.
                        if (ReceiveListItem.TraceItemBatchAttributes == null)
                        {
                            ReceiveListItem.TraceItemBatchAttributes = new ObservableCollection<TraceItemBatchAttribute>();

                            var ListAllProductGroupBatchAttributes = await LocalRepo.QueryList<ProductGroupBatchAttribute>(c => c.ProductGroupID == ReceiveListItem.StockItem.ProductGroupID);

                            foreach (ProductGroupBatchAttribute t in ListAllProductGroupBatchAttributes)
                            {
                                var outValue = new TraceItemBatchAttribute
                                {
                                    Title = t.Title,
                                    DefaultValue = t.DefaultValue,
                                    Value = t.DefaultValue,
                                    IsCompulsory = t.IsCompulsory,

                                };
                                ReceiveListItem.TraceItemBatchAttributes.Add(outValue);
                            }
                        }
                        StockAttributeList frmStock = new StockAttributeList(ReceiveListItem, StockAttributeMode.SerialEntry, this, async (traceItemBatchAttributes) =>
                        {
                            if (ReceiveListItem.TraceableItems?.Count > 0)
                            {
                                if (ReceiveListItem.TraceableItems?.Any(a => a.AttributesExist) == true)
                                {
                                    // Applying to existing serials is optional here. Answering No
                                    // keeps the attributes on the line only.
                                    if (await RequestYesNo("Attributes", "Would you like to apply these attributes to traceable items already entered?"))
                                    {
                                        foreach (TraceableItem t in ReceiveListItem.TraceableItems)
                                        {
                                            t.TraceItemBatchAttributes = new ObservableCollection<TraceItemBatchAttribute>();

                                            foreach (TraceItemBatchAttribute at in traceItemBatchAttributes.ToList())
                                            {
                                                t.TraceItemBatchAttributes.Add(at.Clone());
                                            }
                                            t.AlternateReference = ReceiveListItem.AlternateReference;
                                            t.UseByDate = ReceiveListItem.UseByDate;
                                            t.SellByDate = ReceiveListItem.SellByDate;
                                        }
                                    }
                                }
                            }
                        });
                        await PushAsync(frmStock);
                    }
                });
            }
        }

        /// <summary>
        /// Takes a photo with the device camera and adds it to the GRN attachments, using the same
        /// steps and error handling as ActionPhoto's command.
        /// </summary>
        private async void TakeGRNPhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    RequestAlert("Error", "No media options are available.", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }

                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = true,
                    CompressionQuality = 92,
                    AllowCropping = true,
                    Directory = "Obbezo Barcoding"
                });

                if (file == null)
                {
                    return;
                }

                POPOrderReturn.GRNAttachments.Add(file.Path, file.GetStream());
                OnPropertyChanged(nameof(IsPhotoTaken));
                OnPropertyChanged(nameof(NumberOfPhotos));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
