/*
 * Shows the selected contents of one shipping container and lets the user amend them, hand them
 * back to a caller, transfer them to a target bin, or print labels for the container. Callers
 * assign BinItemSelections before loading. The first element of that list stands for the container
 * throughout: its package number, ID and second reference feed the title, the transfer request and
 * the labels. Loading trims the list to lines with a positive selected quantity and returns them
 * sorted by item code. A "ShippingContainerRefresh" message reruns loading, and after a partial
 * transfer the list reloads the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Objects.Transfer.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Stock.Requests;
using Obbezo.WM.Models;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using FormsToolkit;
using Obbezo.WM.Classses;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Selected items in the container are the list rows, provided by LoadDataInternal.
    /// </summary>
    public class ShippingContainerContentsVM : WHListVM<BinItemSelection>
    {
        #region Fields
        /// <summary>
        /// Backing list for BinItemSelections; loading replaces it with a filtered copy, so it
        /// shrinks as zero-quantity lines are dropped.
        /// </summary>
        List<BinItemSelection> _binItemSelections;
        ShippingContainerType _shippingContainerType;
        string _binName;
        bool _isPutBack;
        #endregion

        #region Properties
        public List<BinItemSelection> BinItemSelections
        {
            get => _binItemSelections;
            set
            {
                // The static Equals on two lists compares references, so assigning a new list with
                // identical items still raises every notification below.
                if (Equals(_binItemSelections, value)) { return; }
                _binItemSelections = value;
                // Title, SecondReference and HasSecondReference are all computed from the first
                // selection, so bindings must re-read them whenever the list changes.
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(SecondReference));
                OnPropertyChanged(nameof(HasSecondReference));
                OnPropertyChanged();
            }
        }

        public ShippingContainerType ShippingContainerType
        {
            get => _shippingContainerType;
            set
            {
                if (_shippingContainerType == value) { return; }
                _shippingContainerType = value;
                // PrintCommand's option captions embed the container type, so its bindings are
                // refreshed too.
                OnPropertyChanged(nameof(PrintCommand));
                OnPropertyChanged();
            }
        }

        public string BinName
        {
            get => _binName;
            set
            {
                // The comparison is ordinal and case-sensitive, and two nulls count as equal and
                // return early.
                if (string.Equals(_binName, value, StringComparison.Ordinal)) { return; }
                _binName = value;
                OnPropertyChanged();
            }
        }

        public bool IsPutBack
        {
            get => _isPutBack;
            set
            {
                if (_isPutBack == value) { return; }
                _isPutBack = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The ?[0] guards only a null list; a null list gives "Contents of " with nothing after
        /// it, while an empty list throws when indexed.
        /// </summary>
        public string Title => $"Contents of {BinItemSelections?[0].PackageNumber}";

        /// <summary>
        /// Null when the list is null; an empty list throws here as in Title.
        /// </summary>
        public string SecondReference => BinItemSelections?[0].BoxSecondReference;

        /// <summary>
        /// False both when there is no list and when the first selection has a null or empty
        /// BoxSecondReference.
        /// </summary>
        public bool HasSecondReference => !string.IsNullOrEmpty(SecondReference);

        public override string LoadingMessage => "Loading Contents";
        Action<List<BinItemSelection>> _onAcceptAction;

        /// <summary>
        /// When set, SelectDestinationCommand skips the transfer entirely and passes the current
        /// selections to this delegate instead.
        /// </summary>
        public Action<List<BinItemSelection>> OnAcceptAction
        {
            get => _onAcceptAction;
            set
            {
                if (Equals(_onAcceptAction, value)) { return; }
                _onAcceptAction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returning null means this list supplies no command for tapping an item.
        /// </summary>
        public override ICommand ItemSelectedCommand => null;

        #endregion

        #region Constructors
        public ShippingContainerContentsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            try
            {
                // The message payload is ignored; every refresh message forces a full reload,
                // which reapplies the quantity filter in LoadDataInternal.
                AddSubscription("ShippingContainerRefresh", async item =>
                {
                    await LoadData(true);
                });
            }
            catch (Exception ex)
            {
                // Failures here go to an error handler resolved from the application container,
                // not the one passed to the constructor.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Produces the rows and also trims the stored list, so callers reading BinItemSelections
        /// afterwards see only the kept lines.
        /// </summary>
        protected override async Task<IEnumerable<BinItemSelection>> LoadDataInternal()
        {
            IEnumerable<BinItemSelection> result;
            try
            {
                // Lines with quantity zero or less are discarded from the property itself; for
                // example quantities 3, 0 and 2 leave two lines, and the first of those becomes
                // the element used as the container's reference.
                BinItemSelections = BinItemSelections.Where(w => w.QuantitySelected > 0).ToList();
                // Only the returned sequence is sorted by ItemCode; BinItemSelections keeps its
                // original order, so index 0 is not necessarily the first row shown.
                result = BinItemSelections.OrderBy(o => o.ItemCode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // A null or failing list yields null rows after the error has been reported.
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Handle scans relevant to this WHListVM.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
        }

        public ICommand EditShippingContainerCommand
        {
            get
            {
                // Each read of the property builds a new Command around the same handler.
                Action onEditShippingContainerCommand = OnEditShippingContainerCommand;
                return new Command(onEditShippingContainerCommand);
            }
        }

        /// <summary>
        /// Being async void, nothing can await or catch this handler from outside, so all errors
        /// must be handled within it.
        /// </summary>
        async void OnEditShippingContainerCommand()
        {
            try
            {
                // The amend page receives the same list instance together with the current type
                // and bin name.
                AmendShippingContainerContents view =
                    new AmendShippingContainerContents(BinItemSelections, ShippingContainerType, BinName);
                await PushAsync(view);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public ICommand SelectDestinationCommand
        {
            get
            {
                Action onSelectDestinationCommand = OnSelectDestinationCommand;
                return new Command(onSelectDestinationCommand);
            }
        }

        async void OnSelectDestinationCommand()
        {
            try
            {
                // Caller-supplied path: this page is popped before the delegate runs, and it
                // receives the already filtered selections.
                if (OnAcceptAction != null)
                {
                    await PopAsync();
                    OnAcceptAction?.Invoke(BinItemSelections);
                }
                else
                {
                    // Opens a bin picker; its callback gets the chosen bin and performs the
                    // transfer after the user picks a target.
                    await PushAsync(new SelectSingleBin(async result =>
                    {
                        try
                        {
                            // The destination bin name is read once from the picker result and
                            // captured for the request below.
                            string Destinationbin = result.BinName;
                            await LoadAction(async () =>
                            {
                                // For a put-back, the target container is forced to be this same
                                // container, creating one on the result if the chosen bin had
                                // none. The transfer then moves the container with its ID and type
                                // unchanged.
                                if (IsPutBack)
                                {
                                    if (result.ShippingContainer == null)
                                    {
                                        result.ShippingContainer = new ShippingContainer();
                                    }
                                    result.ShippingContainer.ShippingContainerID = BinItemSelections[0].PackageID;
                                    result.ShippingContainer.ShippingContainerType = ShippingContainerType;
                                }

                                // The whole container is identified by the first selection's
                                // PackageID together with the view-level container type.
                                TransferShippingContainerRequest request = new TransferShippingContainerRequest();
                                request.ShippingContainerID = BinItemSelections[0].PackageID;
                                request.ShippingContainerType = ShippingContainerType;
                                // Builds one receipt item per selection. AllocationID is kept only
                                // for a put-back and is 0 otherwise. Serials is null when a line
                                // has no traceable items. Target container ID and type fall back
                                // to 0 when the picked bin carries no container. The transfer type
                                // is ToBin for a put-back and FromBin otherwise.
                                request.ReceiptItems = BinItemSelections.Select(ti =>
                                new TransferReceiptItem()
                                {
                                    PostTransferStockRequest = new PostTransferStockRequest()
                                    {
                                        FromBin = new BinSelectionRequest()
                                        {
                                            BinItemID = ti.BinItemID,
                                            Quantity = ti.QuantitySelected,
                                            AllocationID = IsPutBack ? ti.AllocationID : 0,
                                            BoxItemID = ti.BoxItemID,
                                            PackageID = ti.PackageID,
                                            PackageNumber = ti.PackageNumber,
                                            ShippingContainerType = ti.ShippingContainerType,
                                            Serials = ti.TraceableItems?.Select(c =>
                                            new Serial()
                                            {
                                                IdentificationNo = c.IdentificationNo,
                                                QuantitySelected = c.StockUnitQuantitySelected,
                                                TraceableBinItemID = c.TraceableBinItemID,
                                                TraceableItemID = c.TraceableItemID,
                                            }).ToList()
                                        },
                                        ToBin = Destinationbin,
                                        TargetShippingContainerID = result.ShippingContainer?.ShippingContainerID ?? 0,
                                        TargetShippingContainerType = result.ShippingContainer?.ShippingContainerType ?? 0,
                                        Type = IsPutBack ? PostTransferStockRequest.StockTransferType.ToBin : PostTransferStockRequest.StockTransferType.FromBin,
                                        ReasonForTransfer = StockListReason.Default
                                    }
                                }).ToList();

                                // Runs inside LoadAction, so the "Transfering" message is shown
                                // while the request is outstanding.
                                var transferResult = await DataService.TransferShippingContainer(request);

                                // Result values other than the three handled here produce no
                                // feedback.
                                switch (transferResult.Result)
                                {
                                    case ReceiptResult.SuccessResult.Success:
                                        // The success toast uses the container's package number
                                        // and passes 3 as its last argument.
                                        MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(
                                            ToastRequest.ToastType.Success,
                                            "Success",
                                            $"{BinItemSelections[0].PackageNumber} Received",
                                            3));
                                        // The page closes before the refresh is broadcast, with
                                        // the first selection as sender so that put-away lists
                                        // listening for "PutAwayListRefresh" reload.
                                        await PopAsync();
                                        Xamarin.Forms.MessagingCenter.Send<object>(BinItemSelections[0], "PutAwayListRefresh");
                                        break;
                                    case ReceiptResult.SuccessResult.PartialSuccess:
                                        RequestAlert("Partial Receipt", $"Some items did could not be received, refreshing the list.", "Ok", WMSoundPlayer.Sounds.Error);
                                        // On partial success the page stays open and reloads,
                                        // which filters the list again through LoadDataInternal.
                                        await LoadData(true);
                                        break;
                                    case ReceiptResult.SuccessResult.Error:
                                        // When nothing was received, the user only sees an alert;
                                        // the page and its list stay as they were.
                                        RequestAlert("Error", $"No items were received.", "Ok", WMSoundPlayer.Sounds.Error);
                                        break;
                                }
                            }, $"Transfering {BinItemSelections[0].PackageNumber}");
                        }
                        catch (Exception ex)
                        {
                            // Errors in the picker callback go to the injected handler, separate
                            // from the outer catch, because the callback runs after this method
                            // has returned.
                            ErrorHandler.HandleError(ex);
                        }
                    }, true, true, false, 0, "", 0, "", "Select Target Bin", "Scan a Bin Location"));
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// CanExecute always returns true, and each read creates a fresh RelayCommand.
        /// </summary>
        public ICommand PrintSinglePackageLabelCommand
            => new RelayCommand(OnPrintSinglePackageLabel, nothing => true, this);

        public ICommand PrintPackageContentLabelsCommand
            => new RelayCommand(OnPrintPackageContentLabels, nothing => true, this);

        public ICommand PrintCommand
        {
            get
            {
                Action onPrintCommandAction = () =>
                {
                    try
                    {
                        // The container type enum value is interpolated as text into the option
                        // captions.
                        var printSingleLabelAction = $"Print Single {ShippingContainerType} Label";
                        var printContentLabelAction = $"Print {ShippingContainerType} Content Labels";
                        var actions = new Dictionary<string, ICommand>();

                        // With the predicates above returning true, both options are always
                        // offered.
                        if (PrintSinglePackageLabelCommand.CanExecute(null))
                        {
                            actions.Add(printSingleLabelAction, PrintSinglePackageLabelCommand);
                        }

                        if (PrintPackageContentLabelsCommand.CanExecute(null))
                        {
                            actions.Add(printContentLabelAction, PrintPackageContentLabelsCommand);
                        }

                        // The choice is shown through a messaging-service message, and the chosen
                        // caption is mapped back to its command.
                        MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                        {
                            Items = actions.Keys.ToArray(),
                            Cancel = "Cancel",
                            OnCompleted = result =>
                            {
                                // Cancel, or any text that is not one of the captions, does
                                // nothing.
                                if (actions.Keys.Contains(result))
                                {
                                    actions[result].Execute(null);
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }
                };

                return new Command(onPrintCommandAction);
            }
        }

        /// <summary>
        /// Prints one label for the container, but only when a label definition with Context 8
        /// exists locally.
        /// </summary>
        async void OnPrintSinglePackageLabel(object nothing)
        {
            try
            {
                // .Result waits synchronously on the repository query before the async part
                // starts.
                if (LocalRepo.QueryList<LabelDefinition>(c => (int)c.Context == 8).Result.Count
                    > 0)
                {
                    // If no default printer setting exists, PrinterName is left null.
                    var userPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");

                    PrintBoxLabelsRequest boxLabels = new PrintBoxLabelsRequest { BoxLabels = new List<PrintLabelRequest>() };

                    // The label describes the container through the first selection; a null list
                    // falls back to ID 0 and type Undefined, while an empty list throws and
                    // reaches the outer catch.
                    PrintLabelRequest boxLabel = new PrintLabelRequest()
                    {
                        Description = BinItemSelections?[0].PackageNumber,
                        ForeignID = BinItemSelections?[0].PackageID ?? 0,
                        ShippingContainerType = BinItemSelections?[0].ShippingContainerType ?? ShippingContainerType.Undefined,
                        Quantity = 1,
                        Source = PrintLabelRequest.SourceType.ShippingContainer,
                        PrinterName = userPrinter?.Value
                    };

                    boxLabels.BoxLabels.Add(boxLabel);

                    // The inner catch reports service failures itself, so LoadAction does not see
                    // them.
                    await LoadAction(async () =>
                    {
                        try
                        {
                            await DataService.PrintBoxLabels(boxLabels);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.HandleError(ex);
                        }
                    }, "Printing Labels");
                }
                else
                {
                    // Shown when there is no matching definition; no request is sent in that case.
                    RequestAlert(
                        "Label Definitions Error",
                        "Single Package Label definitions are not setup/enabled, see System Settings.",
                        "OK",
                        WMSoundPlayer.Sounds.Error);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Same flow as OnPrintSinglePackageLabel but requires a Context 10 definition and calls
        /// PrintPackageContentLabels; it still sends a single request describing the container.
        /// </summary>
        async void OnPrintPackageContentLabels(object nothing)
        {
            try
            {
                if (LocalRepo.QueryList<LabelDefinition>(c => (int)c.Context == 10).Result.Count
                    > 0)
                {
                    var userPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");

                    PrintBoxLabelsRequest boxLabels = new PrintBoxLabelsRequest { BoxLabels = new List<PrintLabelRequest>() };

                    PrintLabelRequest boxLabel = new PrintLabelRequest()
                    {
                        Description = BinItemSelections?[0].PackageNumber,
                        ForeignID = BinItemSelections?[0].PackageID ?? 0,
                        ShippingContainerType = BinItemSelections?[0].ShippingContainerType ?? ShippingContainerType.Undefined,
                        Quantity = 1,
                        Source = PrintLabelRequest.SourceType.ShippingContainer,
                        PrinterName = userPrinter?.Value
                    };

                    boxLabels.BoxLabels.Add(boxLabel);

                    await LoadAction(async () =>
                    {
                        try
                        {
                            // The request carries one container-level label with quantity 1, not
                            // one entry per content line.
                            await DataService.PrintPackageContentLabels(boxLabels);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.HandleError(ex);
                        }
                    }, "Printing Labels");
                }
                else
                {
                    RequestAlert(
                        "Label Definitions Error",
                        "Package Content Label definitions are not setup/enabled, see System Settings.",
                        "OK",
                        WMSoundPlayer.Sounds.Error);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion
    }
}
