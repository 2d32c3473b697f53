/*
 * A heading control that adds a bindable Detail string and copies each new value into the detail
 * element's Text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormTextData : FormControlHeading
    {
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(
            nameof(Detail),
            typeof(string),
            typeof(FormTextData),
            "",
            propertyChanged: DetailChanged);
        public string Detail
        {
            get { return (string)GetValue(DetailProperty); }
            set { SetValue(DetailProperty, value); OnPropertyChanged(nameof(Detail)); }
        }
        /// <summary>
        /// Runs for changes made through bindings or SetValue as well as through the setter, so the
        /// displayed text follows the property.
        /// </summary>
        static void DetailChanged(BindableObject bindable, object oldVal, object newVal)
        {
            (bindable as FormTextData).detail.Text = (string)newVal;
        }
        public FormTextData()
        {
            InitializeComponent();
        }
    }
}
