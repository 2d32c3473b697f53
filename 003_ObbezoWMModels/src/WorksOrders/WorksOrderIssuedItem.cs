namespace Obbezo.WM.Models.WorksOrders;

/// <summary>
/// Contains the representation of an issued item raised in some form of backflush on a works order, containing the
/// serial number or batch number that was issued.
/// 
/// Backflush Works Orders use the BackFlushTraceableItem instead
/// </summary>
public class WorksOrderIssuedItem
{

}
