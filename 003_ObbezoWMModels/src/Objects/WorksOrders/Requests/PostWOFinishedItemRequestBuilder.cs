/*
 * Builds a works order finished-item post from state held by the add-stock builder. The
 * constructor fixes the receipt type to WOP. CreateRequest copies the bin, stock, quantity,
 * traceable items and current box into a new request with the finished item id passed in.
 * CreateRequest does not read ComponentTraceableItems.
 */
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;

namespace Obbezo.WM.Models.Objects.WorksOrders.Requests;

public class PostWOFinishedItemRequestBuilder : PostAddStockRequestBuilder
{
    public PostWOFinishedItemRequestBuilder()
    {
        ReceiptType = ReceiveListItem.ReceiptTypeEnum.WOP;
    }


    /// <summary>
    /// Returns the base value unchanged, so this override keeps the inherited behaviour.
    /// </summary>
    protected override bool RequiresSerialsOnAdd => base.RequiresSerialsOnAdd;

    private IEnumerable<BackFlushTraceableItem> _componentTraceableItems;

    /// <summary>
    /// A null BinItem gives a bin item id of 0. ToList makes a new list and throws if
    /// TraceableItems is null.
    /// </summary>
    public PostWOFinishedItemRequest CreateRequest(long SiWorksOrderFinishedItemID)
    {
        return new PostWOFinishedItemRequest
        {
            BinItemID = BinItem?.BinItemID ?? 0,
            StockItemID = StockItemID,
            BinName = BinName,
            QuantitySelected = QuantitySelected,
            TraceableItems = TraceableItems.ToList(),
            SiWorksOrderFinishedItemID = SiWorksOrderFinishedItemID,
            Box = CurrentBox
        };
    }

    public IEnumerable<BackFlushTraceableItem> ComponentTraceableItems
    {
        get => this._componentTraceableItems;
        // Skips notification when the same reference is assigned again.
        set
        {
            if (Equals(this._componentTraceableItems, value))
                return;
            this._componentTraceableItems = value;
            this.OnPropertyChanged(nameof(ComponentTraceableItems));
        }
    }
}
