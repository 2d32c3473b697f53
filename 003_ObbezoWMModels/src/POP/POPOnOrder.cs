namespace Obbezo.WM.Models.POP;

/// <summary>
/// A purchase order line still to be received for a stock item.
/// </summary>
public class POPOnOrder
{
    public long POPOrderReturnLineID { get; set; }
    public long StockItemID { get; set; }
    public long WarehouseID { get; set; }
    public string WarehouseName { get; set; }
    public string DocumentNo { get; set; }
    public string SupplierAccountName { get; set; }
    public string SupplierDocumentNo { get; set; }
    public DateTime DocumentDate { get; set; }
    public decimal LineQuantity { get; set; }
    public decimal OutstandingQuantity { get; set; }
}
