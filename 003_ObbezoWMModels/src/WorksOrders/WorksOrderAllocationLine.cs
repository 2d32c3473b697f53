using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obbezo.WM.Models.WorksOrders
{
    /// <summary>
    /// These will contain data for allocated stock lines that may be processed for binning the tickets together
    /// </summary>
    public class WorksOrderAllocationLine : WorksOrderLine
    {
        /// <summary>
        /// We need to specify the BinItem object or else the object will get sent as null when we need
        /// to have the adjustment PUT requests assimilated into a single PUT request for the stock item
        /// </summary>
        [JsonProperty("bi")]
        public BinItem? BinItem { get; set; }

        /// <summary>
        /// Serialized as "aid". The inherited line fields keep the short JSON keys declared on
        /// WorksOrderLine.
        /// </summary>
        [JsonProperty("aid")]
        public long AllocationID { get; set; }

        /// <summary>
        /// Kept on the device only; the ignore attribute keeps this nested list out of both request
        /// and response JSON.
        /// </summary>
        [JsonIgnore]
        public List<WorksOrderAllocationLine>? WorksOrderAllocationLineList { get; set; }

        /// <summary>
        /// This property is for retrieving the location sequence from the backend for the works order heirarchy
        /// component so that we can sort by it and display it in the order that normal uses.
        /// This value is skipped when serializing and so will never be put on the object when we post it, 
        /// as we dont need this value to do this.
        /// </summary>
        public long ObbezoWABLocationSequence { get; set; }

        /// <summary>
        /// Keeps the location sequence out of outgoing JSON while still allowing it to be read.
        /// </summary>
        public bool ShouldSerializeObbezoWABLocationSequence() => false;
    }
}
