// Stands in for SuaveControls' FloatingActionPanel: a floating button that, when tapped, opens or closes its panel of buttons.
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace SuaveControls.FloatingActionButton
{
    public class FloatingActionButton : Views.FloatingActionButton { }

    public static class ImageSource
    {
        public static FileImageSource FromFile(string file) => new FileImageSource { File = file };
    }

    public class FloatingActionPanel : ContentView
    {
        readonly Views.FloatingActionButton fab = new Views.FloatingActionButton();
        readonly StackLayout stack = new StackLayout();

        public FloatingActionPanel()
        {
            fab.Clicked += (s, e) => Open(stack.Children.Count == 1);
            stack.Children.Add(fab);
            Content = stack;
        }

        public ObservableCollection<FloatingActionButton> Buttons { get; set; } = new ObservableCollection<FloatingActionButton>();

        public FileImageSource FabImage { get => fab.Image; set => fab.Image = value; }

        public Color FabColor { get => fab.ButtonColor; set => fab.ButtonColor = value; }

        // The fan-out animation: its arc in degrees and the delay between buttons in seconds.
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public double DelayIncrement { get; set; }

        void Open(bool open)
        {
            stack.Children.Clear();
            if (open)
                foreach (var button in Buttons.ToList())
                    stack.Children.Add(button);
            stack.Children.Add(fab);
        }
    }
}
