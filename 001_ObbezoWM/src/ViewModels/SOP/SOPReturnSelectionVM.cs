/*
 * Lists the sales order returns for the current user's warehouse, sorted by promised date and then
 * priority, and narrows them by search text plus one of three mutually exclusive date filters. A
 * handler on the view model's own PropertyChanged event keeps the coming-week, today and
 * chosen-date filters exclusive and reapplies the filter after each change. Scans select a return
 * either by its document number or through a data-service lookup of a pallet or shipping
 * container, and selecting a return opens its receiving page. A "SOPReturned" message makes the
 * list reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.SOP;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.ViewModels.SOP
{
    public class SOPReturnSelectionVM : WHListWithSearchVM<SOPOrderReturn>, IScanHandler
    { 

        /// <summary>
        /// Defaults to true, so the list first shows only returns promised within seven days or
        /// already overdue.
        /// </summary>
        private bool _comingWeekOrOverdueOnly = true;
        public bool ComingWeekOrOverdueOnly
        {
            get => this._comingWeekOrOverdueOnly;
            set
            {
                if (this._comingWeekOrOverdueOnly == value) return;
                this._comingWeekOrOverdueOnly = value;
                this.OnPropertyChanged();
            }
        }
        private bool _todayOnly;
        public bool TodayOnly
        {
            get => this._todayOnly;
            set
            {
                if (this._todayOnly == value) return;
                this._todayOnly = value;
                this.OnPropertyChanged();
            }
        }
        private DateTime? _selectedDate;
        public DateTime? SelectedDate
        {
            get => this._selectedDate;
            set
            {
                if (Equals(this._selectedDate, value)) return;
                this._selectedDate = value;
                this.OnPropertyChanged();

            }
        }

        public SOPReturnSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            this.PropertyChanged += this.SOPSelectionVM_PropertyChanged;

            this.AddSubscription("SOPReturned", async service =>
            {
                await this.LoadData(true);
            });
        }

        private void SOPSelectionVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ComingWeekOrOverdueOnly):
                    if (this.ComingWeekOrOverdueOnly)
                    {
                        // Clearing a non-null SelectedDate re-enters this handler through the
                        // SelectedDate case, which turns this flag off; the assignment to true
                        // below restores it. Example: with a date chosen, ticking this box
                        // refilters once with every date filter off, then again with the flag back
                        // on. If SelectedDate was already null, the setter returns early and
                        // nothing cascades.
                        this.SelectedDate = null;
                        if (this.TodayOnly)
                        {
                            this.TodayOnly = false;
                        }
                        this.ComingWeekOrOverdueOnly = true;
                        this.FilterList();
                        
                    }
                    else
                    {
                        this.FilterList();
                    }
                    break;
                case nameof(TodayOnly):
                    if (this.TodayOnly)
                    {
                        this.SelectedDate = null;
                        if (this.ComingWeekOrOverdueOnly)
                        {
                            this.ComingWeekOrOverdueOnly = false;
                        }
                        // Restores TodayOnly after clearing SelectedDate re-entered the handler
                        // and switched it off, as in the coming-week case.
                        this.TodayOnly = true;
                        this.FilterList();
                        
                    }
                    else
                    {
                        this.FilterList();
                    }
                    break;
                case nameof(SelectedDate):
                        // Also runs when SelectedDate is set to null, so clearing the date from
                        // anywhere switches off both other filters.
                        this.ComingWeekOrOverdueOnly = false;
                        this.TodayOnly = false;
                        this.FilterList();
                    break;
            }
        }

        protected override void FilterList()
        {
            // With no search text and no date filter active, the full list is shown.
            if (string.IsNullOrEmpty(this.FilterText) && !this.ComingWeekOrOverdueOnly && !this.TodayOnly && this.SelectedDate == null)
            {
                this.ListItems.ClearFilter();
                return;
            }

            var predicate = PredicateBuilder.True<SOPOrderReturn>();
            if (!string.IsNullOrEmpty(this.FilterText))
            {
                predicate = predicate.And(c => c.SearchFunction(c, this.FilterText));
            }
            // Only one date rule applies, checked in the order today, coming week, then selected
            // date.
            if (this.TodayOnly)
            {
                // The range includes today's midnight but not tomorrow's. A return promised at 00:00
                // tomorrow does not count as today.
                predicate = predicate.And(c => c.HeaderPromisedDate >= DateTime.Today && c.HeaderPromisedDate < DateTime.Today.AddDays(1));
            }
            else if (this.ComingWeekOrOverdueOnly)
            {
                // There is no lower bound, so every overdue return is kept. Example: on the 10th,
                // a return promised for the 17th at 00:00 is kept and one for the 17th at 09:00 is
                // not. Returns with no promised date fail the lifted comparison and are hidden.
                predicate = predicate.And(c => c.HeaderPromisedDate <= DateTime.Today.AddDays(7));
            }
            else if (this.SelectedDate != null)
            {
                // The comparison is exact, including the time of day, and a return with no
                // promised date compares as DateTime.MinValue.
                predicate = predicate.And(c => c.HeaderPromisedDate.GetValueOrDefault() == this.SelectedDate.Value);
            }
            this.ListItems.Filter(predicate.Compile());
            return;
        }

        public override string LoadingMessage => "Loading Sales Order Returns";

        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {
            var data = await this.DataService.GetSOPReturnsAsync(((await AppContext.Instance.GetCurrentUserLogin()).WarehouseID));
            // Null dates sort first. Because false sorts before true, returns with a priority come
            // before those with an empty one, and those with a priority are then ordered by its
            // text.
            return data.OrderBy(c => c.HeaderPromisedDate)
                .ThenBy(c => c.Priority == string.Empty)
                .ThenBy(c => c.Priority);
        }
        
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Location and stock item scans are rejected with an alert, pallet and container
                // scans go through a server lookup, and anything else is treated as a document
                // number.
                switch (barcode.Type)
                {
                    case BarcodeType.Location:
                    case BarcodeType.StockItem:
                        this.RequestAlert("Invalid Selection",
                            "Please scan a SOP Return Document Number to select it.", "OK",
                            WMSoundPlayer.Sounds.Error);
                        break;
                    case BarcodeType.ShippingContainer:
                    case BarcodeType.Pallet:
                        await this.SelectSOPByPalletNo(barcode);
                        break;
                    default:
                        SelectSOPByDocNo(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                this.ErrorHandler.HandleError(ex);
            }
        }

        private void SelectSOPByDocNo(string value)
        {
            // Exact, case-sensitive match; an unknown number does nothing and shows no alert.
            var item = ListItems.FirstOrDefault(c => c.DocumentNo == value);
            if (item != null)
            {
                this.ItemSelectedCommand.Execute(item);
            }
        }

        private async Task SelectSOPByPalletNo(Barcode barcode)
        {
            string sOPOrderReturnDocNo = "";
            // Without a parsed container, the lookup uses the barcode's display name; otherwise
            // the container object goes to the other overload.
            if (barcode.BarCodeShippingContainer == null)
            {
                sOPOrderReturnDocNo = await this.DataService.GetOrderReturnFromPalletNumber(barcode.DisplayName);
            }
             else
            {
                sOPOrderReturnDocNo = await this.DataService.GetOrderReturnFromPalletNumber(barcode.BarCodeShippingContainer);
            }

            // A document number not present in ListItems is ignored silently. A null result raises
            // an alert only when the barcode carried a container, so a failed display-name lookup
            // shows nothing.
            if (sOPOrderReturnDocNo != null)
            {
                var item = ListItems.FirstOrDefault(c => c.DocumentNo == sOPOrderReturnDocNo);
                if (item != null)
                {
                    this.ItemSelectedCommand.Execute(item);
                }
            }
            else if(barcode.BarCodeShippingContainer != null)
            {
                RequestAlert("Not Found", "A return linked to this pallet was not found, please try scanning it again or check Sage", "Ok", WMSoundPlayer.Sounds.Error);
            }
        }
        
        public override ICommand ItemSelectedCommand
        {
            // A new command is built on each read, and each selection pushes a fresh receiving
            // page for that return.
            get { return new Command<SOPOrderReturn>(async (item) => await PushAsync(new ReceiveSOPReturn(item))); }
        }
    }
}
