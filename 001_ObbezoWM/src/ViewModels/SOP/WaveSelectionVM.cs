/*
 * Lists waves ready for despatch by reusing the sales order selection view model with
 * IsWaveSelectionMode set. Loading reads the logged-in user's warehouse. When zone picking
 * restriction is on, it also looks up the user's zone assignments and sets a banner text
 * describing them. A user with no assignments sees all of the warehouse's waves, while a user with
 * some sees the by-zone result. A scan of anything other than an order or despatch number selects
 * the wave with that document number. A command opens the page for creating a new wave, and a
 * SalesOrderRefresh message reloads the list.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Views.SOP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.ViewModels.SOP
{
    public class WaveSelectionVM : SOPSelectionVM
    {

        /// <summary>
        /// Set only when zone restriction is on; otherwise it keeps its earlier value, which starts
        /// as null.
        /// </summary>
        string _WaveOrderZoneFilterText;
        public string WaveOrderZoneFilterText
        {
            get { return _WaveOrderZoneFilterText; }
            private set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a new value
                // and raises a notification.
                if (string.Equals(_WaveOrderZoneFilterText, value, StringComparison.Ordinal)) return;
                _WaveOrderZoneFilterText = value;
                OnPropertyChanged();
            }
        }
        public override string LoadingMessage
        {
            get { return "Loading Waves"; }
        }

        public WaveSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, 
            IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                IsWaveSelectionMode = true;
                // Each SalesOrderRefresh message triggers LoadData with true.
                AddSubscription("SalesOrderRefresh", async (service) => { await LoadData(true); });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override void FilterList()
        {
            try
            {
                base.FilterList();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }


        /// <summary>
        /// Returns a List&lt;WavePick&gt; as IEnumerable&lt;SOPOrderReturn&gt;, which compiles
        /// because IEnumerable is covariant and WavePick is a SOPOrderReturn type. On any failure
        /// the error is reported and null is returned instead of a list.
        /// </summary>
        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {
            try
            {
                List<WavePick> result = null;

                var login = await AppContext.Instance.GetCurrentUserLogin();
                var warehouseID = login.WarehouseID;

                if (IsEnableSOPZonePickingRestriction)
                {
                    // Keeps the zone rows whose user name matches the current login, ignoring case
                    // by lowering both sides.
                    var wabZoneUser = (await DataService.GetObbezoWABZoneUsers()).ToList().Where(x => x.CurrentLoggedInUserName.ToLower() == AppContext.Instance.CurrentUserLogin.Username.ToLower()).ToList();

                    WaveOrderZoneFilterText = VanUserCheckVM.BuildZoneBannerText(wabZoneUser, "waves", DataService);


                    // No zone rows for this user means no restriction applies, so the full
                    // warehouse list is loaded as if the setting were off.
                    if (wabZoneUser.Count == 0)
                    {
                        result = await DataService.GetObbezoWABWavesToDespatch(warehouseID, IsWavePack);
                    }
                    else
                    {
                        var settingWavesByZone = await DataService.GetWavesByZones(warehouseID, IsWavePack);

                        // A null or empty by-zone result gives an empty list, not the unrestricted
                        // one.
                        if (settingWavesByZone != null && settingWavesByZone.Count > 0)
                        {                            

                            // Drops entries that have neither orders nor a document number.
                            // Looping over a ToList copy lets items be removed from the original
                            // list without breaking the enumeration.
                            foreach (var item in settingWavesByZone.Where(x => x.SOPs == null && x.DocumentNo == null).ToList())
                            {
                                settingWavesByZone.Remove(item);
                            }

                            result = settingWavesByZone;
                        }
                        else
                        {
                            result = new List<WavePick>();
                        }
                    }
                }
                else
                {
                    result = await DataService.GetObbezoWABWavesToDespatch(warehouseID, IsWavePack);
                }

                return result;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);

                return null;
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Plain order and despatch numbers are rejected here with an error alert.
                switch (barcode.Type)
                {
                    case BarcodeType.SOPNo:
                    case BarcodeType.SOPDespatchNo:
                        RequestAlert("Invalid Selection", "Please scan a Wave Number to select it.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                    // Every other type, Unknown included, is treated as a wave number.
                    default:
                        SelectSOPByDocNo(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }

        }


        /// <summary>
        /// Each read of this property builds a new Command, and a failure while opening the new
        /// wave page goes to the error handler.
        /// </summary>
        public ICommand AddWavePickCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await AddWavePick();
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }

        private async Task AddWavePick()
        {
            try
            {
                await PushAsync(new CreateNewWave());
            }
            catch
            {
                throw;
            }

        }

        private void SelectSOPByDocNo(string value)
        {
            try
            {
                // Looks for an exact, case-sensitive DocumentNo match among the loaded items; with
                // no match nothing is selected and no alert is shown.
                var foundSOP = ListItems.FirstOrDefault(c => c.DocumentNo == value);
                if (foundSOP != null)
                {
                    // Selection goes through the inherited ItemSelectedCommand, so a scanned wave
                    // is handled the same way as one tapped in the list.
                    ItemSelectedCommand.Execute(foundSOP);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
