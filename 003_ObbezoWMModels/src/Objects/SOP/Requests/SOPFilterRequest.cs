/*
 * Filter criteria for sales order lists, serialized with short JSON keys. They cover a priority, a
 * pick/pack filter, a country code, a today-only flag and twenty analysis code filters sent as
 * "a1" to "a20".
 */
using Newtonsoft.Json;

namespace Obbezo.WM.Models.Objects.SOP.Requests
{
    public class SOPFilterRequest
    {
        [JsonProperty("p")]
        public string SOPPriorityFilter { get; set; }
        /// <summary>
        /// Unlike the string filters this is an int, so it can't be left null; it is sent as 0 when
        /// never set.
        /// </summary>
        [JsonProperty("pp")]
        public int SOPPickPackFilter { get; set; }
        [JsonProperty("cc")]
        public string SOPCountryCodeFilter { get; set; }
        /// <summary>
        /// A bool, so it is sent as false when never set.
        /// </summary>
        [JsonProperty("t")]
        public bool SOPTodaySelectedFilter { get; set; }
        /// <summary>
        /// The number in each property name matches its JSON key, so SOPAnalysisCode7Filter is sent
        /// as "a7". The receiver sees only the key, so keep each pair aligned when adding or
        /// renaming a filter. Unset string filters are sent as null by default.
        /// </summary>
        [JsonProperty("a1")]
        public string SOPAnalysisCode1Filter { get; set; }
        [JsonProperty("a2")]
        public string SOPAnalysisCode2Filter { get; set; }
        [JsonProperty("a3")]
        public string SOPAnalysisCode3Filter { get; set; }
        [JsonProperty("a4")]
        public string SOPAnalysisCode4Filter { get; set; }
        [JsonProperty("a5")]
        public string SOPAnalysisCode5Filter { get; set; }
        [JsonProperty("a6")]
        public string SOPAnalysisCode6Filter { get; set; }
        [JsonProperty("a7")]
        public string SOPAnalysisCode7Filter { get; set; }
        [JsonProperty("a8")]
        public string SOPAnalysisCode8Filter { get; set; }
        [JsonProperty("a9")]
        public string SOPAnalysisCode9Filter { get; set; }
        [JsonProperty("a10")]
        public string SOPAnalysisCode10Filter { get; set; }
        [JsonProperty("a11")]
        public string SOPAnalysisCode11Filter { get; set; }
        [JsonProperty("a12")]
        public string SOPAnalysisCode12Filter { get; set; }
        [JsonProperty("a13")]
        public string SOPAnalysisCode13Filter { get; set; }
        [JsonProperty("a14")]
        public string SOPAnalysisCode14Filter { get; set; }
        [JsonProperty("a15")]
        public string SOPAnalysisCode15Filter { get; set; }
        [JsonProperty("a16")]
        public string SOPAnalysisCode16Filter { get; set; }
        [JsonProperty("a17")]
        public string SOPAnalysisCode17Filter { get; set; }
        [JsonProperty("a18")]
        public string SOPAnalysisCode18Filter { get; set; }
        [JsonProperty("a19")]
        public string SOPAnalysisCode19Filter { get; set; }
        [JsonProperty("a20")]
        public string SOPAnalysisCode20Filter { get; set; }
    }
}
