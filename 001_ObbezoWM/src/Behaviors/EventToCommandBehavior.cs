/*
 * Turns a named event of the view it is attached to into a call of Command. OnAttachedTo finds the
 * event by reflection on the view's runtime type, subscribes OnEvent and copies the view's binding
 * context, which the BindingContextChanged handler then keeps current. OnDetachingFrom removes
 * both subscriptions using the stored eventInfo and handler.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.Behaviors
{
    /// <summary>
    /// Runs Command when the named event of the view fires. The behavior takes the view's binding
    /// context so the command binding resolves against the page's view model.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        EventInfo eventInfo;
        Delegate handler;

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += Bindable_BindingContextChanged;

            // EventName must be set before attaching and must name an event of the view's runtime
            // type, because GetRuntimeEvent gives null otherwise.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            handler = new EventHandler(OnEvent);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // This removes the same handler instance that was added, so OnEvent stops firing.
            eventInfo?.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= Bindable_BindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void Bindable_BindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = ((View)sender).BindingContext;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // Command runs with a null parameter, and only when it is bound and CanExecute(null)
            // is true.
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }
    }
}
