/*
 * Code-behind whose constructor only builds the paired XAML layout on top of BaseContentView.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.DataTemplates.PackedPickItem;
public partial class NonTraceableWithLabelPickListItemContentView : BaseContentView
{
    public NonTraceableWithLabelPickListItemContentView()
	{
		InitializeComponent();
    }
}
