/*
 * Holds the result of adding stock: item and bin item ids, a quantity, and decimal quantities
 * keyed by string.
 */
namespace Obbezo.WM.Models.Objects.Stock;

public class AddStockActionResult
{
    public long ItemID { get; set; }

    public long BinItemID { get; set; }

    public decimal Quantity { get; set; }

    public Dictionary<string, decimal> SerialsAndQuantities { get; set; }
}
