/*
 * Main menu page with back navigation blocked. Construction sets the view model's login-check flag
 * and starts loading data without awaiting it. Each time the page appears, it fetches the current
 * user login. With none, it broadcasts a logout message and stops; otherwise it sets the title and
 * user name, removes LoginPage entries from the navigation stack and lets the view model log in if
 * required. Errors go to the container's IErrorHandler.
 */
using System;
using System.Linq;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.ViewModels.Infrastructure;
using Obbezo.WM.Views.Infrastructure;
using Xamarin.Forms;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMenuPage : ViewPage<MainMenuVM>
	{
		public MainMenuPage (bool checkLogin = false)
		{
			try
			{

				InitializeComponent();

				NavigationPage.SetHasBackButton(this, false);
				ViewModel.CheckLogin = checkLogin;
                LoadData();
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
			}
		}

	    private async void LoadData()
	    {
	        try
	        {
	            await ViewModel.LoadData(true);
	        }
	        catch (Exception e)
	        {
	            AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
	        }
	    }

        protected override async void OnAppearing()
		{
			try
			{
				base.OnAppearing ();

			    UserLogin user = await AppContext.Instance.GetCurrentUserLogin();

			    if (user == null)
			    {
                    MessagingCenter.Send(new object(), "ApplicationLogout");
			        return;
			    }

                Title = user?.CompanyName + " - " + user?.WarehouseName;

			    ViewModel.UserName = user?.Username;

			    // ToList copies the stack first, so removing pages inside the loop doesn't alter
			    // the collection being enumerated; only pages titled Login whose exact type is
			    // LoginPage are removed.
			    foreach (var page in Application.Current.MainPage.Navigation.NavigationStack.ToList().Where(w => w.Title == "Login"))
			    {
                    if (page.GetType() == typeof(LoginPage)) Application.Current.MainPage.Navigation.RemovePage(page);
                }

                await ViewModel.LoginIfRequired(user);
            }
			catch (Exception e)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
			}
		}

		protected override bool OnBackButtonPressed()
		{
			return true;
		}
	}
}
