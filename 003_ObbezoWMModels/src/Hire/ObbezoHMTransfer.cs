/*
 * Carries one hire-movement transfer between two warehouses, together with its item lines, in a
 * JSON shape that uses short keys. The status name and the created-date check are worked out from
 * the stored values, not sent as separate fields. Two search delegates let a caller filter lists:
 * one matches by transfer number and one by user name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Models.Hire
{
    /// <summary>
    /// Hire Movement Transfer Header
    /// </summary>
    public class ObbezoHMTransfer : ISearchable<ObbezoHMTransfer>
    {
        [JsonProperty("tid")]
        public long ObbezoHMTransferID { get; set; }

        [JsonProperty("hrn")]
        public string HireTransferNumber { get; set; }

        [JsonProperty("swid")]
        public long SourceWarehouseID { get; set; }

        [JsonProperty("swnm")]
        public string SourceWarehouseName { get; set; }

        [JsonProperty("twid")]
        public long TargetWarehouseID { get; set; }

        [JsonProperty("twnm")]
        public string TargetWarehouseName { get; set; }

        [JsonProperty("cd")]
        public DateTime CreatedDate { get; set; }

        [JsonProperty("u")]
        public string UserName { get; set; }
        
        /// <summary>
        /// In this class the "sid" key holds the transfer status, and StatusName reads it.
        /// </summary>
        [JsonProperty("sid")]
        public long StatusID { get; set; }
        
        /// <summary>
        /// Maps the status code to a label, for example 1 gives "Despatched" and 5 gives "Unknown
        /// [5]". It has no setter, so Newtonsoft writes it out but never reads it back.
        /// </summary>
        public string StatusName {
            get {
                switch (StatusID) {
                    case 0: return "New";
                    case 1: return "Despatched";
                    case 2: return "Received";
                    default: return "Unknown [" + StatusID.ToString() + "]";
                }
            }
        }


        /// <summary>
        /// CreatedDate is DateTime.MinValue when it was never assigned or came back absent, so any
        /// other value counts as set.
        /// </summary>
        public bool IsCreatedDateSet {
            get {
                if (CreatedDate != DateTime.MinValue) {
                    return true;
                }

                return false;
            }
        }

        [JsonIgnore]
        public Func<ObbezoHMTransfer, string, bool> SearchFunction {
            get {
                return (c, filter) => filter.ContainedByCaseInsensitive(c.HireTransferNumber);
            }
        }

        /// <summary>
        /// Only the user name is lowered, so the filter must already be lower case. A null UserName
        /// makes the call throw.
        /// </summary>
        [JsonIgnore]
        public Func<ObbezoHMTransfer, string, bool> SearchByUserName {
            get {
                return (c, filter) => filter.Equals(c.UserName.ToLower());
            }
        }

        /// <summary>
        /// Starts as an empty list, so a new transfer has a collection ready to take items.
        /// </summary>
        [JsonProperty("ti")]
        public List<ObbezoHMTransferItem> ObbezoHMTransferItems { get; set; } = new List<ObbezoHMTransferItem>();

    }
}
