/*
 * View model for the wave list, loading the pick documents for the current user's warehouse in
 * date and priority order. A scanned wave number selects the matching wave through the inherited
 * item-selected command. A separate command opens the screen that builds a new wave pick by
 * scanning sales orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Views.SOP;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public class TiltedWaveSelectionVM : SOPSelectionVM
    {

        public TiltedWaveSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {
        }

        /// <summary>
        /// Adds no filtering of its own and uses the base list filter unchanged.
        /// </summary>
        protected override void FilterList()
        {
            base.FilterList();
        }

        public override string LoadingMessage
        {
            get { return "Loading Waves"; }
        }

        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {
            // The warehouse comes from the logged-in user, so only that warehouse's waves are
            // requested.
            var usrData = await Models.Context.AppContext.Instance.GetCurrentUserLogin();
            var lst = await DataService.GetPDPicksAsync(usrData.WarehouseID);
            // we want to first sort by EarliestDate and the sort again by Priority
            return lst.OrderBy(c => c.EarliestDate).ThenBy(c => c.Priority == string.Empty).ThenBy(c => c.Priority);
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.EAN8:
                    // These types are rejected with an error alert, and every other type is
                    // treated as a wave document number.
                    case BarcodeType.UPCE: // these are only used on User & Wh barcodes (which should never happen to get here anyway but tagging them for clairity)
                        RequestAlert("Invalid Selection", "Please scan a Wave Number to select it.", "OK",
                                        WMSoundPlayer.Sounds.Error);
                        break;
                    default:
                        SelectSOPByDocNo(barcode.Value);
                        break;
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.HandleError(exc);
            }
        }

        private void SelectSOPByDocNo(string value)
        {
            // Needs an exact, case-sensitive match on DocumentNo, and the first match wins; an
            // unknown number does nothing.
            var sopret = ListItems.FirstOrDefault(c => c.DocumentNo == value);
            if (sopret != null)
            {
                ItemSelectedCommand.Execute(sopret);
            }
        }


        public ICommand AddWavePickCommand
        {
            get
            {
                // Each read of this property builds a new Command instance.
                return
                    new Command(async () =>
                    {
                        await AddWavePick();
                    });
            }
        }


        private async Task AddWavePick()
        {
            try
            {
                // Opens the wave-building screen, whose own view model handles the scans from
                // there.
                await PushAsync(new TiltedWavePickSOPSelection());
            }
            catch (Exception exc)
            {
                ErrorHandler.HandleError(exc);
            }
        }

    }
}
