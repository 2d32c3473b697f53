/*
 * Adds search to a list of groups, where each group is itself a filterable collection of
 * searchable items. Setting FilterText filters the items inside the groups through their
 * SearchFunction and then keeps only groups whose Count is above zero. Setting it to null or empty
 * clears the item filters instead. SelectedSubItem tracks an item inside a group the same way the
 * base SelectedItem does: it runs ItemSelectedCommand unless IsFocusing is set, and it raises
 * ActiveSubItemChanged.
 */
using FormsToolkit;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Base
{
    public abstract class BaseGroupedListWithSearchVM<TGroup, T, TRepo>
        : BaseListVM<TGroup, TRepo>
        where T : ISearchable<T>
        where TGroup : FilterableObservableCollection<T>
    {
        public BaseGroupedListWithSearchVM(TRepo repo, IErrorHandler errorHandler) : base(repo, errorHandler)
        {
        }

        #region Filter

        private string _FilterText;

        public string FilterText
        {
            get { return _FilterText; }
            // An equal value, compared ordinally, does nothing. A new value raises HasFilter
            // alongside FilterText so bindings on the filter state refresh, then refilters at
            // once.
            set
            {
                if (String.Equals(_FilterText, value, StringComparison.Ordinal))
                    return;

                if (String.Equals(_FilterText, value, StringComparison.Ordinal))
                    return;

                if (value != _FilterText)
                {
                    _FilterText = value;
                    OnPropertyChanged("HasFilter");
                    OnPropertyChanged("FilterText");
                    FilterList();
                }
            }
        }

        #endregion Filter

        #region Sub Items

        private T _selectedSubItem;

        public T SelectedSubItem
        {
            get { return _selectedSubItem; }
            set
            {
                if (Equals(_selectedSubItem, value))
                    return;
                if (Equals(_selectedSubItem, value))
                    return;

                _selectedSubItem = value;

                // A null selection is stored but raises no change notification, command or event,
                // so clearing the sub-selection is silent.
                if (value == null)
                    return;

                OnPropertyChanged("SelectedSubItem");
                if (IsFocusing == false)
                    ItemSelectedCommand?.Execute(value);
                // Raise event
                activeSubItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(value));
            }
        }

        private event EventHandler<SelectedItemChangedEventArgs> activeSubItemChanged;

        public event EventHandler<SelectedItemChangedEventArgs> ActiveSubItemChanged
        {
            add { activeSubItemChanged += value; }
            remove { activeSubItemChanged -= value; }
        }

        #endregion Sub Items

        #region Helpers

        protected virtual Func<T, bool> FilterFunction
        {
            // The lambda reads FilterText each time it is called, so matching always uses the
            // current text rather than the text when the property was read.
            get { return c => c.SearchFunction(c, FilterText); }
        }

        protected virtual bool HasFilter { get { return !string.IsNullOrEmpty(FilterText); } }

        protected override void FilterList()
        {
            if (!HasFilter)
            {
                ListItems.ForAllChildren(item => item.ClearFilter());
                // Once the item filters have changed, only groups whose Count is above zero are
                // kept.
                ListItems.Filter(c => c.Count > 0);

                return;
            }

            var function = FilterFunction;

            ListItems.ForAllChildren(item => item.Filter(function));
            ListItems.Filter(c => c.Count > 0);
        }

        #endregion Helpers
    }
}
