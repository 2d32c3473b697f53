/*
 * Loads the list of server assemblies for the version page and sets the page title from the app's
 * own version, read through the platform DependencyService.
 */
using Autofac;
using Obbezo.WM.Dependency;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
    public class VersionVM : WHListVM<ServerAssembly>
    {
        string _PageTitle;

        public string PageTitle { get => _PageTitle; set { if (string.Equals(_PageTitle, value, StringComparison.Ordinal)) { return; } _PageTitle = value; OnPropertyChanged(); } }

        /// <summary>
        /// Set by the caller before loading; it is passed unchanged to GetServerAssemblies.
        /// </summary>
        public Models.Infrastructure.UserLogin UserLogin;

        public VersionVM(IWABDataService ds
            , IAsyncLocalRepository repo
            , IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        public override string LoadingMessage { get => "Loading"; }

        /// <summary>
        /// The title is set before the server call, so it is in place even when that call fails. On
        /// failure the error is reported and null is returned instead of a list.
        /// </summary>
        protected async override Task<IEnumerable<ServerAssembly>> LoadDataInternal()
        {
            try
            {
                var versionNo = DependencyService.Get<IVersionNo>();
                PageTitle = "Version " + versionNo.Version;
                return await DataService.GetServerAssemblies(UserLogin);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        public override ICommand ItemSelectedCommand => new Command((item) =>
        {
        });
    }
}
