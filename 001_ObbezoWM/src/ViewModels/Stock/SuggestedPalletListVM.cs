/*
 * Splits a selected bin item's quantity into a list of suggested shipping containers, then lets
 * the user change how many there are, number them, save them and print their labels. Setting
 * BinItemSelection fills SuggestedShippingContainers, which is the shared state that every
 * command, scan and load reads or edits. LoadDataInternal renumbers placeholder entries and hooks
 * each container's PropertyChanged so that TotalLoaded stays current. Set ShippingContainerType
 * before BinItemSelection, because CreateSuggestions reads the type only once, when the
 * suggestions are built. Confirm and Print both stop with an alert while any container still has
 * IsNumerSet false.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;
using Barcode = Obbezo.WM.Models.Infrastructure.Barcode;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Gets list loading and display from WHListVM, and receives scanner input through
    /// IScanHandler.HandleScan.
    /// </summary>
    public class SuggestedPalletListVM : WHListVM<ShippingContainer>, IScanHandler
    {
        private BinItemSelection _binItemSelection;
        /// <summary>
        /// Working list of containers. NumberCommand replaces it as a whole; all other code adds to
        /// it, removes from it or edits it in place.
        /// </summary>
        private ObservableCollection<ShippingContainer> _suggestedShippingContainers; 
        private ShippingContainerType _shippingContainerType;
        private IStockItemCoordinator _stockItemCoordinator;

        public BinItemSelection BinItemSelection
        {
            get { return _binItemSelection; }
            set
            {
                // A distinct new selection runs CreateSuggestions, which appends to the current
                // collection without clearing it first.
                if (Equals(_binItemSelection, value)) return;
                _binItemSelection = value;
                OnPropertyChanged("BinItemSelection");
                CreateSuggestions();
            }
        }

        public ObservableCollection<ShippingContainer> SuggestedShippingContainers
        {
            get { return _suggestedShippingContainers; }
            set
            {
                if (Equals(_suggestedShippingContainers, value)) return;
                _suggestedShippingContainers = value;
                // TotalLoaded is computed from this collection, so replacing the collection also
                // notifies TotalLoaded.
                OnPropertyChanged("TotalLoaded");
                OnPropertyChanged("SuggestedShippingContainers");
            }
        }

        public ShippingContainerType ShippingContainerType
        {

            get { return _shippingContainerType; }
            set
            {
                if (_shippingContainerType == value)
                    return;
                _shippingContainerType = value;
                // PageTitle, LoadingMessage and ItemSelectedCommand all build their text from the
                // type, so bindings are told to read them again.
                OnPropertyChanged("PageTitle");
                OnPropertyChanged("LoadingMessage");
                OnPropertyChanged("ItemSelectedCommand");
                OnPropertyChanged("ShippingContainerType");                
            }
        }

        /// <summary>
        /// Uses the enum member name, so ShippingContainerType.Pallet gives "Pallet Suggestions".
        /// </summary>
        public string PageTitle { get { return string.Format("{0} Suggestions", ShippingContainerType.ToString()); } }


        public decimal TotalLoaded
        {
            get
            {
                // Reads the property into a local once, so the null check and the Sum both see the
                // same collection.
                var suggestedShippingContainers = SuggestedShippingContainers;
                if (suggestedShippingContainers == null)
                    return decimal.Zero;
                return suggestedShippingContainers.Sum(s => s.QuantitySelected);
            }
        }

        private IStockItemCoordinator StockItemCoordinator
        {
            get { return _stockItemCoordinator; }
            set
            {
                if (Equals(_stockItemCoordinator, value)) return;
                _stockItemCoordinator = value;
                OnPropertyChanged("StockItemCoordinator");
            }
        }

        


        public SuggestedPalletListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator stockItemCoordinator)
            : base(ds, repo, errorHandler)
        {
            this.StockItemCoordinator = stockItemCoordinator;
            PropertyChanged += DynamicStocktakeItemListVM_PropertyChanged;
            // Created here, before any selection, so CreateSuggestions and the Plus/Minus commands
            // can add to it without a null check.
            this.SuggestedShippingContainers = new ObservableCollection<ShippingContainer>();

        }

        private void CreateSuggestions()
        {
            try
            {
                // For a non-pallet type the chunk size is the whole selected quantity, which gives
                // exactly one container.
                decimal number = BinItemSelection.QuantitySelected;
                if (ShippingContainerType == ShippingContainerType.Pallet)
                {
                    // For pallets the chunk is the stock item's usual pallet quantity when that is
                    // positive; otherwise it is the whole selection, which again gives one
                    // container.
                    number = (BinItemSelection.StockItem.UsualPalletStockUnitQty > decimal.Zero ? BinItemSelection.StockItem.UsualPalletStockUnitQty : BinItemSelection.QuantitySelected);
                }
                // A selected quantity of zero with a zero chunk throws DivideByZeroException here.
                // The catch below hands that exception, or a null selection, to ErrorHandler.
                decimal d = BinItemSelection.QuantitySelected / number;

                // Running total of the quantity already given to earlier containers.
                decimal max = decimal.Zero;

                // Because i is compared with a decimal, a fractional ratio rounds up. For a
                // selection of 250 with a pallet quantity of 100, d is 2.5 and the loop runs for i
                // = 0, 1 and 2.
                for (int i = 0; i < d; i++)
                {
                    // The "#n" numbers are placeholders. LoadDataInternal recognises them by the
                    // '#' and replaces them with server-based numbers.
                    SuggestedShippingContainers.Add(new ShippingContainer()
                    {
                        Number = string.Format("#{0}", i + 1),
                        ShippingContainerType = ShippingContainerType,
                        QuantitySelected = max + number < BinItemSelection.QuantitySelected ? number : BinItemSelection.QuantitySelected - max,
                        StockItemID = BinItemSelection.StockItemID,
                        BinItemID = BinItemSelection.BinItemID,
                        TraceableItemID = BinItemSelection.TraceableItems != null && BinItemSelection.TraceableItems.Count > 0 ? BinItemSelection.TraceableItems[0].TraceableItemID : 0,


                    });
                    max += number;
                }

                // Subscribed only after the loop, so the additions above raise no ListItems or
                // TotalLoaded notifications of their own.
                SuggestedShippingContainers.CollectionChanged += SuggestedShippingContainers_CollectionChanged;
                
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
            
        }

        /// <summary>
        /// Fires when Plus or Minus adds or removes a container, so the list and its total are
        /// refreshed.
        /// </summary>
        void SuggestedShippingContainers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("ListItems");
            OnPropertyChanged("TotalLoaded");
        }

        void DynamicStocktakeItemListVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

         
        
        /// <summary>
        /// Gets the plural wording by looking up the current container type's value in the
        /// ShippingContainerTypePlural enum.
        /// </summary>
        public override string LoadingMessage { get { return "Loading Suggested " + Enum.GetName(typeof(ShippingContainerTypePlural), ShippingContainerType); } }

        protected override async Task<IEnumerable<ShippingContainer>> LoadDataInternal()
        {

            // The first traceable item's ID, or 0 when the selection has none.
            long traceableItemID = BinItemSelection.TraceableItems != null && BinItemSelection.TraceableItems.Count > 0 ? BinItemSelection.TraceableItems[0].TraceableItemID : 0;
            // Numbering starts at 1 unless the server supplies a box second reference.
            int lastNumber = 1;
            if (traceableItemID > 0)
            {
                // If the reference is not an integer, TryParse sets lastNumber to 0, so numbering
                // then starts at #0. For example, a reply of "7" numbers the placeholders #7, #8
                // and so on.
                int.TryParse(await DataService.GetBoxSecondReference(traceableItemID), out lastNumber);
            }
            
            foreach (ShippingContainer item in  SuggestedShippingContainers)
            {
                // Removing the handler before adding it again keeps exactly one handler on each
                // item, however often the list is reloaded.
                item.PropertyChanged -= OBinItemSelection_PropertyChanged;
                // Only placeholders containing '#' are renumbered. Scanned or typed numbers are
                // kept, but they still use up a value, because the counter advances for every
                // item.
                item.Number = item.Number.Contains("#") ? string.Format("#{0}", lastNumber) : item.Number;
                lastNumber++;
                item.PropertyChanged += OBinItemSelection_PropertyChanged;
             }

            // Returns the live collection itself, so later changes to SuggestedShippingContainers
            // appear in the list without another load.
            return await Task.Run(() =>
            {
                return SuggestedShippingContainers;

            });
            
        }
        void OBinItemSelection_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only quantity edits change TotalLoaded. Changes to Number or IsNumerSet are ignored
            // here.
            if (e.PropertyName == "QuantitySelected")
            {
                OnPropertyChanged("TotalLoaded");
            }
        }


        public async Task HandleScan(Barcode barcode)
        {
            try
            {

                // Only these barcode types assign a number. Any other scan is ignored.
                if (barcode.Type == BarcodeType.EAN || barcode.Type == BarcodeType.Code128 || barcode.Type == BarcodeType.BoxQrCode || barcode.Type == BarcodeType.PackageQrCode || barcode.Type == BarcodeType.OverPackQrCode || barcode.Type == BarcodeType.ContainerQrCode)
                {
                    // Scans fill containers in list order. Once every container is numbered,
                    // further scans change nothing.
                    ShippingContainer ShippingContainer = SuggestedShippingContainers.Where(w=> !w.IsNumerSet).FirstOrDefault();
                    if (ShippingContainer != null)
                    {
                        // A scanned DisplayName normally has no '#', so a later LoadDataInternal
                        // keeps it.
                        ShippingContainer.Number = barcode.DisplayName;
                        ShippingContainer.IsNumerSet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }


        /// <summary>
        /// Each read of the property builds a new Command. Saving happens only after every
        /// container has a number and the user answers yes.
        /// </summary>
        public ICommand ConfirmCommand
        {

            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        if (SuggestedShippingContainers.Any(a => !a.IsNumerSet))
                        {
                            RequestAlert(string.Format("{0} Numbering", ShippingContainerType), "Not all " + Enum.GetName(typeof(ShippingContainerTypePlural), ShippingContainerType) + " have a number yet. Please assign numbers", "OK", Classses.WMSoundPlayer.Sounds.Warning);
                            return;
                        }

                        await LoadAction(async () =>
                        {
                            if (await RequestYesNo("Save " + Enum.GetName(typeof(ShippingContainerTypePlural), ShippingContainerType), "Would you like to save " + Enum.GetName(typeof(ShippingContainerTypePlural), ShippingContainerType) + "?"))
                            {
                            // Posts all containers first. A barcode record for each container is
                            // then stored in the local repository, keyed by its
                            // ShippingContainerID.
                            await this.DataService.PostShippingItemDetails(SuggestedShippingContainers);

                            foreach (ShippingContainer box in SuggestedShippingContainers)
                            {
                                Barcode oBarcode = new Barcode()
                                {
                                    DisplayName = box.Number,
                                    Value = box.Number,
                                    ForeignID = box.ShippingContainerID,
                                    Type = (BarcodeType)(5 + (int)box.ShippingContainerType)
                                };
                                await LocalRepo.Insert(oBarcode, true);
                            }

                                // The page is closed and "PutAwayListRefresh" is broadcast only
                                // after a yes answer. After a no answer the page stays open with
                                // its list unchanged.
                                await PopAsync();
                                MessagingCenter.Send<object>(new object(), "PutAwayListRefresh");
                            }
                            return;
                        }, "Saving " + Enum.GetName(typeof(ShippingContainerTypePlural), ShippingContainerType));

                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }
                });

            }

        }


        /// <summary>
        /// Adds an empty container with a placeholder number, then reloads so that LoadDataInternal
        /// renumbers the placeholders and attaches the quantity handler to the new item.
        /// </summary>
        public ICommand PlusCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {

                        SuggestedShippingContainers.Add(new ShippingContainer()
                        {
                            Number = string.Format("#{0}", SuggestedShippingContainers.Count + 1),
                            ShippingContainerType = ShippingContainerType,
                            QuantitySelected = decimal.Zero,
                            StockItemID = BinItemSelection.StockItemID,
                            BinItemID = BinItemSelection.BinItemID,
                            TraceableItemID = BinItemSelection.TraceableItems != null && BinItemSelection.TraceableItems.Count > 0 ? BinItemSelection.TraceableItems[0].TraceableItemID : 0,

                        });
                        // The Add above has already raised ListItems and TotalLoaded through
                        // CollectionChanged. The reload is still needed to hook the new item's
                        // PropertyChanged.
                        await LoadData(true);

                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }


                });

            }

        }

        /// <summary>
        /// Removes the last container whatever its quantity or number. On an empty list it does
        /// nothing and skips the reload.
        /// </summary>
        public ICommand MinusCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                        {
                        if (SuggestedShippingContainers.Count > 0)
                        {
                            SuggestedShippingContainers.RemoveAt(SuggestedShippingContainers.Count - 1);
                            await LoadData(true);
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }


                });

            }

        }

        public ICommand NumberCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await LoadAction(async () =>
                        {
                            if (await RequestYesNo("Number " + Enum.GetName(typeof(ShippingContainerTypePlural), ShippingContainerType), "Would you like to auto number " + Enum.GetName(typeof(ShippingContainerTypePlural), ShippingContainerType) + "?"))
                            {
                                // The server returns a new collection that replaces the current
                                // one. The setter raises TotalLoaded, and the reload below hooks
                                // PropertyChanged on the new items.
                                SuggestedShippingContainers = await this.DataService.CreateNewBoxes(SuggestedShippingContainers);
                                await LoadData(true);
                            }
                            return;
                        }, "Numbering " + Enum.GetName(typeof(ShippingContainerTypePlural), ShippingContainerType));

                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }

                });

            }

        }

        public ICommand PrintSinglePackageLabelCommand
        {
            get
            {
                // A new RelayCommand is created on each read, and its CanExecute always returns
                // true.
                return new RelayCommand(this.OnPrintSinglePackageLabel, n => true, this);
            }
        }

        public ICommand PrintPackageContentLabelsCommand
        {
            get
            {
                return new RelayCommand(this.OnPrintPackageContentLabels, n => true, this);
            }
        }

        public ICommand PrintCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                            // The same numbering check as ConfirmCommand, so labels are never
                            // printed for containers that still have placeholder numbers.
                            if (SuggestedShippingContainers.Any(a => !a.IsNumerSet))
                            {
                            RequestAlert(string.Format("{0} Numbering", ShippingContainerType), "Not all " + Enum.GetName(typeof(ShippingContainerTypePlural), ShippingContainerType) + " have a number yet. Please assign numbers", "OK", Classses.WMSoundPlayer.Sounds.Warning);

                                return;
                            }

                        var PrintSinglePackageLabelText = string.Format("Print Single {0} Label", ShippingContainerType);
                        var PrintPackageContentsLabelText = string.Format("Print {0} Content Labels", ShippingContainerType);

                        // Maps each menu caption to its command. The caption the user picks is
                        // used to look up the command to run.
                        Dictionary<string, ICommand> actions = new Dictionary<string, ICommand>();

                        // Both CanExecute checks return true as the commands are built above, so
                        // both options are always offered.
                        if (this.PrintSinglePackageLabelCommand.CanExecute(null))
                        {
                            actions.Add(PrintSinglePackageLabelText, PrintSinglePackageLabelCommand);
                        }

                        if (this.PrintPackageContentLabelsCommand.CanExecute(null))
                        {
                            actions.Add(PrintPackageContentsLabelText, PrintPackageContentLabelsCommand);
                        }

                        MessagingService.Current.SendMessage<MessagingServiceChoice>("DisplayBlockingQuestion",
                            new MessagingServiceChoice
                            {
                                Items = actions.Keys.ToArray(),
                                Cancel = "Cancel",
                                OnCompleted = result =>
                                {
                                    // Cancel, or any result that is not a listed caption, runs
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


                });

            }

        }

        /// <summary>
        /// Because this is async void, callers cannot observe failures, so every exception is
        /// caught and reported inside. The label-definition query is awaited through .Result, which
        /// blocks until the query completes.
        /// </summary>
        private async void OnPrintSinglePackageLabel(object nothing)
        {
            try
            {
                if (this.LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.SinglePackageLabel).Result.Count > 0)
                {

                    // When no DefaultUserLabelPrinter setting is stored, the null-conditional
                    // leaves PrinterName null on every request.
                    var oDefaultUserLabelPrinter =
                        await this.LocalRepo.SingleOrDefault<Setting>(c => c.Key == @"DefaultUserLabelPrinter", false);

                    var oPrintBoxLabelsRequest = new PrintBoxLabelsRequest();

                    oPrintBoxLabelsRequest.BoxLabels = new List<PrintLabelRequest>();
                    // Builds one label request, with quantity 1, for each container, using the
                    // container number as the description.
                    foreach (ShippingContainer box in SuggestedShippingContainers)
                    {
                        var oPrintLabelRequest = new PrintLabelRequest
                        {
                            Description = box.Number,
                            ForeignID = box.ShippingContainerID,
                            ShippingContainerType = box.ShippingContainerType,
                            Quantity = 1,
                            Source = PrintLabelRequest.SourceType.ShippingContainer,
                            PrinterName = oDefaultUserLabelPrinter?.Value
                        };

                        oPrintBoxLabelsRequest.BoxLabels.Add(oPrintLabelRequest);
                    }

                    await this.LoadAction(async () =>
                    {
                        try
                        {
                            // Print failures are handled inside the LoadAction body, so LoadAction
                            // itself completes normally.
                            await this.DataService.PrintBoxLabels(oPrintBoxLabelsRequest);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.HandleError(ex);
                        }
                        return;


                    }, "Printing Labels");


                }
                else
                {
                    // Shown when no single-package label definition is stored locally. In that
                    // case nothing is posted or printed.
                    this.RequestAlert(@"Label Definitions Error",
                        @"Single Package Label definitions are not setup/enabled, see System Settings.",
                        "OK", WMSoundPlayer.Sounds.Error);
                }


            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }


        }

        /// <summary>
        /// Works like OnPrintSinglePackageLabel, but needs package-content label definitions and
        /// posts the containers to the server before building the print requests.
        /// </summary>
        private async void OnPrintPackageContentLabels(object nothing)
        {
            try
            {

                if (this.LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.PackageContentLabel).Result.Count > 0)
                {
                    var oDefaultUserLabelPrinter =
                        await this.LocalRepo.SingleOrDefault<Setting>(c => c.Key == @"DefaultUserLabelPrinter", false);


                    // Posting first means the server holds the current containers and quantities
                    // when it prints their content labels.
                    await this.DataService.PostShippingItemDetails(SuggestedShippingContainers);


                    var oPrintBoxLabelsRequest = new PrintBoxLabelsRequest();


                    oPrintBoxLabelsRequest.BoxLabels = new List<PrintLabelRequest>();
                    foreach (ShippingContainer box in SuggestedShippingContainers)
                    {
                        var oPrintLabelRequest = new PrintLabelRequest
                        {
                            Description = box.Number,
                            ForeignID = box.ShippingContainerID,
                            ShippingContainerType = box.ShippingContainerType,
                            Quantity = 1,
                            Source = PrintLabelRequest.SourceType.ShippingContainer,
                            PrinterName = oDefaultUserLabelPrinter?.Value
                        };

                        oPrintBoxLabelsRequest.BoxLabels.Add(oPrintLabelRequest);
                    }

                    await this.LoadAction(async () =>
                    {
                        try
                        {
                            await this.DataService.PrintPackageContentLabels(oPrintBoxLabelsRequest);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.HandleError(ex);
                        }
                        return;


                    }, "Printing Labels");

                   

                }
                else
                {
                    // Shown when no package-content label definition is stored locally. In that
                    // case nothing is posted or printed.
                    this.RequestAlert(@"Label Definitions Error",
                        @"Package Content Label definitions are not setup/enabled, see System Settings.",
                        "OK", WMSoundPlayer.Sounds.Error);
                }


            
              }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
            }

        /// <summary>
        /// Tapping a container asks for its number, with the current number filled in. Null or
        /// empty input leaves the container unchanged.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return
                    new Command<ShippingContainer>(
                        (ShippingContainer item) =>
                        {
                            MessagingService.Current.SendMessage("DisplayAskInput",
                                new MessagingServiceAskInput()
                                {
                                    Title = string.Format("{0} Number", ShippingContainerType),
                                    Question = string.Format("Please enter the number of the {0}:", ShippingContainerType),
                                    CurrentValue = item.Number,
                                    OnCompleted = (string inputResult) =>
                                    {
                                        if (!string.IsNullOrEmpty(inputResult))
                                        {
                                            // Any non-empty input marks the container as numbered.
                                            // Input that still contains '#' would be renumbered by
                                            // the next LoadDataInternal.
                                            item.Number = inputResult;
                                            item.IsNumerSet = true;
                                        }
                                    }
                                });
                        });

            }
        }
    }
}
