using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// Compact wire form of a traceable bin item. Each property maps to a short JSON key, so a
    /// property can be renamed freely but changing a key breaks the exchange with the server. Batch
    /// attributes are left out of the JSON when null. The nullable dates and the strings are still
    /// written as null.
    /// </summary>
    public class TraceableItemBasic
    {
        public TraceableItemBasic()
        {
        }

        /// <summary>
        /// Gets or sets the Traceable Bin Item Identifier.
        /// </summary>
        /// <value>
        /// The ID of the Traceable Bin Item.
        /// </value>
        [JsonProperty(PropertyName = "tbiid")]
        public long TraceableBinItemID { get; set; }

        /// <summary>
        /// Gets or sets the quantity selected.
        /// </summary>
        /// <value>The quantity selected.</value>
        [JsonProperty(PropertyName = "qs")]
        public decimal QuantitySelected { get; set; }

        /// <summary>
        /// Gets or sets the identification no.
        /// </summary>
        /// <value>
        /// The identification no.
        /// </value>
        [JsonProperty(PropertyName = "id")]
        public string IdentificationNo { get; set; }

        /// <summary>
        /// Gets or sets the Traceable Item Identifier.
        /// </summary>
        /// <value>
        /// The Traceable Item Identifier.
        /// </value>
        [JsonProperty(PropertyName = "tiid")]
        public long TraceableItemID { get; set; }

        /// <summary>
        /// Gets or sets the traceable item batch attributes.
        /// </summary>
        /// <value>
        /// The traceable item batch attribute.
        /// </value>
        [JsonProperty(PropertyName = "Attr", NullValueHandling = NullValueHandling.Ignore)]
        public ObservableCollection<TraceItemBatchAttribute> TraceItemBatchAttributes { get; set; }

        /// <summary>
        /// Gets or sets the use by date.
        /// </summary>
        /// <value>
        /// The use by date.
        /// </value>
        [JsonProperty(PropertyName = "ubd")]
        public DateTime? UseByDate { get; set; }

        /// <summary>
        /// Gets or sets the sell by date.
        /// </summary>
        /// <value>
        /// The sell by date.
        /// </value>
        [JsonProperty(PropertyName = "sbd")]
        public DateTime? SellByDate { get; set; }

        /// <summary>
        /// Gets or sets the alternate reference.
        /// </summary>
        /// <value>
        /// The alternate reference.
        /// </value>
        [JsonProperty(PropertyName = "ar")]
        public string AlternateReference { get; set; }
    }
}
