/*
 * Drives the purchase order receiving list for the current user's warehouse. Orders are ordered by
 * earliest date and refetched whenever a "POReceived" message arrives. Changes to the filter
 * properties or the inherited FilterText go through one PropertyChanged handler to FilterList,
 * which builds a combined predicate and applies it to ListItems. The this-week option and a
 * specific date cannot both be active. Picking an order, by tap or by scanning its document
 * number, pushes a ReceivePO page for it.
 */
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.Context;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using Obbezo.WM.Models.Infrastructure;
using System.ComponentModel;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Classes;
using System.Linq.Expressions;
using Obbezo.WM.Classses;

namespace Obbezo.WM.ViewModels.POP
{
    public class POSelectionVM : WHListWithSearchVM<POPOrderReturn>, IScanHandler
    {
        public POSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            PropertyChanged += POSelectionVM_PropertyChanged;

            AddSubscription("POReceived", async service =>
            {
                await LoadData(true);
            });

            // A parsed setting value of true leaves ThisWeekOrOverdueOnly off, and false turns it on. An absent or
            // unparsable value gives false. The constructor waits synchronously on the repository.
            var thisWeekParsed = bool.TryParse(LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DisablePODueThisWeekOverdue").Result?.Value, out var thisWeekVal);
            // Since the handler was subscribed first, a true value here already passes through the
            // handler and FilterList while the object is being built.
            ThisWeekOrOverdueOnly = thisWeekParsed && !thisWeekVal;
        }
        private bool thisWeekOrOverdueOnly = false;
        public bool ThisWeekOrOverdueOnly
        {
            get => thisWeekOrOverdueOnly;
            set
            {
                // Equal values return early with no change event, so no redundant refilter
                // happens.
                if (thisWeekOrOverdueOnly == value)
                    return;

                thisWeekOrOverdueOnly = value;
                OnPropertyChanged();
            }
        }

        private DateTime? selectedDate = null;
        public DateTime? SelectedDate
        {
            get => selectedDate;
            set
            {
                if (selectedDate == value)
                    return;

                selectedDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True by default, so orders whose lines are Complete are hidden from the start.
        /// </summary>
        private bool hideFullyReceived = true;
        public bool HideFullyReceived
        {
            get => hideFullyReceived;
            set
            {
                if (hideFullyReceived == value)
                    return;

                hideFullyReceived = value;
                OnPropertyChanged();
            }
        }

        public override string LoadingMessage => "Loading Purchase Orders";

        private void POSelectionVM_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ThisWeekOrOverdueOnly):
                    // Enabling the option clears any chosen date. The SelectedDate event raised by
                    // that assignment does the filtering, so calling FilterList here too would
                    // filter twice.
                    if (ThisWeekOrOverdueOnly && SelectedDate != null)
                        SelectedDate = null;
                    else
                        FilterList();
                    break;
                case nameof(SelectedDate):
                    if (SelectedDate != null)
                    {
                        // Setting a date while the option is on turns the option off. The
                        // resulting ThisWeekOrOverdueOnly event refilters, so FilterList runs
                        // directly only when no switch was needed.
                        if (ThisWeekOrOverdueOnly)
                            ThisWeekOrOverdueOnly = false;
                        else
                            FilterList();
                    }
                    else
                        FilterList();
                    break;
                case nameof(FilterText):
                case nameof(HideFullyReceived):
                    FilterList();
                    break;
            }
        }

        protected override void FilterList()
        {
            // Only when every filter is inactive is the filter removed outright. Otherwise each
            // active condition below narrows the result.
            if (string.IsNullOrEmpty(FilterText) &&
               !ThisWeekOrOverdueOnly &&
               !HideFullyReceived && 
               SelectedDate == null)
            {
                ListItems.ClearFilter();
                return;
            }

            Expression<Func<POPOrderReturn, bool>> predicate = PredicateBuilder.True<POPOrderReturn>();

            if (!string.IsNullOrEmpty(FilterText))
                predicate = predicate.And(c => c.SearchFunction(c, FilterText));

            if (HideFullyReceived)
                predicate = predicate.And(c => c.LinesStatus != POPOrderReturn.ReceiveStatus.Complete);

            // Orders due up to midnight seven days from today are kept, overdue ones included.
            // With today the 1st, an EarliestDate of the 8th at 00:00 passes and the 9th is
            // dropped. A selected date matches the header date or any line's requested date.
            if (ThisWeekOrOverdueOnly)
                predicate = predicate.And(c => c.EarliestDate <= DateTime.Today.AddDays(7));
            else if (SelectedDate != null)
                predicate = predicate.And(c =>
                    c.HeaderRequestedDeliveryDate == SelectedDate ||
                    c.RequestedDeliveryDates.Any(d => d == SelectedDate));

            // The predicate is compiled again on every filter change.
            ListItems.Filter(predicate.Compile());
        }
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Both location barcode types are refused with an error sound; any other barcode
                // is tried as a document number.
                switch (barcode.Type)
                {
                    case BarcodeType.LocationID:
                    case BarcodeType.Location:
                        RequestAlert("Invalid Selection", "Please scan a POP Document Number to select it.", "OK", WMSoundPlayer.Sounds.Error);
                        break;

                    default:
                        SelectPOPByDocNo(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        private void SelectPOPByDocNo(string value)
        {
            // Requires an exact DocumentNo match; if no order matches, nothing happens and no
            // alert is shown.
            var pop = ListItems.FirstOrDefault(c => c.DocumentNo == value);
            if (pop != null)
                ItemSelectedCommand.Execute(pop);
        }

        protected override async Task<IEnumerable<POPOrderReturn>> LoadDataInternal()
        {
            var warehouseID = (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID;
            // Ascending EarliestDate order lists the earliest due orders first.
            return (await DataService.GetPOsAsync(warehouseID)).OrderBy(c => c.EarliestDate);
        }

        /// <summary>
        /// Builds a fresh Command on each access. Scans reuse it via SelectPOPByDocNo.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command<POPOrderReturn>(async (item) =>
        {
            await PushAsync(new Obbezo.WM.Views.POP.ReceivePO(item));
        });

    }
}
