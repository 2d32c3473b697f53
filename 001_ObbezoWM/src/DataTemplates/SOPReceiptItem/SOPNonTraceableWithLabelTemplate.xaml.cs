/*
 * View cell whose constructor only builds its layout from the paired XAML markup.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.SOPReceiptItem
{
    public partial class SOPNonTraceableWithLabelTemplate : BaseViewCell
    {
        public SOPNonTraceableWithLabelTemplate()
        {
            InitializeComponent();
        }
    }
}
