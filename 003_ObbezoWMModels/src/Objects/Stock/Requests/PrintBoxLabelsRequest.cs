/*
 * Bindable request to print box labels. It holds a list of label requests and a flag to suppress
 * sending them to the printer, and both are serialized as data members under short JSON keys. Each
 * setter skips an unchanged value and otherwise raises PropertyChanged with the property's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    [DataContract]
    public class PrintBoxLabelsRequest : INotifyPropertyChanged
    {
        private List<PrintLabelRequest> _BoxLabels;
        private bool _SuppressSendToPrinter;

        [DataMember]
        [Newtonsoft.Json.JsonProperty("bl")]
        public List<PrintLabelRequest> BoxLabels
        {
            get => _BoxLabels;
            // List<T> does not override Equals, so this compares references. Assigning a different
            // list with the same contents still notifies, but editing the current list in place
            // raises nothing.
            set { if (Equals(_BoxLabels, value)) { return; } _BoxLabels = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(BoxLabels))); }
        }

        [DataMember]
        [Newtonsoft.Json.JsonProperty("psup")]
        public bool SuppressSendToPrinter
        {
            get => _SuppressSendToPrinter;
            set { if (_SuppressSendToPrinter == value) { return; } _SuppressSendToPrinter = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(SuppressSendToPrinter))); }
        }

        /// <summary>
        /// NonSerialized on the event's backing field keeps its subscribers out of field-based
        /// serialization of this object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);
    }
}
