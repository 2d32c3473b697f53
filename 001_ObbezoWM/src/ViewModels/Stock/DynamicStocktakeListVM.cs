/*
 * Lists the active dynamic stocktakes for the current user's warehouse and lets the user open one
 * or create one by scanning. Loading reads the warehouse from the current user login and asks the
 * data service for that warehouse's stocktakes; selecting an item pushes a DynamicStocktakeBinList
 * page for it. Adding pushes a StockAndLocationEnquiry page whose scan callback picks a prompt by
 * barcode type, asks for confirmation through MessagingService, then creates a stocktake for a
 * stock item or a bin. After a create call returns, it pops the enquiry page, sends
 * "DynamicStockTakeListRefresh", which the constructor's subscription answers by reloading the
 * list, and opens the new stocktake.
 */
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.ViewModels.Stock
{
    public class DynamicStocktakeListVM : WHListWithSearchVM<Models.Stock.Stocktake>
    {
        public DynamicStocktakeListVM(IWABDataService ds, IAsyncLocalRepository repo,  IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {
            // Any sender of this message, including AddStockTake below, makes this list reload.
            this.AddSubscription("DynamicStockTakeListRefresh", async (object service) => {
                await this.LoadData(true);
            });
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Active Stocktakes";
            }
        }

        protected override async Task<IEnumerable<Models.Stock.Stocktake>> LoadDataInternal()
        {
            // The login is read on every load rather than cached, so the warehouse follows whoever
            // is currently logged in.
            var userLogin = await AppContext.Instance.GetCurrentUserLogin();
            return await this.DataService.GetActiveDynamicStocktakes(userLogin.WarehouseID);
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // The bound item arrives as the command parameter; a new command is built on each
                // property read.
                return new Command<Models.Stock.Stocktake>(async stocktakeItem => {
                    await PushAsync(new DynamicStocktakeBinList(stocktakeItem));   
                });
            }
        }

        public ICommand AddStockTakeCommand
        {
            get
            {
                return new Command(async () => await AddStockTake() );
            }
        }

        private async Task AddStockTake()
        {
            try
            {
                // The enquiry page calls this lambda with each scanned barcode.
                var findItemForStockTakePage = new StockAndLocationEnquiry(
                 async barcode => 
                 {
                     // Stays empty for any barcode type not named in the switch below, and the
                     // question is then shown with that empty text.
                     string confirmText = "";
                     // Both ScanJet types are treated like a stock item: scanning item code X asks
                     // "…for stock item X".
                     switch (barcode.Type)
                     {
                         case BarcodeType.ScanJetRegular:
                         case BarcodeType.ScanJetObbezo:
                         case BarcodeType.StockItem:
                             confirmText = $"Do you want to create a stock take for stock item {barcode.DisplayName}";
                             break;
                         case BarcodeType.Location:
                             confirmText = $"Do you want to create a stock take for location {barcode.DisplayName}";
                             break;
                         case BarcodeType.Unknown:
                             // Unknown barcodes only raise an alert and return, so no question is
                             // asked and nothing is created.
                             RequestAlert("Barcode", "Barcode not recognised", "OK", WMSoundPlayer.Sounds.Attention);
                             return;
                     }                
                     // The question goes out as a message; OnCompleted runs later with the user's
                     // answer, after this scan callback has already returned.
                     MessagingService.Current.SendMessage<MessagingServiceQuestion>("DisplayQuestion", new MessagingServiceQuestion()
                     {
                         Title = "Confirm",
                         Question = confirmText,
                         Positive = "Yes",
                         Negative = "No",
                         OnCompleted = async proceed => 
                         {
                             // Answering "No" does nothing, so the enquiry page stays open for
                             // another scan.
                             if (proceed)
                             {
                                 try
                                 {
                                     Models.Stock.Stocktake stockTake = null;

                                     // The barcode's DisplayName is passed as the item or bin
                                     // identifier to the create call.
                                     switch (barcode.Type)
                                     {
                                         case BarcodeType.ScanJetRegular:
                                         case BarcodeType.ScanJetObbezo:
                                         case BarcodeType.StockItem:

                                             var userLogin = await AppContext.Instance.GetCurrentUserLogin();
                                             stockTake = await 
                                                 DataService.CreateDynamicStocktakeForStockItem(userLogin.WarehouseID, barcode.DisplayName);
                                             break;
                                         case BarcodeType.Unknown:
                                         case BarcodeType.Location:
                                             // userLogin reuses the variable declared in the
                                             // earlier case section, because a variable declared
                                             // in a switch section is in scope for the whole
                                             // switch block.
                                             userLogin = await AppContext.Instance.GetCurrentUserLogin();
                                             stockTake = await DataService.CreateDynamicStocktakeForBin(userLogin.WarehouseID, barcode.DisplayName);
                                             break;                                                                  
                                     }
                                     // The enquiry page is popped first, so the new bin list opens
                                     // on top of the stocktake list, not on top of the enquiry.
                                     await PopAsync();
                                     // Triggers the subscription set up in the constructor,
                                     // reloading this list.
                                     MessagingCenter.Send<object>(new object(), "DynamicStockTakeListRefresh");
                                     // A null result leaves the user on the refreshed list.
                                     if (stockTake != null)
                                     {
                                         await PushAsync(new DynamicStocktakeBinList(stockTake));
                                     }
                                 }
                                 catch (Exception ex)
                                 {
                                     // Because the pop and the refresh sit inside the same try, a
                                     // failed create leaves the enquiry page open and sends no
                                     // refresh.
                                     ErrorHandler.HandleError(ex);
                                 }
                             }
                         }
                     });                                
                 },
                 true, false, false);

                // Set after construction so the shared enquiry page is labelled for this use.
                findItemForStockTakePage.Title = "Add Stock Take";
                await PushAsync(findItemForStockTakePage);   
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

    }
}
