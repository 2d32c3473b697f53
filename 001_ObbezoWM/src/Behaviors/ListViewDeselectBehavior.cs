using Xamarin.Forms;

namespace Obbezo.WM.Behaviors
{
    public class ListViewDeselectBehavior : Behavior<ListView>
    {
        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemSelected += Bindable_ItemSelected;
        }

        private void Bindable_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing lets the same item be tapped again; the re-raised ItemSelected sets null
            // again, which changes nothing, so it stops.
            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemSelected -= Bindable_ItemSelected;
            base.OnDetachingFrom(bindable);
        }
    }
}
