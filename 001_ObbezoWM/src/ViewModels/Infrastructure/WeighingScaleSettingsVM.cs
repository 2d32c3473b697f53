/*
 * Loads four weighing-scale settings from the local repository into bindable properties and saves
 * them back under the same keys, then restarts the USB serial connection. It also receives scale
 * readings through two handler interfaces and appends either the parsed weight or the raw text to
 * Results, depending on ShowRawData. LoadData must run first so the option lists and current
 * values are filled before the user edits them; OnSaveCommand performs the save.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Common;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static Obbezo.WM.Common.Constants;

namespace Obbezo.WM.ViewModels.Infrastructure
{
	/// <summary>
	/// Both handler methods write to Results, but ShowRawData decides which one appends, so only
	/// one kind of reading appears at a time.
	/// </summary>
	public class WeighingScaleSettingsVM : WHNavigationViewModel, IWeighingScaleHandler, IWeighingScaleRawDataHandler
    {
        string _BaudRate;
        /// <summary>
        /// Holds the baud rate as text, matching the entries in ListOfBaudRates; it is empty when
        /// no setting is stored.
        /// </summary>
        public string BaudRate
        {
            get => _BaudRate;
            set
            {
                if (_BaudRate == value)
                    return;

                _BaudRate = value;
                OnPropertyChanged(nameof(BaudRate));
            }
        }

        List<string> _ListOfBaudRates;

        public List<string> ListOfBaudRates
        {
            get => _ListOfBaudRates;
            set
            {
                // Equals on two lists compares references, so assigning any new list instance
                // raises the change notification even if its items are the same.
                if (Equals(_ListOfBaudRates, value))
                    return;

                _ListOfBaudRates = value;
                OnPropertyChanged(nameof(ListOfBaudRates));
            }
        }

        string _ContinuousManual;
        public string ContinuousManual
        {
            get => _ContinuousManual;
            set
            {
                if (_ContinuousManual == value)
                    return;

                _ContinuousManual = value;
                OnPropertyChanged(nameof(ContinuousManual));
            }
        }

        List<string> _ListOfContinuousManuals;

        public List<string> ListOfContinuousManuals
        {
            get => _ListOfContinuousManuals;
            set
            {
                if (Equals(_ListOfContinuousManuals, value))
                    return;

                _ListOfContinuousManuals = value;
                OnPropertyChanged(nameof(ListOfContinuousManuals));
            }
        }

        string _ContinuousReadInteval;
        /// <summary>
        /// The misspelled name matches the repository key "ContinuousReadInteval" used in both load
        /// and save, so renaming the key would orphan stored values.
        /// </summary>
        public string ContinuousReadInteval
        {
            get => _ContinuousReadInteval;
            set
            {
                if (_ContinuousReadInteval == value)
                    return;

                _ContinuousReadInteval = value;
                OnPropertyChanged(nameof(ContinuousReadInteval));
            }
        }

        string _Mask;
        /// <summary>
        /// Stored under the key "WeighingMask", not "Mask", and defaults to "Gross Wt * kg" when
        /// absent.
        /// </summary>
        public string Mask
        {
            get => _Mask;
            set
            {
                if (_Mask == value)
                    return;

                _Mask = value;
                OnPropertyChanged(nameof(Mask));
            }
        }

        bool _ShowRawData;
        public bool ShowRawData
        {
            get => _ShowRawData;
            set
            {
                if (_ShowRawData == value)
                    return;

                _ShowRawData = value;
                OnPropertyChanged(nameof(ShowRawData));
            }
        }




        string _Results;
        /// <summary>
        /// Accumulates one line per reading; because each reading is prefixed with a newline, the
        /// text starts with an empty line.
        /// </summary>
        public string Results
        {
            get => _Results;
            set
            {
                if (_Results == value)
                    return;

                _Results = value;
                OnPropertyChanged(nameof(Results));
            }
        }




        public WeighingScaleSettingsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        { }

        #region Loading Data

        public async Task LoadData()
        {
            await LoadAction(async () =>
            {
                // SingleOrDefault yields null when no record has the key, so each property falls
                // back to a default: empty for baud rate and mode, "200" for the interval.
                Setting st1 = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "BaudRate");
                BaudRate = st1 != null ? st1.Value : "";
                // The option lists are rebuilt on every load and are not read from storage.
                ListOfBaudRates = new List<string> { "100", "300",  "600",  "1200",  "2400",  "4800",  "9600",  "14400",  "19200",  "38400",  "57600",  "115200",  "230400",  "460800",  "921600" };

                Setting st2 = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ContinuousManual");
                ContinuousManual = st2 != null ? st2.Value : "";
                ListOfContinuousManuals = new List<string> { "Continuous", "Manual" };

                Setting st3 = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ContinuousReadInteval");
                ContinuousReadInteval = st3 != null ? st3.Value : "200";

                Setting st5 = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "WeighingMask");
                Mask = st5 != null ? st5.Value : "Gross Wt * kg";


            }, "Loading");
        }

        #endregion

        #region Commands

        public ICommand OnSaveCommand
        {
            get
            {
                // Each read of the property builds a new Command instance.
                return new Command(async () =>
                {
                    await OnContinue();
                });
            }
        }

        public ICommand OnClearCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Clears only the displayed text; no stored setting changes.
                    Results = "";
                });
            }
        }

        public ICommand OnCloseCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await PopAsync();
                });
            }
        }

        /// <summary>
        /// Writes each setting under the same key it is loaded from, creating the record when
        /// absent. The serial connection is restarted only after all four writes finish, so the
        /// restart happens after the new values are stored. If a write throws, the restart does not
        /// happen.
        /// </summary>
        private async Task OnContinue()
        {

            await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == "BaudRate", setting =>
            {
                setting.Key = "BaudRate";
                setting.Value = BaudRate;
            });

            await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == "ContinuousManual", setting =>
            {
                setting.Key = "ContinuousManual";
                setting.Value = ContinuousManual;
            });

            await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == "ContinuousReadInteval", setting =>
            {
                setting.Key = "ContinuousReadInteval";
                setting.Value = ContinuousReadInteval;
            });

            await LocalRepo.CreateUpdateRecord<Setting>(c => c.Key == "WeighingMask", setting =>
            {
                setting.Key = "WeighingMask";
                setting.Value = Mask;
            });

            // DependencyService resolves the platform-specific serial port manager at save time.
            var spm = DependencyService.Get<ISerialPortManager>();
            await spm.RefreshUSBSerialConnection();

        }

        public async Task HandleWeight(decimal Quantity)
        {
            try
            {
                // When ShowRawData is false, the decimal is converted to text and appended; for
                // example, an empty Results and a Quantity of 12.5 give a newline followed by
                // "12.5".
                if (!ShowRawData)
                {
                    Results += Environment.NewLine + Quantity;
                }
            }
            catch (Exception ex)
            {
                // Failures are reported through ErrorHandler instead of propagating to the caller
                // that delivered the reading.
                ErrorHandler.HandleError(ex);
            }
        }

        public async Task HandleWeightRawData(string data)
        {
            try
            {
                // Raw strings are appended only while ShowRawData is true, so toggling it switches
                // the display between raw and parsed readings without clearing earlier lines.
                if (ShowRawData)
                {
                    Results += Environment.NewLine + data;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        #endregion

        #region Factory
        /// <summary>
        /// A parameterless delegate that returns a WeighingScaleSettingsVM, letting callers request
        /// a new instance without passing the constructor's three services themselves.
        /// </summary>
        public delegate WeighingScaleSettingsVM Factory();
        #endregion
    }
}
