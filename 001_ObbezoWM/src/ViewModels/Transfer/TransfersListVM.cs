/*
 * Shows the current warehouse's transfers in a searchable list and opens a transfer when it is
 * tapped or its number is scanned. LoadDataInternal fetches transfers for the logged-in user's
 * warehouse and the current StockListReason, sorted by transfer number, and a
 * "TransferListRefresh" message reloads them. FilterList combines the search text with an optional
 * restriction to the current user, and it runs again whenever AllUsersFilter changes.
 * StockListReason decides which transfers are fetched and which page selecting or adding one
 * opens. POReceiveOffline first needs the local ReceivePOsIntoBin setting, while every other
 * reason goes to the transfer pages.
 */
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using System;
using Obbezo.WM.Models.Objects;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using System.ComponentModel;
using Obbezo.WM.Views.Transfer;
using System.Windows.Input;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using System.Windows;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Autofac;
using System.Threading.Tasks;
using FormsToolkit;
using Obbezo.WM.Views.Stock;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using StockListReason = Obbezo.WM.Models.Classes.Enums.StockListReason;

namespace Obbezo.WM.ViewModels.Transfer
{
    public class TransfersListVM : WHListWithSearchVM<TransferModel>, IScanHandler
    {
        public TransfersListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                // The view model listens to its own property changes so that toggling
                // AllUsersFilter refilters the list already loaded, without fetching it again.
                PropertyChanged += TransfersListVM_PropertyChanged;

                // The list reloads from the data service each time a "TransferListRefresh" message
                // arrives.
                AddSubscription("TransferListRefresh", async (service) =>
                {
                    await LoadData(true);
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Transfers";
            }
        }        

        private bool allUsersFilter;

        public bool AllUsersFilter
        {
            get { return allUsersFilter; }
            set
            {
                if (allUsersFilter != value)
                {
                    allUsersFilter = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// LoadDataInternal passes this reason to GetTransfers, so it must be set before data loads
        /// to fetch the right set.
        /// </summary>
        private StockListReason stockListReason = StockListReason.TransferCreateOffline;

        public StockListReason StockListReason
        {
            get { return stockListReason; }
            set
            {
                if (stockListReason != value)
                {
                    stockListReason = value;
                    OnPropertyChanged();
                }
            }
        }

        void TransfersListVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // The property is matched by its name as a string, so renaming AllUsersFilter
                // without changing this string would silently stop the refiltering.
                if(e.PropertyName == "AllUsersFilter")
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
                // The filter starts from an always-true predicate so the And calls below can
                // compose. With empty text and AllUsersFilter true, every item passes.
                var filter = PredicateBuilder.True<TransferModel>();
                if (string.IsNullOrEmpty(FilterText))
                {
                    // Clearing here does not end the filtering, because the Filter call at the end
                    // still applies the user restriction when AllUsersFilter is false.
                    ListItems.ClearFilter();
                }
                else if (!string.IsNullOrEmpty(FilterText))
                {
                    filter = filter.And(c => c.SearchFunction(c, FilterText));
                }

                if (!AllUsersFilter)
                {
                    // FilterList is synchronous, so it blocks on the login lookup's Result to get
                    // the username.
                    var userLogin = AppContext.Instance.GetCurrentUserLogin().Result;
                    // The username is lower-cased before it is handed to SearchByUserName. For
                    // example, a login of "JSmith" is compared as "jsmith".
                    filter = filter.And(c => c.SearchByUserName(c, userLogin.Username.ToLower()));
                }


                ListItems.Filter(filter.Compile());
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override async Task<IEnumerable<TransferModel>> LoadDataInternal()
        {
            try
            {
                var wabDataService = this.DataService;
                var userLogin = await AppContext.Instance.GetCurrentUserLogin();

                var transfers = await wabDataService.GetTransfers(userLogin.WarehouseID, StockListReason);

                // On failure the error is reported and null is returned in place of a sequence.
                return transfers.OrderBy(c => c.TransferNumber);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Putaway and Unknown barcodes are rejected with an alert and the error sound.
                // Every other type is treated as a transfer number.
                switch (barcode.Type)
                {
                    case BarcodeType.Putaway:
                    case BarcodeType.Unknown:
                        RequestAlert("Invalid Selection", "Please scan a Transfer Reference to select it.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                    default:
                        this.SelectTransferByBarcode(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private void SelectTransferByBarcode(string value)
        {
            try
            {
                // The scanned value must equal TransferNumber exactly. When nothing matches, the
                // scan is silently ignored and no alert is shown.
                var item = this.ListItems.FirstOrDefault(c => c.TransferNumber == value);

                if (item != null)
                {
                    ItemSelectedCommand.Execute(item);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Each read of the property builds a new Command. The same routing also runs when a scan
        /// selects an item through SelectTransferByBarcode.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    return new Command<TransferModel>(async (item) =>
                    {
                        try
                        {
                        if (this.StockListReason == StockListReason.POReceiveOffline)
                        {
                            // A missing ReceivePOsIntoBin setting means local data has not
                            // finished loading, so the user is told to retry and no page is
                            // opened.
                            var ReceivePOsIntoBin = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ReceivePOsIntoBin", false);
                            if (ReceivePOsIntoBin == null)
                            {
                                MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert() { Message = "Application data loading incomplete, please try again after data has loaded.", Title = "Error", Cancel = "OK" });
                                return;
                            }
                            // The setting's value and the transfer number are passed to the
                            // put-away list along with the item, under the POReceiveOffline
                            // reason.
                            await PushAsync(new WavePutAwayItemsList(ReceivePOsIntoBin.Value, item.TransferNumber, StockListReason.POReceiveOffline, null, item));
                        }
                        else
                        {
                            // Every reason other than POReceiveOffline opens the transfer page and
                            // passes on the current reason.
                            await PushAsync(new Views.Transfer.Transfer(item, this.StockListReason));
                        }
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

        public ICommand AddTransferCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await AddTransfer();
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// This uses the same reason-based branching as item selection. POReceiveOffline starts
        /// stock selection for the receive bin, and any other reason starts choosing a bin for a
        /// new transfer.
        /// </summary>
        private async Task AddTransfer()
        {
            try
            {
                if (this.StockListReason == StockListReason.POReceiveOffline)
                {
                    var ReceivePOsIntoBin = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ReceivePOsIntoBin", false);
                    if (ReceivePOsIntoBin == null)
                    {
                        MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert() { Message = "Application data loading incomplete, please try again after data has loaded.", Title = "Error", Cancel = "OK" });
                        return;
                    }
                    await PushAsync(new SelectStockAdvanced(ReceivePOsIntoBin.Value));
                }
                else
                {
                    // The literal "Picked:Transfer" is passed unchanged, together with the current
                    // StockListReason.
                    await PushAsync(new TransferStockBinSelection("Picked:Transfer", null, StockListReason));
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
