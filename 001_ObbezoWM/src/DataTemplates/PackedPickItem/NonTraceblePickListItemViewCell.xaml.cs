using Obbezo.WM.Controls;

using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.PackedPickItem
{
    /// <summary>
    /// NonTraceablePickListItemViewCell - this is used for pick list items that are not traceable
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonTraceablePickListItemViewCell
    {
        /// <summary>
        /// Constructor - set up the component
        /// </summary>
        public NonTraceablePickListItemViewCell()
        {
            // Loads the XAML layout; the bin and promised-date labels take their visibility from
            // this cell's ParentBindingContext.
            InitializeComponent();
        }
    }
}
