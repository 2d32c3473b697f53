using System.Reflection;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    /// <summary>
    /// A list that keeps ActiveItem on screen: a tapped row becomes ActiveItem, and the list scrolls
    /// to ActiveItem when it changes or when the view model raises the event named by
    /// TriggerEventName.
    /// </summary>
    public class TapScrollListView : SiListView
    {
        public static readonly BindableProperty ActiveItemProperty = BindableProperty.Create(nameof(ActiveItem), typeof(object), typeof(TapScrollListView), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((TapScrollListView)b).ScrollToActive(n));
        public static readonly BindableProperty TriggerEventNameProperty = BindableProperty.Create(nameof(TriggerEventName), typeof(string), typeof(TapScrollListView), null, propertyChanged: (b, o, n) => ((TapScrollListView)b).HookTrigger());

        public object ActiveItem
        {
            get => GetValue(ActiveItemProperty);
            set => SetValue(ActiveItemProperty, value);
        }

        public string TriggerEventName
        {
            get => (string)GetValue(TriggerEventNameProperty);
            set => SetValue(TriggerEventNameProperty, value);
        }

        object triggerSource;

        public TapScrollListView()
        {
            ItemTapped += (s, e) => ActiveItem = e.Item;
        }

        void ScrollToActive(object item)
        {
            if (item != null)
                ScrollTo(item, ScrollToPosition.MakeVisible, false);
        }

        void OnTrigger(object sender, SelectedItemChangedEventArgs e) => ScrollToActive(e.SelectedItem);

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            HookTrigger();
        }

        /// <summary>
        /// Moves the handler to the event of the current binding context.
        /// </summary>
        void HookTrigger()
        {
            var handler = new System.EventHandler<SelectedItemChangedEventArgs>(OnTrigger);
            triggerSource?.GetType().GetRuntimeEvent(TriggerEventName ?? "")?.RemoveEventHandler(triggerSource, handler);
            triggerSource = BindingContext;
            triggerSource?.GetType().GetRuntimeEvent(TriggerEventName ?? "")?.AddEventHandler(triggerSource, handler);
        }
    }
}
