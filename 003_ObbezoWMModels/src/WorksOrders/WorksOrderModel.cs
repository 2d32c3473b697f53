using Newtonsoft.Json;
using System.Collections.Generic;

namespace Obbezo.WM.Models.WorksOrders
{
    /// <summary>
    /// Represents a works order from the perspective of the API we are using
    /// </summary>
    public class WorksOrderModel
    {
        /// <summary>
        /// Every field here, including quantity, dates and IDs, is a string passed through as
        /// given; nothing here parses or checks it. With no JsonProperty names, the C# names are
        /// the JSON keys, so renaming a property changes the payload.
        /// </summary>
        public string SpecificWorksOrderNumber { get; set; }
        public string BOMStockCode { get; set; }
        public string FinishedGoodsWarehouseName { get; set; }
        public string ComponentWarehouseName { get; set; }
        public string WOQuantity { get; set; }
        public string WOStartDate { get; set; }
        public string WODueDate { get; set; }
        public string WOName { get; set;}
        public string WOComments { get; set;}
        public string SpareText1 { get; set; }
        public string SpareText2 { get; set; }
        public string SpareText3 { get; set; }
        public string SpareText4 { get; set; }
        public string SpareText5 { get; set; }
        public string SpareMemo1 { get; set; }
        public string SpareMemo2{ get; set; }
        public string SOPOrderReturnLineID { get; set; }

        /// <summary>
        /// This is similar to order number on the sales order, its actually hooked up correctly to the database
        /// </summary>
        public string SOPWorksOrderText { get; set; }

        /// <summary>
        /// this is similar to line item order number, not actually links to the database
        /// </summary>
        public string SOPLineWorksOrderText { get; set; }
        public string WorkshopName { get; set; }
        public string JobNumber { get; set; } 
        public string CostHeaderCode { get; set; }
        /// <summary>
        /// Null unless assigned, so create the list before adding traceable items.
        /// </summary>
        public List<FinishedItemTraceableItem> FinishedItemTraceableItems { get; set; }
    }


    /// <summary>
    /// Represents a specific non-numerically serialized serial number or batch number, for putting/posting to the serverside API as part
    /// of works order goods ins or other whole works order operations.
    /// </summary>
    [JsonObject("TraceableItem")]
    public class FinishedItemTraceableItem
    {
        /// <summary>
        /// The stockitem the traceable item relative to
        /// </summary>
        public long StockItemID { get; set; }

        /// <summary>
        /// The identifier of the traceable item
        /// </summary>
        public long TraceableItemID { get; set; }

        /// <summary>
        /// The quantity of the traceable item
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// The alphanumeric serial or batch number (throughout the system they are known better as identification numbers) that we are assigning to the system
        /// </summary>
        public string IdentificationNo { get; set; }
    }

    /// <summary>
    /// Declares no members.
    /// </summary>
    public class WorksOrderPickedItem{}
}
