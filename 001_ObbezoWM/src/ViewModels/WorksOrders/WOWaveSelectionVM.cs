/*
 * Lists the works-order waves still to pick, as returned by the data service, and opens the
 * wave-pick page for the wave the operator taps or scans. A scanned value is matched against each
 * wave's PickNumber, while stock-item and pallet scans are refused with an alert. The list reloads
 * whenever WOWavePickListRefresh is received, and WOWavePickedVM sends that message after
 * completing a wave.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.WorksOrders;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.WorksOrders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class WOWaveSelectionVM : WHListWithSearchVM<ObbezoWABWave>
    {
        public WOWaveSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                // The subscription is made once, when the view model is constructed. Each refresh
                // message reloads the list through LoadData.
                AddSubscription(MessageKeys.WOWavePickListRefresh, async (service) => await LoadData(true));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public override string LoadingMessage => "Loading Works Order Waves";

        protected override async Task<IEnumerable<ObbezoWABWave>> LoadDataInternal()
        {
            try
            {
                return await DataService.GetObbezoWABWOWavesToPick();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // On failure the base class gets null, not an empty sequence.
                return null;
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.Pallet:
                        {
                            RequestAlert("Invalid Selection", "Please scan a Wave Number to select it.", "OK", WMSoundPlayer.Sounds.Error);
                            return;
                        }
                    // Every other type, Unknown included, is treated as a possible pick number. A
                    // value that matches no wave does nothing and shows no alert.
                    default:
                        SelectByPickNumber(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private void SelectByPickNumber(string value)
        {
            // The match is an exact ordinal string comparison, and if two waves share a pick
            // number the first one in the list wins.
            var match = ListItems.FirstOrDefault(c => c.PickNumber == value);
            if (match != null)
            {
                ItemSelectedCommand.Execute(match);
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    // A new command is built on each read, and each execution pushes a fresh
                    // WOWavePick page for the chosen wave.
                    return new Command<ObbezoWABWave>(async (item) =>
                                                {
                                                    await PushAsync(new Views.WorksOrders.WOWavePick(item));
                                                });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }
    }
}
