/*
 * Backs a modal filter dialog for stock transfers. It loads the saved priority, warehouse and
 * today-only choices from local Setting records. The user can change those choices, plus a
 * coming-week-or-overdue flag and a specific date. Saving writes the three saved choices back,
 * then raises OnCompletion and closes the modal on the UI thread; cancelling closes it without
 * writing. The view model listens to its own PropertyChanged so that the coming-week flag, the
 * today-only flag and the date stay mutually exclusive.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class StockTransferFilterVM : WHNavigationViewModel
    {
        public StockTransferFilterVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) 
                                    : base(ds, repo, errorHandler)
        {
            // Every setter below feeds the exclusivity rules in
            // StockTransferFilterVM_PropertyChanged, including setters called from inside that
            // handler.
            PropertyChanged += StockTransferFilterVM_PropertyChanged;
        }
   
        /// <summary>
        /// Raised only after all three settings are written, just before the modal is popped.
        /// </summary>
        public event EventHandler OnCompletion;
        public delegate StockTransferFilterVM Factory();

        private string _PriorityFilterSelected;
        public string SelectedPriority
        {
            get => _PriorityFilterSelected;
            set
            {
                if (_PriorityFilterSelected == value) return;
                _PriorityFilterSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new array is built on each read; the leading empty entry matches the value
        /// OnClearCommand assigns to SelectedPriority.
        /// </summary>
        public string[] Priorities => new[] {"", "1", "2", "3", "4", "5"};

        private string _WarehouseFilterSelected;
        public string SelectedWarehouse
        {
            get => _WarehouseFilterSelected;
            set
            {
                if (_WarehouseFilterSelected == value) return;
                _WarehouseFilterSelected = value;
                OnPropertyChanged();
            }
        }

        private string[] _Warehouses;
        public string[] Warehouses
        {
            get => _Warehouses;
            set
            {
                if (_Warehouses == value) return;
                _Warehouses = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true, but loading a saved TodayOnly of True switches it off through the
        /// property-changed handler.
        /// </summary>
        private bool _ComingWeekOrOverdueOnly = true;
        public bool ComingWeekOrOverdueOnly
        {
            get => _ComingWeekOrOverdueOnly;
            set
            {
                if (_ComingWeekOrOverdueOnly == value) return;
                _ComingWeekOrOverdueOnly = value;
                OnPropertyChanged();
            }
        }

        private bool _TodayOnlyReceivingFilter;
        public bool TodayOnly
        {
            get => _TodayOnlyReceivingFilter;
            set
            {
                if (_TodayOnlyReceivingFilter == value) return;
                _TodayOnlyReceivingFilter = value;
                OnPropertyChanged();
            }
        }

        private DateTime? _SelectedDate;
        public DateTime? SelectedDate
        {
            get => _SelectedDate;
            set
            {
                if (_SelectedDate == value) return;
                _SelectedDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A missing record leaves priority and warehouse null. TodayOnly turns on only if the
        /// stored text parses as true. When it does, the handler also clears SelectedDate and
        /// ComingWeekOrOverdueOnly.
        /// </summary>
        public async Task LoadData()
        {
            await LoadAction(async () =>
            {
                var output = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "StockTransferPriorityFilter");
                SelectedPriority = output?.Value;
                var warehouseOutput = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "StockTransferWarehouseFilter");
                SelectedWarehouse = warehouseOutput?.Value;
                var todayOnlyFilter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "StockTransferTodaySelectedFilter");
                TodayOnly = bool.TryParse(todayOnlyFilter != null ? todayOnlyFilter.Value : "", out var todayOnly) && todayOnly;
            }, "Loading filters");
        }

        public ICommand OnSaveCommand => new Command(async () =>
        {
            await OnContinue();
        });

        public ICommand OnCancelCommand => new Command(async () =>
        {
            await PopModalAsync();
        });

        /// <summary>
        /// SelectedDate is cleared last; its change notification sets both flags false again, which
        /// they already are.
        /// </summary>
        public ICommand OnClearCommand => new Command(() =>
        {
            SelectedPriority = "";
            SelectedWarehouse = "";
            TodayOnly = false;
            ComingWeekOrOverdueOnly = false;
            SelectedDate = null;
        });

        /// <summary>
        /// Each key is upserted by matching on Key, and Key is set inside the update so a newly
        /// created record carries it. Only priority, warehouse and today-only are written.
        /// </summary>
        private async Task OnContinue()
        {
            await LoadAction(async () =>
            {
                try
                {
                    await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == "StockTransferPriorityFilter", setting =>
                    {
                        setting.Key = "StockTransferPriorityFilter";
                        setting.Value = SelectedPriority;
                    });
                    
                    await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == "StockTransferWarehouseFilter", setting =>
                    {
                        setting.Key = "StockTransferWarehouseFilter";
                        setting.Value = SelectedWarehouse;
                    });

                    await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == "StockTransferTodaySelectedFilter", setting =>
                    {
                        setting.Key = "StockTransferTodaySelectedFilter";
                        // A bool joined with a string gives "True" or "False", which bool.TryParse
                        // in LoadData reads back.
                        setting.Value = TodayOnly + "";
                    });

                    // The completion event and the modal pop are queued to the UI thread, so
                    // anything they throw is outside the surrounding try.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        OnCompletion?.Invoke(this, new EventArgs());
                        await PopModalAsync();
                    });
                }
                catch (Exception e)
                {
                    ErrorHandler.HandleError(e);
                }
                
            }, "Applying filter");
        }

        /// <summary>
        /// Keeps at most one of ComingWeekOrOverdueOnly, TodayOnly and a non-null SelectedDate
        /// active. Switching a flag off changes nothing else because of the when guards.
        /// </summary>
        private void StockTransferFilterVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ComingWeekOrOverdueOnly) when ComingWeekOrOverdueOnly:
                    SelectedDate = null;
                    if (TodayOnly)
                    {
                        TodayOnly = false;
                    }

                    // Restores the flag. Clearing a non-null SelectedDate above ran the
                    // SelectedDate case, which set it false. The re-entry this causes finds the
                    // date null and TodayOnly false, and stops.
                    ComingWeekOrOverdueOnly = true;
                    break;
                case nameof(TodayOnly) when TodayOnly:
                    SelectedDate = null;
                    if (ComingWeekOrOverdueOnly)
                    {
                        ComingWeekOrOverdueOnly = false;
                    }

                    // Same restore for TodayOnly after the SelectedDate case cleared it.
                    TodayOnly = true;
                    break;
                // Any date change, including back to null, switches off both flags.
                case nameof(SelectedDate):
                    ComingWeekOrOverdueOnly = false;
                    TodayOnly = false;
                    break;
            }
        }
    }
}
