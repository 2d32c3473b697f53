/*
 * Combines collection-change and property-change notification with read-only counts of all items
 * and of visible items.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace Obbezo.WM.Models.Interfaces
{
    public interface INotifyCollectionReset : INotifyCollectionChanged, INotifyPropertyChanged
    {
        public int AllItemsCount { get; }
        public int VisibleItemsCount { get; }
    }
}
