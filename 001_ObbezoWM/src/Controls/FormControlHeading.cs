/*
 * Content view that shows a title above a frame holding content supplied by the caller. The
 * ContentProperty attribute sends XAML child elements to ContainerContent, which reads and writes
 * ContentFrame.Content directly, so it has no bindable property and cannot be a binding target.
 * Title changes reach the title label through the TitleChanged callback.
 */
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    [ContentProperty("ContainerContent")]
	public partial class FormControlHeading : ContentView
    {
        public FormControlHeading()
        {
            InitializeComponent();
        }


        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(FormControlHeading), "", BindingMode.OneWay, null, TitleChanged, null, null, null);
        public string Title { get => (string)GetValue(TitleProperty); set { SetValue(TitleProperty, value); OnPropertyChanged("Title"); } }


        /// <summary>Occurs when the component title changed.</summary>
        private static void TitleChanged(BindableObject bindable, object oldVal, object newVal)
        {
                (bindable as FormControlHeading).title.Text = (string)newVal;
        }

        public View ContainerContent { get => ContentFrame.Content;
            set { if (Equals(ContainerContent, value)) return; ContentFrame.Content = value; OnPropertyChanged("ContainerContent"); } }
    }
}
