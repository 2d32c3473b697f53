/*
 * Code-behind for a MAUI content view whose layout is declared in paired XAML.
 */
using Microsoft.Maui.Controls;
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.DataTemplates.PickListItem;

public partial class FreeTextPickListItemWithLabelContentView : Obbezo.WM.Controls.BaseContentView
{
    public FreeTextPickListItemWithLabelContentView()
    {
        // Loads that XAML layout into this view.
        InitializeComponent();
    }
}
