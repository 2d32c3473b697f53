/*
 * Code-behind for a BaseContentView subclass whose constructor only builds its XAML-declared
 * layout.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PickListItem;

public partial class TraceableWithLabelPickListItemContentView : BaseContentView
{
    public TraceableWithLabelPickListItemContentView()
    {
        InitializeComponent();
    }
}
