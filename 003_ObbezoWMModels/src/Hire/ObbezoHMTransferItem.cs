/*
 * Holds one fixed-asset line of a hire transfer, with required, despatched, received and expected
 * quantities and a selection flag. Fody's PropertyChanged weaver adds change notification to the
 * auto-properties.
 */
using System;
using PropertyChanged;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Newtonsoft.Json;

namespace Obbezo.WM.Models.Hire
{
    /// <summary>
    /// Hire Movement Transfer Item entity class for tracking items being moved
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ObbezoHMTransferItem : ISearchable<ObbezoHMTransferItem>
    {
        [JsonProperty("tiid")]
        public long ObbezoHMTransferItemID { get; set; }

        /// <summary>
        /// Links the line to its header and uses the same "tid" key as
        /// ObbezoHMTransfer.ObbezoHMTransferID.
        /// </summary>
        [JsonProperty("tid")]
        public long ObbezoHMTransferID { get; set; }

        [JsonProperty("faid")]
        public long FixedAssetID { get; set; }

        [JsonProperty("fac")]
        public string FixedAssetCode { get; set; }

        [JsonProperty("fan")]
        public string FixedAssetName { get; set; }

        /// <summary>
        /// The four quantities are stored independently, and nothing here checks one against
        /// another.
        /// </summary>
        [JsonProperty("rq")]
        public int RequiredQuantity { get; set; }

        [JsonProperty("ds")]
        public int DespatchedQuantity { get; set; }

        [JsonProperty("rc")]
        public int ReceivedQuantity { get; set; }

        [JsonProperty("ex")]
        public int ExpectedQuantity { get; set; }

        [JsonProperty("issl")]
        public bool IsSelected { get; set; }



        /// <summary>
        /// Matches on the asset code alone, so the asset name is not searchable.
        /// </summary>
        [JsonIgnore]
        public Func<ObbezoHMTransferItem, string, bool> SearchFunction {
            get {
                return (c, filter) => filter.ContainedByCaseInsensitive(c.FixedAssetCode);
            }
        }
    }
}
