/*
 * Edits the sales order and wave list filters. LoadData fills the country and analysis code lists
 * from the local repository and restores each choice from its stored setting. Saving writes the
 * choices back, sends them to the server in one SOPFilterRequest, then raises OnCompletion and
 * closes the modal on the main thread. The pick filter is stored under a different key in wave
 * mode, so IsWaveSelectionMode must be set before LoadData or a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.Models.Objects.SOP.Requests;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    /// <summary>
    /// Filter screen for the sales order and wave lists; the choices persist as Setting rows
    /// (the keys the server sends back as user settings) and go to the server on save.
    /// </summary>
    public class SOPFilterVM : WHNavigationViewModel
    {
        /// <summary>
        /// The filter is stored as its int value (All is 0, FullyPicked is 4), so reordering these
        /// members changes the meaning of saved settings.
        /// </summary>
        public enum PickFilters { All, PickRequired, PackRequired, PartPicked, FullyPicked }

        public SOPFilterVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
                                    : base(ds, repo, errorHandler)
        {
        }

        /// <summary>
        /// Raised only after the server update succeeds, just before the modal closes.
        /// </summary>
        public event EventHandler OnCompletion;
        public delegate SOPFilterVM Factory();

        bool _isWaveSelectionMode, _tiltedPdPick, _comingWeekOrOverdueOnly, _todayOnly;
        DateTime? _sopSelectedDate, _waveSelectedDate;
        string _selectedPriority, _selectedCountryCode;
        List<string> _countryCodes;
        List<SOPAnalysisCode> _sopAnalysisCodes = new List<SOPAnalysisCode>();

        public bool IsWaveSelectionMode { get => _isWaveSelectionMode; set => SetProperty(ref _isWaveSelectionMode, value); }
        public bool TiltedPdPick { get => _tiltedPdPick; set => SetProperty(ref _tiltedPdPick, value); }
        public bool ComingWeekOrOverdueOnly { get => _comingWeekOrOverdueOnly; set => SetProperty(ref _comingWeekOrOverdueOnly, value); }
        public bool TodayOnly { get => _todayOnly; set => SetProperty(ref _todayOnly, value); }
        public DateTime? SOPSelectedDate { get => _sopSelectedDate; set => SetProperty(ref _sopSelectedDate, value); }
        public DateTime? WaveSelectedDate { get => _waveSelectedDate; set => SetProperty(ref _waveSelectedDate, value); }
        public string SelectedPriority { get => _selectedPriority; set => SetProperty(ref _selectedPriority, value); }
        /// <summary>
        /// The leading empty entry stands for no priority filter.
        /// </summary>
        public string[] Priorities => new[] { "", "1", "2", "3", "4", "5" };
        public List<string> CountryCodes { get => _countryCodes; set => SetProperty(ref _countryCodes, value); }
        public string SelectedCountryCode { get => _selectedCountryCode; set => SetProperty(ref _selectedCountryCode, value); }
        public List<SOPAnalysisCode> SOPAnalysisCodes { get => _sopAnalysisCodes; set => SetProperty(ref _sopAnalysisCodes, value); }

        /// <summary>
        /// The setter has no equality check, so every assignment raises both change events.
        /// </summary>
        private PickFilters _PickFilter;
        public PickFilters PickFilter
        {
            get => _PickFilter;
            set
            {
                _PickFilter = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(PickingFilterText));
            }
        }

        /// <summary>
        /// Values other than All show the enum name as it stands, for example "PartPicked".
        /// </summary>
        public string PickingFilterText => PickFilter == PickFilters.All ? "All orders" : PickFilter.ToString();

        /// <summary>
        /// Wave mode and order mode keep separate stored pick filters.
        /// </summary>
        private string PickPackKey => IsWaveSelectionMode ? Setting.WavePickPackFilter : Setting.SOPPickPackFilter;

        /// <summary>
        /// Steps through the pick filters that apply to the mode: waves by pick state, orders by
        /// pick or pack required.
        /// </summary>
        public ICommand ChangePickingFilterCommand => new Command(() =>
        {
            var options = IsWaveSelectionMode
                ? new[] { PickFilters.All, PickFilters.PickRequired, PickFilters.PartPicked, PickFilters.FullyPicked }
                : new[] { PickFilters.All, PickFilters.PickRequired, PickFilters.PackRequired };
            // In order mode, moving from PackRequired (index 2) gives (2+1)%3 = 0, which is All. A
            // value missing from the current options, such as PartPicked left over from wave mode,
            // has IndexOf -1 and moves to index 0, All.
            PickFilter = options[(Array.IndexOf(options, PickFilter) + 1) % options.Length];
        });

        /// <summary>
        /// Returns null when no row has the key.
        /// </summary>
        private async Task<string> GetSetting(string key) => (await LocalRepo.SingleOrDefault<Setting>(c => c.Key == key))?.Value;

        public async Task LoadData()
        {
            await LoadAction(async () =>
            {
                // The leading "" entry lets the user choose no country. The other entries read
                // "Code - Name".
                CountryCodes = new[] { "" }.Concat((await LocalRepo.QueryList<CountryCode>()).Select(c => $"{c.Code} - {c.Name}")).ToList();
                SOPAnalysisCodes = await LocalRepo.QueryList<SOPAnalysisCode>(null, true);
                SelectedPriority = await GetSetting(Setting.SOPPriorityFilter);
                var countryCode = await GetSetting(Setting.SOPCountryCodeFilter);
                // The stored code is matched against the first two characters of each entry, so
                // "GB" selects "GB - …". When the stored code is empty, missing or unmatched, the
                // selection is null.
                SelectedCountryCode = CountryCodes.FirstOrDefault(c => c.Length >= 2 && c.Substring(0, 2) == countryCode);
                // A missing or unparsable value gives false.
                TodayOnly = bool.TryParse(await GetSetting(Setting.SOPTodaySelectedFilter), out var todayOnly) && todayOnly;
                // A missing or non-numeric value gives All; any stored integer is cast to the enum
                // as it is.
                PickFilter = int.TryParse(await GetSetting(PickPackKey), out var pickPack) ? (PickFilters)pickPack : PickFilters.All;
                foreach (var code in SOPAnalysisCodes)
                    code.Value = await GetSetting($"SOP{code.AnalysisCode}Filter");
            }, "Loading filters");
        }

        public ICommand OnSaveCommand => new Command(async () => await OnContinue());

        public ICommand OnCancelCommand => new Command(async () => await PopModalAsync());

        public ICommand OnClearCommand => new Command(() =>
        {
            SelectedPriority = "";
            SelectedCountryCode = "";
            TodayOnly = false;
            ComingWeekOrOverdueOnly = false;
            SOPSelectedDate = null;
            WaveSelectedDate = null;
            PickFilter = PickFilters.All;
            foreach (var code in SOPAnalysisCodes)
                code.Value = null;
        });

        private async Task SaveSetting(string key, string value) =>
            await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == key, setting => { setting.Key = key; setting.Value = value; });

        private async Task OnContinue()
        {
            await LoadAction(async () =>
            {
                try
                {
                    // Only the two-letter prefix is kept, so "FR - France" becomes "FR", and no
                    // selection gives "".
                    var countryCode = string.IsNullOrEmpty(SelectedCountryCode) ? "" : SelectedCountryCode.Substring(0, 2);
                    var request = new SOPFilterRequest
                    {
                        SOPPriorityFilter = SelectedPriority,
                        SOPPickPackFilter = (int)PickFilter,
                        SOPCountryCodeFilter = countryCode,
                        SOPTodaySelectedFilter = TodayOnly
                    };
                    await SaveSetting(Setting.SOPPriorityFilter, SelectedPriority);
                    // The local setting uses the mode's key, but the request always carries the
                    // value in SOPPickPackFilter.
                    await SaveSetting(PickPackKey, ((int)PickFilter).ToString());
                    await SaveSetting(Setting.SOPCountryCodeFilter, countryCode);
                    // bool + "" gives "True" or "False", which bool.TryParse reads back in
                    // LoadData.
                    await SaveSetting(Setting.SOPTodaySelectedFilter, TodayOnly + "");
                    foreach (var code in SOPAnalysisCodes)
                    {
                        await SaveSetting($"SOP{code.AnalysisCode}Filter", code.Value);
                        // Reflection copies the value only when SOPFilterRequest has a property
                        // with exactly that name. Otherwise ?. skips it, and the value is saved
                        // only locally.
                        typeof(SOPFilterRequest).GetProperty($"SOP{code.AnalysisCode}Filter")?.SetValue(request, code.Value);
                    }
                    // The local settings are written before this call. If the server update fails,
                    // they stay changed, the error goes to ErrorHandler and the modal stays open.
                    await DataService.UpdateUserSOPFilters(request);

                    // The OnCompletion handlers and the modal pop both run on the main thread.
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
    }
}
