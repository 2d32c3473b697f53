using Newtonsoft.Json;
using PropertyChanged;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// Batch attribute of a traceable item. When used as a comparer, equality and hashing go by
    /// Title alone. Two attributes with the same title but different values or IDs therefore count
    /// as duplicates, for example in Distinct.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class TraceItemBatchAttribute : ISearchable<TraceItemBatchAttribute>, IEqualityComparer<TraceItemBatchAttribute>, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Case-insensitive substring match on Title. An empty filter matches every item, a null
        /// Title throws, and a null filter throws.
        /// </summary>
        [JsonIgnore]
        private Func<TraceItemBatchAttribute, string, bool> _searchFunction
            = (item, filter)
                => item.Title.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Gets or sets the stock trace item batch attribute identifier.
        /// </summary>
        /// <value>
        /// The stock trace item batch attribute identifier.
        /// </value>
        [JsonProperty(PropertyName = "stiba")]
        public long STKTraceItemBatchAttributeID { get; set; }

        /// <summary>
        /// Gets or sets the item identifier.
        /// </summary>
        /// <value>
        /// The item identifier.
        /// </value>
        [JsonProperty(PropertyName = "iid")]
        public long ItemID { get; set; }

        /// <summary>
        /// Gets or sets the traceable item identifier.
        /// </summary>
        /// <value>
        /// The traceable item identifier.
        /// </value>
        [JsonProperty(PropertyName = "tiid")]
        public long TraceableItemID { get; set; }

        /// <summary>
        /// Gets or sets the traceable item id no.
        /// </summary>
        /// <value>
        /// The indentification no.
        /// </value>
        [JsonProperty(PropertyName = "idno")]
        public string IdentificationNo { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        [JsonProperty(PropertyName = "t")]
        public string Title { get; set; }
        
        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>
        /// The default value.
        /// </value>
        [JsonProperty(PropertyName = "dv")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [JsonProperty(PropertyName = "v")]
        public string Value { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether this instance is compulsory.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is compulsory; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty(PropertyName = "ic")]
        public bool IsCompulsory { get; set; }

        /// <summary>
        /// Gets the compulsory text.
        /// </summary>
        /// <value>
        /// The compulsory text.
        /// </value>
        [JsonIgnore]
        public string CompulsoryText
        {
            get
            {
                // Display text only; JsonIgnore keeps it out of the payload.
                if (!IsCompulsory)
                    return "";

                return "Compulsory";
            }
        }

        /// <summary>
        /// The Use By Date.
        /// </summary>
        /// <value>The Use By Date.</value> 
        [JsonProperty(PropertyName = "ubdt")]
        public DateTime? TraceableItemUseByDate { get; set; }

        /// <summary>
        /// The Sell By Date.
        /// </summary>
        /// <value>The Sell By Date.</value> 
        [JsonProperty(PropertyName = "sbdt")]
        public DateTime? TraceableItemSellByDate { get; set; }

        /// <summary>
        /// Gets or sets the Receipt Date.
        /// </summary>
        /// <value><see cref="DateTime"/></value>
        [JsonProperty(PropertyName = "rcdt")]
        public DateTime? TraceableItemReceiptDate { get; set; }

        /// <summary>
        /// Retrieve the function used to search on a given instance
        /// </summary>
        /// <value>Return type is a bool var [func]Parameters: (item T, filter String)</value>
        [JsonIgnore]
        Func<TraceItemBatchAttribute, string, bool> ISearchable<TraceItemBatchAttribute>.SearchFunction => _searchFunction;

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <returns>True if the specified objects are equal; otherwise, false.</returns>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        public bool Equals(TraceItemBatchAttribute x, TraceItemBatchAttribute y)
        {
            // Ordinal, case-sensitive comparison of Title: "Colour" and "colour" differ. Two null
            // titles are equal, and a null argument throws.
            return x.Title == y.Title;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <returns>A hash code for the specified object.</returns>
        /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param>
        /// <exception cref="T:System.ArgumentNullException">The type of <paramref name="obj" /> is a reference type and <paramref name="obj" /> is null.</exception>
        public int GetHashCode(TraceItemBatchAttribute obj)
        {
            // Must stay consistent with Equals, so only Title is hashed; a null Title throws.
            // String hash codes differ between process runs, so this value must not be stored or
            // sent.
            return obj.Title.GetHashCode();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public TraceItemBatchAttribute Clone()
        {
            // Shallow copy. The strings and dates cannot be changed in place, so editing the clone
            // leaves the original alone. PropertyChanged handlers attached at the time are copied
            // too and also receive the clone's notifications.
            return (TraceItemBatchAttribute)this.MemberwiseClone();
        }
    }
}
