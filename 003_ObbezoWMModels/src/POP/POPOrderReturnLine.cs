using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.POP;

/// <summary>
/// A purchase order (or return) line to receive; ForeignID is its POPOrderReturnLineID.
/// </summary>
public class POPOrderReturnLine : ReceiveListItem
{
    public long POPOrderReturnLineID => ForeignID;
    public DateTime? DeliveryDate { get; set; }
    public bool AllowOverReceive { get; set; }

    /// <summary>
    /// Below the expected quantity a line can always take more; beyond it only when over-receiving
    /// is allowed.
    /// </summary>
    public bool IncreaseQuantityAllowed => CanIncreaseQuantity && (AllowOverReceive || QuantitySelected < ExpectedQuantity);
}
