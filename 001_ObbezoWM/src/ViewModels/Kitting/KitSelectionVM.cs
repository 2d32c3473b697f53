/*
 * Lists kits for the current user's warehouse in one of two modes: building allocated kits or
 * disassembling built ones. LoadDataInternal picks the data source from IsDisassembleMode, and
 * FilterList narrows the loaded list by text. A scan goes from HandleScan to SelectByBarcode,
 * which either runs ItemSelectedCommand on a single match or falls back to text filtering.
 * Selecting a kit opens a build page, opens a stock item disassembly page, or disassembles it in
 * place after confirmation. A disassembly broadcasts "KitBuiltOrDisassembled", and the
 * constructor's subscription to that message reloads the list.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Kitting;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Kitting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using FormsToolkit;
using Obbezo.WM.Models.Context;

namespace Obbezo.WM.ViewModels.Kitting
{
    public class KitSelectionVM : WHListWithSearchVM<Kit>, IScanHandler
    {
        public bool IsDisassembleMode
        {
            get { return isDisassembleMode; }
            set
            {
                // The early return avoids raising change notifications when the mode is set to its
                // current value.
                if (isDisassembleMode == value)
                    return;

                isDisassembleMode = value;
                // KitSelectionTitle is computed from the mode, so it is notified together with the
                // mode itself.
                OnPropertyChanged("KitSelectionTitle");
                OnPropertyChanged("IsDisassembleMode");
            }
        }


        public string KitSelectionTitle 
        {
            get
            {
                if (IsDisassembleMode == true)
                {
                    return "Disassemble Kit";
                }
                else
                {
                    return "Build Kit ";
                }
             }
        }

        #region Member Variables

        private bool isDisassembleMode;
        /// <summary>
        /// Used by SelectByBarcode to look up a stock item from a scanned barcode's ForeignID.
        /// </summary>
        IStockItemCoordinator stockItemCoordinator;
        /// <summary>
        /// Holds the last stock item found by a scan; its BarcodeReference drives the second
        /// matching pass in SelectByBarcode.
        /// </summary>
        StockItem stockItem;

        #endregion

        #region Properties

        private IStockItemCoordinator StockItemCoordinator
        {
            get { return stockItemCoordinator; }
            set
            {
                if (object.Equals(stockItemCoordinator, value))
                    return;

                stockItemCoordinator = value;
                OnPropertyChanged();
            }
        }

        private StockItem StockItem
        {
            get { return stockItem; }
            set
            {
                if (object.Equals(stockItem, value))
                    return;

                stockItem = value;
                OnPropertyChanged();
            }
        }

        #endregion


        public KitSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            try
            {
                StockItemCoordinator = sic;
                // Any sender of this message, including this view model after a disassembly,
                // causes a forced reload of the kit list.
                this.AddSubscription("KitBuiltOrDisassembled", async (service) =>
                {
                    await LoadData(true);
                });
            }
            catch (Exception ex)
            {
                // Construction errors are reported without rethrowing, so the view model is still
                // created.
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Kits";
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // A new Command is built each time the getter is read; SelectByBarcode also calls
                // Execute on it directly.
                return new Command(async (item) =>
                {
                    try
                    {
                        // Anything other than a Kit is ignored.
                        if (item == null || (item is Kit) == false)
                            return;

                        if (IsDisassembleMode == true)
                        {
                            Kit oKit = (Kit)item;

                            // A nonzero KitID marks an existing kit, which needs enough free stock
                            // of its finished item: QuantityFree 3 against FinishedItemQuantity 5
                            // shows the error alert, while 5 against 5 passes.
                            if (oKit.KitID != 0 &&
                                oKit.QuantityFree < (oKit.FinishedItemQuantity))
                            {
                                RequestAlert("Disassemble Kit."
                                   , String.Format("Insufficient free stock to disassemble kit {0}", oKit.KitReference)
                                   , "OK"
                                   , WMSoundPlayer.Sounds.Error);
                                return;
                            }

                            if (oKit.KitID != 0)
                            {


                                if (await RequestYesNo("Confirm"
                                  , String.Format("Do you want to disassemble kit {0}?", oKit.KitReference)))
                                {

                                    // LoadAction runs the disassembly under the "Disassembling
                                    // Kit" busy message before the reload message and success
                                    // toast are sent.
                                    await LoadAction(async () =>
                                    {
                                        await this.DataService.DisassembleKit(oKit);                                       
                                    }, "Disassembling Kit");

                                    MessagingCenter.Send<object>(new object(), "KitBuiltOrDisassembled");


                                    MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success,"Success", "Kit disassembled successfully", 2));

                                }
                            }
                            else
                            {


                                // Entries with KitID 0 are not disassembled here; their finished
                                // item ID is passed to the DisassembleStockItem page instead.
                                await PushAsync(new DisassembleStockItem(oKit.FinishedItemID));
                            }




                        }
                        else
                        {


                            // In build mode every selected kit is handed to the BuildKit page
                            // without further checks.
                            await PushAsync(new BuildKit(item as Kit));
                        }
                    }
                    catch (Exception ex)
                    {
                        Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                    }
                });
            }
        }

        protected override async Task<System.Collections.Generic.IEnumerable<Kit>> LoadDataInternal()
        {
            try
            {

                // Both branches use the current user's warehouse: built kits for disassembly,
                // allocated kits for building.
                if (IsDisassembleMode)               
                    return await this.DataService.GetBuiltKits((await Models.Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID);               
                else               
                    return await this.DataService.GetAllocatedKits((await Models.Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID);
               


            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                // After the error is reported, null is returned in place of a list.
                return null;
            }
        }

        protected override void FilterList()
        {
            // Starts from an always-true predicate, so an empty filter still applies a filter that
            // keeps every kit.
            System.Linq.Expressions.Expression<Func<Kit, bool>> pred = PredicateBuilder.True<Kit>();

            if (string.IsNullOrEmpty(FilterText))
            {
                ListItems.ClearFilter();
            }
            else  if (string.IsNullOrEmpty(FilterText) == false)
            {
                // Matching is delegated to each kit's SearchFunction with the current text.
                pred = pred.And(c => c.SearchFunction(c, FilterText));
            }

            ListItems.Filter(pred.Compile());
        }




    public async Task HandleScan(Models.Infrastructure.Barcode barcode)
    {
        try
        {
            await SelectByBarcode(barcode);
        }
        catch (Exception ex)
        {
            Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
        }

    }

        private async Task SelectByBarcode(Barcode barcode)
        {
            try
            {

                // First pass: the barcode value is compared with the kit reference, finished item
                // batch or serial, and bin; the display name is compared with the kit reference
                // only.
                List<Kit> oItems = ListItems.Where(c =>
                  c.KitReference == barcode.Value || c.FinishedItemBatchSerial == barcode.Value || c.FinishedItemBin == barcode.Value || c.KitReference == barcode.DisplayName
                 ).ToList();



                // The stock item lookup is tried only when the first pass found nothing and the
                // barcode is typed as a stock item; any text filter is cleared first.
                if (oItems.Count() == 0 &&
                    barcode.Type == BarcodeType.StockItem)
                {

                    ListItems.ClearFilter();

                    // The stock item is fetched by the barcode's ForeignID under LoadAction, and
                    // its BarcodeReference is then matched against the same three kit fields.
                    this.StockItem = await this.StockItemCoordinator.GetStockItem(barcode.ForeignID, this.LoadAction);

                    oItems = ListItems.Where(c =>
                                  c.KitReference == StockItem.BarcodeReference || c.FinishedItemBatchSerial == StockItem.BarcodeReference || c.FinishedItemBin == StockItem.BarcodeReference
                                ).ToList();




                }

                // Exactly one match is selected at once. With zero or several matches, such as two
                // kits sharing a bin, the list is filtered by the raw barcode value instead.
                if (oItems.Count() == 1)
                {
                    this.ItemSelectedCommand.Execute(oItems.First());
                }
                else
                {
                    this.FilterText = barcode.Value;
                    FilterList();
                }






            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }


    }



}
