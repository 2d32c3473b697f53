using Obbezo.WM.Controls.Base;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    /// <summary>
    /// The page frame every screen puts its content in: scanner bar, background loading bar and
    /// loading overlay of BaseView around ContainerContent.
    /// </summary>
    [ContentProperty(nameof(ContainerContent))]
    public class WMBaseView : BaseView
    {
    }
}
