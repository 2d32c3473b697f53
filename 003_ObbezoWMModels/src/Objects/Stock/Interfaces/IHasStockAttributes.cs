/*
 * Shared shape for objects carrying stock details: a read-only identification number and stock
 * item, plus a settable alternate reference, optional use-by and sell-by dates, and observable
 * batch attributes.
 */
using System.Collections.ObjectModel;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Stock.Interfaces;

public interface IHasStockAttributes
{
    string IdentificationNo { get; }

    string? AlternateReference { get; set; }

    DateTime? UseByDate { get; set; }

    DateTime? SellByDate { get; set; }

    ObservableCollection<TraceItemBatchAttribute> TraceItemBatchAttributes { get; set; }

    StockItem StockItem { get; }
}
