/*
 * Code-behind for a BaseContentView whose whole layout is built from its XAML file.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PickListItem;

public partial class NonTraceableWithLabelPickListItemContentView : BaseContentView {
	public NonTraceableWithLabelPickListItemContentView()
	{
		InitializeComponent();
	}
}
