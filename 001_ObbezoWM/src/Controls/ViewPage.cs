using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    /// <summary>
    /// A content page with an injected viewmodel, like TabViewPage for tabbed pages
    /// </summary>
    public class ViewPage<T> : WMContentPage where T : IViewModel
    {
        private readonly T _viewModel;

        public T ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Initialises the page with the viewmodel from the IoC container
        /// </summary>
        public ViewPage()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _viewModel = AppContainer.Container.Resolve<T>();
            }

            BindingContext = _viewModel;
        }
    }
}
