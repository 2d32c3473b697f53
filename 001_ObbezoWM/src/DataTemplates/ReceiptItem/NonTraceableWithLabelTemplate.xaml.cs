/*
 * BaseViewCell subclass whose constructor only builds its XAML-declared layout through
 * InitializeComponent.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.ReceiptItem
{
    public partial class NonTraceableWithLabelTemplate : BaseViewCell
    {
        public NonTraceableWithLabelTemplate()
        {
            InitializeComponent();
        }
    }
}
