// Stands in for the page host of Xamarin.Forms.Platform.Android (FormsAppCompatActivity and its Platform): it shows the
// application's pages (Appearing/Disappearing as pages come and go, the page on top gets the back button; a push, pop
// or pop to root on a NavigationPage it has shown completes once its pages have appeared and disappeared) and puts the
// page dialogs (DisplayAlert, DisplayActionSheet, DisplayPromptAsync) on the device's screen until they are answered;
// an element's registered renderer is made when the device first needs it (a touch on it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Host;
using AndroidX.AppCompat.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        static readonly object subscriber = new object();
        static readonly List<object> dialogs = new List<object>();
        static List<Page> shown = new List<Page>();
        static bool updating;
        static (NavigationPage page, Page under) popping;
        static readonly ConditionalWeakTable<NavigationPage, object> navigators = new ConditionalWeakTable<NavigationPage, object>();
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The dialogs on screen, oldest first: AlertArguments, ActionSheetArguments or PromptArguments.
        /// The user answers with their SetResult (accept true/false, the button text, the text typed or null); the dialog then closes.</summary>
        public static IReadOnlyList<object> OpenDialogs { get { lock (dialogs) return dialogs.ToList(); } }

        /// <summary>The pages shown now, from the application's main page (or the top modal page) down to the innermost current page.</summary>
        public static IReadOnlyList<Page> ShownPages => shown;

        internal static void Start()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (p, a) => Open(a, a.Result.Task));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (p, a) => Open(a, a.Result.Task));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (p, a) => Open(a, a.Result.Task));
            lock (MainLooper.WaitingForUser) MainLooper.WaitingForUser.Add(() => OpenDialogs.Count > 0);
            MainLooper.AfterAction += UpdateShownPages;
        }

        /// <summary>The element's renderer on the screen: the one registered for its type (ExportRenderer), made with the
        /// activity and given the element the first time it is asked for; null when none is registered.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.GetValue(element, e =>
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(e, Forms.Context);
            renderer?.SetElement(e);
            return renderer;
        });

        /// <summary>The view's renderers lay it out in the bounds given, as the screen does before the user touches it.</summary>
        public static void LayOut(VisualElement view, Rectangle bounds)
        {
            foreach (var v in new[] { view }.Concat(view.Descendants().OfType<VisualElement>())) v.IsPlatformEnabled = true;
            view.Layout(bounds);
        }

        static void Open(object dialog, Task answered)
        {
            lock (dialogs) dialogs.Add(dialog);
            answered.ContinueWith(t => { lock (dialogs) dialogs.Remove(dialog); }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>The back button goes to the page on top; false when no page takes it.</summary>
        public static bool SendBackButtonPressed()
        {
            var main = Application.Current?.MainPage;
            var top = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            return top?.SendBackButtonPressed() ?? false;
        }

        /// <summary>After each main-thread action and on a navigation page's request: pages no longer shown disappear,
        /// newly shown ones get a platform and appear.</summary>
        static void UpdateShownPages()
        {
            if (updating) return;
            updating = true;
            try { Update(); }
            finally { updating = false; }
        }

        static void Update()
        {
            for (var round = 0; round < 10; round++)
            {
                var now = new List<Page>();
                var main = Application.Current?.MainPage;
                for (var p = main?.Navigation.ModalStack.LastOrDefault() ?? main; p != null; p = Inner(p))
                    now.Add(p);
                if (now.SequenceEqual(shown)) return;
                var old = shown;
                shown = now;
                foreach (var p in Enumerable.Reverse(old).Where(p => !now.Contains(p)))
                    p.SendDisappearing();
                foreach (var p in now.Where(p => !old.Contains(p)))
                {
                    if (p is NavigationPage n) navigators.GetValue(n, Navigator);
                    p.IsPlatformEnabled = true;
                    p.SendAppearing();
                }
            }
        }

        /// <summary>As the navigation page's renderer does: a push, pop or pop to root shows its outcome before it completes
        /// (a pop shows the page under the one it removes).</summary>
        static object Navigator(NavigationPage n)
        {
            INavigationPageController c = n;
            c.PushRequested += (s, e) => UpdateShownPages();
            c.PopToRootRequested += (s, e) => UpdateShownPages();
            c.PopRequested += (s, e) =>
            {
                popping = (n, c.Peek(1));
                try { UpdateShownPages(); }
                finally { popping = default; }
            };
            return c;
        }

        static Page Inner(Page p) => p == popping.page ? popping.under :
            p is IPageContainer<Page> c ? c.CurrentPage : p is FlyoutPage f ? f.Detail : p is MasterDetailPage m ? m.Detail : null;
    }

    public class FormsAppCompatActivity : AppCompatActivity
    {
        Application application;
        bool started;

        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (started) application?.SendResume();
            else application?.SendStart();
            started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (Platform.SendBackButtonPressed()) return;
            base.OnBackPressed();
        }
    }
}
