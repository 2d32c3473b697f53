/*
 * Code-behind for a view cell derived from Controls.BaseViewCell, with its layout compiled from
 * XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.StockQuantitySelectionWithCheck
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TracebleDynamicStocktakeViewCell : Controls.BaseViewCell
	{
		public TracebleDynamicStocktakeViewCell ()
		{
			// Builds the XAML layout; named child elements exist only after this call returns.
			InitializeComponent ();
		}
	}
}
