/*
 * Replaces the default Picker renderer for the whole app, so every picker shows its text centred
 * horizontally.
 */
using Android.Widget;

using Obbezo.WM.Droid.Renderers;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Picker), typeof(ObbezoPickerRenderer))]

namespace Obbezo.WM.Droid.Renderers
{
    public class ObbezoPickerRenderer : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            // Control is checked because the native view may not exist when the element is
            // removed.
            if (Control != null)
            {
                // Centers the text horizontally
                Control.Gravity = Android.Views.GravityFlags.CenterHorizontal;
            }
        }
    }
}
