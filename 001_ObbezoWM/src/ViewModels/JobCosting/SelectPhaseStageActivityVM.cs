/*
 * Lets the user pick a phase, stage and activity for one job, by list selection or by scanning,
 * and then opens the internal issue page with those choices. LoadData first reads three on/off
 * settings from the local repository, which decide which of the three choices OnContinue requires.
 * It then fetches the job's phases, stages and activities into PhasesStagesActivities and fills
 * the three lists. The three selection setters keep each other consistent: picking a phase narrows
 * stages and activities, and picking a stage or activity fills in its parents.
 * _IsSettingPhaseStageActivity stops the setters from re-running this filtering on each other.
 * LoadData must run before any selection or scan, because the setters and HandleScan read
 * PhasesStagesActivities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Newtonsoft.Json;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.IssueReturn;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.JobCosting
{
    public class SelectPhaseStageActivityVM : WHNavigationViewModel, IScanHandler
    {
        /// <summary>
        /// Set only in LoadData from local settings; each one drives the matching visibility
        /// property and decides whether OnContinue requires that selection.
        /// </summary>
        private bool _IsPhaseEnabled;
        private bool _IsStageEnabled;
        private bool _IsActivityEnabled;

        /// <summary>
        /// Holds everything fetched for the job, and the selection setters and HandleScan filter
        /// and search it, so it stays null until LoadData has finished.
        /// </summary>
        private PhasesStagesActivities PhasesStagesActivities
        {
            get { return _PhasesStagesActivities; }
            set
            {
                if (Equals(_PhasesStagesActivities, value))
                    return;
                _PhasesStagesActivities = value;
                OnPropertyChanged(nameof(PhasesStagesActivities));
            }
        }

        private PhasesStagesActivities _PhasesStagesActivities;

        public List<SiJobPhase> ListOfPhases
        {
            get { return _ListOfPhases; }
            set
            {
                if (Equals(_ListOfPhases, value))
                    return;

                _ListOfPhases = value;
                OnPropertyChanged(nameof(ListOfPhases));
            }
        }
        private List<SiJobPhase> _ListOfPhases;

        /// <summary>
        /// Starts as all stages of the job and is narrowed to one phase's stages only when a phase
        /// is picked directly.
        /// </summary>
        public List<SiJobStage> ListOfStages
        {
            get { return _ListOfStages; }
            set
            {
                if (Equals(_ListOfStages, value))
                    return;

                _ListOfStages = value;
                OnPropertyChanged(nameof(ListOfStages));
            }
        }
        private List<SiJobStage> _ListOfStages;

        /// <summary>
        /// Starts as all activities; it is narrowed to a phase's activities when a phase is picked
        /// directly, or to a stage's activities when a stage is picked directly.
        /// </summary>
        public List<SiJobActivity> ListOfActivities
        {
            get { return _ListOfActivities; }
            set
            {
                if (Equals(_ListOfActivities, value))
                    return;

                _ListOfActivities = value;
                OnPropertyChanged(nameof(ListOfActivities));
            }
        }
        private List<SiJobActivity> _ListOfActivities;

        private SiJcJob _SiJcJob;

        /// <summary>
        /// Returns the field set in LoadData, so it reads false until then, and also whenever the
        /// IsPhaseEnabled setting is missing or not a valid bool.
        /// </summary>
        public bool IsPhaseVisible
        {
            get
            {
                return _IsPhaseEnabled;
            }
        }

        public bool IsStageVisible
        {
            get
            {
                return _IsStageEnabled;
            }
        }

        public bool IsActivityVisible
        {
            get
            {
                return _IsActivityEnabled;
            }
        }

        public SiJobPhase SiJobPhase
        {
            get { return _SiJobPhase; }
            set
            {
                if (Equals(_SiJobPhase, value))
                    return;

                // A null value is ignored, so the selection cannot be cleared through this setter.
                if (value != null)
                {
                    // When the flag is already set, this call comes from the stage or activity
                    // setter, which handles the lists itself, so only the value is stored.
                    if (!_IsSettingPhaseStageActivity)
                    {
                        _IsSettingPhaseStageActivity = true;
                        // Example: picking phase 5 leaves in ListOfStages and ListOfActivities
                        // only the entries whose SiJobPhaseID is 5.
                        ListOfStages = PhasesStagesActivities.SiJobStages.Where(w => w.SiJobPhaseID == value.SiJobPhaseID).ToList();
                        ListOfActivities = PhasesStagesActivities.SiJobActivities.Where(w => w.SiJobPhaseID == value.SiJobPhaseID).ToList();
                        // A stage or activity from another phase would contradict the new phase,
                        // so the backing field is cleared directly (the public setters ignore
                        // null) and the change is raised by hand.
                        if (_SiJobStage != null && _SiJobStage.SiJobPhaseID != value.SiJobPhaseID) { _SiJobStage = null; OnPropertyChanged(nameof(SiJobStage)); }
                        if (_SiJobActivity != null && _SiJobActivity.SiJobPhaseID != value.SiJobPhaseID) { _SiJobActivity = null; OnPropertyChanged(nameof(SiJobActivity)); }
                        _IsSettingPhaseStageActivity = false;
                    }

                    _SiJobPhase = value;
                    OnPropertyChanged(nameof(SiJobPhase));

                }


            }
        }
        private SiJobPhase _SiJobPhase;
        private SiJobStage _SiJobStage;
        public SiJobStage SiJobStage
        {
            get { return _SiJobStage; }
            set
            {
                if (Equals(_SiJobStage, value))
                    return;

                if (value != null)
                {

                    if (!_IsSettingPhaseStageActivity)
                    {
                        _IsSettingPhaseStageActivity = true;
                        // The phase setter sees the flag set, so it only stores the parent phase
                        // and does not re-narrow the lists; if no phase matches, FirstOrDefault
                        // gives null and the old phase stays.
                        SiJobPhase = PhasesStagesActivities.SiJobPhases.Where(w => w.SiJobPhaseID == value.SiJobPhaseID).FirstOrDefault();
                        // Activities are narrowed by stage, which is finer than the phase filter;
                        // ListOfStages is left as it was.
                        ListOfActivities = PhasesStagesActivities.SiJobActivities.Where(w => w.SiJobStageID == value.SiJobStageID).ToList();
                        _IsSettingPhaseStageActivity = false;
                    }
                    _SiJobStage = value;
                    OnPropertyChanged(nameof(SiJobStage));
                }


            }
        }

        private SiJobActivity _SiJobActivity;
        public SiJobActivity SiJobActivity
        {
            get { return _SiJobActivity; }
            set
            {
                if (Equals(_SiJobActivity, value))
                    return;

                if (value != null)
                {
                    if (!_IsSettingPhaseStageActivity)
                    {
                        _IsSettingPhaseStageActivity = true;
                        // With the flag set, both parent setters only store their values, so
                        // ListOfStages and ListOfActivities stay unchanged when an activity is
                        // picked directly.
                        SiJobPhase = PhasesStagesActivities.SiJobPhases.Where(w => w.SiJobPhaseID == value.SiJobPhaseID).FirstOrDefault();
                        SiJobStage = PhasesStagesActivities.SiJobStages.Where(w => w.SiJobStageID == value.SiJobStageID).FirstOrDefault();
                        _IsSettingPhaseStageActivity = false;
                    }
                    _SiJobActivity = value;
                    OnPropertyChanged(nameof(SiJobActivity));
                }


            }
        }

        /// <summary>
        /// Guards re-entry between the three selection setters; it is true only while one of them
        /// is filling in related selections.
        /// </summary>
        private bool _IsSettingPhaseStageActivity;

        public SelectPhaseStageActivityVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {

        }


        /// <summary>
        /// LoadData reads the job's SIJCJOBID from _SiJcJob, so this constructor has to be the one
        /// used when LoadData is called.
        /// </summary>
        public SelectPhaseStageActivityVM(SiJcJob oSiJcJob, IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
       : base(ds, repo, errorHandler)
        {
            try
            {
                _SiJcJob = oSiJcJob;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }





        public async Task LoadData()
        {
            try
            {
                // Each setting is read synchronously through Result; a missing row gives a null
                // value, which TryParse turns into false, as it does any text that is not a valid
                // bool.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsPhaseEnabled", false).Result?.Value, out bool phaseEnabled);
                _IsPhaseEnabled = phaseEnabled;

                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsStageEnabled", false).Result?.Value, out bool stageEnabled);
                _IsStageEnabled = stageEnabled;

                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsActivityEnabled", false).Result?.Value, out bool activityEnabled);
                _IsActivityEnabled = activityEnabled;

                // The fetch runs inside LoadAction with a loading message, and all three lists
                // start unfiltered because nothing has been selected yet.
                await LoadAction(async () =>
                {
                    PhasesStagesActivities = await DataService.GetPhasesStagesActivities(_SiJcJob.SIJCJOBID);
                    ListOfPhases = PhasesStagesActivities.SiJobPhases;
                    ListOfStages = PhasesStagesActivities.SiJobStages;
                    ListOfActivities = PhasesStagesActivities.SiJobActivities;
                }, "Loading Details");
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        public ICommand OnContinueCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await OnContinue();
                });
            }
        }

        private async Task OnContinue()
        {
            try
            {
                // Checks run phase, stage, activity in that order and only the first missing
                // required choice is reported; a choice whose setting is off may still be null
                // when passed on.
                if (_IsPhaseEnabled && SiJobPhase == null)
                {
                    RequestAlert("Validation Failed", "A phase must be selected.", "Ok", WMSoundPlayer.Sounds.Error);
                }
                else if (_IsStageEnabled && SiJobStage == null)
                {
                    RequestAlert("Validation Failed", "A stage must be selected.", "Ok", WMSoundPlayer.Sounds.Error);
                }
                else if (_IsActivityEnabled && SiJobActivity == null)
                {
                    RequestAlert("Validation Failed", "An activity must be selected.", "Ok", WMSoundPlayer.Sounds.Error);

                }
                else
                {
                    OnContinueInternal();
                }

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }

        }

        /// <summary>
        /// Pushes the next page with the job and the current selections, any of which may be null
        /// if its setting is off.
        /// </summary>
        public async void OnContinueInternal()
        {
            try
            {
                await PushAsync(new BeginInternalIssue(_SiJcJob, SiJobPhase, SiJobStage, SiJobActivity));

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }

        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {

                // The scanned value is compared with descriptions: activities first, then stages,
                // then phases, so a value naming both an activity and a stage selects the
                // activity. Setting an activity or stage also fills in its parents, and an
                // unmatched value changes nothing.
                if (PhasesStagesActivities.SiJobActivities.Any(a=>a.ActivityDescription == barcode.Value))
                {
                    SiJobActivity = PhasesStagesActivities.SiJobActivities.Where(a=>a.ActivityDescription == barcode.Value).FirstOrDefault();
                }
                else if (PhasesStagesActivities.SiJobStages.Any(a => a.StageDescription == barcode.Value))
                {
                    SiJobStage = PhasesStagesActivities.SiJobStages.Where(a => a.StageDescription == barcode.Value).FirstOrDefault();

                }
                else if (PhasesStagesActivities.SiJobPhases.Any(a => a.PhaseDescription == barcode.Value))
                {
                    SiJobPhase = PhasesStagesActivities.SiJobPhases.Where(a => a.PhaseDescription == barcode.Value).FirstOrDefault();

                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Autofac delegate factory: callers pass only the job, and the container supplies the
        /// remaining constructor arguments, using the constructor that takes a SiJcJob.
        /// </summary>
        public delegate SelectPhaseStageActivityVM Factory(SiJcJob oSiJcJob);
    }


}
