/*
 * Shapes the reply to a despatch: a result code with the receipt and return ids, document numbers
 * and a message, plus per-item lines and any kit build requests.
 */
namespace Obbezo.WM.Models.Objects.Stock.Responses;

public  class DespatchResult
{
    public Classes.Enums.SuccessResult Result { get; set; }
    public long SOPDespatchReceiptID { get; set; }
    public long SOPOrderReturnID { get; set; }
    public string DocumentNo { get; set; }
    public string DespatchReceiptNo { get; set; }
    public string Message { get; set; }
    /// <summary>
    /// Null unless assigned, as is BuildKitRequests, so readers must check before iterating.
    /// </summary>
    public List<DespatchItemResult> DespatchedItems { get; set; }
    public List<Kitting.Requests.BuildKitRequest> BuildKitRequests { get; set; }

}

/// <summary>
/// One despatched line; its ids default to zero when unset.
/// </summary>
public class DespatchItemResult
{
    public long TraceableItemID { get; set; }
    public decimal Quantity { get; set; }

    public long ItemID { get; set; }
    public long BinItemID { get; set; }

    public long ForeignID { get; set; }
}
