/*
 * Presents the contents of one shipping container (package) as a list, and lets the user add stock
 * to it from one named bin, break the container up, or save its contents. BinItemSelections must
 * be set before loading, because LoadDataInternal hooks each entry's PropertyChanged event and
 * returns the entries sorted by ItemCode. An item is added in this order: AddCommand opens a stock
 * enquiry, the chosen barcode goes to CheckBarcode, and that opens a TransferStock page. On that
 * page TransferAction validates the selection and AddToPallet appends it and reloads. Saving turns
 * every selection into ShippingContainer records, posts them, closes the page and sends
 * "ShippingContainerRefresh". Add, break and save all take the package id and number from the
 * first entry of BinItemSelections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Acr.UserDialogs;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class AmendShippingContainerContentsVM : WHListVM<BinItemSelection>
    {
        

        List<BinItemSelection> _binItemSelections;


        /// <summary>
        /// The setter also raises a change for Title, because Title is built from the first entry's
        /// PackageNumber.
        /// </summary>
        public List<BinItemSelection> BinItemSelections
        {
            get => _binItemSelections;
            set
            {
                if (Equals(_binItemSelections, value)) return;
                _binItemSelections = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Title));

            }
        }


        
        /// <summary>
        /// This value is copied onto each selection added through CheckBarcode and appears in the
        /// enquiry page title, so it should be set before AddCommand runs.
        /// </summary>
        Models.Classes.Enums.ShippingContainerType _shippingContainerType;


        public Models.Classes.Enums.ShippingContainerType ShippingContainerType
        {
            get => _shippingContainerType;
            set
            {
                if (_shippingContainerType == value) return;
                _shippingContainerType = value;
                OnPropertyChanged();
            }
        }



        string _binName;


        /// <summary>
        /// Name of the bin that added stock must come from; CheckBarcode matches it exactly against
        /// the names of the item's bins.
        /// </summary>
        public string BinName
        {
            get => _binName;
            set
            {
                if (string.Equals(_binName, value, StringComparison.Ordinal)) return;
                _binName = value;
                OnPropertyChanged();
            }
        }
        

        /// <summary>
        /// When BinItemSelections is null the null-conditional gives "Contents of " with no number.
        /// </summary>
        public string Title => "Contents of " + BinItemSelections?[0].PackageNumber;
        

        public override string LoadingMessage => "Loading Contents";


        /// <summary>
        /// Supplies the stock item and bin lookups that CheckBarcode uses.
        /// </summary>
        IStockItemCoordinator _stockItemCoordinator;


        IStockItemCoordinator StockItemCoordinator
        {
            get => _stockItemCoordinator;
            set
            {
                if (Equals(_stockItemCoordinator, value)) return;
                _stockItemCoordinator = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Returning null leaves list rows with no tap action.
        /// </summary>
        public override ICommand ItemSelectedCommand => null;

        public AmendShippingContainerContentsVM(
           IWABDataService ds,
           IAsyncLocalRepository repo,
           IErrorHandler errorHandler,
           IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            StockItemCoordinator = sic;
        }


        /// <summary>
        /// Runs on every load, including the reload that AddToPallet starts, so each current entry
        /// gets the quantity handler subscribed again.
        /// </summary>
        protected override async Task<IEnumerable<BinItemSelection>> LoadDataInternal()
        {

            foreach (var b in BinItemSelections)
            {
                b.PropertyChanged += OBinItemSelection_PropertyChanged;
            }


                
            // Only the ordering runs on the thread pool: for example, item codes C, A, B come back
            // as A, B, C.
            return await Task.Run(() => BinItemSelections.OrderBy(o => o.ItemCode));
        }



        /// <summary>
        /// Keeps serial assignments consistent with quantity. For example, if a traceable entry has
        /// 5 serials selected and QuantitySelected drops to 3, 5 &gt; 3, so its serials are cleared
        /// with AssignSerials("").
        /// </summary>
        void OBinItemSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BinItemSelection.QuantitySelected))
            {
                var ois = (BinItemSelection)sender;

                if (ois.IsTraceable && ois.TraceableItemsQuantitySelected > ois.QuantitySelected)
                { 
                     ois.AssignSerials("");
                }
            }
        }


         /// <summary>
         /// A new Command is created on every read of the property.
         /// </summary>
         public ICommand AddCommand =>
                    new Command(() =>
                    {
                        OnAddCommand();
                    });


        /// <summary>
        /// Opens the stock enquiry page and passes each scanned or chosen barcode to CheckBarcode;
        /// exceptions while building or pushing the page go to the error handler.
        /// </summary>
        async void OnAddCommand()
        {
            try
            {
                var stock = new StockAndLocationEnquiry(barcode =>
                {
                    CheckBarcode(barcode);
                }, false, false, false)
                {
                    Title = string.Format("Select Item for {0}", ShippingContainerType)
            };

                await PushAsync(stock);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Only stock item and traceable item barcodes do anything; any other type leaves the
        /// switch with no effect.
        /// </summary>
        async void CheckBarcode(Barcode barcode)
        {
            try
            {

                switch (barcode.Type)
                {

                    case BarcodeType.StockItem:
                    case BarcodeType.TraceableItem:

                        // The item is looked up by the barcode's ForeignID, and LoadAction is
                        // passed along so the coordinator can show loading around the lookup.
                        var item = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);


                        var bins = await StockItemCoordinator.GetBins(item, LoadAction);
                        // Takes the first of the item's bins whose name equals BinName.
                        var shippingLocation = bins.Where(b=> b.Name ==  BinName).FirstOrDefault();

                        // If the item is not in this bin, or the bin holds none of it, the user
                        // gets an alert and nothing is added.
                        if (shippingLocation == null || shippingLocation.QuantityInStock == 0)
                        {
                            RequestAlert("No Stock", $"There is no stock available in this location for item {item.ItemCode}", "OK", WMSoundPlayer.Sounds.Attention);
                            return;
                        }

                        // The new entry joins the same package as the first existing entry and
                        // requests the bin's whole stock: for example, 12 in stock gives a
                        // StockUnitQuantityRequested of 12.
                        var binItemSelection = new BinItemSelection(item, shippingLocation)
                        {
                            PackageID = BinItemSelections[0].PackageID,
                            PackageNumber = BinItemSelections[0].PackageNumber,
                            StockUnitQuantityRequested = shippingLocation?.QuantityInStock ?? 0
                        };

                        binItemSelection.ShippingContainerType = ShippingContainerType;

        // The transfer page is shown without bin selection. TransferAction validates the entry and
        // AddToPallet receives it on success.
        var transferStock = new TransferStock(
                      binItemSelection,
                      "Picking Item",
                      barcode,
                      BinName)
                        {
                            ShowSelectedBin = false,
                            TransferAction = TransferAction,
                            successCallback = AddToPallet
                        };




                        await PushAsync(transferStock);

                        break;




                }


            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

       



        /// <summary>
        /// Rejects a traceable entry that has more than one traceable item, showing a warning and
        /// returning false. Every other entry returns true.
        /// </summary>
        protected  async Task<bool> TransferAction(BinItemSelection item)
        {
            if (item.IsTraceable && item.TraceableItems.Count > 1)
            {
                RequestAlert("Validation", "Only one batch can be selected", "OK", WMSoundPlayer.Sounds.Warning);
                 return await Task.FromResult(false);
            }
           
            return  await Task.FromResult(true);
        }


        /// <summary>
        /// Appends to the list that LoadDataInternal reads, pops one page, then reloads so the new
        /// entry is sorted in and its handler is hooked.
        /// </summary>
        async void AddToPallet(BinItemSelection item)
        {
            BinItemSelections.Add(item);
            await PopAsync();
            await LoadData(true);
        }




         /// <summary>
         /// Like AddCommand, this builds a new Command on each read.
         /// </summary>
         public ICommand TrashCommand =>
                    new Command(() =>
                    {
                        OnTrashCommand();
                    });


         /// <summary>
         /// Only after the user confirms does it clear the box by the first entry's PackageID, pop
         /// two pages and send "PutAwayListRefresh". The inner catch deals with failures inside the
         /// LoadAction body, and the outer catch deals with failures of LoadAction itself.
         /// </summary>
         async void OnTrashCommand()
        {
            try
            {

                  await LoadAction(async () =>
                                    {
                                        try
                                        {

                                            
                                            if (await RequestYesNo("Break Pallet", "Are you sure you want to break up this pallet?"))
                                            {
                                                await DataService.ClearBox(BinItemSelections[0].PackageID);
                                                await PopAsync();
                                                await PopAsync();
                                                MessagingCenter.Send<object>(new object(), "PutAwayListRefresh");
                                            }
                                            
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorHandler.HandleError(ex);
                                        }
                                    },
                                    "Break Pallet");
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }



         public  ICommand SaveCommand =>
                    new Command(() =>
                    {
                        OnSaveCommand();
                    });


         /// <summary>
         /// Builds every record before the single post, so nothing is sent if building one of them
         /// fails.
         /// </summary>
         async  void OnSaveCommand()
        {
            try
            {

                  await LoadAction(async () =>
                                    {
                                        var shippingContainers = new global::System.Collections.ObjectModel.ObservableCollection<ShippingContainer>();

                                        
                                        foreach (var b in BinItemSelections)
                                        {
                                            // A traceable entry makes one record per traceable
                                            // item, each holding that item's own quantity: for
                                            // example, batches of 3 and 2 give two records with
                                            // quantities 3 and 2.
                                            if (b.TraceableItems.Count > 0)
                                            { 
                                                foreach (var ti in b.TraceableItems)
                                                { 
                                                    shippingContainers.Add(new ShippingContainer
                                                    {
                                                        Number = b.PackageNumber,
                                                        ShippingContainerType = b.ShippingContainerType,
                                                        QuantitySelected = ti.QuantitySelected,
                                                        ShippingContainerID = b.PackageID,
                                                        IsNumerSet = true,
                                                        StockItemID = b.StockItemID,
                                                        BinItemID = b.BinItemID,
                                                        TraceableItemID = ti.TraceableItemID
                                                    });
                                                }
                                            }
                                            else
                                            {
                                                // An entry with no traceable items makes one record
                                                // holding the entry's QuantitySelected, with
                                                // TraceableItemID set to 0.
                                                shippingContainers.Add(new ShippingContainer
                                                {
                                                    Number = b.PackageNumber,
                                                    ShippingContainerType = b.ShippingContainerType,
                                                    QuantitySelected = b.QuantitySelected,
                                                    ShippingContainerID = b.PackageID,
                                                    IsNumerSet = true,
                                                    StockItemID = b.StockItemID,
                                                    BinItemID = b.BinItemID,
                                                    TraceableItemID = 0
                                                });
                                            }
                                        }

                                        

                                        await DataService.PostShippingItemDetails(shippingContainers);

                                        // The toast, page pop and refresh message happen only
                                        // after the post has finished without an exception.
                                        MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", BinItemSelections[0].PackageNumber + " Saved", 3));
                                        await PopAsync();
                                        MessagingCenter.Send<object>(new object(), "ShippingContainerRefresh");
                                    },
                                    "Saving " + BinItemSelections[0].PackageNumber);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

    }
}
