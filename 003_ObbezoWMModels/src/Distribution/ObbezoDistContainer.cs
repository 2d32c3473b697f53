using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Models.Distribution
{
    /// <summary>
    /// Distribution container header
    /// </summary>
    public class ObbezoDistContainer : ISearchable<ObbezoDistContainer>
    {
        [JsonProperty("id")]
        public long ObbezoDistContainerID { get; set; }
        [JsonProperty("ic")]
        public string InternalContainerNumber { get; set; }
        [JsonProperty("ac")]
        public string ActualContainerNumber { get; set; }
        /// <summary>
        /// Here "sid" is the supplier account. Keys are set per class, and in ObbezoHMTransfer
        /// the same key holds the status.
        /// </summary>
        [JsonProperty("sid")]
        public long PLSupplierAccountID { get; set; }
        [JsonProperty("sn")]
        public string SupplierAccountName { get; set; }
        [JsonProperty("rd")]
        public DateTime RequestedDeliveryDate { get; set; }
        /// <summary>
        /// Arrives as its own flag rather than being derived from the date, as ObbezoHMTransfer
        /// does.
        /// </summary>
        [JsonProperty("isrd")]
        public bool IsRequestedDeliveryDateSet { get; set; }
        [JsonProperty("cs")]
        public long ContainerStatus { get; set; }
        [JsonProperty("csd")]
        public string ContainerStatusDescription { get; set; }
        [JsonProperty("lc")]
        public bool LandedCostsConfirmed { get; set; }
        [JsonProperty("lcc")]
        public int LandedCostsCount { get; set; }



        /// <summary>
        /// All three fields go to the matcher, so a filter can match the actual number, the
        /// internal number or the supplier name.
        /// </summary>
        [JsonIgnore]
        public Func<ObbezoDistContainer, string, bool> SearchFunction {
            get {
                return (c, filter) => filter.ContainedByCaseInsensitive(c.ActualContainerNumber, c.InternalContainerNumber, c.SupplierAccountName);
            }
        }
    }
}
