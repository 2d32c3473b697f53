/*
 * A BaseViewCell subclass whose whole layout comes from its paired XAML file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.ReceiptItem
{
    public partial class FreeTextWithLabelTemplate : BaseViewCell
	{
		public FreeTextWithLabelTemplate ()
		{
			// Builds the XAML-declared layout; its named elements stay unset until this runs.
			InitializeComponent ();
		}
	}
}
