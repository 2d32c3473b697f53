/*
 * Code-behind for a XAML page that passes a UserLogin to its VersionVM view model, starts a data
 * load and routes any failure to the error handler resolved from the Autofac container.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Autofac;

using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Infrastructure;

namespace Obbezo.WM.Views.Infrastructure
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Version : Controls.ViewPage<VersionVM>
    {
        public Version(UserLogin UserLogin)
        {
            try
            {
                InitializeComponent();

                // Assigned before LoadData so the load runs with this user already in place.
                ViewModel.UserLogin = UserLogin;
                ViewModel.LoadData(true);
            }
            catch (Exception x)
            {
                // Errors from InitializeComponent or the load are handled here, so the constructor
                // still returns a page instead of throwing.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(x);
            }
        }
    }
}
