/*
 * Lets the user choose and save the date picker style, which is stored as the DatePickerStyle
 * setting. LoadData reads the saved value into DatePickerStyle, falling back to Calendar, and
 * fills in the three choices. The save command writes DatePickerStyle back to the same record and
 * then pops the page, so LoadData must run first for the picker to show the stored value.
 */
using System;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using Obbezo.WM.Models.Infrastructure;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Obbezo.WM.ViewModels.Infrastructure
{
    public class DisplaySettingsVM : WHNavigationViewModel
    {
        string _DatePickerStyle;

        public string DatePickerStyle
        {
            get { return _DatePickerStyle; }
            set
            {
                // The comparison is ordinal, so only an exact change raises PropertyChanged; a
                // change from Sliders to sliders still counts.
                if (string.Equals(_DatePickerStyle, value, StringComparison.Ordinal))
                    return;
                _DatePickerStyle = value;
                OnPropertyChanged(nameof(DatePickerStyle));
            }
        }

        List<string> _ListDatePickerStyle;

        public List<string> ListDatePickerStyle
        {
            get { return _ListDatePickerStyle; }
            set
            {
                // Equals compares list references here, so assigning a new list with the same
                // items still raises PropertyChanged.
                if (Equals(_ListDatePickerStyle, value))
                    return;
                _ListDatePickerStyle = value;
                OnPropertyChanged(nameof(ListDatePickerStyle));
            }
        }
        public DisplaySettingsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {
        }

        public async Task LoadData()
        {
            await LoadAction(async () =>
            {
                var dateStyle = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DatePickerStyle");
                // A missing record and a null Value both give Calendar.
                this.DatePickerStyle = dateStyle?.Value ?? "Calendar";
                ListDatePickerStyle = new List<string> {"Calendar", "Sliders", "Keyboard"};
            }, "Loading");
        }

        public ICommand OnSaveCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await OnContinue();
                });
            }
        }

        async Task OnContinue()
        {
            // The callback sets both Key and Value on the record selected by the same key filter,
            // and the page is popped only after this write completes.
            await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == "DatePickerStyle", (Setting setting) =>
            {
                setting.Key = "DatePickerStyle";
                setting.Value = DatePickerStyle;
            }, true);
            await PopAsync();
        }

        public delegate DisplaySettingsVM Factory();               
    }
}
