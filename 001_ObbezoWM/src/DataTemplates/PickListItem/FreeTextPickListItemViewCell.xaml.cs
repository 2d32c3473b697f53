/*
 * Code-behind for a XAML-defined view cell that derives from BaseViewCell and adds no logic of its
 * own.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Obbezo.WM.Controls;
using Xamarin.Forms.Xaml;
using FormsToolkit;

namespace Obbezo.WM.DataTemplates.PickListItem
{
    public partial class FreeTextPickListItemViewCell : BaseViewCell
    {
        public FreeTextPickListItemViewCell()
        {
            // Builds the cell's content from its paired XAML, so named elements stay null until
            // this runs.
            InitializeComponent();
        }
    }
}
