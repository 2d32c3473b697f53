/*
 * Holds the header of an issue as a bindable model: the action, two references, job costing links
 * (job, SiJcChd record, phase, stage, activity), an internal area and an issue date. Each setter
 * stores a new value and raises PropertyChanged. It returns early when the value is unchanged, so
 * repeated assignments raise nothing. Reference and CanEditReference are computed from SiJcJob,
 * and ProjectHeaderDescription from SiJcChd. Those two setters therefore also raise events for the
 * derived names, which keeps bindings current without callers raising them.
 */
using System;
using SQLite;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.Models.Objects.Issue.Requests;
using Obbezo.WM.Models.Stock;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.Models.Objects.Issue
{
    public class InternalIssueHeader : INotifyPropertyChanged
    {
        /// <summary>
        /// Each backing field is written only by its own property setter, so within this class no
        /// change can skip notification.
        /// </summary>
        private IssueAction action;
        private string _reference;
        private string _secondReference;
        private SiJcJob siJcJob;
        private SiJcChd siJcChd;
        private SiJobPhase siJobPhase;
        private SiJobStage siJobStage;
        private SiJobActivity siJobActivity;
        private InternalArea internalArea;
        private DateTime issueDate;

        /// <summary>
        /// Applies NonSerialized to the event's backing delegate field, so runtime serialization of
        /// the header does not pull in event subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public IssueAction Action 
        { 
            get => action;
            set
            {
                if (action == value)
                    return;

                action = value;
                RaisePropertyChanged();
            }
        }        
        
        public SiJcJob SiJcJob 
        { 
            get => siJcJob;
            set 
            {
                // Object.Equals treats two nulls as equal and otherwise uses the type's Equals, so
                // reassigning an equal job raises nothing.
                if (Object.Equals(siJcJob, value))
                    return;

                siJcJob = value;
                // CanEditReference and Reference are read from SiJcJob, so their bindings are told
                // as well; without these calls a view would keep the old reference and edit state.
                RaisePropertyChanged(nameof(CanEditReference));
                RaisePropertyChanged(nameof(Reference));
                RaisePropertyChanged();
            }
        }
        
        public SiJcChd SiJcChd 
        { 
            get => siJcChd;
            set 
            { 
                if (Object.Equals(siJcChd, value))
                    return;

                siJcChd = value;
                // ProjectHeaderDescription reads SiJcChd, so it is refreshed together with it.
                RaisePropertyChanged(nameof(ProjectHeaderDescription));
                RaisePropertyChanged();
            }
        }
        
        public SiJobPhase SiJobPhase 
        { 
            get => siJobPhase;
            set 
            { 
                if (Object.Equals(siJobPhase, value))
                    return;

                siJobPhase = value;
                RaisePropertyChanged();           
            }
        }
        
        public SiJobStage SiJobStage 
        { 
            get => siJobStage;
            set
            {
                if (Object.Equals(siJobStage, value))
                    return;

                siJobStage = value;
                RaisePropertyChanged();
            }
        }
        
        public SiJobActivity SiJobActivity 
        { 
            get => siJobActivity;
            set
            {
                if (Object.Equals(siJobActivity, value))
                    return;

                siJobActivity = value;
                RaisePropertyChanged();
            }
        }

        public InternalArea InternalArea
        {
            get => internalArea;
            set
            {
                if (Object.Equals(internalArea, value))
                    return;

                internalArea = value;
                RaisePropertyChanged();
            }

        }
        public DateTime IssueDate
        {
            get => issueDate;
            set
            {
                // DateTime.Equals compares ticks only, so an assignment that differs only in Kind
                // is treated as unchanged.
                if (DateTime.Equals(issueDate, value))
                    return;

                issueDate = value;
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// The reference can be edited only while no job is linked; once a job is set, its job
        /// number is shown instead.
        /// </summary>
        public bool CanEditReference => this.SiJcJob == null;

        public string Reference
        {
            get
            {
                // A linked job's JobNumber overrides the typed reference, but _reference is kept
                // and shows again if SiJcJob is set back to null. Setting Reference while a job is
                // linked updates _reference without changing what the getter returns.
                if (this.SiJcJob != null)
                    return this.SiJcJob.JobNumber;

                return _reference;
            }
            set
            {
                if (_reference == value)
                    return;

                var reference = value;

                // Caps the stored text at 20 characters, so a 25-character entry keeps characters
                // 0 to 19. A null value is stored as null. The equality check above compares the
                // untruncated value.
                if (value != null && value.Length > 20)
                {
                    reference = value.Substring(0, 20);
                }

                _reference = reference;
                RaisePropertyChanged();            
            }
        }

        public string SecondReference
        {
            get => _secondReference;
            set
            {
                if (_secondReference == value)
                    return;

                var reference = value;

                // Applies the same 20-character cap and null handling as Reference.
                if (value != null && value.Length > 20)
                {
                    reference = value.Substring(0,20);
                }

                _secondReference = reference;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This property handles the default by Stock Item wording if no header description - strings don't contain enough information to determine when an empty string means use the default by stock item.
        /// </summary>
        public string ProjectHeaderDescription
        {
            get
            { 
                // Without a SiJcChd record the fixed placeholder is returned; with one, its
                // Description is returned as is, even if empty.
                if (this.SiJcChd != null) 
                    return this.SiJcChd.Description;
                else
                    return "*Default by Stock Item";
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument, while derived names are passed explicitly. The null-conditional skips the call
        /// when there are no subscribers.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
