/*
 * A MAUI view deriving from BaseContentView whose constructor only loads its XAML-declared layout.
 */
using Microsoft.Maui.Controls;
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PackedPickItem
{
    public partial class FreeTextPickListItemContentView : BaseContentView
    {
        public FreeTextPickListItemContentView()
        {
            // Builds the XAML-declared child elements, which must exist before bindings apply.
            InitializeComponent();
        }
    }
}
