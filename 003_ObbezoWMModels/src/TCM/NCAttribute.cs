/*
 * Defines a named list of choosable values exchanged as compact JSON. The chosen entry is held in
 * SelectedValue, and each value points back to its list through ListID.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Obbezo.WM.Models.TCM
{
    public class NCAttributeList
    {
        [JsonProperty("id")]
        public long ID { get; set; }
        [JsonProperty("ln")]
        public string ListName { get; set; }
        [JsonProperty("atl")]
        public List<NCAttributeListValue> ListValues { get; set; } //value to be chosen from list
        [JsonProperty("sv")]
        public NCAttributeListValue SelectedValue { get; set; }
    }

    public class NCAttributeListValue
    {
        [JsonProperty("id")]
        public long ID { get; set; }
        [JsonProperty("lid")]
        public long ListID { get; set; }
        /// <summary>
        /// The value text uses key "ln", the same key that ListName uses on NCAttributeList.
        /// </summary>
        [JsonProperty("ln")]
        public string ListValue { get; set; }
    }
}
