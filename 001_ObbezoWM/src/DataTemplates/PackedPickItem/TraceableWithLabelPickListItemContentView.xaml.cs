/*
 * Code-behind for a XAML content view built on BaseContentView.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PackedPickItem;

public partial class TraceableWithLabelPickListItemContentView : Obbezo.WM.Controls.BaseContentView
{
    public TraceableWithLabelPickListItemContentView()
    {
        // Builds the controls declared in the paired XAML markup.
        InitializeComponent();
    }
}
