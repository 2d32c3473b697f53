/*
 * Builds a predicate that picks the label definitions fitting a stock record, and maps a stock
 * item to its label target.
 */
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using System.Linq.Expressions;

namespace Obbezo.WM.Models.Classes;

public static class LabelTools
{
    public static Func<LabelDefinition, bool> GetLabelSearchExpression(IStockQuantityRecord? item)
    {
        // Starts from false so each Or adds an alternative; a definition matches if any branch
        // holds.
        Expression<Func<LabelDefinition, bool>> searchExpression = PredicateBuilder.False<LabelDefinition>();

        if (item?.StockItem == null)
        {
            // Simple case, since there is no item, we just return only labels that are for free text
            searchExpression = PredicateBuilder.Or(searchExpression, c => c.Target == LabelTarget.FreeTextItem);
        }
        else
        {
            // Labels for this stock item and for its product group both match, alongside the
            // generic traceable or non-traceable label whose product group and stock item are 0.
            searchExpression = PredicateBuilder.Or(searchExpression, c => c.StockItemID == item.StockItem.StockItemID && c.Target == LabelTarget.SpecificStockItem);
            searchExpression = PredicateBuilder.Or(searchExpression, c => c.ProductGroupID == item.StockItem.ProductGroupID && c.Target == LabelTarget.SpecificProductGroup);
            if (item.IsTraceable)
            {
                searchExpression = PredicateBuilder.Or(searchExpression, c => c.ProductGroupID == 0 && c.StockItemID == 0 && c.Target == LabelTarget.TraceableStock);
            }
            else
            {
                searchExpression = PredicateBuilder.Or(searchExpression, c => c.ProductGroupID == 0 && c.StockItemID == 0 && c.Target == LabelTarget.NonTraceableStock);
            }
        }

        // Compiling yields a delegate, so the result filters in-memory sequences rather than being
        // passed on as an expression.
        return searchExpression.Compile() ;
    }

    public static LabelTarget GetLabelTarget(StockItem item)
    {
        // Every traceable type except NonTraceable counts as traceable here, while the search
        // above goes by the record's IsTraceable.
        return item.TraceableType != TraceableType.NonTraceable ? LabelTarget.TraceableStock : LabelTarget.NonTraceableStock;
    }
}
