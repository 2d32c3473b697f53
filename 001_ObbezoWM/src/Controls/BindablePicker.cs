/*
 * Keeps SelectedValue and the picker's selected index in step both ways. An index change writes
 * the selected item's value to SelectedValue, and a new SelectedValue selects the first item whose
 * value equals it.
 */
using System.Collections;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    /// <summary>
    /// A picker with SelectedValue: the SelectedValuePath property of the selected item, or the item
    /// itself. DisplayMemberPath names the property shown for each item.
    /// </summary>
    public class BindablePicker : Picker
    {
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(object), typeof(BindablePicker), null, BindingMode.TwoWay, propertyChanged: OnSelectedValueChanged);

        public object SelectedValue
        {
            get => GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        public string SelectedValuePath { get; set; }

        string _DisplayMemberPath;
        public string DisplayMemberPath
        {
            get => _DisplayMemberPath;
            set
            {
                _DisplayMemberPath = value;
                // Each set replaces ItemDisplayBinding with a binding on that path.
                ItemDisplayBinding = new Binding(value);
            }
        }

        public BindablePicker()
        {
            // Writing SelectedValue here re-enters OnSelectedValueChanged, which then finds the
            // selected item's value equal and returns.
            SelectedIndexChanged += (s, e) => SelectedValue = ValueOf(SelectedItem);
        }

        /// <summary>
        /// A path that names no property of the item gives null.
        /// </summary>
        object ValueOf(object item) =>
            item == null || string.IsNullOrEmpty(SelectedValuePath) ? item : item.GetType().GetProperty(SelectedValuePath)?.GetValue(item);

        static void OnSelectedValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (BindablePicker)bindable;
            // Without ItemsSource nothing can be matched, and a value that is already selected
            // needs no change.
            if (picker.ItemsSource == null || Equals(picker.ValueOf(picker.SelectedItem), newValue))
                return;

            // When no item's value matches, the loop ends and SelectedIndex stays as it was.
            int index = 0;
            foreach (var item in (IEnumerable)picker.ItemsSource)
            {
                if (Equals(picker.ValueOf(item), newValue))
                {
                    picker.SelectedIndex = index;
                    return;
                }
                index++;
            }
        }
    }
}
