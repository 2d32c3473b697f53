/*
 * Lists jobs, shown as projects, from the data service and lets the user pick one by tapping or
 * scanning. A tap runs ItemSelectedCommand, which reads three local settings to choose the next
 * page. A scan that isn't an employee or location barcode is matched by job number against the
 * loaded list and sent through the same command. Failures in loading, selecting and scanning are
 * passed to the container's error handler.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.IssueReturn;
using Obbezo.WM.Views.JobCosting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.JobCosting
{
    public class SelectJobVM : WHListWithSearchVM<SiJcJob>, IScanHandler
    {
        public override string LoadingMessage
        {
            get
            {
                return $"Loading Projects";
            }
        }

        public SelectJobVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {

        }

        protected override async Task<IEnumerable<SiJcJob>> LoadDataInternal()
        {
            try
            {
                return await DataService.GetJobsAsync();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // The error is reported and null is returned, so a failed load doesn't throw to
                // the caller.
                return null;
            }
        }

        public override ICommand ItemSelectedCommand { get => new Command<SiJcJob>(async (item) => {
            try
            {
                // Each flag is true only when its setting exists and its value parses as a
                // boolean, so a missing or unparsable setting counts as off. The .Result call
                // blocks until the repository lookup finishes.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsPhaseEnabled", false).Result?.Value, out bool pe);
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsStageEnabled", false).Result?.Value, out bool se);
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsActivityEnabled", false).Result?.Value, out bool ae);

                // If any of the three flags is on, the user picks a phase, stage or activity
                // first; otherwise the issue page opens directly.
                if (pe || se || ae)
                    await PushAsync(new SelectPhaseStageActivity(item));
                else
                    await PushAsync(new BeginInternalIssue(item));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }); }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    // Employee and location barcodes are rejected with an error sound, and every
                    // other type is treated as a job number.
                    case BarcodeType.Employee:
                    case BarcodeType.Location:
                        RequestAlert("Invalid Selection", "Please scan a Project Number to select it.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                    default:
                        SelectJobByNo(barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private void SelectJobByNo(string value)
        {
            try
            {
                // Only items already loaded are searched, using an exact string match, so an
                // unmatched scan does nothing and shows no alert.
                var job = this.ListItems.FirstOrDefault(c => c.JobNumber == value);

                if (job != null)
                    this.ItemSelectedCommand.Execute(job);
            }
            catch
            {
                // Rethrows so that HandleScan's handler reports the error.
                throw;
            }
        }
    }
}
