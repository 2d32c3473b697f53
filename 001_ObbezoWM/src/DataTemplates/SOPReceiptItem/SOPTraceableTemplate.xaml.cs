/*
 * Defines a list cell based on BaseViewCell, with its layout compiled from paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.SOPReceiptItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOPTraceableTemplate : Controls.BaseViewCell
    {
        public SOPTraceableTemplate ()
		{
			// Builds the cell's controls from the compiled XAML before anything can use them.
			InitializeComponent ();
		}
    }
}
