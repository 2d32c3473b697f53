/*
 * Code-behind whose constructor builds the view from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Obbezo.WM.DataTemplates.PickListItem;

public partial class FreeTextPickListItemContentView : Controls.BaseContentView
{
	public FreeTextPickListItemContentView()
	{
		InitializeComponent();
	}
}
