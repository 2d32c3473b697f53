/*
 * Holds one shared instance that tracks the logged-in user and keeps that user's ID in a Setting
 * row keyed "UserLogin" in the local repository. The async getter reads that row and the user
 * once, then caches the result; the async setter updates the cache and then inserts, updates or
 * deletes the row. The synchronous property blocks on those async methods.
 */
using Autofac;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Models.Context
{
    public class AppContext
    {
        
        private static AppContext instance = null;
        private UserLogin _currentUserLogin = null;
        private IAsyncLocalRepository LocalRepo { get; set; }

        public static AppContext Instance
        {
            get
            {
                // Lazily created on first access; needs AppContainer.Container to be set. The check
                // is not locked against concurrent first access.
                if (instance == null)
                {
                    var repo = AppContainer.Container.Resolve<IAsyncLocalRepository>();
                    instance = new AppContext(repo);
                }

                return instance;
            }
        }

        private AppContext(IAsyncLocalRepository repo)
        {
            LocalRepo = repo;
        }

        public UserLogin CurrentUserLogin
        {
            get
            {
              
                // Blocks until the lookup ends; the awaits inside use ConfigureAwait(false), so
                // they do not need the calling thread to resume.
                var task = GetCurrentUserLogin();
                task.Wait();
                return task.Result;
            }
            set
            {
                SetCurrentUserLogin(value).Wait();
            }
        }

      

        public async Task<UserLogin> GetCurrentUserLogin()
        {
            // Only a non-null user is cached, so while none is stored every call reads the
            // repository again.
            if (_currentUserLogin == null)
            {
                var setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "UserLogin").ConfigureAwait(false);
                if (setting != null)
                {
                    int id = 0;
                    // A stored value that is not a number leaves the cache empty and returns null.
                    if (int.TryParse(setting.Value, out id))
                    {
                        UserLogin value = await LocalRepo.SingleOrDefault<UserLogin>(c => c.ID == id).ConfigureAwait(false);
                        _currentUserLogin = value;
                    }
                }
            }
            return _currentUserLogin;
        }

        public async Task SetCurrentUserLogin(UserLogin value)
        {
            // The cache changes before the repository write, so a failed write still leaves the
            // new user in memory.
            _currentUserLogin = value;
            var setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "UserLogin").ConfigureAwait(false);
            if (value != null)
            {
                if (setting != null)
                {
                    setting.Value = value.ID.ToString();
                    await LocalRepo.Update(setting).ConfigureAwait(false);
                }
                else
                {
                    setting = new Setting()
                        {
                            Key = "UserLogin",
                            Value = value.ID.ToString()
                        };
                    await LocalRepo.Insert(setting).ConfigureAwait(false);
                }
            }
            else
            {
                // Setting null removes the stored row, so later reads find no user.
                if (setting != null)
                {
                    await LocalRepo.DeleteByID(setting).ConfigureAwait(false);
                }
            }
        }
    }
}
