using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.ViewModels.Base
{
    /// <summary>
    /// Navigation view model of the app: the local repository and the web data service.
    /// </summary>
    public class WHNavigationViewModel : BaseNavigationViewModel<IAsyncLocalRepository>
    {
        protected IWABDataService DataService { get; }

        public WHNavigationViewModel(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(repo, errorHandler)
        {
            DataService = oService;
        }
    }
}
