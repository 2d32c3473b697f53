using PropertyChanged;
using System.Collections.Generic;
using System.Linq;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// Fody adds change notification to the setters. Assigning a new TraceableItems list raises
    /// PropertyChanged, but adding to the existing list does not.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class TraceableItemCollection
    {
        public TraceableItemCollection()
        {
        }

        /// <summary>
        /// Copies the items into a new list, so later changes to the source sequence are not seen
        /// here; a null sequence throws.
        /// </summary>
        public TraceableItemCollection(IEnumerable<TraceableItem> items)
        {
            TraceableItems = items.ToList();
        }

        /// <summary>
        /// Used as an identifier for this Traceable Item Collection 
        /// e.g. Db.PickList.SourceDocumentForeignID in the case of a FIFO Term at warehouse transfer that is loaded onto a works order
        /// </summary>
        public string ForeignID { get; set; }

        /// <summary>
        /// Gets or sets the Traceable Item List.
        /// </summary>
        /// <value>
        /// The Traceable Item List.
        /// </value>
        public List<TraceableItem> TraceableItems { get; set; }
    }
}
