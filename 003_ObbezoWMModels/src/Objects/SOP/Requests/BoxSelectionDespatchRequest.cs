/*
 * Despatch request built from box selection. Only the DataMember properties take part in
 * DataContract serialization. Boxes starts as an empty list that callers can add to directly,
 * while TraceableKits stays null until assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;

namespace Obbezo.WM.Models.Objects.SOP.Requests
{
    [DataContract]   
    public class BoxSelectionDespatchRequest
    {
        [DataMember]
        public List<ShippingContainer> Boxes { get; set; } = new List<ShippingContainer>();
        [DataMember]
        public bool IsDespatchAllPicked { get; set; }
        [DataMember]
        public int NumberOfBoxes { get; set; }
        [DataMember]
        public List<TraceableKitRequest> TraceableKits { get; set; }
    }
}
