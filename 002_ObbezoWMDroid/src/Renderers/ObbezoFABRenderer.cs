/*
 * Draws the SuaveControls FloatingActionButton as a Material floating action button. The native
 * button is built when an element is attached, and its tint and icon follow the element's
 * ButtonColor and Image properties. A tap on the native button raises the element's Clicked
 * through IButtonController. Each layout pass raises the native view above its siblings.
 */
using System.ComponentModel;

using Android.Content.Res;
using Android.Widget;

using AndroidX.Core.View;

using Obbezo.WM.Controls;
using Obbezo.WM.Droid;
using Obbezo.WM.Droid.Renderers;

using SuaveControls.Views;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using AView = Android.Views.View;
using FAB = Google.Android.Material.FloatingActionButton.FloatingActionButton;

[assembly: ExportRenderer(typeof(FloatingActionButton), typeof(ObbezoFABRenderer))]

namespace Obbezo.WM.Droid.Renderers
{
    public class ObbezoFABRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<FloatingActionButton, FAB>
    {
        public static void Initialize()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FloatingActionButton> e)
        {
            base.OnElementChanged(e);
            // A null NewElement means the renderer is being detached, so no native button is
            // built.
            if (e.NewElement == null)
                return;

            var fab = new FAB(Context);
            ViewCompat.SetBackgroundTintList(fab, ColorStateList.ValueOf(Element.ButtonColor.ToAndroid()));

            // UseCompatPadding adds inner padding so the button keeps the same dimensions across
            // Android versions.
            fab.UseCompatPadding = true;

            // The Image file name is resolved to a drawable resource. When Image is null or is not
            // a file source, the button keeps its default icon.
            if (Element.Image?.File is string s)
                fab.SetImageDrawable(ResourceManager.GetDrawable(Context.Resources, s));
            fab.Click += Fab_Click;
            SetNativeControl(fab);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // BringToFront runs after every layout, so the button stays drawn above views added
            // later in the same parent.
            Control?.BringToFront();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var control = Control;

            if (e.PropertyName == nameof(FloatingActionButton.ButtonColor))
            {
                // This uses the same tint conversion as OnElementChanged, so a colour change at
                // runtime looks the same as the initial colour.
                ViewCompat.SetBackgroundTintList(control, ColorStateList.ValueOf(Element.ButtonColor.ToAndroid()));
            }

            // A new Image that is not a file source leaves the previous icon in place.
            if (e.PropertyName == "Image")
            {
                if (Element.Image?.File is string s)
                    control.SetImageDrawable(ResourceManager.GetDrawable(Context.Resources, s));
            }

            // The base call comes after the native updates, so the standard property handling
            // still runs.
            base.OnElementPropertyChanged(sender, e);
        }

        private void Fab_Click(object sender, System.EventArgs e)
        {
            ((IButtonController)Element).SendClicked();
        }
    }
}
