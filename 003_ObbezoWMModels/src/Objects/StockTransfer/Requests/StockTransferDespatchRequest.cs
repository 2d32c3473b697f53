/*
 * Despatch of a stock transfer: the transfer model plus one transfer-stock request per item.
 */
using System.Collections.Generic;
using Obbezo.WM.Models.Stock.Requests;

namespace Obbezo.WM.Models.Objects.StockTransfer.Requests
{
    public class StockTransferDespatchRequest
    {
        public StockTransferModel StockTransfer { get; set; }
        public IEnumerable<PostTransferStockRequest> TransferItems { get; set; }
    }
}
