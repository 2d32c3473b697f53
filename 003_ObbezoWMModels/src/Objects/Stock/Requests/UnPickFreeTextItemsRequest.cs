/*
 * Pairs a pick type with a foreign ID for un-picking free-text items.
 */
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class UnPickFreeTextItemsRequest
    {
        public PickListItem.PickTypeEnum PickType { get; set; }

        public long ForeignID { get; set; }
    }
}
