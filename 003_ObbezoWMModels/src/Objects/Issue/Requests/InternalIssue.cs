/*
 * Models one internal stock issue or return against a bin item. It can also carry a job, job-cost
 * detail, phase, stage, activity, internal area, date and references, and it exposes bindable
 * flags that gate quantity changes and posting. Each setter skips equal values; otherwise it
 * raises PropertyChanged for itself and for the derived properties that read it. Every constructor
 * ends up in the (item, binItem) constructor, which subscribes InternalIssue_PropertyChanged. That
 * way base-class changes to StockItem, QuantitySelected or BinItem also refresh StockItemSelected
 * and CanPost. Any action other than Issue skips the requested-quantity cap and server serial
 * validation.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Issue.Requests
{
    [DataContract]
    public class InternalIssue : BinItemSelection
    {
        private IssueAction _action;
        private long _warehouseID;
        private SiJcJob _siJcJob;
        private SiJcChd _siJcChd;
        private long _siJcPhaseID;
        private long _siJcStageID;
        private long _siJcActivityID;
        private InternalArea _internalArea;
        private DateTime _issueDate;
        private string _reference;
        private string _secondReference;

        [DataMember]
        public IssueAction Action
        {
            get => this._action;
            set
            {
                // Dependent flags are notified before Action itself, and each of them reads
                // Action, so all of them must be refreshed here.
                if (this._action == value)
                    return;

                this._action = value;
                // InternalIssue_PropertyChanged raises IsIssue a second time when the Action
                // notification below fires.
                this.OnPropertyChanged(nameof(this.IsIssue));
                this.OnPropertyChanged(nameof(this.CanIncreaseQuantity));
                this.OnPropertyChanged(nameof(this.CanPost));
                this.OnPropertyChanged(nameof(this.IsSufficientStock));
                this.OnPropertyChanged(nameof(this.Action));
            }
        }

        /// <summary>
        /// True only for IssueAction.Issue; every other action counts as a non-issue.
        /// </summary>
        public bool IsIssue => this.Action == IssueAction.Issue;

        /// <summary>
        /// Passes nulls to the (item, binItem) constructor so the property-changed handler is still
        /// subscribed.
        /// </summary>
        public InternalIssue() : this(null, null) { }

        /// <summary>
        /// Tells the base selection logic that allocated serials are checked with the MustBeFree
        /// rule.
        /// </summary>
        public override StockQuantityRecord.AllocatedSerialValidationTypes AllocatedSerialValidationType =>
            StockQuantityRecord.AllocatedSerialValidationTypes.MustBeFree;

        /// <summary>
        /// For non-issue actions this returns true without awaiting the server check; for Issue it
        /// returns the base result.
        /// </summary>
        protected override async Task<bool> ServerValidateSerial(TraceableItem ti) => !this.IsIssue || await base.ServerValidateSerial(ti);

        /// <summary>
        /// Copies the header's values over a fresh instance; a missing phase, stage or activity
        /// becomes 0. A null header throws. WarehouseID is not set here and stays 0.
        /// </summary>
        public InternalIssue(InternalIssueHeader header) : this(null, null)
        {
            this.SiJcJob = header.SiJcJob;
            this.SiJcChd = header.SiJcChd;
            this.SiJcPhaseID = header.SiJobPhase?.SiJobPhaseID ?? 0;
            this.SiJcStageID = header.SiJobStage?.SiJobStageID ?? 0;
            this.SiJcActivityID = header.SiJobActivity?.ActivityID ?? 0;
            this.InternalArea = header.InternalArea;
            this.IssueDate = header.IssueDate;
            this.Reference = header.Reference;
            this.SecondReference = header.SecondReference;
            // Action is assigned last, so its dependent notifications fire after the other fields
            // are in place.
            this.Action = header.Action;
        }

        public InternalIssue(StockItem item, BinItem binItem) : base(item, binItem)
        {
            // Subscribes to this object's own PropertyChanged, so notifications raised by the base
            // class feed the derived flags here.
            this.PropertyChanged += this.InternalIssue_PropertyChanged;
        }

        /// <summary>
        /// StockItem, QuantitySelected or BinItem changes refresh StockItemSelected and CanPost,
        /// since CanPost reads all three.
        /// </summary>
        private void InternalIssue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.StockItem) || e.PropertyName == nameof(this.QuantitySelected) || e.PropertyName == nameof(this.BinItem))
            {
                this.OnPropertyChanged(nameof(this.StockItemSelected));
                this.OnPropertyChanged(nameof(this.CanPost));
            }

            if (e.PropertyName == nameof(this.Action))
                this.OnPropertyChanged(nameof(this.IsIssue));
        }

        [DataMember]
        public long WarehouseID
        {
            get => this._warehouseID;
            set
            {
                if (this._warehouseID == value)
                    return;

                this._warehouseID = value;
                this.OnPropertyChanged(nameof(this.WarehouseID));
            }
        }

        /// <summary>
        /// Mirrors SiJcJob; the SiJcJob setter raises it whenever the job changes.
        /// </summary>
        public bool JobSelected => this.SiJcJob is not null;

        [DataMember]
        public SiJcJob SiJcJob
        {
            get => this._siJcJob;
            set
            {
                // object.Equals treats two nulls as equal and uses the type's Equals override if
                // it has one, otherwise reference equality.
                if (Equals(this._siJcJob, value))
                    return;

                this._siJcJob = value;
                this.OnPropertyChanged(nameof(this.JobSelected));
                this.OnPropertyChanged(nameof(this.SiJcJobID));
                this.OnPropertyChanged(nameof(this.SiJcJob));
            }
        }

        /// <summary>
        /// Derived ID: 0 when no job is set. The SiJcJob setter raises its notification.
        /// </summary>
        [DataMember]
        public long SiJcJobID => this.SiJcJob?.SIJCJOBID ?? 0;

        [DataMember]
        public SiJcChd SiJcChd
        {
            get => this._siJcChd;
            set
            {
                if (Equals(this._siJcChd, value))
                    return;

                this._siJcChd = value;
                this.OnPropertyChanged(nameof(this.SiJcChdID));
                this.OnPropertyChanged(nameof(this.SiJcChd));
            }
        }

        /// <summary>
        /// Derived ID: 0 when no job-cost detail is set, refreshed by the SiJcChd setter.
        /// </summary>
        [DataMember]
        public long SiJcChdID => this.SiJcChd?.SIJCCHDID ?? 0;

        [DataMember]
        public long SiJcPhaseID
        {
            get => this._siJcPhaseID;
            set
            {
                if (this._siJcPhaseID == value)
                    return;

                this._siJcPhaseID = value;
                this.OnPropertyChanged(nameof(this.SiJcPhaseID));
            }
        }

        [DataMember]
        public long SiJcStageID
        {
            get => this._siJcStageID;
            set
            {
                if (this._siJcStageID == value)
                    return;

                this._siJcStageID = value;
                this.OnPropertyChanged(nameof(this.SiJcStageID));
            }
        }

        [DataMember]
        public long SiJcActivityID
        {
            get => this._siJcActivityID;
            set
            {
                if (this._siJcActivityID == value)
                    return;

                this._siJcActivityID = value;
                this.OnPropertyChanged(nameof(this.SiJcActivityID));
            }
        }

        /// <summary>
        /// Derived ID: 0 when no internal area is set; the InternalArea setter raises its
        /// notification.
        /// </summary>
        [DataMember]
        public long InternalAreaID => this.InternalArea?.InternalAreaID ?? 0;

        [DataMember]
        public InternalArea InternalArea
        {
            get => this._internalArea;
            set
            {
                if (Equals(this._internalArea, value))
                    return;

                this._internalArea = value;
                this.OnPropertyChanged(nameof(this.InternalAreaID));
                this.OnPropertyChanged(nameof(this.InternalArea));
            }
        }

        [DataMember]
        public DateTime IssueDate
        {
            get => this._issueDate;
            set
            {
                // DateTime.Equals compares ticks only, so the same instant with a different Kind
                // counts as unchanged and raises nothing.
                if (DateTime.Equals(this._issueDate, value))
                    return;

                this._issueDate = value;
                this.OnPropertyChanged(nameof(this.IssueDate));
            }
        }

        [DataMember]
        public string Reference
        {
            get => this._reference;
            set
            {
                // Ordinal comparison: a change in case alone counts as a change and raises a
                // notification.
                if (string.Equals(this._reference, value, StringComparison.Ordinal))
                    return;

                this._reference = value;
                this.OnPropertyChanged(nameof(this.Reference));
            }
        }

        [DataMember]
        public string SecondReference
        {
            get => this._secondReference;
            set
            {
                if (string.Equals(this._secondReference, value, StringComparison.Ordinal))
                    return;

                this._secondReference = value;
                this.OnPropertyChanged(nameof(this.SecondReference));
            }
        }

        /// <summary>
        /// Returns are never capped by QuantityRequested. Issues may only grow while the requested
        /// quantity exceeds the selected quantity.
        /// </summary>
        public override bool CanIncreaseQuantity => this.BinItem is not null && this.StockItem is not null && base.CanIncreaseQuantity && (this.Action == IssueAction.Return || this.QuantityRequested > this.QuantitySelected);

        /// <summary>
        /// Decreasing needs both a bin item and a stock item, as well as whatever the base allows.
        /// </summary>
        protected override bool CanDecreaseQuantity() => this.BinItem is not null && this.StockItem is not null && base.CanDecreaseQuantity();

        /// <summary>
        /// Example: Issue with 5 requested and 5 selected can post; with 6 selected it cannot,
        /// while a Return with 6 selected can. Zero selected never posts.
        /// </summary>
        public bool CanPost => this.QuantitySelected > 0 && (this.Action == IssueAction.Return || this.QuantityRequested >= this.QuantitySelected) && this.BinItem is not null && this.StockItem is not null;

        /// <summary>
        /// Same quantity test as CanPost, but without the selected-above-zero and item checks.
        /// </summary>
        public bool IsSufficientStock => this.Action == IssueAction.Return || this.QuantityRequested >= this.QuantitySelected;

        /// <summary>
        /// Clears the bin item, stock item, selection and requested quantity. Action, job fields,
        /// area, date and references are left as they are.
        /// </summary>
        public void Reset()
        {
            this.BinItem = null;
            this.StockItem = null;
            this.ClearSelected();
            this.StockUnitQuantityRequested = 0;
        }
    }
}
