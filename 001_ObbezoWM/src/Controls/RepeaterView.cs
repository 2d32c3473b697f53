/*
 * Stacks one child view per item of a bindable sequence. Each ItemsSource change clears the
 * children and builds new ones from ItemTemplate, or from a DataTemplateSelector's pick per item,
 * and binds each child to its item. A source implementing INotifyCollectionReset reruns this
 * rebuild when it reports a count change.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    public class RepeaterView: StackLayout
    {
        /// <summary>
        /// Handler on the current INotifyCollectionReset source, kept so it can be detached later.
        /// </summary>
        PropertyChangedEventHandler collectionResetHandler;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set
            {
                if (Equals(ItemsSource, value))
                    return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged(nameof(ItemsSource));
            }
        }
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView), default(DataTemplate));

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set
            {
                if (Equals(ItemTemplate, value))
                    return;
                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged(nameof(ItemTemplate));
            }
        }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView), default(IEnumerable),
             propertyChanged: ItemsChanged);

        /// <summary>
        /// Only ItemsSource changes trigger a rebuild; changing ItemTemplate later leaves the
        /// existing children as they are, so ItemTemplate needs to be set first.
        /// </summary>
        static void ItemsChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var repeater = (RepeaterView)bindable;
            repeater.Children.Clear();
            var template = repeater.ItemTemplate;
            var selector = template as DataTemplateSelector;
            var items = newvalue as IEnumerable;
            if (items != null)
            {
                foreach (var item in items)
                {
                    object view = null;

                    if (selector != null)
                        template = selector.SelectTemplate(item, null);

                    view = template.CreateContent();
                    // A ViewCell is unwrapped to its View below; any other content type stops the
                    // rebuild with an exception, leaving the children built so far.
                    if (!(view is View || view is ViewCell))
                        throw new Exception("content" + view.GetType() + " Invalid visual object");
                    var visualItem = view is View ? view as View : ((ViewCell)view).View;
                    visualItem.BindingContext = item;
                    repeater.Children.Add(visualItem);
                }
            }
            if (oldvalue is INotifyCollectionReset oldItems && repeater.collectionResetHandler != null)
                oldItems.PropertyChanged -= repeater.collectionResetHandler;
            if (newvalue is INotifyCollectionReset items2)
            {
                PropertyChangedEventHandler handler = (object sender, PropertyChangedEventArgs e) =>
                {
                    if (e.PropertyName == "AllItemsCount" || e.PropertyName == "VisibleItemsCount")
                        ItemsChanged(repeater, repeater.ItemsSource, repeater.ItemsSource);
                };
                // Removing the previous handler from the new source as well keeps only one handler
                // attached when that same source triggers the rebuild, since its old and new
                // values are then equal.
                items2.PropertyChanged -= repeater.collectionResetHandler;
                repeater.collectionResetHandler = handler;
                items2.PropertyChanged += handler;

            }
        }
    }
}
