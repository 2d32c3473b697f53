/*
 * Lists the stock transfers waiting to be received at the signed-in user's warehouse and filters
 * them by search text and one of three date filters. It then opens a receive page for the chosen
 * transfer. LoadDataInternal fetches and orders the rows. The view model's own PropertyChanged
 * handler reacts to each filter change by keeping the date filters mutually exclusive and calling
 * FilterList, which rebuilds one predicate over ListItems. A transfer is chosen either by tapping
 * it or by scanning its document number, and both paths end in ItemSelectedCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.StockTransfer;
using Xamarin.Forms;
namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class ReceiveStockTransferSelectionVM : WHListWithSearchVM<StockTransferModel>, Classses.IScanHandler
    {
        public ReceiveStockTransferSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            // The view model listens to its own property changes, so setting a filter from the
            // view or from code refilters the list.
            PropertyChanged += StockTransferSelectionVM_PropertyChanged;
            // When the StockTransferReceived message arrives, the whole list is fetched again
            // through LoadData.
            AddSubscription("StockTransferReceived", async (service) =>
            {
               await LoadData();
            });
        }

        /// <summary>
        /// Filters change one another here; each change re-raises PropertyChanged and re-enters
        /// this handler, and FilterList is called once the filters are set.
        /// </summary>
        void StockTransferSelectionVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ComingWeekOrOverdueOnly):
                    {
                        // Turning on clears the other two filters and then filters the list;
                        // clearing SelectedDate also raises its own event, which filters.
                        if (ComingWeekOrOverdueOnly)
                        {
                            SelectedDate = null;
                            if (TodayOnly)
                            {
                                TodayOnly = false;
                            }

                            // Clearing a non-null SelectedDate above re-enters this handler, and
                            // its SelectedDate case sets this flag back to false, so this line
                            // turns it on again. Example: a date is set and the box is ticked.
                            // SelectedDate becomes null, the nested call clears both flags, and
                            // here the flag is restored.
                            ComingWeekOrOverdueOnly = true;
                            FilterList();
                            break;
                        }

                        FilterList();
                        break;
                    }
                case nameof(TodayOnly):
                    {
                        if (TodayOnly)
                        {
                            SelectedDate = null;
                            if (ComingWeekOrOverdueOnly)
                            {
                                ComingWeekOrOverdueOnly = false;
                            }

                            TodayOnly = true;
                            FilterList();
                            break;
                        }

                        FilterList();
                        break;
                    }
                case nameof(SelectedDate):
                    {
                        // Any change to SelectedDate turns off both preset filters, including
                        // clearing it to null. After clearing, no date filter is left at all.
                        ComingWeekOrOverdueOnly = false;
                        TodayOnly = false;
                        FilterList();
                        break;
                    }
            }
        }

        /// <summary>
        /// Starts as true through the field without raising PropertyChanged, so the coming-week
        /// filter is on from the start.
        /// </summary>
        private bool comingWeekOrOverdueOnly = true;

        public bool ComingWeekOrOverdueOnly
        {
            get
            {
                return comingWeekOrOverdueOnly;
            }
            set
            {
                if (comingWeekOrOverdueOnly == value) return;
                comingWeekOrOverdueOnly = value;
                OnPropertyChanged();
            }
        }

        private bool todayOnly;

        public bool TodayOnly
        {
            get
            {
                return todayOnly;
            }
            set
            {
                if (todayOnly == value) return;
                todayOnly = value;
                OnPropertyChanged();
            }
        }

        private DateTime? selectedDate;

        public DateTime? SelectedDate
        {
            get
            {
                return selectedDate;
            }
            set
            {
                if (selectedDate == value) return;
                selectedDate = value;
                OnPropertyChanged();
            }
        }

        protected override void FilterList()
        {
            // With no search text and no date filter, the filter is removed rather than running an
            // always-true predicate.
            if (string.IsNullOrEmpty(FilterText) && !ComingWeekOrOverdueOnly && !TodayOnly && !SelectedDate.HasValue)
            {
                ListItems.ClearFilter();
                return;
            }
            // Starts from an always-true expression so that each active condition can be ANDed on.
            // Only one date condition is added: TodayOnly wins over ComingWeekOrOverdueOnly, and
            // both win over SelectedDate.
            System.Linq.Expressions.Expression<Func<StockTransferModel, bool>> predicate = Obbezo.WM.Models.Classes.PredicateBuilder.True<StockTransferModel>();
            if (!string.IsNullOrEmpty(FilterText))
            {
                predicate = Obbezo.WM.Models.Classes.PredicateBuilder.And(predicate, c => c.SearchFunction(c, FilterText));
            }
            if (TodayOnly)
            {
                // The upper end is exclusive, so a transfer due exactly at midnight tomorrow does
                // not count as today.
                predicate = Obbezo.WM.Models.Classes.PredicateBuilder.And(predicate, c => c.RequiredDate >= DateTime.Today && c.RequiredDate < DateTime.Today.AddDays(1));
            }
            else if (ComingWeekOrOverdueOnly)
            {
                // There is no lower bound, so overdue transfers stay in. With today the 10th, a
                // transfer due on the 17th at 00:00 is kept, but one due at 09:00 that day is not.
                // A null RequiredDate compares as false and is left out.
                predicate = Obbezo.WM.Models.Classes.PredicateBuilder.And(predicate, c => c.RequiredDate <= DateTime.Today.AddDays(7));
            }
            else if (SelectedDate.HasValue)
            {
                // A null RequiredDate becomes DateTime.MinValue here. The match is exact equality,
                // so the time of day must agree as well.
                predicate = Obbezo.WM.Models.Classes.PredicateBuilder.And(predicate, c => c.RequiredDate.GetValueOrDefault() == SelectedDate.Value);
            }
            ListItems.Filter(predicate.Compile());
        }

        public override string LoadingMessage
        {
            get { return "Loading Stock Transfers"; }
        }

        protected override async Task<IEnumerable<StockTransferModel>> LoadDataInternal()
        {
            var UserLogin = await Obbezo.WM.Models.Context.AppContext.Instance.GetCurrentUserLogin();
            var data = await DataService.GetStockTransfersToReceive(UserLogin.WarehouseID);
            // Sorts by earliest required date, with null dates first. Within one date, blank
            // references come after non-blank ones because false orders before true; the rest sort
            // by reference.
            return data.OrderBy(c => c.RequiredDate).ThenBy(c => c.Reference == string.Empty).ThenBy(c => c.Reference);
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    // NFC tags and QR codes are read as a document number. Any other barcode type
                    // only raises an error alert.
                    case BarcodeType.NDEF:
                    case BarcodeType.QRCode:
                        {
                            SelectStockTransferByDocNo(barcode.Value);
                            break;
                        }
                    default:
                        {
                            RequestAlert("Invalid Selection", "Please scan a Stock Transfer Document Number to select it.", "OK", WMSoundPlayer.Sounds.Error);
                            break;
                        }
                }
            }
            catch (Exception Ex)
            {
                ErrorHandler.HandleError(Ex);
            }
        }

        void SelectStockTransferByDocNo(string value)
        {
            // The scanned text must equal Reference exactly. When nothing matches, the scan is
            // ignored without an alert.
            var item = ListItems.FirstOrDefault(c => c.Reference == value);
            if (item != null)
            {
                ItemSelectedCommand.Execute(item);
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // Each read of this property builds a new command, which navigates to a
                // ReceiveStockTransfer page for the given transfer.
                return new Command<StockTransferModel>(async (item) =>
                {
                    await PushAsync(new ReceiveStockTransfer(item));
                });
            }
        }


    }
}
