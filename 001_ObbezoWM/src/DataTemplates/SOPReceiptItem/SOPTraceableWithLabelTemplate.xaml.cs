/*
 * Code-behind for a XAML view cell derived from BaseViewCell; its constructor only loads the
 * markup.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.DataTemplates.SOPReceiptItem
{
    public partial class SOPTraceableWithLabelTemplate : BaseViewCell
    {
        public SOPTraceableWithLabelTemplate()
        {
            // Builds the controls declared in the matching XAML; they do not exist before this
            // call.
            InitializeComponent();
        }
    }
}
