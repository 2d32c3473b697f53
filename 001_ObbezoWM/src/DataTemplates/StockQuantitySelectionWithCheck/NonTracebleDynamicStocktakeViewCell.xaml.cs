/*
 * View cell derived from BaseViewCell whose whole layout comes from its compiled XAML.
 */
using Obbezo.WM.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.StockQuantitySelectionWithCheck
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonTracebleDynamicStocktakeViewCell : BaseViewCell
    {
		public NonTracebleDynamicStocktakeViewCell ()
		{
			// Creates the controls declared in XAML; they stay unset until this runs.
			InitializeComponent ();
		}
    }
}
