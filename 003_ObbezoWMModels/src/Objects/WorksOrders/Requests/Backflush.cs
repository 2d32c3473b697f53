/*
 * Describes one backflush by readable keys (works order number, stock code, warehouse and bin
 * names) with a quantity, shipping container details and traceable item requests.
 */
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Stock.Requests;

namespace Obbezo.WM.Models.Objects.WorksOrders.Requests;

public class Backflush
{
    public string WorksOrderNumber { get; set; }
    public string StockCode { get; set; }
    public decimal Quantity { get; set; }
    public string ShippingContainerNumber { get; set; }
    public ShippingContainerType ShippingContainerType { get; set; }
    public string FinishedItemWarehouse { get; set; }
    public string FinishedItemBinName { get; set; }
    public List<TraceableItemRequest> TraceableItems { get; set; }
}
