/*
 * Base class for the coordinators: it holds the data service, the local repository and the error
 * handler in protected fields, which the constructor sets once for subclasses to use.
 */
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Models.Coordinators
{
    public class DataCoordinator
    {
        protected IWABDataService DataService;
        protected IAsyncLocalRepository LocalRepo;
        protected IErrorHandler ErrorHandler;

        public DataCoordinator(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
        {
            this.DataService = ds;
            this.LocalRepo = repo;
            this.ErrorHandler = errorHandler;
        }
    }
}
