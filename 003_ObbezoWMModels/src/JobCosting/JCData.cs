/*
 * Holds job-costing lookup data. Phases, stages and activities each carry the IDs of their
 * parents, so flat lists can be regrouped into a tree. PhasesStagesActivities bundles the three
 * flat lists in one JSON object. Cost codes and jobs expose a search predicate through ISearchable
 * that matches a filter as a case-insensitive substring.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.JobCosting;
using System;
using System.Collections.Generic;

namespace Obbezo.WM.Models.JobCosting
{
    #region Job phases stages and activities

    #region New design shortcut
    public class PhasesStagesActivities
    {
        [JsonProperty("p")]
        public List<SiJobPhase> SiJobPhases { get; set; }
        [JsonProperty("s")]
        public List<SiJobStage> SiJobStages { get; set; }
        [JsonProperty("a")]
        public List<SiJobActivity> SiJobActivities { get; set; }
    }

    #endregion

    /// <summary>
    /// An activity names its stage, phase and job directly, so it can be filtered at any level
    /// without first looking up its stage.
    /// </summary>
    public class SiJobActivity
    {
        [JsonProperty("aid")]
        public long ActivityID { get; set; }
        [JsonProperty("sid")]
        public long SiJobStageID { get; set; }
        [JsonProperty("pid")]
        public long SiJobPhaseID { get; set; }
        [JsonProperty("jid")]
        public long SiJcJobID { get; set; }
        [JsonProperty("ad")]
        public string ActivityDescription { get; set; } //Activity
    }

    /// <summary>
    /// A phase links only to its job and is the top of the phase, stage and activity chain.
    /// </summary>
    public class SiJobPhase
    {
        [JsonProperty("pid")]
        public long SiJobPhaseID { get; set; }
        [JsonProperty("jid")]
        public long SiJcJobID { get; set; }
        [JsonProperty("pd")]
        public string PhaseDescription { get; set; }
    }

    /// <summary>
    /// A stage links to its phase and also to the job, so stages can be filtered by job alone.
    /// </summary>
    public class SiJobStage
    {
        [JsonProperty("sid")]
        public long SiJobStageID { get; set; }
        [JsonProperty("pid")]
        public long SiJobPhaseID { get; set; }
        [JsonProperty("jid")]
        public long SiJcJobID { get; set; }
        [JsonProperty("sd")]
        public string StageDescription { get; set; }
    }
    #endregion

    #region Job costing data

    public class SiJcChd : ISearchable<SiJcChd>
    {
        public long SIJCCHDID { get; set; }
        public string CostCode { get; set; }
        public string Description { get; set; }


        /// <summary>
        /// Matches when the filter appears anywhere in CostCode or Description, ignoring case; for
        /// example, "lab" matches "LAB-01". Both fields and the filter are used directly, so they
        /// must be non-null. JsonIgnore keeps the delegate out of the JSON.
        /// </summary>
        [JsonIgnore]
        public Func<SiJcChd, string, bool> SearchFunction => (c, filter) =>
            c.CostCode.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 || c.Description.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public class SiJcJob : ISearchable<SiJcJob>
    {
        public long SIJCJOBID { get; set; }
        public string JobNumber { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Same rule as the cost code search, applied to JobNumber and Description, which must both
        /// be non-null along with the filter.
        /// </summary>
        [JsonIgnore]
        public Func<SiJcJob, string, bool> SearchFunction => (c, filter) =>
            c.JobNumber.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 || c.Description.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }



    #endregion
}
