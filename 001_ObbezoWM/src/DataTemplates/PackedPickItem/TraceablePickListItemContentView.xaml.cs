/*
 * A content view whose constructor only builds the layout defined in its XAML markup.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PackedPickItem
{
	public partial class TraceablePickListItemContentView : BaseContentView
	{
		public TraceablePickListItemContentView()
		{
			InitializeComponent();
		}
	}
}
