/*
 * Request body that adds a quantity to, or updates, a works-order line from a bin item under a
 * change reason, with any traceable items involved.
 */
using System.Collections.Generic;

namespace Obbezo.WM.Models.Objects.WorksOrders.Requests
{
    public class AddUpdateWorksOrderLineModel
    {
        public long WorksOrderID { get; set; }
        public long BinItemID { get; set; }
        public decimal Quantity { get; set; }
        public long ChangeReasonID { get; set; }
        public List<TraceableItemToWorksOrderLineUpdate> TraceableItems { get; set; }
    }
}
