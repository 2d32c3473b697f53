/*
 * View model for a screen that builds a wave pick by scanning sales order numbers. Each accepted
 * scan is sent to the data service, which adds the order to the current wave, or creates a wave
 * when none is held yet. The returned wave's orders are appended to the bound PDPicks list. PDPick
 * holds the wave across scans, so every later scan targets that same wave. After each addition, a
 * message asks the previous sales order list to refresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public class TiltedWavePickSOPSelectionVM : WHListVM<SOPOrderReturn>, IScanHandler
    {
        /// <summary>
        /// Backing field for PDPicks; it stays null until the first successful scan.
        /// </summary>
        private List<SOPOrderReturn> _pdPicks;

        /// <summary>
        /// The wave that later scans add to; set only once, from the first non-duplicate result.
        /// </summary>
        private SOPOrderReturn PDPick { get; set; }

        public List<SOPOrderReturn> PDPicks
        {
            get
            {
                return _pdPicks;
            }
            set
            {
                // A reference check, so only assigning a different list instance raises the change
                // notification.
                if (Equals(_pdPicks, value)) return;
                _pdPicks = value;
                OnPropertyChanged("PDPicks");
            }
        }

        public TiltedWavePickSOPSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        public async Task HandleScan(Models.Infrastructure.Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case Models.Infrastructure.BarcodeType.EAN8:
                    case Models.Infrastructure.BarcodeType.EAN13:
                    case Models.Infrastructure.BarcodeType.UPCA:
                    case Models.Infrastructure.BarcodeType.UPCE:
                    case Models.Infrastructure.BarcodeType.RSS14:
                    case Models.Infrastructure.BarcodeType.Unknown: // a sales order number on its own
                        // this is a "wave" type barcode, otherwise it will be ignored
                        await LoadAction(async () =>
                        {
                            // The first scan sends 0 because no wave is held yet; later scans send
                            // the held wave's SOPOrderReturnID.
                            var wp = await DataService.AddSalesOrderToPDPick(PDPick?.SOPOrderReturnID ?? 0,
                                barcode.Value);

                            if (wp.LastSOPAddedToWaveStatus == Models.SOP.WavePick.LastSOPAddedToWave.AlreadyExists)
                            {
                                // this wave already exists
                                RequestAlert("Wave Pick", $"Sales order already on Wave pick {wp.DocumentNo}", "OK",
                                    WMSoundPlayer.Sounds.Attention);
                            }
                            else
                            {
                                // The first accepted scan keeps the returned wave and shows only
                                // its orders.
                                if (PDPick == null)
                                {
                                    // the returned wave is now the standard set of picks and should display all picks
                                    PDPick = wp;
                                    // The setter raises its notification before AddRange fills the
                                    // list, so the notification at the end of this branch is what
                                    // reports the filled contents.
                                    PDPicks = new List<SOPOrderReturn>();
                                    PDPicks.AddRange(wp.SOPs);
                                    RequestAlert("Wave Pick", $"Wave pick {PDPick.DocumentNo} created", "OK", WMSoundPlayer.Sounds.Success);
                                }
                                else
                                {
                                    MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Added to {PDPick.DocumentNo}", 3));
                                    // Builds a fresh list from the previous entries plus the newly
                                    // returned orders, instead of appending to the existing
                                    // instance in place.
                                    var disp = PDPicks;
                                    PDPicks = new List<SOPOrderReturn>();
                                    PDPicks.AddRange(disp);
                                    PDPicks.AddRange(wp.SOPs);
                                    WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                                }
                                // Raised after the list is filled, because the setter's
                                // notification fired while the new list was still empty.
                                OnPropertyChanged("PDPicks");
                                // list on previous screen should refresh
                                MessagingCenter.Send<object>(new object(), "SalesOrdersListRefresh");
                            }
                        }, "Adding to wave pick");
                        // Barcode types not listed above fall through to the default case and do
                        // nothing.
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                // Errors from the scan handling and the service call are passed to the shared
                // error handler.
                ErrorHandler.HandleError(exc);
            }
        }

        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {
            // Returns the scanned orders as they are, which is null before the first scan.
            return PDPicks;
        }

        public override string LoadingMessage
        {
            // An empty string, so no loading text is shown for this list.
            get { return ""; }
        }

        public override System.Windows.Input.ICommand ItemSelectedCommand
        {
            get
            {
                return null;
            }
        }

    }
}
