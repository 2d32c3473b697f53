using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;

namespace Obbezo.WM.Controls.Base
{
    /// <summary>
    /// A Xamarin Tabbed page with an injected viewmodel
    /// </summary>
    public abstract class TabViewPage<T> : TabbedPage where T : IViewModel
    {
        private readonly T _viewModel;

        /// <summary>
        /// Read during the base constructor, so an override must return a ready container before
        /// any subclass field is set.
        /// </summary>
        protected abstract IContainer Container { get; }

        public T ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Initialises the window with the viewmodel from the IoC container
        /// </summary>
        public TabViewPage()
        {
            // The container is disposed with nothing from the child scope; resolving from
            // Container itself means the view model's lifetime follows the root container, not
            // this scope.
            using (Container.BeginLifetimeScope())
            {
                _viewModel = Container.Resolve<T>();
            }

            // base class sets the BindingContext = 'this' in its constructor
            // overriding this is easier than coding each subclass to pass the viewmodel to the base constructor
            BindingContext = _viewModel;
        }
    }
}
