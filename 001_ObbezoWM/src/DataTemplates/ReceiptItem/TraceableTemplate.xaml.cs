/*
 * Code-behind whose constructor only builds the cell's view tree from its XAML, compiled ahead of
 * time.
 */
using Obbezo.WM.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.ReceiptItem
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TraceableTemplate : BaseViewCell
	{
        public TraceableTemplate ()
		{
			InitializeComponent();
		}
	}
}
