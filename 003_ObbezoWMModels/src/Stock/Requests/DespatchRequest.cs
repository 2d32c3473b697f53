/*
 * Carries everything for one despatch: the pick items being sent, the despatch date, boxes,
 * courier, signature data and traceable kit requests. It holds no logic; every member is a plain
 * settable property.
 */
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using System;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Stock.Requests
{
    public class DespatchRequest
    {
        public IEnumerable<PickItemRequest> PickListItems { get; set; }

        public DateTime DespatchDate { get; set; }

        public long HeaderForeignID { get; set; }

        public bool AutoSerials { get; set; }

        public List<ShippingContainer> Boxes { get; set; }

        public int NumberOfBoxes { get; set; }

        public string SelectedCourier { get; set; }

        /// <summary>
        /// Free-form key and value pairs; nothing here limits which keys may appear.
        /// </summary>
        public Dictionary<string, string> AdditionalInfo { get; set; }

        public string SignedBy { get; set; }

        public string SignatureJson { get; set; }

        public IEnumerable<TraceableKitRequest> TraceableKitRequests { get; set; }
    }
}
