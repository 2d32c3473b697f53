/*
 * Constructs a view cell whose layout comes entirely from its paired XAML markup.
 */
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.SOPReceiptItem
{
    public partial class SOPNonTraceableTemplate : BaseViewCell
    {
        public SOPNonTraceableTemplate()
        {
            InitializeComponent();
        }
    }
}
