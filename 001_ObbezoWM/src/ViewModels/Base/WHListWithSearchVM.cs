using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.ViewModels.Base
{
    /// <summary>
    /// Searchable list view model of the app: the local repository and the web data service.
    /// </summary>
    public abstract class WHListWithSearchVM<T> : BaseListWithSearchVM<T, IAsyncLocalRepository> where T : ISearchable<T>
    {
        protected IWABDataService DataService { get; }

        public WHListWithSearchVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(repo, errorHandler)
        {
            DataService = oService;
        }
    }
}
