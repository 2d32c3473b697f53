/*
 * Logs a user login in through the data service, saves or reuses the matching local record, and
 * makes it the app context's current login. It then refreshes the application data cache unless a
 * refresh is already running or the session options ask to skip it. Login works on the login
 * passed to the constructor that takes a UserLogin, so that login must be present before Login
 * runs. LogOut logs the current user out of the service, deletes that login's local record and
 * clears the context. GetAuthToken is static and needs no instance.
 */
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;

namespace Obbezo.WM.Models.Coordinators
{
    public class LoginCoordinator : DataCoordinator
    {
        /// <summary>
        /// Creates a coordinator for a given UserLogin and has the same parameters as the
        /// constructor that also takes the login.
        /// </summary>
        public delegate LoginCoordinator Factory(UserLogin login);

        private UserLogin login;

        private IAppDataCoordinator AppDataCoordinator;

        /// <summary>
        /// The login field stays null here; LogOut reads the current login from the app context, so
        /// it does not use this field.
        /// </summary>
        public LoginCoordinator(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IAppDataCoordinator appData)
            : base(ds, repo, errorHandler)
        {
            this.AppDataCoordinator = appData;
        }

        public LoginCoordinator(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IAppDataCoordinator appData, UserLogin login)
            : base(ds, repo, errorHandler)
        {
            this.AppDataCoordinator = appData;
            this.login = login;
        }

        /// <summary>
        /// The service's tuple is returned unchanged: Item1 marks success and Item3 holds the
        /// session options, while Item2 passes through without being read here.
        /// </summary>
        public async Task<Tuple<bool, string, string>> Login(string DeviceID, bool IsOverrideAlreadyLoggedIn)
        {
            try
            {
                var result = await DataService.TryLogin(login, DeviceID, IsOverrideAlreadyLoggedIn);

                if (result.Item1)
                {
                    // An ID above zero means the login already has a local record and only needs
                    // updating. Otherwise it is looked up by username, company, warehouse and API
                    // URL.
                    if (login.ID > 0)
                    {
                        await LocalRepo.Update(login, true);
                    }
                    else
                    {
                        UserLogin storedLogin = await LocalRepo.SingleOrDefault<UserLogin>(c => c.Username == login.Username && c.CompanyID == login.CompanyID && c.WarehouseID == login.WarehouseID && c.WebAPIURL == login.WebAPIURL, false);

                        // When a stored record matches, that record becomes the current login in
                        // place of the object passed in, and no duplicate is inserted.
                        if (storedLogin != null)
                            login = storedLogin;
                        else
                            await LocalRepo.Insert(login, true);
                    }

                    // Null options become an empty string, so the Contains check below cannot
                    // throw.
                    login.SessionOptions = (result.Item3 != null) ? result.Item3 : "";

                    Context.AppContext.Instance.CurrentUserLogin = login;

                    // The flag stops a second login from starting an overlapping cache refresh;
                    // sessions carrying the bypass option skip the refresh. The flag is cleared
                    // even if UpdateCache throws.
                    if (!AppDataCoordinator.IsUpdateCacheRunning && !login.SessionOptions.Contains("*BypassLoadingApplicationData"))
                    {
                        AppDataCoordinator.IsUpdateCacheRunning = true;
                        try
                        {
                            await AppDataCoordinator.UpdateCache();
                        }
                        finally
                        {
                            AppDataCoordinator.IsUpdateCacheRunning = false;
                        }
                    }
                }

                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Joins username and password with a colon, encodes the result as ISO-8859-1 bytes and
        /// Base64-encodes them into a Basic authorization value; for example "ab" and "cd" give
        /// "Basic YWI6Y2Q=".
        /// </summary>
        public static string GetAuthToken(string username, string password)
        {
            byte[] encoded = Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password);

            return "Basic " + Convert.ToBase64String(encoded);
        }

        /// <summary>
        /// Does nothing when no user is logged in. Otherwise the service logout runs first, then
        /// the local record is deleted, then the context is cleared.
        /// </summary>
        public void LogOut()
        {
            try
            {
                UserLogin login = Context.AppContext.Instance.CurrentUserLogin;

                if (login != null)
                {
                    DataService.LogoutCurrentUser();

                    UserLogin _toRemogve = Context.AppContext.Instance.CurrentUserLogin;

                    LocalRepo.DeleteByID(_toRemogve);

                    Context.AppContext.Instance.CurrentUserLogin = null;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
