/*
 * Builds a wave pick one sales order at a time from scans. The first accepted scan asks the data
 * service to add the order with wave ID 0, and the returned record becomes Wave with its orders as
 * SOPs. Later scans pass that wave's ID and append the returned orders to SOPs. Each scan that
 * adds an order also sends a sales order list refresh message. The completion command leaves this
 * page for the despatch page of the current Wave.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.SOP;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.ViewModels.SOP
{
    public class WavePickSOPSelectionVM : WHListVM<SOPOrderReturn>, IScanHandler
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

        public WavePickSOPSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, 
            IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        public override string LoadingMessage
        {
            get { return ""; }
        }

        public override ICommand ItemSelectedCommand
        {
            get { return null; }
        }

        /// <summary>
        /// Does not call the data service; it opens despatch for whatever Wave the scans have built
        /// so far.
        /// </summary>
        public ICommand ActionCompleteWaveCreation
        {
            get
            {
                return new Command(async () =>
                {
                    await PopAsync();

                    await PushAsync(new DespatchSOP(Wave));
                });
            }
        }

        /// <summary>
        /// Only order, despatch, ASN and unknown barcode types are acted on; any other type falls
        /// through the switch with no effect. Exceptions that reach this method go to the error
        /// handler.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.SOPNo:
                    case BarcodeType.SOPNoPrefix:
                    case BarcodeType.SOPDespatchNo:
                    case BarcodeType.SOPDespatchNoPrefix:
                    case BarcodeType.Unknown: // a sales order number on its own
                    case BarcodeType.SOPASN:
                        {
                            await LoadAction(async () =>
                            {
                                // Sends 0 as the wave ID while Wave is null, which is how the
                                // first scan asks for a wave; after that the current wave's ID is
                                // sent with the raw scanned value.
                                var result = await DataService.AddSalesOrderToObbezoWABWave(Wave?.SOPOrderReturnID ?? 0, barcode.Value);

                                // When the order was already on a wave, the alert names
                                // result.DocumentNo as that wave, and neither Wave nor SOPs
                                // change.
                                if (result.LastSOPAddedToWaveStatus == WavePick.
                                LastSOPAddedToWave.AlreadyExisted)
                                {
                                    RequestAlert("Wave Pick", $"Sales order already on Wave pick {result.DocumentNo}", "OK", WMSoundPlayer.Sounds.Attention);
                                }
                                else
                                {
                                    if (Wave == null)
                                    {
                                        // The first successful scan adopts the returned record as
                                        // the wave and replaces SOPs with its orders.
                                        Wave = result;

                                        SOPs = new List<SOPOrderReturn>();
                                        SOPs.AddRange(result.SOPs);

                                        RequestAlert("Wave Pick", $"Wave pick {Wave.DocumentNo} created", "OK", WMSoundPlayer.Sounds.Success);
                                    }
                                    else
                                    {
            
                                        FormsToolkit.MessagingService.Current.SendMessage("DisplayToast",
                                            new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Added to {Wave.DocumentNo}", 3));



                                        // Builds a new list of the old orders followed by the
                                        // returned ones; for example, two orders on screen plus
                                        // one returned gives three. A new instance is needed
                                        // because the SOPs setter compares with object.Equals,
                                        // which for List means by reference.
                                        var prevSOPs = new List<SOPOrderReturn>();

                                        prevSOPs = SOPs;

                                        SOPs = new List<SOPOrderReturn>();

                                        SOPs.AddRange(prevSOPs);

                                        SOPs.AddRange(result.SOPs);

                                        WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                                    }

                                    // The setter raised its notification while the new list was
                                    // still empty, so this repeat lets bindings see the filled
                                    // list.
                                    OnPropertyChanged("SOPs");

                                    // Asks other sales order lists to reload now that an order has
                                    // joined a wave.
                                    MessagingCenter.Send(new object(), "SalesOrdersListRefresh");
                                }
                            }, "Adding to wave pick");
                        }
                        break;


                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Returns the scanned orders without calling the data service, so a reload keeps the list
        /// built by HandleScan.
        /// </summary>
        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {


            return SOPs;
        }
    }
}
