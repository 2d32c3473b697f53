/*
 * Turns a chosen set of sales orders into a new wave pick. The completion command sends the
 * document numbers of the ticked orders in SOPs to the data service, and the service returns the
 * created wave. The command then closes this page, opens the despatch page for that wave and
 * broadcasts a sales order list refresh. The SelectAll flag ticks or clears orders through the
 * view model's own PropertyChanged event, and loading hands back SOPs as they stand.
 */
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.SOP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.ViewModels.SOP
{
    public class WavePickCreationFromSOPsVM : WHListVM<SOPOrderReturn>
    {
        SOPOrderReturn _Wave;
        public SOPOrderReturn Wave
        {
            get { return _Wave; }
            set
            {
                if (object.Equals(_Wave, value)) return;
                _Wave = value;
                OnPropertyChanged();
            }
        }

        List<SOPOrderReturn> _SOPs = new List<SOPOrderReturn>();
        public List<SOPOrderReturn> SOPs
        {
            get { return _SOPs; }
            set
            {
                if (object.Equals(_SOPs, value)) return;
                _SOPs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true, but orders are ticked or cleared only when the value changes, because the
        /// handler below runs on change notifications and not on construction.
        /// </summary>
        bool _SelectAll = true;
        public bool SelectAll
        {
            get { return _SelectAll; }
            set
            {
                if (_SelectAll == value) return;
                _SelectAll = value;
                OnPropertyChanged();
            }
        }

        public WavePickCreationFromSOPsVM(IWABDataService ds, IAsyncLocalRepository repo, 
            IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            PropertyChanged += WavePickCreationFromSOPsVM_PropertyChanged;
        }

        private void WavePickCreationFromSOPsVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Copies the new SelectAll value onto every order in the current SOPs list; a list
            // assigned later keeps its own IsSelected values.
            if (e.PropertyName == "SelectAll")
            {
                foreach (var item in SOPs)
                    item.IsSelected = SelectAll;
            }
        }

        public override string LoadingMessage
        {
            get { return ""; }
        }

        public override ICommand ItemSelectedCommand
        {
            get { return null; }
        }

        public ICommand ActionCompleteWaveCreation
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Only ticked orders are sent; with none ticked, the service receives an
                        // empty list of document numbers.
                        Wave = await DataService.CreateObbezoWABWaveForOrders(SOPs.Where(w => w.IsSelected).Select(s => s.DocumentNo).ToList());

                        // Takes the courier service description from the first ticked order
                        // flagged as having one. For example, if the first ticked order lacks it
                        // and the second has it, the second's text is used; with no such order the
                        // wave gets an empty string.
                        Wave.ObbezoCourierDelServiceDesc = SOPs.Where(w => w.IsSelected && w.ObbezoCourierDelServiceDescExists).FirstOrDefault()?.ObbezoCourierDelServiceDesc ?? "";

                        await PopAsync();

                        await PushAsync(new DespatchSOP(Wave));

                        MessagingCenter.Send(new object(), "SalesOrdersListRefresh");
                    }
                    catch (Exception ex)
                    {
                        // A failure at any step stops the steps after it, and Wave may already
                        // hold the new wave when navigation fails.
                        ErrorHandler.HandleError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Returns the list without calling the data service, so a reload shows whatever SOPs
        /// already holds.
        /// </summary>
        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {
            return SOPs;
        }
    }
}
