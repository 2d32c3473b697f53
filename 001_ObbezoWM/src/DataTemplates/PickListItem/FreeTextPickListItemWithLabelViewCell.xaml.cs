/*
 * Defines a list cell that builds its layout from the paired XAML markup when constructed.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PickListItem
{
	public partial class FreeTextPickListItemWithLabelViewCell : BaseViewCell
	{
		public FreeTextPickListItemWithLabelViewCell()
		{
			InitializeComponent();
		}
	}
}
