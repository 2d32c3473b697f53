/*
 * Describes a pick wave by its number, type, status, creator and creation time, with the
 * sales-order returns and works orders it covers. Search matches the pick number.
 */
using System;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.WorksOrders;

namespace Obbezo.WM.Models.Objects
{
    public class ObbezoWABWave : ISearchable<ObbezoWABWave>
    {
        [JsonProperty("wid")]
        public long ObbezoWABWaveID { get; set; }

        [JsonProperty("pno")]
        public string PickNumber { get; set; }

        [JsonProperty("wty")]
        public long WaveTypeID { get; set; }

        /// <summary>
        /// A plain int that this class ties to no enum.
        /// </summary>
        [JsonProperty("pst")]
        public int PickStatus { get; set; }

        [JsonProperty("cat")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("cby")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Neither list is initialised, so both stay null until they are assigned or filled from
        /// JSON.
        /// </summary>
        [JsonProperty("sos")]
        public List<SOPOrderReturn> SOPOrderReturns { get; set; }

        [JsonProperty("wos")]
        public List<WorksOrderBasic> WorksOrders { get; set; }

        [JsonIgnore]
        public Func<ObbezoWABWave, string, bool> SearchFunction {
            get {
                // The filter is matched case-insensitively against PickNumber alone.
                return (c, filter) => filter.ContainedByCaseInsensitive(c.PickNumber);
            }
        }
    }
}
