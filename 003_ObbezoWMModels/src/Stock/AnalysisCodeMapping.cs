using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// Raises PropertyChanged by hand. Each setter compares first and notifies only on a real
    /// change, so reassigning a value is silent.
    /// </summary>
    public class AnalysisCodeMapping : INotifyPropertyChanged
    {
        /// <summary>
        /// The identifying field in Sage for our stock records. That field is set as the analysis code ID.
        /// </summary>
        [JsonProperty("acid")]
        public long AnalysisCodeID
        {
            get { return analysisCodeID; }
            set
            {
                if (analysisCodeID != value)
                {
                    analysisCodeID = value;
                    OnPropertyChanged(nameof(AnalysisCodeID));
                }
            }
        }

        /// <summary>
        /// If this value is set then we know that this analysis code is reference to an object type we are reflecting and subscribing
        /// in our solution with the VB.Net namespace TableID from SIMaster as this value.
        ///
        /// Values:
        /// - 10: StockItem
        /// - 11: Task (Service Management Case Item)
        /// </summary>
        [JsonProperty("pn")]
        public string PropertyName
        {
            get { return propertyName; }
            set
            {
                if (propertyName != value)
                {
                    propertyName = value;
                    OnPropertyChanged(nameof(PropertyName));
                }
            }
        }

        /// <summary>
        /// As opposed to binding it with this we can call the object we cache this type as in memory, when decoding it.
        ///
        /// If this is null, then any time we are rendering for this setting, we assume the user knows what they have entered.
        /// </summary>
        [JsonProperty("fcn")]
        public string FriendlyClassName
        {
            get { return friendlyClassName; }
            set
            {
                if (friendlyClassName != value)
                {
                    friendlyClassName = value;
                    OnPropertyChanged(nameof(FriendlyClassName));
                }
            }
        }

        /// <summary>
        /// The object has fixed slot indexes which we must use that correspond to
        /// analysis code minions, in future this might branch over itself so
        /// it might offer support for other values but thats not now
        /// </summary>
        [JsonProperty("si")]
        public long SlotIndex
        {
            // Sent as "si". The same key means StockItem on WorksOrderLine, so the key alone does
            // not tell the two payloads apart.
            get { return slotIndex; }
            set
            {
                if (slotIndex != value)
                {
                    slotIndex = value;
                    OnPropertyChanged(nameof(SlotIndex));
                }
            }
        }

        /// <summary>
        /// This is the user friendly name for our property, we may need to change this into being an object that understands localization
        /// </summary>
        [JsonProperty("fpn")]
        public string FriendlyPropertyName
        {
            get { return friendlyPropertyName; }
            set
            {
                if (friendlyPropertyName != value)
                {
                    friendlyPropertyName = value;
                    OnPropertyChanged(nameof(FriendlyPropertyName));
                }
            }
        }

        /// <summary>
        /// The value held for this analysis code
        /// </summary>
        [JsonProperty("v")]
        public string Value
        {
            get { return mappingValue; }
            set
            {
                // The string comparison is ordinal and case-sensitive, and changing null to an
                // empty string counts as a change and notifies.
                if (mappingValue != value)
                {
                    mappingValue = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }


        /// <summary>
        /// If this analysis code is mandatory or not that should be updated in the field 
        /// </summary>
        [JsonProperty("ism")]
       
        public bool IsMandatory
        {
            get { return isMandatory; }
            set
            {
                if (isMandatory != value)
                {
                    isMandatory = value;
                    OnPropertyChanged(nameof(IsMandatory));
                }
            }
        }

        /// <summary>
        /// This is not mandatory because legacy analysis code mappings wont have this value, primarily
        /// for editing the value on the authentication screen
        /// </summary>
        [JsonProperty("wacmid")]
        public long ObbezoWABAnalysisCodeMappingID
        {
            // Reads 0 when the JSON omits "wacmid", as legacy mappings do.
            get { return obbezoWABAnalysisCodeMappingID; }
            set
            {
                if (obbezoWABAnalysisCodeMappingID != value)
                {
                    obbezoWABAnalysisCodeMappingID = value;
                    OnPropertyChanged(nameof(ObbezoWABAnalysisCodeMappingID));
                }
            }
        }


        /// <summary>
        /// This is not implmeneted at present and should be ignored.
        ///
        /// Sage-based matter.
        /// </summary>
        [JsonProperty("isi")]
        public bool IsInspection
        {
            // Still read and written as "isi".
            get { return isInspection; }
            set
            {
                if (isInspection != value)
                {
                    isInspection = value;
                    OnPropertyChanged(nameof(IsInspection));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass nameof the property, so a rename keeps the event name in step. The
        /// null-conditional call skips raising when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fields start at 0, false or null, so assigning those values to a new object raises no
        /// notification.
        /// </summary>
        private long analysisCodeID;
        private string propertyName;
        private string friendlyClassName;
        private long slotIndex;
        private string friendlyPropertyName;
        private string mappingValue;
        private bool isMandatory;
        private long obbezoWABAnalysisCodeMappingID;
        private bool isInspection;
    }
}
