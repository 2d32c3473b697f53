/*
 * Adds text search to a flat list. Setting FilterText to a new value, compared ordinally, filters
 * ListItems to items whose SearchFunction matches the text. Setting it to null or empty clears the
 * filter.
 */
using FormsToolkit;
using Obbezo.WM.Models.Interfaces;
using System;

namespace Obbezo.WM.ViewModels.Base
{
    public abstract class BaseListWithSearchVM<T, TRepo> : BaseListVM<T, TRepo>
        where T : ISearchable<T>
    {
        public BaseListWithSearchVM(TRepo repo, IErrorHandler errorHandler) : base(repo, errorHandler)
        {
        }

        #region Filter

        private string _FilterText;

        public string FilterText
        {
            get { return _FilterText; }
            set
            {
                if (String.Equals(_FilterText, value, StringComparison.Ordinal))
                    return;

                if (String.Equals(_FilterText, value, StringComparison.Ordinal))
                    return;

                if (value != _FilterText)
                {
                    _FilterText = value;
                    OnPropertyChanged("FilterText");
                    FilterList();
                }
            }
        }

        #endregion Filter

        #region Helpers

        protected override void FilterList()
        {
            if (string.IsNullOrEmpty(FilterText))
            {
                ListItems.ClearFilter();
                return;
            }

            // The lambda reads FilterText each time it is called, so matching always uses the
            // current text.
            ListItems.Filter(c => c.SearchFunction(c, FilterText));
        }

        #endregion Helpers
    }
}
