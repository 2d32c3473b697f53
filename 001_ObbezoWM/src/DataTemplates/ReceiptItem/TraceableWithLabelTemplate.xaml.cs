/*
 * Code-behind for a view whose layout is defined in its XAML, which is compiled ahead of time.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.ReceiptItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraceableWithLabelTemplate 
    {

        public TraceableWithLabelTemplate()
        {
            // Builds the XAML-defined elements, so named elements stay null until this call has
            // run.
            InitializeComponent();
        }
        

    }
}
