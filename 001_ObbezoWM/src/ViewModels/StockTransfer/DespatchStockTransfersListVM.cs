/*
 * Lists the stock transfers waiting to be despatched from the current user's warehouse and lets
 * the user search, filter and pick one. Transfers are loaded ordered by despatch date, then
 * narrowed in memory by joining the search text, two quick date toggles and an optional filter
 * view model into one predicate. Tapping a row or scanning its reference opens the despatch
 * screen, while the add command first asks for a warehouse. A "StockTransferDespatched" message
 * reloads the list, and leaving the page clears the user lock through the data service.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Views;
using Obbezo.WM.Views.StockTransfer;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class DespatchStockTransfersListVM : Base.WHListWithSearchVM<Models.Objects.StockTransferModel>, IScanHandler
    {
        public DespatchStockTransfersListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            PropertyChanged += SOPSelectionVM_PropertyChanged;


            // Each despatch message causes a full reload from the data service rather than a local
            // removal of the item.
            AddSubscription("StockTransferDespatched", async (service) =>
            {
                await LoadData(true);
            });
        }

        /// <summary>
        /// Switching one toggle on while the other is on turns the other off and returns. That
        /// second assignment raises its own PropertyChanged, whose condition is now false, so it
        /// reaches the break and FilterList runs exactly once. For example, with TodayOnly set true
        /// and ComingWeekOrOverdueOnly true, this clears ComingWeekOrOverdueOnly and the nested
        /// call filters. Changes to any other property return without refiltering here.
        /// </summary>
        private void SOPSelectionVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ComingWeekOrOverdueOnly):
                    if (ComingWeekOrOverdueOnly && TodayOnly)
                    {
                        TodayOnly = false;
                        return;
                    }
                    break;
                case nameof(TodayOnly):
                    if (TodayOnly && ComingWeekOrOverdueOnly)
                    {
                        ComingWeekOrOverdueOnly = false;
                        return;
                    }
                    break;
                default:
                    return;
            }
            FilterList();
        }

        private bool todayOnly = false;
        /// <summary>
        /// With these defaults the list starts out limited to transfers that are overdue or due
        /// within the next seven days.
        /// </summary>
        private bool comingWeekOrOverDueOnly = true;



        public bool ComingWeekOrOverdueOnly { get => comingWeekOrOverDueOnly; set => SetProperty(ref comingWeekOrOverDueOnly, value); }
        public bool TodayOnly { get => todayOnly; set => SetProperty(ref todayOnly, value); }


        /// <summary>
        /// Stays null until the filter page hands back a value through the callback in
        /// ChangeFilterCommand, which then replaces it as a whole.
        /// </summary>
        private StockTransferFilterVM stockTransferFilterVM;

        protected override void FilterList()
        {
            // Starts from an always-true predicate so that each active condition is ANDed on, and
            // with no condition active every item passes.
            var predicate = Obbezo.WM.Models.Classes.PredicateBuilder.True<Models.Objects.StockTransferModel>();
            if (!string.IsNullOrEmpty(FilterText))
            {
                predicate = predicate.And(c => c.SearchFunction(c, FilterText));
            }
            if (TodayOnly)
            {
                // "Today" runs from midnight today up to midnight tomorrow. A transfer due
                // exactly at 00:00 tomorrow therefore does not pass this filter.
                predicate = predicate.And(c => c.DespatchDate >= DateTime.Today && c.DespatchDate < DateTime.Today.AddDays(1));
            }
            if (ComingWeekOrOverdueOnly)
            {
                // There is only an upper bound, so every overdue date passes. If today is the
                // 10th, the cutoff is midnight on the 17th, so a transfer due at 09:00 on the 17th
                // is excluded. A null despatch date fails the lifted comparison and is also
                // excluded.
                predicate = predicate.And(c => c.DespatchDate <= DateTime.Today.AddDays(7));
            }
            // These conditions stack on top of the toggles above. Within them, Today takes
            // precedence over the coming week, which takes precedence over a specific date.
            if (stockTransferFilterVM != null)
            {
                if (stockTransferFilterVM.TodayOnly)
                {
                    predicate = predicate.And(c => c.DespatchDate >= DateTime.Today && c.DespatchDate < DateTime.Today.AddDays(1));
                }
                else if (stockTransferFilterVM.ComingWeekOrOverdueOnly)
                {
                    predicate = predicate.And(c => c.DespatchDate <= DateTime.Today.AddDays(7));
                }
                else if (stockTransferFilterVM.SelectedDate != null)
                {
                    // This is exact equality, so the time part of the despatch date must match
                    // SelectedDate. A null despatch date turns into DateTime.MinValue here.
                    predicate = predicate.And(c => c.DespatchDate.GetValueOrDefault() == stockTransferFilterVM.SelectedDate.Value);
                }
                if (!string.IsNullOrEmpty(stockTransferFilterVM.SelectedPriority))
                {
                    // A priority that is not an integer is ignored instead of filtering everything
                    // out.
                    if (int.TryParse(stockTransferFilterVM.SelectedPriority, out int iSelectedPriority))
                    {
                        predicate = predicate.And(c => c.Priority == iSelectedPriority);
                    }
                }
                if (!string.IsNullOrEmpty(stockTransferFilterVM.SelectedWarehouse))
                {
                    predicate = predicate.And(c => c.Destination == stockTransferFilterVM.SelectedWarehouse);
                }
            }

            ListItems.Filter(predicate.Compile());
        }

        public override string LoadingMessage
        {
            get => "Loading Stock Transfers";
        }

        protected override async Task<System.Collections.Generic.IEnumerable<Models.Objects.StockTransferModel>> LoadDataInternal()
        {
            // Awaits the current login to get its WarehouseID. OrderBy on a nullable date puts
            // transfers with no despatch date first.
            return (await DataService.GetStockTransfersToDespatch((await Models.Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID)).OrderBy(c => c.DespatchDate);
        }

        public async Task HandleScan(Models.Infrastructure.Barcode barcode)
        {
            try
            {
                // Stock item and pallet scans are rejected with an error sound. Every other type,
                // including location and feature, is tried as a transfer reference.
                switch (barcode.Type)
                {
                    case Models.Infrastructure.BarcodeType.StockItem:
                    case Models.Infrastructure.BarcodeType.Pallet:
                        RequestAlert("Invalid Selection", "Please scan a Stock Transfer Reference to select it.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                    case Models.Infrastructure.BarcodeType.Location:
                    case Models.Infrastructure.BarcodeType.Feature:
                    default:
                        SelectTransferByBarcode(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        private void SelectTransferByBarcode(string value)
        {
            // The match on Reference is exact and case-sensitive. An unknown reference is ignored
            // without any alert.
            var sop = ListItems.FirstOrDefault(c => c.Reference == value);
            if (sop != null)
            {
                ItemSelectedCommand.Execute(sop);
            }
        }

        public override System.Windows.Input.ICommand ItemSelectedCommand
        {
            // Each read of this property builds a new Command.
            get => new Command<Models.Objects.StockTransferModel>(async (Models.Objects.StockTransferModel item) => await PushAsync(new DespatchStockTransfer(item)));
        }

        public System.Windows.Input.ICommand OnAddStockTransferCommand
        {
            get => new Command(async () => await AddStockTransferCommand());
        }

        private async Task AddStockTransferCommand()
        {
            try
            {
                await PushAsync(new Views.SelectWarehouse((item) => { return AddStockTransferAction(item); }, true, "Transfer Warehouse"));
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Returns false after navigating to the add page. It returns true when no warehouse was
        /// chosen or navigation failed.
        /// </summary>
        private async Task<bool> AddStockTransferAction(Models.Infrastructure.ObbezoWABUserWarehouse ObbezoWABUserWarehouse)
        {
            try
            {
                if (ObbezoWABUserWarehouse != null)
                {
                    // Pops the page on top, which is the warehouse picker, before pushing the add
                    // page.
                    await PopAsync();
                    await PushAsync(new AddEditStockTransfer(ObbezoWABUserWarehouse.WarehouseName));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
                return true;
            }
        }


        public System.Windows.Input.ICommand ChangeFilterCommand
        {
            get => new Command(async () =>
            {
                // The destination choices come only from the transfers currently loaded, without
                // empties or duplicates.
                var warehouses = ListItems.Where(w => !string.IsNullOrEmpty(w.Destination)).Select(s => s.Destination).Distinct().ToArray();
                // Passes in the current filter view model, which may be null. The callback stores
                // the returned one and refilters straight away.
                var stockFilterView = new StockTransferFilter(stockTransferFilterVM, warehouses, (x) => { stockTransferFilterVM = x; FilterList(); });
                await PushModalAsync(stockFilterView);
            });
        }

        public void OnBackButtonPressed()
        {
            try
            {
                // Clears the lock before the pop, which is dispatched to the main thread.
                DataService.ClearUserLock();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await PopAsync();

                });
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        public void OnDisappearing()
        {
            try
            {
                // Clearing here as well releases the lock on any way of leaving the page, so on
                // back it is cleared twice.
                DataService.ClearUserLock();
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }
    }
}
