using Autofac;
using Obbezo.WM.Controls.Base;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Controls
{
    /// <summary>
    /// A tabbed page whose viewmodel comes from the app container
    /// </summary>
    public class WMTabViewPage<T> : TabViewPage<T> where T : IViewModel
    {
        protected override IContainer Container => AppContainer.Container;
    }
}
