using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.POP;

/// <summary>
/// A purchase order (or return) line to receive; ForeignID is its POPOrderReturnLineID.
/// </summary>
public class POPOrderReturnLine : ReceiveListItem, ISearchable<POPOrderReturnLine>
{
    public long POPOrderReturnLineID => ForeignID;
    [System.Runtime.Serialization.DataMember] public DateTime? DeliveryDate { get; set; }
    public bool IsDeliveryDateVisible => DeliveryDate.HasValue;
    public List<long> POPOrderReturnLineIDList => POPOrderReturnLineIDs;
    Func<POPOrderReturnLine, string, bool> ISearchable<POPOrderReturnLine>.SearchFunction => (c, s) => SearchFunction(c, s);
    public bool AllowOverReceive { get; set; }

    /// <summary>
    /// Below the expected quantity a line can always take more; beyond it only when over-receiving
    /// is allowed.
    /// </summary>
    public bool IncreaseQuantityAllowed => CanIncreaseQuantity && (AllowOverReceive || QuantitySelected < ExpectedQuantity);
}
