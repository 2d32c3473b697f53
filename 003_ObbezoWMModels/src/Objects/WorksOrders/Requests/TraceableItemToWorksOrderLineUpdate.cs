/*
 * Names one traceable item by stock item, traceable ID and identification number, with the
 * quantity used on a works-order line update.
 */
using Newtonsoft.Json;

namespace Obbezo.WM.Models.Objects.WorksOrders.Requests
{

    [JsonObject("TraceableItem")]
    public class TraceableItemToWorksOrderLineUpdate
    {
        public long StockItemID { get; set; }
        public long TraceableItemID { get; set; }
        public decimal Quantity { get; set; }
        public string IdentificationNo { get; set; }

    }
}
