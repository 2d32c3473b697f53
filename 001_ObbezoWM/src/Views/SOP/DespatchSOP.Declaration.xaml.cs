using Obbezo.WM.Classses;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;

namespace Obbezo.WM.Views.SOP
{
    public partial class DespatchSOP : TabbedPage, IScanHandler, IHasColor
    {
    }
}
