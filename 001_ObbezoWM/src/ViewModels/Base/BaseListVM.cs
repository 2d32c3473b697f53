/*
 * Base for view models that load a list into a FilterableObservableCollection and expose
 * selection, refresh and an empty-list flag. LoadData runs the subclass's LoadDataInternal through
 * LoadAction off the UI thread. SetListItems then queues the reset of ListItems onto the main
 * thread, marks the list as loaded and reapplies the subclass's FilterList; PushData follows the
 * same path with data the caller already has. RefreshCommand asks for confirmation when
 * HasUnsavedChanged is true, then runs BeforeRefresh and reloads while keeping filters. Selecting
 * an item runs ItemSelectedCommand and raises ActiveItemChanged.
 */
using FormsToolkit;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Base
{
    public abstract class BaseListVM<T, TRepo> : BaseNavigationViewModel<TRepo>
    {
        public BaseListVM(TRepo repo, IErrorHandler errorHandler) : base(repo, errorHandler)
        {
            // Filtering changes what ListItems shows, so IsListEmpty is re-raised whenever the
            // collection reports a filter pass.
            ListItems.Filtered += ListItems_Filtered;
        }

        private void ListItems_Filtered(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsListEmpty));
        }

        #region Processing

        private bool _IsProcessing;

        public bool IsProcessing
        {
            get { return _IsProcessing; }
            set
            {
                if (_IsProcessing == value)
                    return;

                if (_IsProcessing == value)
                    return;

                _IsProcessing = value;

                OnPropertyChanged();
            }
        }

        #endregion Processing

        #region Selected Item

        private T _selectedItem;
        /// <summary>
        /// While true, setting SelectedItem or SelectedSubItem still raises the change event but
        /// skips ItemSelectedCommand.
        /// </summary>
        protected bool IsFocusing = false;

        public T SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                if (Equals(_selectedItem, value))
                    return;

                _selectedItem = value;

                // A null value is stored silently: no notification, command or event.
                if (value == null)
                    return;

                OnPropertyChanged("SelectedItem");
                if (IsFocusing == false)
                    ItemSelectedCommand?.Execute(value);
                // Raise event
                activeItemChanged?.Invoke(this, new SelectedItemChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Clears the selection first so that selecting the item already selected still counts as a
        /// change and raises ActiveItemChanged. IsFocusing is held true around both sets so
        /// ItemSelectedCommand does not run.
        /// </summary>
        public void SetSelectedItem(T item)
        {
            IsFocusing = true;
            SelectedItem = default(T);
            SelectedItem = item;
            IsFocusing = false;
        }

        public string ActiveItemChangedEventName { get { return "ActiveItemChanged"; } }
        public abstract string LoadingMessage { get; }

        private event EventHandler<SelectedItemChangedEventArgs> activeItemChanged;

        public event EventHandler<SelectedItemChangedEventArgs> ActiveItemChanged
        {
            add { activeItemChanged += value; }
            remove { activeItemChanged -= value; }
        }

        #endregion Selected Item

        #region Items

        /// <summary>
        /// Set to true by the first SetListItems and not reset in this class. Until data has
        /// arrived IsListEmpty stays false, so an unloaded list is not shown as empty.
        /// </summary>
        private bool _HasLoaded;

        private bool HasLoaded
        {
            get { return _HasLoaded; }
            set
            {
                if (_HasLoaded == value)
                    return;

                if (_HasLoaded == value)
                    return;

                _HasLoaded = value;
                OnPropertyChanged(nameof(IsListEmpty));
                OnPropertyChanged(nameof(HasLoaded));
            }
        }

        public bool IsListEmpty { get { return HasLoaded && ListItems.Count == 0; } }

        private FilterableObservableCollection<T> _ListItems = new FilterableObservableCollection<T>();

        public FilterableObservableCollection<T> ListItems { get { return _ListItems; } }

        protected virtual void FilterList()
        {
        }

        #endregion Items

        #region Commands

        public abstract ICommand ItemSelectedCommand { get; }

        public ICommand RefreshCommand
        {
            get
            {
                // A new Command is built on every get. Declining the confirmation skips the
                // reload, but IsBusy is set false in both cases. LoadData(false) keeps the current
                // filters across the reload.
                return new Command(async () =>
                {
                    if (await EnsureRefreshSafe())
                    {
                        await BeforeRefresh();
                        await LoadData(false);
                    }
                    IsBusy = false;
                });
            }
        }

        protected virtual async Task BeforeRefresh()
        {
            await Task.Delay(0); //Stupid wrapper because we have to have an await somewhere
        }

        #endregion Commands

        #region Helpers

        private async Task<bool> EnsureRefreshSafe()
        {
            // The task completes only when the dialog's OnCompleted callback reports the answer,
            // or at once with true when nothing is unsaved.
            var tcs = new TaskCompletionSource<bool>();

            if (HasUnsavedChanged)
            {
                MessagingService.Current.SendMessage<MessagingServiceQuestion>("DisplayQuestion",
                    new MessagingServiceQuestion
                    {
                        Title = "Confirm",
                        Question =
                            "There are uncommitted changes on this list that will be lost if you refresh it, do you wish to continue?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = cont => { tcs.TrySetResult(cont); }
                    });
            }
            else
                tcs.TrySetResult(true); // no uncommitted changes, no need to confirm

            return await tcs.Task;
        }

        protected virtual bool HasUnsavedChanged { get { return false; } }

        public async Task LoadData(bool clearFilters = true)
        {
            try
            {
                // Exceptions from loading or from LoadAction are passed to ErrorHandler here
                // rather than thrown to the caller. PushData has no such catch, so its failures
                // reach the caller.
                await LoadAction(async () =>
                {
                    var data = await LoadDataInternal();
                    SetListItems(data, clearFilters);
                }, LoadingMessage);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, "", false);
            }
        }

        protected abstract Task<IEnumerable<T>> LoadDataInternal();

        public async Task PushData(IEnumerable<T> data, bool clearFilters = true)
        {
            await LoadAction(() =>
            {
                SetListItems(data, clearFilters);

                return Task.Delay(0);
            }, LoadingMessage);
        }

        private void SetListItems(IEnumerable<T> list, bool clearFilters)
        {
            // LoadAction runs the load on a worker thread, so the collection reset is queued to
            // the main thread. clearFilters is passed on to Reset, and FilterList then reapplies
            // the current filter to the new items.
            Device.BeginInvokeOnMainThread(() =>
            {
                ListItems.Reset(list, clearFilters);
                HasLoaded = true;
                FilterList();
            });

            // Raised straight away, possibly before the queued reset runs; the HasLoaded setter
            // raises IsListEmpty again once it has.
            OnPropertyChanged("IsListEmpty");
        }

        #endregion Helpers
    }
}
