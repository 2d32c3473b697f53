/*
 * Base view model that holds a repository and an error handler and tracks loading state. It asks
 * the UI for alerts and yes/no answers through MessagingService, and implements INavigation by
 * forwarding to whatever navigation the app's main page offers. Message subscriptions made through
 * AddSubscription are remembered so Dispose can remove them all. PushAsync and PopToRootAsync
 * share a navigating flag, so a second request made while one is running is dropped. Most
 * navigation calls are queued onto the main thread, report their result through a
 * TaskCompletionSource and are logged to App Center Analytics.
 */
using FormsToolkit;
using Microsoft.AppCenter.Analytics;
using MvvmHelpers;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Base
{
    public class BaseNavigationViewModel<TRepo> : BaseViewModel, INavigation, IDisposable, IViewModel
    {
        private TRepo _LocalRepo;
        protected TRepo LocalRepo
        {
            get { return _LocalRepo; }
            set
            {
                if (Equals(_LocalRepo, value))
                    return;
                if (Equals(_LocalRepo, value))
                    return;

                _LocalRepo = value;
                OnPropertyChanged();
            }
        }

        private IErrorHandler _ErrorHandler;

        protected IErrorHandler ErrorHandler
        {
            get
            {
                return _ErrorHandler;
            }
            set
            {
                if (Equals(_ErrorHandler, value))
                    return;
                if (Equals(_ErrorHandler, value))
                    return;

                _ErrorHandler = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Message names registered by AddSubscription, kept so Dispose can unsubscribe each one.
        /// </summary>
        List<string> _subscriptions = new List<string>();

        public BaseNavigationViewModel(TRepo repo, IErrorHandler errorHandler)
        {
            LocalRepo = repo;
            ErrorHandler = errorHandler;
            // The scanner messages only re-raise ScannerAttached, whose value is read from
            // Classses.AppState on each get.
            AddSubscription("BackgroundDataLoadStateChanged", OnBackgroundLoadStateChanged);
            AddSubscription("ScannerAttached", s => OnPropertyChanged(nameof(ScannerAttached)));
            AddSubscription("ScannerDetached", s => OnPropertyChanged(nameof(ScannerAttached)));
        }

        public bool IsBackgroundLoading => Classses.AppState.IsBackgroundLoading;
        public bool ScannerAttached => Classses.AppState.ScannerAttached;


        protected void AddSubscription(string message, Action<object> action)
        {
            _subscriptions.Add(message);
            // Passing an Action<object> makes object the sender type of the subscription, which is
            // why Dispose unsubscribes with the object type argument. The two must match for the
            // unsubscribe to take effect.
            MessagingCenter.Subscribe(this, message, action);
        }

        #region Loading

        bool _IsLoading;

        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                if (_IsLoading == value)
                    return;

                if (_IsLoading == value)
                    return;

                _IsLoading = value;

                OnPropertyChanged("IsLoading");
            }
        }

        string _LoadingText;

        public string LoadingText
        {
            get
            {
                return _LoadingText;
            }
            set
            {
                if (String.Equals(_LoadingText, value, StringComparison.Ordinal))
                    return;

                if (String.Equals(_LoadingText, value, StringComparison.Ordinal))
                    return;

                if (value != _LoadingText)
                {
                    _LoadingText = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Runs the action with Task.Run, so it starts on a thread-pool thread and anything
        /// touching the UI must marshal back. IsLoading is cleared in finally even when the action
        /// throws, and the exception then reaches the caller. LoadingText is left set after loading
        /// ends.
        /// </summary>
        public async Task LoadAction(Func<Task> action, string loadingText, TaskCompletionSource<bool> tcs = null)
        {
            IsLoading = true;
            LoadingText = loadingText;
            try
            {
                await Task.Run(async () => await action());
            }
            finally
            {
                IsLoading = false;
            }
        }

        #endregion Loading

        /// <summary>
        /// Resolves a service from the app's container.
        /// </summary>
        protected T Resolve<T>() => Autofac.ResolutionExtensions.Resolve<T>(Obbezo.WM.Models.AppContainer.Container);

        #region Messaging Service Requests
        protected void RequestAlert(string title, string message, string cancelText, string sound)
        {
            MessagingService.Current.SendMessage("DisplayAlert",
               new MessagingServiceAlert { Title = title, Message = message, Cancel = cancelText });
            // The sound argument is sent as it stands in a PlaySound message, after the alert
            // request.
            MessagingService.Current.SendMessage("PlaySound", sound);
        }

        protected void RequestAlert(string title, string message, string cancelText, Classses.WMSoundPlayer.Sounds sound)
        {
            RequestAlert(title, message, cancelText, Classses.WMSoundPlayer.GetSoundFile(sound));
        }

        /// <summary>
        /// Returns the answer reported through OnCompleted by whatever displays the question.
        /// Because TrySetResult is used, a second callback is ignored.
        /// </summary>
        public async Task<bool> RequestYesNo(string title, string question)
        {
            var tcs = new TaskCompletionSource<bool>();

            MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
            {
                Title = title,
                Question = question,
                Positive = "Yes",
                Negative = "No",
                OnCompleted = proceed => { tcs.TrySetResult(proceed); }
            });

            return await tcs.Task;
        }
        #endregion        

        #region INavigation Support

        protected virtual INavigation _Navigation
        {
            get
            {
                // Checked in order: a Shell's navigation, then the Detail page's navigation under
                // a MasterDetailPage, then a NavigationPage. Any other main page yields null, and
                // callers use ?. so navigation then does nothing.
                if (Application.Current?.MainPage is Shell shell)
                    return shell.Navigation;

                if (Application.Current?.MainPage is MasterDetailPage detail)
                    return detail.Detail.Navigation;
                else if (Application.Current?.MainPage is NavigationPage navigationPage)
                    return navigationPage.Navigation;
                return null;
            }
        }

        public void RemovePage(Page page)
        {
            _Navigation?.RemovePage(page);
        }

        public void InsertPageBefore(Page page, Page before)
        {
            _Navigation?.InsertPageBefore(page, before);
        }

        bool navigating = false;

        public async Task PushAsync(Page page)
        { await PushAsync(page, true); }
        /// <summary>
        /// The analytics event is sent even when the push is skipped. If navigating is already
        /// true, the call returns at once without pushing. Otherwise the push runs on the main
        /// thread, and navigating is cleared 100 ms after it completes, so requests arriving during
        /// the animation and just after it are dropped. With no navigation available, the flag is
        /// cleared at once.
        /// </summary>
        public async Task PushAsync(Page page, bool animated = true)
        {
            Analytics.TrackEvent("Pushing Page", new Dictionary<string, string> { { "Page", page.GetType().Name } });
            var tcs = new TaskCompletionSource<bool>();
            if (!navigating)
            {
                navigating = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var t = _Navigation?.PushAsync(page, animated);
                    if (t != null)
                    {
                        await (t);
                        tcs.TrySetResult(true);
                        await Task.Delay(100).ContinueWith(task => { navigating = false; });
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                        navigating = false;
                    }
                });
            }
            else
                tcs.TrySetResult(false);

            await tcs.Task;
        }

        public async Task<Page> PopAsync()
        {
            return await PopAsync(true);
        }
        public async Task<Page> PopAsync(bool animate = true)
        {
            // The page about to be popped is read before the pop only to name it in the analytics
            // event. Unlike PushAsync, popping is not guarded by the navigating flag.
            var page = NavigationStack.LastOrDefault();

            if (page != null)
            {
                Analytics.TrackEvent("Popping Page", new Dictionary<string, string> { { "Page", page.GetType().Name } });
            }

            var tcs = new TaskCompletionSource<Page>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                var t = _Navigation?.PopAsync(animate);
                if (t != null)
                {
                    tcs.TrySetResult(await t);
                }
                else
                {
                    tcs.TrySetResult(null);
                }
            });

            return await tcs.Task;
        }

        public async Task PopToRootAsync()
        {
            await PopToRootAsync(true);
        }
        /// <summary>
        /// Uses the same guard as PushAsync: a call made while navigating is true completes without
        /// popping.
        /// </summary>
        public async Task PopToRootAsync(bool animate = true)
        {
            Analytics.TrackEvent("Popping To Root");
            var tcs = new TaskCompletionSource<bool>();
            if (!navigating)
            {
                navigating = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var t = _Navigation?.PopToRootAsync(animate);
                    if (t != null)
                    {
                        await (t);
                        tcs.TrySetResult(true);
                        await Task.Delay(100).ContinueWith(task => { navigating = false; });
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                        navigating = false;
                    }
                });
            }
            else
                tcs.TrySetResult(false);

            await tcs.Task;
        }

        /// <summary>
        /// Awaits the push on the calling thread with animation and sends no analytics event,
        /// unlike the overload that takes animated.
        /// </summary>
        public async Task PushModalAsync(Page page)
        {
            var t = _Navigation?.PushModalAsync(page, true);
            if (t != null)
            {
                await t;
            }
        }

        public async Task<Page> PopModalAsync()
        {
            // Returns null without popping when no modal page is open; a null ModalStack also
            // makes the comparison false.
            if (_Navigation?.ModalStack?.Count > 0)
            {
                var t = _Navigation?.PopModalAsync(true);
                return (t != null) ? await t : await Task.FromResult<Page>(null);
            }
            return null;
        }

        public async Task PushModalAsync(Page page, bool animated)
        {
            Analytics.TrackEvent("Pushing Modal", new Dictionary<string, string> { { "Page", page.GetType().Name } });
            // The push is queued on the main thread and not awaited, and the method returns after
            // a 10 ms delay, possibly before the modal page is shown.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var t = _Navigation?.PushModalAsync(page, animated);
                if (t != null)
                {
                    await (t);
                }
            });

            await Task.Delay(10); // just to ensure no race conditions
        }

        public async Task<Page> PopModalAsync(bool animated)
        {
            var page = ModalStack.LastOrDefault();

            if (page != null)
            {
                Analytics.TrackEvent("Popping Modal", new Dictionary<string, string> { { "Page", page.GetType().Name } });
            }

            // Unlike the parameterless overload, there is no modal count check here. The result is
            // the popped page, or null when no navigation is available.
            var t = _Navigation?.PopModalAsync(animated);
            return (t != null) ? await t : await Task.FromResult<Page>(null);
        }

        public virtual void Dispose()
        {
            foreach (var subscription in _subscriptions)
                MessagingCenter.Unsubscribe<object>(this, subscription);
        }

        #endregion INavigation support
        #region interface overrides

        /// <summary>
        /// Both stacks are null when the main page offers no navigation.
        /// </summary>
        public IReadOnlyList<Page> NavigationStack { get { return _Navigation?.NavigationStack; } }
        public IReadOnlyList<Page> ModalStack { get { return _Navigation?.ModalStack; } }

        /// <summary>
        /// Exposes the Title inherited from BaseViewModel through IViewModel.
        /// </summary>
        string IViewModel.Title { get { return Title; } }
        #endregion

        private void OnBackgroundLoadStateChanged(object sender)
        {
            OnPropertyChanged("IsBackgroundLoading");
        }
    }
}
