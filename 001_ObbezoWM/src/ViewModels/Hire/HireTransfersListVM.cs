/*
 * Lists hire transfers for the current user's warehouse and opens the processing page for the one
 * the user picks. IsReceiveMode decides which list is fetched: transfers waiting to be received or
 * transfers waiting to be despatched. The same flag is passed on to the processing page, so it
 * must be set before data loads. A transfer can be chosen by tapping a row, which runs
 * ItemSelectedCommand, or by scanning its reference, which goes through HandleScan and then the
 * same command. Typing in the search box narrows the loaded list without reloading it.
 */
using Autofac;
using Obbezo.WM.Models.Hire;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Resources;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Hire;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Windows.Input;
using static Obbezo.WM.Classses.WMSoundPlayer;

namespace Obbezo.WM.ViewModels.Hire
{
    public class HireTransfersListVM : WHListWithSearchVM<ObbezoHMTransfer>,IScanHandler
    {
        /// <summary>
        /// When true, LoadDataInternal fetches transfers to receive; when false, transfers to
        /// despatch. The value is also handed to ProcessHireTransfer, so it should not change
        /// between loading and selecting.
        /// </summary>
        public bool IsReceiveMode;

        public HireTransfersListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
               
                // Another part of the app can publish "HireTransferListRefresh" to make this list
                // fetch its data again.
                this.AddSubscription("HireTransferListRefresh", async service =>
                {
                    await LoadData(true);
                });
            }
            catch (Exception ex)
            {
                AppContainer
                    .Container
                    .Resolve<IErrorHandler>()
                    .HandleError(ex, "", false);
            }
        }

        public override string LoadingMessage
        {
            get { return "Loading Hire Transfers"; }
        }

        protected override void FilterList()
        {
            // Filtering starts from the builder's True predicate and ANDs in each item's own
            // SearchFunction, so what counts as a match is decided by ObbezoHMTransfer.
            var predicate = Models.Classes.PredicateBuilder.True<ObbezoHMTransfer>();

            if (string.IsNullOrEmpty(FilterText))
            {
                ListItems.ClearFilter();

            }
            else if (!string.IsNullOrEmpty(FilterText))
            {
                predicate = predicate.And(c => c.SearchFunction(c, FilterText));
            }

            ListItems.Filter(predicate.Compile());
        }

        protected override async Task<IEnumerable<ObbezoHMTransfer>> LoadDataInternal()
        {

            try
            {
                // Both branches read the warehouse from the current login each time data loads, so
                // a change of user or warehouse is picked up on the next refresh.
                if (IsReceiveMode)
                    return await DataService.GetObbezoHMTransfersToReceive(
                        (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID);

                return await DataService.GetObbezoHMTransfersToDespatch((await AppContext.Instance.GetCurrentUserLogin()).WarehouseID);
            }
            catch (Exception ex)
            {
                AppContainer
                    .Container
                    .Resolve<IErrorHandler>()
                    .HandleError(ex, "", false);
                // A failed load is reported through the error handler, and the base class receives
                // null instead of a list.
                return null;
            }
        }



        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Stock item and plate barcodes are rejected with an alert and the error sound.
                // Any other barcode type is treated as a transfer reference.
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.Plate:
                        RequestAlert("Invalid Selection", "Please scan a Transfer Reference to select it.", "OK", Sounds.Error);
                        return;
                    default:
                        SelectTransferByBarcode(barcode.Value);
                        return;
                }
            }
            catch (Exception ex)
            {
                AppContainer
                    .Container
                    .Resolve<IErrorHandler>()
                    .HandleError(ex, "", false);
            }
        }

        private void SelectTransferByBarcode(string value)
        {
            try
            {
                // The match is an exact string comparison with HireTransferNumber. If nothing
                // matches, the scan does nothing and shows no message.
                var transfer = ListItems.FirstOrDefault(c => c.HireTransferNumber == value);

                if (transfer != null)
                    ItemSelectedCommand.Execute(transfer); 
            }
            catch (Exception ex)
            {
                AppContainer
                    .Container
                    .Resolve<IErrorHandler>()
                    .HandleError(ex, "", false);
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    // Every read of the property builds a new Command. Each execution pushes a new
                    // processing page for the chosen item, using the current IsReceiveMode.
                    return new Command<ObbezoHMTransfer>(async (item) =>
                            {
                               await PushAsync(new Obbezo.WM.Views.Hire.ProcessHireTransfer(item,IsReceiveMode));
                            });
                }
                catch (Exception ex)
                {
                    AppContainer
                        .Container
                        .Resolve<IErrorHandler>()
                        .HandleError(ex, "", false);
                    return null;
                }
            }
            
        }

    }
}
