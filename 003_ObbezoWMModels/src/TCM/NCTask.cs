/*
 * Describes a task submission sent as compact JSON. It carries the module type, summary,
 * submitting and assigned users, submission date, linked work order, operation and foreign record,
 * the chosen NCType list, free-text details and the attribute values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Obbezo.WM.Models.TCM
{
    public class NCTask
    {
        [JsonProperty("mt")]
        public string ModuleType { get; set; }
        [JsonProperty("s")]
        public string Summary { get; set; }
        [JsonProperty("uid")]
        public long UserID { get; set; }
        [JsonProperty("auid")]
        public long AssignedUserID { get; set; }

        /// <summary>
        /// If never set, this stays at DateTime.MinValue and is serialized that way.
        /// </summary>
        [JsonProperty("ds")]
        public DateTime DateSubmitted { get; set; }

        [JsonProperty("woid")]
        public long WorkOrderID { get; set; }
        [JsonProperty("oid")]
        public long OperationID { get; set; }
        [JsonProperty("fid")]
        public long ForeignID { get; set; }
        /// <summary>
        /// NCType carries the whole list object with its SelectedValue, not just an ID, so the
        /// chosen entry is read from SelectedValue.
        /// </summary>
        [JsonProperty("nct")]
        public NCAttributeList NCType { get; set; }
        [JsonProperty("ncd")]
        public string Details { get; set; }
        /// <summary>
        /// The "atl" key carries ObbezoTCMAttribute items here, not NCAttributeListValue items as
        /// in NCAttributeList.
        /// </summary>
        [JsonProperty("atl")]
        public List<ObbezoTCMAttribute> NCAttributeLists { get; set; }

    }


}
