/*
 * Code-behind for a MAUI content view; construction builds its XAML-declared layout.
 */
using Microsoft.Maui.Controls;

namespace Obbezo.WM.DataTemplates.PickListItem
{
	public partial class TraceablePickListItemContentView : Controls.BaseContentView
	{
		public TraceablePickListItemContentView()
		{
			InitializeComponent();
		}
	}
}
