using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using System;

namespace Obbezo.WM.Models.SOP
{
    /// <summary>
    /// Van pick list as sent by the server; here "id" is the van pick list ID.
    /// </summary>
    public class ObbezoWABVanPick: ISearchable<ObbezoWABVanPick>
    {
        /// <summary>
        /// Van pick list identifier
        /// </summary>
        [JsonProperty(PropertyName="id")]
        public long ObbezoWABVanPickID { get; set; }

        /// <summary>
        /// Van pick list expected name e.g. V9999001
        /// </summary>
        [JsonProperty(PropertyName="nm")]
        public String Name { get; set; }
        
        /// <summary>
        /// Van pick list reference/foreign ID
        /// </summary>
        [JsonProperty(PropertyName="rf")]
        public String Reference { get; set; }
        
        /// <summary>
        /// Van pick list is ready to be picked
        /// </summary>
        [JsonProperty(PropertyName="rp")]
        public bool ReadyToPick { get; set; }
        
        /// <summary>
        /// Van pick list is complete
        /// </summary>
        [JsonProperty(PropertyName="cm")]
        public bool IsComplete { get; set; }

        /// <summary>
        /// Unlike the batch attribute's search, this one is public and checks the filter against
        /// both Name and Reference.
        /// </summary>
        [JsonIgnore]
        public Func<ObbezoWABVanPick, string, bool> SearchFunction => (c, filter) 
            => filter.ContainedByCaseInsensitive(c.Name, c.Reference);
    }
}
