/*
 * Builds a BuildKitRequest from the add-stock builder's current state, adding the kit ID passed by
 * the caller.
 */
using Obbezo.WM.Models.Objects.Stock.Requests;
using System.Linq;

namespace Obbezo.WM.Models.Objects.Kitting.Requests
{
    public class PostKitRequestBuilder : PostAddStockRequestBuilder
    {
		protected override bool RequiresSerialsOnAdd => base.RequiresSerialsOnAdd;
		public BuildKitRequest CreateRequest(long KitID)
        {
            // BinItemID becomes 0 when no BinItem is set. ToList copies TraceableItems into a new
            // list, so later changes to the builder's collection don't reach the request.
            return new BuildKitRequest()
            {
                BinItemID = BinItem?.BinItemID ?? 0,
                StockItemID = StockItemID,
                BinName = BinName,
                QuantitySelected = QuantitySelected,
                TraceableItems = TraceableItems.ToList(),
                KitID = KitID,
            };
        }
    }
}
