/*
 * Defines the id-based backflush payload: stock item, quantity, warehouses, work order,
 * finished-item bin and shipping container, with finished traceable items and component pick
 * requests that each carry a line type.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock;


namespace Obbezo.WM.Models.Objects.WorksOrders.Requests;


public class BackFlushTraceableItemRequest : PickItemRequest
{
    /// <summary>
    /// Written to JSON under the key bflt as an int, alongside the pick fields it inherits.
    /// </summary>
    [DataMember]
    [JsonProperty("bflt")]
    public int BackFlushLineType { get; set; }
}


public class BackflushRequest
{
    public long StockItemID { get; set; }

    public decimal Quantity { get; set; }

    public long FinishedGoodsWarehouseID { get; set; }
    public string Reference { get; set; }
    public string SecondReference { get; set; }
    public long SiWorkOrderID { get; set; }

    public long ShippingContainerID { get; set; }
    public ShippingContainerType ShippingContainerType { get; set; }
    public string ShippingContainerNumber { get; set; }
    public string FinishedItemBinName { get; set; }
    public long FinsihedItemBinItemID { get; set; }
    public long ComponentWarehouseID { get; set; }
    /// <summary>
    /// Finished traceable items go here; component picks go in the next list.
    /// </summary>
    public List<TraceableItem> TraceableItems { get; set; }
    public List<BackFlushTraceableItemRequest> ComponentBackFlushTraceableItems { get; set; }
}
