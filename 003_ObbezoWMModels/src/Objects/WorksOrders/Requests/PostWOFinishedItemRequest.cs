/*
 * Extends the add-stock post with the works order finished item id, sent under the JSON key wofid.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.WorksOrders;

namespace Obbezo.WM.Models.Objects.WorksOrders.Requests;

public class PostWOFinishedItemRequest : PostAddStockRequest
{
    [JsonProperty("wofid")]
    public long SiWorksOrderFinishedItemID { get; set; }
}
