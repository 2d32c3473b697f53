/*
 * Backs a searchable list of purchase order returns for the current user's warehouse. The list is
 * loaded sorted by earliest date and reloaded after each "PODespatched" message. The three filter
 * properties and the inherited FilterText all feed one PropertyChanged handler, which calls
 * FilterList to AND the active conditions into a single predicate for ListItems. The this-week
 * option and a chosen date exclude each other. A scanned document number or a tapped item goes
 * through ItemSelectedCommand to push a DespatchPOReturn page for that order.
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
    public class POReturnSelectionVM : WHListWithSearchVM<POPOrderReturn>, IScanHandler
    {
        public POReturnSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            PropertyChanged += POReturnSelectionVM_PropertyChanged;

            // After a "PODespatched" message the list reloads, so the order just processed shows its
            // new status.
            AddSubscription("PODespatched", async service =>
            {
                await LoadData(true);
            });

            // A parsed setting value of true leaves ThisWeekOrOverdueOnly off, and false turns it on. An absent or
            // unparsable value leaves it off. This blocks on the repository task inside the constructor.
            var thisWeekParsed = bool.TryParse(LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DisablePODueThisWeekOverdue").Result?.Value, out var thisWeekVal);
            // The handler is attached above, so if this turns the option on, FilterList already
            // runs through PropertyChanged during construction.
            ThisWeekOrOverdueOnly = thisWeekParsed && !thisWeekVal;
        }
        private bool thisWeekOrOverdueOnly = false;
        public bool ThisWeekOrOverdueOnly
        {
            get => thisWeekOrOverdueOnly;
            set
            {
                // An unchanged value raises no PropertyChanged, so assigning it again never
                // refilters.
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
        /// Starts true, so fully received orders stay hidden and FilterList applies a predicate
        /// until this is switched off.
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
        public override string LoadingMessage => "Loading PO Returns";

        private void POReturnSelectionVM_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Turning the option on while a date is set clears the date. That nested change
                // event runs FilterList, so this branch skips its own call and the list is
                // filtered only once.
                case nameof(ThisWeekOrOverdueOnly):
                    if (ThisWeekOrOverdueOnly && SelectedDate != null)
                        SelectedDate = null;
                    else
                        FilterList();
                    break;
                case nameof(SelectedDate):
                    if (SelectedDate != null)
                    {
                        // A date picked while the option is on switches the option off, and that
                        // change refilters. FilterList is called here only when the option was
                        // already off.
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
            // With no search text and all three filters off, the unfiltered list is restored
            // rather than applying an empty predicate.
            if (string.IsNullOrEmpty(FilterText) &&
               !ThisWeekOrOverdueOnly &&
               !HideFullyReceived &&
               SelectedDate == null)
            {
                ListItems.ClearFilter();
                return;
            }

            Expression<Func<POPOrderReturn, bool>> predicate = PredicateBuilder.True<POPOrderReturn>();

            if (!String.IsNullOrEmpty(FilterText))
                predicate = predicate.And(c => c.SearchFunction(c, FilterText));

            // ReceiveStatus.Complete marks fully finished orders.
            if (HideFullyReceived)
                predicate = predicate.And(c => c.LinesStatus != POPOrderReturn.ReceiveStatus.Complete);

            // The this-week check takes priority over a date. The cutoff is midnight seven days
            // after today, with no lower bound, so overdue orders stay in. On the 10th, an
            // EarliestDate of the 3rd passes and one on the 18th does not.
            if (ThisWeekOrOverdueOnly)
                predicate = predicate.And(c => c.EarliestDate <= DateTime.Today.AddDays(7));
            else if (SelectedDate != null)
                predicate = predicate.And(c =>
                    c.HeaderRequestedDeliveryDate == SelectedDate ||
                    c.RequestedDeliveryDates.Any(d => d == SelectedDate));

            ListItems.Filter(predicate.Compile());
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Location barcodes get an error alert, and any other type is treated as a
                // document number.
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
            // Exact match on DocumentNo within ListItems; when nothing matches, the scan does
            // nothing.
            var pop = ListItems.FirstOrDefault(c => c.DocumentNo == value);
            if (pop != null)
                ItemSelectedCommand.Execute(pop);
        }
        protected override async Task<IEnumerable<POPOrderReturn>> LoadDataInternal()
        {
            var warehouseID = (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID;
            return (await DataService.GetPOsReturnAsync(warehouseID)).OrderBy(c => c.EarliestDate);
        }

        /// <summary>
        /// Each read builds a new Command; SelectPOPByDocNo executes it with the scanned order.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command<POPOrderReturn>(async (item) =>
        {
            await PushAsync(new Obbezo.WM.Views.POP.DespatchPOReturn(item));
        });

    }
}
