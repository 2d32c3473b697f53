/*
 * Static helpers for traceable items: they merge incoming items into an existing list in place,
 * reject serial numbers that are already selected, and work out a use-by date from a stock item's
 * shelf life. During the merge, a new TraceableItem instance serves as the equality comparer, so
 * its comparison decides which items count as the same.
 */
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Stock;
using System.Collections.Generic;
using System.Linq;

namespace Obbezo.WM.Models.Coordinators
{
    public static class SerialsCoordinator
    {
        /// <summary>
        /// When includesExisting is true, items is the full set: matching entries take the incoming
        /// quantity and entries missing from items are removed. When it is false, items are
        /// additions and their quantities are added. For example, an existing quantity of 2 with 3
        /// incoming gives 3 or 5. New items are always appended.
        /// </summary>
        public static void MergeTraceableItemLists(IList<TraceableItem> TraceableItems, IEnumerable<TraceableItem> items, bool includesExisting)
        {
            var newItems = items.Except(TraceableItems, new TraceableItem());
            var matchingItems = TraceableItems.Intersect(items, new TraceableItem());

            foreach (var existing in matchingItems)
            {
                TraceableItem backendItem = null;

                // The match is found by TraceableItemID when the existing item has one, and
                // otherwise by identification number and alternate reference.
                if (existing.TraceableItemID != 0)
                {
                    backendItem = items.FirstOrDefault(c => c.TraceableItemID == existing.TraceableItemID);
                }

                if (backendItem == null)
                {
                    backendItem = items.FirstOrDefault(c => c.IdentificationNo == existing.IdentificationNo && c.AlternateReference == existing.AlternateReference);
                }

                if (includesExisting)
                {
                    existing.QuantitySelected = backendItem.QuantitySelected;
                }
                else
                {
                    existing.QuantitySelected += backendItem.QuantitySelected;
                }
            }

            foreach (TraceableItem newTraceable in newItems)
            {
                TraceableItems.Add(newTraceable);
            }

            if (includesExisting)
            {
                // ToArray takes a snapshot first, so the list is not changed while Except is still
                // enumerating it.
                var itemsToRemove = TraceableItems.Except(items, new TraceableItem()).ToArray();
                for (var ii = itemsToRemove.Count()-1; ii >= 0; ii--)
                {
                    TraceableItems.Remove(itemsToRemove[ii]);
                }
            }
        }

        /// <summary>
        /// Applies only to serial-tracked stock. It throws when an identification number has a
        /// positive selected quantity in both sequences, and each such number appears once in the
        /// message.
        /// </summary>
        public static void ValidateAddSerial(StockItem StockItem, IEnumerable<TraceableItem> itemsToAdd, IEnumerable<TraceableItem> existingItems)
        {
            if (StockItem.TraceableType == TraceableType.Serial)
            {
                var idNumbers = itemsToAdd.Where(c => (c.QuantitySelected > 0)).Select(c => c.IdentificationNo)
                            .Intersect(existingItems.Where(c => (c.QuantitySelected > 0)).Select(c => c.IdentificationNo));

                if (idNumbers.Count() > 0)
                {
                    throw new ExceptionNoExternalLogging("The following items are already selected: " + string.Join(", ", idNumbers.ToArray()));
                }
            }
        }

        /// <summary>
        /// Only shelf life types 1 (weeks), 2 (months) and 3 (years) give a date, counted from
        /// today. For example, a shelf life of 2 with type 2 gives today plus two months. A zero
        /// shelf life, a zero type or any other type returns DateTime.MinValue.
        /// </summary>
        public static System.DateTime SetUseByShelfLife(StockItem StockItem)
        {
            var useBestByDate = System.DateTime.MinValue;
            try
            { 
            if (StockItem.ShelfLife != 0 && StockItem.ShelfLifeTypeID != 0)
            {
                switch (StockItem.ShelfLifeTypeID)
                {

                    case 0:
                        useBestByDate = System.DateTime.Today.AddDays(StockItem.ShelfLife);
                        break;
                    case 1:
                        useBestByDate = System.DateTime.Today.AddDays(StockItem.ShelfLife*7);
                        break;
                    case 2:
                        useBestByDate = System.DateTime.Today.AddMonths(StockItem.ShelfLife);
                        break;
                    case 3:
                        useBestByDate = System.DateTime.Today.AddYears(StockItem.ShelfLife);
                        break;
                }
            }}
            catch
            {
            throw;
            }
            return useBestByDate;
        }

    }
}
