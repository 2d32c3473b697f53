/*
 * Code-behind for a cell template whose constructor only loads its XAML markup.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.ReceiptItem
{
	public partial class AdditionalChargeTemplate : BaseViewCell
	{
		public AdditionalChargeTemplate()
		{
			InitializeComponent();
		}
	}
}
