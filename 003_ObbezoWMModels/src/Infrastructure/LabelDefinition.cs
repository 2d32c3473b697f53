/*
 * Describes a stored label definition keyed by LabelDefinitionID and tagged with a target and a
 * context. It is tied by ID to a customer, product group and stock item.
 */
using Obbezo.WM.Models.Classes;
using SQLite;

namespace Obbezo.WM.Models.Infrastructure
{
    public class LabelDefinition
    {
        [PrimaryKey]
        public long LabelDefinitionID { get; set; }

        public string LabelName { get; set; }

        public LabelTarget Target { get; set; }
        public LabelContext Context { get; set; }

        public long CustomerID { get; set; }

        public long ProductGroupID { get; set; }

        public long StockItemID { get; set; }
    }
}
