/*
 * Collects pallet courier delivery choices from a modal form and hands them back through a string
 * dictionary. The bound properties hold three yes/no flags, five pallet-size counts, a lift count
 * and a weight, and each one raises a change notice only when its value actually changes. Saving
 * runs OnContinue inside LoadAction. OnContinue checks the values in a fixed order and stops with
 * a single alert at the first one that fails, then writes all ten values into RenlelinOptions. A
 * caller must subscribe to OnCompletion before saving and read the dictionary in its handler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    /// <summary>
    /// Modal view model for pallet courier delivery options. The answers go into RenlelinOptions
    /// as strings, and OnCompletion tells the caller they are ready before the modal closes.
    /// </summary>
    public class RenlelinCourierOptionsVM : WHNavigationViewModel
    {
        /// <summary>
        /// A public field that only OnContinue fills, using keys that match the property names.
        /// Values come from ToString, so booleans become "True" or "False" and decimals follow the
        /// current culture, which means 2.5 may read "2,5".
        /// </summary>
        public Dictionary<string, string> RenlelinOptions = new Dictionary<string, string>();

        public delegate RenlelinCourierOptionsVM Factory();

        #region Bindables
        private bool handball;
        public bool Handball
        {
            get => handball;
            set
            {
                // Returning early on an equal value means bindings get no change notice when
                // nothing changed. Every setter below uses the same guard.
                if (handball == value) return;

                handball = value;
                OnPropertyChanged();
            }
        }

        private bool tailLift;
        public bool TailLift
        {
            get => tailLift;
            set
            {
                if (tailLift == value) return;

                tailLift = value;
                OnPropertyChanged();
            }
        }

        private bool bookIn;
        public bool BookIn
        {
            get => bookIn;
            set
            {
                if (bookIn == value) return;

                bookIn = value;
                OnPropertyChanged();
            }
        }

        private decimal fullPalletQuantity;
        public decimal FullPalletQuantity
        {
            get => fullPalletQuantity;
            set
            {
                if (fullPalletQuantity == value) return;

                fullPalletQuantity = value;
                OnPropertyChanged();
            }
        }

        private decimal lightPalletQuantity;
        public decimal LightPalletQuantity
        {
            get => lightPalletQuantity;
            set
            {
                if (lightPalletQuantity == value) return;

                lightPalletQuantity = value;
                OnPropertyChanged();
            }
        }

        private decimal halfPalletQuantity;
        public decimal HalfPalletQuantity
        {
            get => halfPalletQuantity;
            set
            {
                if (halfPalletQuantity == value) return;

                halfPalletQuantity = value;
                OnPropertyChanged();
            }
        }

        private decimal quarterPalletQuantity;
        public decimal QuarterPalletQuantity
        {
            get => quarterPalletQuantity;
            set
            {
                if (quarterPalletQuantity == value) return;

                quarterPalletQuantity = value;
                OnPropertyChanged();
            }
        }

        private decimal miniQuarterPalletQuantity;
        public decimal MiniQuarterPalletQuantity
        {
            get => miniQuarterPalletQuantity;
            set
            {
                if (miniQuarterPalletQuantity == value) return;

                miniQuarterPalletQuantity = value;
                OnPropertyChanged();
            }
        }

        private decimal lifts;
        public decimal Lifts
        {
            get => lifts;
            set
            {
                if (lifts == value) return;

                lifts = value;
                OnPropertyChanged();
            }
        }

        private decimal weight;
        public decimal Weight
        {
            get => weight;
            set
            {
                if (weight == value) return;

                weight = value;
                OnPropertyChanged();
            }
        }

        public RenlelinCourierOptionsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
       : base(ds, repo, errorHandler)
        {
        }
        #endregion

        /// <summary>
        /// Raised only after a save passes every check. It carries plain EventArgs, so handlers
        /// must read the results from RenlelinOptions on the sender.
        /// </summary>
        public event EventHandler OnCompletion;

        /// <summary>
        /// The body is empty, so any effect of this call comes from what LoadAction does around it
        /// with the "Loading options" text.
        /// </summary>
        public async Task LoadData()
        {
            await LoadAction(async () =>
            {
            }, "Loading options");
        }

        /// <summary>
        /// Expression-bodied, so each read of this property builds a new Command that runs
        /// OnContinue.
        /// </summary>
        public ICommand OnSaveCommand => new Command(async () =>
        {
            await OnContinue();
        });

        /// <summary>
        /// Cancelling closes the modal without filling RenlelinOptions or raising OnCompletion, so
        /// the caller's dictionary stays empty.
        /// </summary>
        public ICommand OnCancelCommand => new Command(async () =>
        {
            await PopModalAsync();
        });

        private async Task OnContinue()
        {
            await LoadAction(async () =>
            {
                // Only zero counts as missing here. A single nonzero size, such as
                // HalfPalletQuantity 1, is enough to pass.
                if (FullPalletQuantity == 0 && LightPalletQuantity == 0 && HalfPalletQuantity == 0 && QuarterPalletQuantity == 0 && MiniQuarterPalletQuantity == 0)
                {
                    RequestAlert("Pallet Quantity", "Please enter a pallet quantity", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }
                if (Lifts == 0)
                {
                    RequestAlert("Lifts", "Please enter a lift quantity", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }
                // Lifts may not exceed the sum of all five sizes. For example, Full 2 plus Half 1
                // gives 3, so Lifts 3 passes and Lifts 4 is rejected.
                if (Lifts > FullPalletQuantity + LightPalletQuantity + HalfPalletQuantity + QuarterPalletQuantity + MiniQuarterPalletQuantity)
                {
                    RequestAlert("Lifts", "Lifts cannot be more than the total number of pallets", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }
                // Weight is checked last, so its alert appears only once the pallet and lift
                // values are already valid.
                if (Weight == 0)
                {
                    RequestAlert("Weight", "Please enter a weight", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }

                try
                {
                    // Dictionary.Add throws ArgumentException when a key is already present. A
                    // second save that passes validation on the same instance therefore lands in
                    // the catch below instead of overwriting the values.
                    RenlelinOptions.Add("Handball", Handball.ToString());
                    RenlelinOptions.Add("TailLift", TailLift.ToString());
                    RenlelinOptions.Add("BookIn", BookIn.ToString());
                    RenlelinOptions.Add("FullPalletQuantity", FullPalletQuantity.ToString());
                    RenlelinOptions.Add("LightPalletQuantity", LightPalletQuantity.ToString());
                    RenlelinOptions.Add("HalfPalletQuantity", HalfPalletQuantity.ToString());
                    RenlelinOptions.Add("QuarterPalletQuantity", QuarterPalletQuantity.ToString());
                    RenlelinOptions.Add("MiniQuarterPalletQuantity", MiniQuarterPalletQuantity.ToString());
                    RenlelinOptions.Add("Lifts", Lifts.ToString());
                    RenlelinOptions.Add("Weight", Weight.ToString());

                    // The event and the modal pop are posted to the UI thread. Handlers therefore
                    // run, and can read RenlelinOptions, before the page is removed, and after
                    // LoadAction's body has returned.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        OnCompletion?.Invoke(this, new EventArgs());

                        await PopModalAsync();
                    });
                }
                catch (Exception ex)
                {
                    // When an add throws, the main-thread call above is never queued. OnCompletion
                    // is not raised and the modal stays open, and the error goes to ErrorHandler
                    // with an empty message and false.
                    ErrorHandler.HandleError(ex, "", false);
                }
            }, "Applying options");
        }
    }
}
