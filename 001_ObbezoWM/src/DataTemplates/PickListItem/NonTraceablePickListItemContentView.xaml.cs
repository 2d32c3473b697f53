/*
 * Code-behind for a pick-list item view that adds nothing beyond its base view.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PickListItem;

public partial class NonTraceablePickListItemContentView : BaseContentView
{
    public NonTraceablePickListItemContentView()
	{
		// Builds the controls declared in the paired XAML markup.
		InitializeComponent();
	}
}
