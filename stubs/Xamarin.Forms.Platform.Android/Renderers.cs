// Stands in for the renderer bases of Xamarin.Forms.Platform.Android that the head's renderers derive from: a renderer
// takes a Forms element (SetElement), builds its native control and follows the element's property changes. As in
// Xamarin.Forms, the platform's own DatePickerRenderer is registered for DatePicker; an app's ExportRenderer replaces it.
using System;
using System.ComponentModel;
using Android.App;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Widget;
using AColor = Android.Graphics.Color;
using AContext = Android.Content.Context;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(Xamarin.Forms.Platform.Android.DatePickerRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>A renderer as the platform makes it for an element (Registrar) and hands it the element.</summary>
    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer where TView : View where TNativeView : AView
    {
        protected ViewRenderer() : this(Forms.Context) { }
        protected ViewRenderer(AContext context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TView)element;
            if (Element != null) Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) Children.Remove(Control);
            Control = control;
            AddView(control);
        }
    }

    /// <summary>A picker shown as a text field holding the selected item (the title as hint).</summary>
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer() { }
        public PickerRenderer(AContext context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null) SetNativeControl(new EditText(Context));
                Update();
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Picker.SelectedIndexProperty.PropertyName || e.PropertyName == Picker.TitleProperty.PropertyName) Update();
            base.OnElementPropertyChanged(sender, e);
        }

        void Update()
        {
            Control.Hint = Element.Title;
            Control.Text = Element.SelectedIndex >= 0 && Element.SelectedIndex < Element.Items.Count ? Element.Items[Element.SelectedIndex] : "";
        }
    }

    /// <summary>A date picker shown as a text field; a click opens the date dialog, whose OK sets the element's date.</summary>
    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        public DatePickerRenderer(AContext context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new EditText(Context));
                    Control.Click += (s, a) => CreateDatePickerDialog(Element.Date.Year, Element.Date.Month - 1, Element.Date.Day).Show();
                }
                Control.Text = Element.Date.ToString(Element.Format);
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == DatePicker.DateProperty.PropertyName || e.PropertyName == DatePicker.FormatProperty.PropertyName)
                Control.Text = Element.Date.ToString(Element.Format);
            base.OnElementPropertyChanged(sender, e);
        }

        protected virtual DatePickerDialog CreateDatePickerDialog(int year, int month, int day) =>
            new DatePickerDialog(Context, (o, e) => ((IElementController)Element).SetValueFromRenderer(DatePicker.DateProperty, e.Date), year, month, day);
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            new AColor((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
    }

    public static class ResourceManager
    {
        /// <summary>
        /// This stub makes a Drawable straight from the name without looking it up among the app's
        /// resources, unlike Xamarin.Forms, which resolves the name to a drawable resource.
        /// </summary>
        public static Drawable GetDrawable(this Resources resource, string name) => new Drawable(name);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public abstract class ViewRenderer<TView, TControl> : Android.ViewRenderer<TView, TControl> where TView : View where TControl : AView
    {
        protected ViewRenderer() { }
        protected ViewRenderer(AContext context) : base(context) { }
    }
}
