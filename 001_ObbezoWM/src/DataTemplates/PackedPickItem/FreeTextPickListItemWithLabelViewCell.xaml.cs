/*
 * Code-behind for a view cell whose layout comes entirely from its XAML markup.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes;
using Xamarin.Forms;

namespace Obbezo.WM.DataTemplates.PackedPickItem {
    public partial class FreeTextPickListItemWithLabelViewCell : BaseViewCell {
        public FreeTextPickListItemWithLabelViewCell() {
            // Builds the children declared in the XAML; skipping it leaves the cell empty.
            InitializeComponent();
        }
    }
}
