/*
 * Posts counted values for a stocktake as three nested levels. The request names the stocktake and
 * lists count items, and each count item has a selected quantity and its own traceable items.
 * Traceable items carry identification numbers, an unassigned flag, optional sell-by and use-by
 * dates and batch attributes.
 */
using System;
using System.Collections.Generic;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class PostStocktakeBinValuesRequest
    {
        public long StocktakeID { get; set; }

        public IEnumerable<PostStocktakeCountItem> CountItems { get; set; }
    }

    public class PostStocktakeCountItem
    {
        public long StocktakeCountItemID { get; set; }

        public decimal QuantitySelected { get; set; }

        public bool IsDirectCountOnBatchItem { get; set; }

        public IEnumerable<PostStocktakeTraceItem> TraceableItems { get; set; }
    }

    public class PostStocktakeTraceItem
    {
        public long TraceableItemID { get; set; }

        public decimal QuantitySelected { get; set; }

        public string IdentificationNo { get; set; }

        public string UniqueDuplicateIDNo { get; set; }

        public bool IsUnAssigned { get; set; }

        /// <summary>
        /// Both dates are nullable, so an item without them sends null rather than a default date.
        /// </summary>
        public DateTime? SellByDate { get; set; }

        public DateTime? UseByDate { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<TraceItemBatchAttribute> TraceItemBatchAttributes { get; set; }
    }
}
