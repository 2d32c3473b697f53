/*
 * Wraps a list of transfer receipt items, each holding one transfer stock post request.
 */
using Obbezo.WM.Models.Stock.Requests;

namespace Obbezo.WM.Models.Objects.Transfer.Requests;

public class TransferReceiptRequest
{
    public List<TransferReceiptItem> ReceiptItems { get; set; }
}

public class TransferReceiptItem
{
    public PostTransferStockRequest PostTransferStockRequest { get; set; }
}
