/*
 * Carries one works order material issue: order, line, warehouse, stock item, bin item and
 * allocation ids, the picked quantity and traceable items, each under a short JSON key.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.WorksOrders.Requests;

public class PostWorksOrderIssueRequest
{
    [JsonProperty("woid")]
    public long WorksOrderID { get; set; }

    [JsonProperty("wolid")]
    public long WorksOrderLineID { get; set; }

    [JsonProperty("wid")]
    public long WarehouseID { get; set; }

    [JsonProperty("siid")]
    public long StockItemID { get; set; }

    [JsonProperty("bid")]
    public long BinItemID { get; set; }

    [JsonProperty("id")]
    public long AllocationID { get; set; }

    [JsonProperty("q")]
    public decimal PickedQuantity { get; set; }

    /// <summary>
    /// Sent under the key serial and null unless assigned.
    /// </summary>
    [JsonProperty("serial")]
    public ObservableCollection<TraceableItem> TraceableItems { get; set; }
}
