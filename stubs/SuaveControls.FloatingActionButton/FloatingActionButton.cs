// Stands in for SuaveControls' FloatingActionButton: a round Xamarin.Forms button with an image and a button colour.
using Xamarin.Forms;

namespace SuaveControls.Views
{
    public class FloatingActionButton : Button
    {
        public static readonly BindableProperty ButtonColorProperty =
            BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(FloatingActionButton), Color.Default);

        public static new readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(FileImageSource), typeof(FloatingActionButton), null);

        public Color ButtonColor
        {
            get => (Color)GetValue(ButtonColorProperty);
            set => SetValue(ButtonColorProperty, value);
        }

        public new FileImageSource Image
        {
            get => (FileImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }
    }
}
