/*
 * Floating action button view that exposes image source, text, font family and command as bindable
 * properties and copies each one into the XAML-defined inner elements tcImage and fabButton. Every
 * property change, whether it comes from a CLR setter or a binding, reaches the OnPropertyChanged
 * override, which matches the property name and pushes the new value to the inner element. The
 * constructor must build the XAML tree before any property is set, because the override
 * dereferences those elements.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;


namespace Obbezo.WM.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FAB : ContentView
    {
        public static BindableProperty ImageSourceProperty = BindableProperty.Create(propertyName: "ImageSource", returnType: typeof(string), declaringType: typeof(FAB), defaultValue: "", defaultBindingMode: BindingMode.TwoWay);
        public string ImageSource { get => (string)GetValue(ImageSourceProperty); set { if (ImageSource == value) return; SetValue(ImageSourceProperty, value); OnPropertyChanged(nameof(ImageSource)); } }

        public static BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text", returnType: typeof(string), declaringType: typeof(FAB), defaultValue: "", defaultBindingMode: BindingMode.TwoWay);
        public string Text { get => (string)GetValue(TextProperty); set { if (Text == value) return; SetValue(TextProperty, value); OnPropertyChanged(nameof(Text)); } }

        public static BindableProperty FontFamilyProperty = BindableProperty.Create(propertyName: "FontFamily", returnType: typeof(string), declaringType: typeof(FAB), defaultValue: "", defaultBindingMode: BindingMode.TwoWay);
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set { if (FontFamily == value) return; SetValue(FontFamilyProperty, value); OnPropertyChanged(nameof(FontFamily)); } }

        public static BindableProperty CommandProperty = BindableProperty.Create(propertyName: "Command", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(FAB), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);
        public System.Windows.Input.ICommand Command { get => (System.Windows.Input.ICommand)GetValue(CommandProperty); set { if (Equals(Command, value)) return; SetValue(CommandProperty, value); OnPropertyChanged(nameof(Command)); } }


        public FAB()
        {
            try
            {
                InitializeComponent();
                // This is set after InitializeComponent because the change notification it raises
                // writes to fabButton. The value differs from the empty default, so the override
                // runs and also fixes the font size.
                this.FontFamily = "MaterialFontFamily";
            } catch { throw; }
        }
        /// <summary>
        /// Forwarding lives here and not in the setters because bindings call SetValue directly and
        /// skip them. A setter call may notify twice, which only reassigns the same value.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ImageSourceProperty.PropertyName) tcImage.Source = ImageSource;
            if (propertyName == CommandProperty.PropertyName) fabButton.Command = Command;
            if (propertyName == TextProperty.PropertyName) fabButton.Text = Text;
            if (propertyName == FontFamilyProperty.PropertyName)
            {
                fabButton.FontFamily = FontFamily;
                fabButton.FontSize = 28;
            }
            }
    }
}
