/*
 * A kit entry with its stock item, traceable type, quantity and traceable items. It has no JSON
 * attributes, so the property names serialize as written.
 */
using System.Collections.Generic;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class TraceableKitRequest
    {
        public long ObbezoKitID { get; set; }
        public long StockItemID { get; set; }
        public TraceableType TraceableType { get; set; }
        public List<TraceableItem> TraceableItems { get; set; }
        public decimal Quantity { get; set; }
    }
}
