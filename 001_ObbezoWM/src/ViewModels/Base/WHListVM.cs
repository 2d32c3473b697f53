using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.ViewModels.Base
{
    /// <summary>
    /// List view model of the app: the local repository and the web data service.
    /// </summary>
    public abstract class WHListVM<T> : BaseListVM<T, IAsyncLocalRepository>
    {
        protected IWABDataService DataService { get; }

        public WHListVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(repo, errorHandler)
        {
            DataService = oService;
        }
    }
}
