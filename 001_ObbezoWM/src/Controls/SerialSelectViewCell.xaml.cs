/*
 * Code-behind whose constructor loads the cell's XAML-defined content through InitializeComponent.
 */
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    public partial class SerialSelectViewCell : BaseViewCell
    {
        public SerialSelectViewCell()
        {
            InitializeComponent();
        }
    }
}
