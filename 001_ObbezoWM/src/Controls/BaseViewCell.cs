/*
 * A list cell with one extra bindable object property, ParentBindingContext, besides its own
 * BindingContext. The property defaults to null and binds two-way unless the binding says
 * otherwise.
 */
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    public class BaseViewCell : ViewCell
    {
        public static BindableProperty ParentBindingContextProperty =
            BindableProperty.Create(
                "ParentBindingContext",
                typeof(object),
                typeof(BaseViewCell),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay);

        public object ParentBindingContext
        {
            get
            {
                return GetValue(ParentBindingContextProperty);
            }
            set
            {
                // Returns early when the new value equals the current one by object.Equals, so no
                // property-changed notification is raised.
                if (Equals(ParentBindingContext, value))
                    return;

                SetValue(ParentBindingContextProperty, value);
                OnPropertyChanged(nameof(ParentBindingContext));
            }
        }
    }
}
