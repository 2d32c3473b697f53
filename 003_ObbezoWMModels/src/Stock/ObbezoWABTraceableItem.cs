/*
 * Models a traceable stock record (its ID, item link, identification number, original quantity and
 * weight) that raises PropertyChanged for bound views. Each setter compares the old and new values
 * and only stores and notifies on a real change, so assigning the same value again raises nothing.
 * WeightPerUnit is computed from OriginalWeight and OriginalQuantity, so the setters of either
 * also notify it. The event is backed by a private delegate field that OnPropertyChanged raises.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using System;
using System.ComponentModel;
namespace Obbezo.WM.Models.Stock
{
    public class ObbezoWABTraceableItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Marked NonSerialized so that binary serialization skips the subscriber list. The
        /// explicit add and remove accessors below route subscriptions to this field.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                propertyChanged += value;
            }
            remove
            {
                propertyChanged -= value;
            }
        }
        private long obbezoWABTraceableItemID;
        [JsonProperty("stiid")]
        public long ObbezoWABTraceableItemID
        {
            get
            {
                return obbezoWABTraceableItemID;
            }
            set
            {
                if (obbezoWABTraceableItemID != value)
                {
                    obbezoWABTraceableItemID = value;
                    OnPropertyChanged(nameof(ObbezoWABTraceableItemID));
                }
            }
        }
        private long stockItemID;
        [JsonProperty("iid")]
        public long StockItemID
        {
            get
            {
                return stockItemID;
            }
            set
            {
                if (stockItemID != value)
                {
                    stockItemID = value;
                    OnPropertyChanged(nameof(StockItemID));
                }
            }
        }
        private long traceableItemID;
        [JsonProperty("tiid")]
        public long TraceableItemID
        {
            get
            {
                return traceableItemID;
            }
            set
            {
                if (traceableItemID != value)
                {
                    traceableItemID = value;
                    OnPropertyChanged(nameof(TraceableItemID));
                }
            }
        }
        private string identificationNo;
        [JsonProperty("idno")]	
        public string IdentificationNo
        {
            get
            {
                return identificationNo;
            }
            set
            {
                // Ordinal comparison means a change only in letter case, such as "ab" to "AB",
                // still counts as new and notifies. Null and empty are also treated as different
                // values.
                if (!string.Equals(identificationNo, value, StringComparison.Ordinal))
                {
                    identificationNo = value;
                    OnPropertyChanged(nameof(IdentificationNo));
                }
            }
        }
        private decimal originalQuantity;
        [JsonProperty("oo")]
        public decimal OriginalQuantity
        {
            get
            {
                return originalQuantity;
            }
            set
            {
                if (!decimal.Equals(originalQuantity, value))
                {
                    originalQuantity = value;
                    // WeightPerUnit is raised first, then OriginalQuantity. The field is set
                    // before both events, so a listener reading WeightPerUnit already sees the new
                    // quantity.
                    OnPropertyChanged(nameof(WeightPerUnit));
                    OnPropertyChanged(nameof(OriginalQuantity));
                }
            }
        }
        private decimal originalWeight;
        [JsonProperty("ow")]
        public decimal OriginalWeight
        {
            get
            {
                return originalWeight;
            }
            set
            {
                if (!decimal.Equals(originalWeight, value))
                {
                    originalWeight = value;
                    OnPropertyChanged(nameof(WeightPerUnit));
                    OnPropertyChanged(nameof(OriginalWeight));
                }
            }
        }
        [JsonIgnore]
        public decimal WeightPerUnit
        {
            get
            {
                // Guards the division, so a zero quantity gives 0 rather than throwing
                // DivideByZeroException. Otherwise the result is rounded to two places by
                // Math.Round's default to-even rule: weight 10 over quantity 3 gives 3.33, and
                // 0.125 becomes 0.12.
                if (OriginalQuantity != decimal.Zero)
                {
                    return Math.Round((OriginalWeight / OriginalQuantity), 2);
                }
                else
                {
                    return decimal.Zero;
                }
            }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
