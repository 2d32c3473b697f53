/*
 * Builds a Xamarin.Forms page where the user picks a phase, stage and activity for a job, with the
 * work delegated to a view model resolved from the Autofac container. The constructor passes the
 * job to the view model factory and starts loading. Once loading finishes, the view model becomes
 * the binding context. If each level offers exactly one choice, the page selects them itself and
 * continues. Barcode scans are forwarded to the view model, and exceptions are passed to the
 * shared error handler.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.ViewModels.JobCosting;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.JobCosting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPhaseStageActivity : ContentPage, IScanHandler
    {
        #region Constructor and variables -------------------------------------------------------------

        private SelectPhaseStageActivityVM ViewModel;

        public int ScanIndex = 0;

        public SelectPhaseStageActivity(SiJcJob oSiJcJob)
        {
            try
            {
                InitializeComponent();
                // The resolved factory delegate is invoked with the job, so each page gets its own
                // view model bound to that job.
                ViewModel = AppContainer.Container.Resolve<SelectPhaseStageActivityVM.Factory>()(oSiJcJob);
                // LoadData is async void and not awaited, so the constructor returns before
                // loading ends; its errors are caught inside LoadData.
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        #endregion

        #region Methods -------------------------------------------------------------------------------
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData();
                // The binding context is set only after loading, so bindings first see filled
                // lists.
                this.BindingContext = ViewModel;

                // Selections cascade: for example, one phase whose stage filter gives one stage,
                // whose activity filter gives one activity, leads to continuing without user
                // input; any other count stops the chain at that level.
                if (ViewModel.ListOfPhases.Count() == 1)
                {
                    ViewModel.SiJobPhase = ViewModel.ListOfPhases.First();
                    if (ViewModel.ListOfStages.Where(a => a.SiJobPhaseID == ViewModel.SiJobPhase.SiJobPhaseID).Count() == 1)
                    {
                        ViewModel.SiJobStage = ViewModel.ListOfStages.Where(a => a.SiJobPhaseID == ViewModel.SiJobPhase.SiJobPhaseID).FirstOrDefault();
                        if (ViewModel.ListOfActivities.Where(a => a.SiJobStageID == ViewModel.SiJobStage.SiJobStageID).Count() == 1)
                        {
                            ViewModel.SiJobActivity = ViewModel.ListOfActivities.Where(a => a.SiJobStageID == ViewModel.SiJobStage.SiJobStageID).FirstOrDefault();
                            ViewModel.OnContinueInternal();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Errors raised while the scan is handled go to the error handler and are not
                // rethrown to the scanner caller.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
        #endregion
    }
}
