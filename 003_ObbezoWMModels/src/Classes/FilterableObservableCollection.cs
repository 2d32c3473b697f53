/*
 * Keeps a master list of every item beside the shown list that the base collection holds, and
 * rebuilds the shown list from the master whenever Filter, ClearFilter or Reset runs. Each rebuild
 * clears the shown list, adds the chosen items as one Reset change, raises the count notifications
 * and then the Filtered event. Reset replaces the master list and either shows it all or reapplies
 * the last filter. Items added or removed directly on the shown list do not change the master
 * list.
 */
using MvvmHelpers;
using Obbezo.WM.Models.Interfaces;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Obbezo.WM.Models.Classes
{
    /// <summary>
    /// An observable collection which can be filtered
    /// </summary>
    public class FilterableObservableCollection<T> : ObservableRangeCollection<T>, INotifyCollectionReset
    {
        /// <summary>
        /// Master list; only the constructors and Reset change its contents.
        /// </summary>
        readonly List<T> _allItems;
        /// <summary>
        /// Last non-null filter passed to Filter; ClearFilter leaves it set, so Reset with
        /// clearFilter false reapplies it.
        /// </summary>
        Func<T, bool>? _filter;

        public int AllItemsCount { get { return _allItems.Count; } }

        /// <summary>
        /// The master list's items that are shown or that the filter in use hides; one taken off the
        /// shown list (Remove) is not among them.
        /// </summary>
        public IEnumerable<T> AllItems
        {
            get
            {
                // Filtering is true when a filter is stored and no item it rejects is currently
                // shown. Example: master A, B, C, filter keeps A and B, then B is removed from the
                // shown list; filtering is true and the result is A and C. After ClearFilter, C is
                // shown though rejected, so filtering is false and only shown items return.
                var filtering = _filter != null && !_allItems.Any(i => !_filter(i) && Contains(i));
                return _allItems.Where(i => Contains(i) || filtering && !_filter(i));
            }
        }

        public FilterableObservableCollection()
        {
            _allItems = [];
        }

        public event EventHandler Filtered;

        public string VisibleItemsCountText { get { return Count <= 0 ? "" : Count.ToString() ; } }

        int _visibleItemsCount;
		/// <summary>
		/// The getter always reports Count; the setter only compares the value with the last
		/// reading before raising the change notification.
		/// </summary>
		public int VisibleItemsCount { get { 
                _visibleItemsCount = Count ;
                return _visibleItemsCount ;  
        } 
            set {
                if (_visibleItemsCount == value)
                    return;

                _visibleItemsCount = Count;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisibleItemsCount)));
        } }

        public FilterableObservableCollection(IEnumerable<T> items) : base(items)
        {
            _allItems = [.. items];
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllItemsCount)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisibleItemsCount)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisibleItemsCountText)));
        }

        public void ForAllChildren(Action<T> action)
        {
            // On UWP the action runs on each item in order on the calling thread; elsewhere PLINQ
            // runs it on several threads in no set order, so the action must allow that.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.UWP)
            {
                foreach (T item in _allItems)
                {
                    action.Invoke(item);
                }
            }
            else
            {
                _allItems.AsParallel().ForAll(action);
            }
        }

        public void Filter(Func<T, bool> filter)
        {
            Clear();
            IEnumerable<T> filteredList = _allItems;
            if (filter != null)
            {
                // A null filter shows every master item and leaves the stored filter unchanged.
                filteredList = filteredList.Where(c => filter(c));
                _filter = filter;
            }
            AddRange(filteredList, NotifyCollectionChangedAction.Reset);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisibleItemsCount)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisibleItemsCountText)));
            Filtered?.Invoke(this, new EventArgs());
        }

        public void ClearFilter()
        {
            Clear();
            AddRange(_allItems, NotifyCollectionChangedAction.Reset);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisibleItemsCount)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisibleItemsCountText)));
            Filtered?.Invoke(this, new EventArgs());
        }

        public void Reset(IEnumerable<T>? items, bool clearFilter = true)
        {
            _allItems.Clear();
            if (items != null)
            {
                _allItems.AddRange(items);
            }
            if (clearFilter)
            {
                ClearFilter();
            }
            else
            {
                // Reapplies the stored filter to the new items; if none was ever set, Filter(null)
                // shows them all.
                Filter(_filter);
            }
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(AllItemsCount)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisibleItemsCount)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisibleItemsCountText)));
        }


        public void Sort(Func<T, object> selector)
        {
            // Sorts only the shown items, then moves the i-th sorted item to position i, so
            // positions already filled are not disturbed. The master list keeps its order, so the
            // next Filter or ClearFilter shows master order again.
            List<T> filteredList = [.. this.OrderBy(selector)];
            for (int i = 0; i < filteredList.Count(); i++)
            {
                Move(IndexOf(filteredList[i]), i);
            }
        }


    }
}
