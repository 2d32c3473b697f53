using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Newtonsoft.Json;
using Plugin.Media;
using Obbezo.WM.Classses;
using Obbezo.WM.Dependency;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Dependency;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Infrastructure;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
	/// <summary>
	/// class LoginPageVM <seealso cref="WHNavigationViewModel" />
	/// </summary>
	/// <seealso cref="IScanHandler" />
	/// <seealso cref="INfcHandler" />
	public class LoginPageVM : WHNavigationViewModel, IScanHandler, INfcHandler
	{
		#region Properties

		/// <summary>
		/// The username
		/// </summary>
		private string _Username;
		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		/// <value>The username.</value>
		public string Username
		{
			get => _Username;
			set
			{
				if (string.Equals(_Username, value))
					return;

				_Username = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The password
		/// </summary>
		private string _Password;
		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		public string Password
		{
			get => _Password;
			set
			{
				if (string.Equals(_Password, value))
					return;

				_Password = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The version no
		/// </summary>
		private string _VersionNo;
		/// <summary>
		/// Gets or sets the version no.
		/// </summary>
		/// <value>The version no.</value>
		public string VersionNo
		{
			get => _VersionNo;
			set
			{
				if (string.Equals(_VersionNo, value))
					return;

				_VersionNo = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The device identifier
		/// </summary>
		private string _DeviceID;
		/// <summary>
		/// Gets or sets the device identifier.
		/// </summary>
		/// <value>The device identifier.</value>
		public string DeviceID
		{
			get => _DeviceID;
			set
			{
				if (string.Equals(_DeviceID, value))
					return;

				_DeviceID = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The is automatic login button visible
		/// </summary>
		private bool _IsAutoLoginButtonVisible = false;
		/// <summary>
		/// Gets or sets a value indicating whether this instance is automatic login button visible.
		/// </summary>
		/// <value><c>true</c> if this instance is automatic login button visible; otherwise, <c>false</c>.</value>
		public bool IsAutoLoginButtonVisible
		{
			get => _IsAutoLoginButtonVisible;
			set
			{
				if (_IsAutoLoginButtonVisible == value)
					return;

				_IsAutoLoginButtonVisible = value;
				OnPropertyChanged();
			}
		}
		#endregion

		#region Fields

		/// <summary>
		/// The application data coordinator
		/// </summary>
		private IAppDataCoordinator AppDataCoordinator;

		/// <summary>
		/// The user login being processed
		/// </summary>
		private UserLogin UserLogin;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LoginPageVM" /> class.
		/// </summary>
		/// <param name="ds">The ds.</param>
		/// <param name="repo">The repo.</param>
		/// <param name="errorHandler">The error handler.</param>
		/// <param name="appData">The application data.</param>
		public LoginPageVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IAppDataCoordinator appData) : base(ds, repo, errorHandler)
		{
			try
			{
				CrossMedia.Current.Initialize();

				// Get and store the device GUID.
				var dependencyService = DependencyService.Get<IDeviceInfo>();
				DeviceID = dependencyService.GetDeviceID().CalculateMD5Hash();
				Username = Preferences.Get("LastUsername", "");

				// Hook into 'LoginWithOverride' message
				AddSubscription("LoginWithOverrideAlreadyLoggedIn", 
					async (sender) => await OnLoginButton(true));

				AppDataCoordinator = appData;

				// Get and display the app version / build number
				var ds1 = DependencyService.Get<IVersionNo>();
				VersionNo = ds1.Version;
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}
		#endregion

		#region Command Methods
		/// <summary>
		/// Gets the login button command.
		/// </summary>
		/// <value>The login button command.</value>
		public ICommand LoginButtonCommand => new Command(async () => await OnLoginButton(false));

		/// <summary>
		/// Gets the select server command.
		/// </summary>
		/// <value>The select server command.</value>
		public ICommand SelectServerCommand => new Command(async () => await OnSelectServer());


		/// <summary>
		/// Gets the automatic login button command.
		/// </summary>
		/// <value>The automatic login button command.</value>
		public ICommand AutoLoginButtonCommand => new Command(async () =>
		{
			// Auto login for debug purposes (not suggested for production use)
			Password = "password";
			await OnLoginButton(true);
		});

		/// <summary>
		/// Called when [login button].
		/// </summary>
		/// <returns>Task.</returns>
		async Task OnLoginButton(bool IsOverrideAlreadyLoggedIn)
		{
			try
			{
				UserLogin = new UserLogin();

				UserLogin.WebAPIURL = Preferences.Get("LastWebAPIURL", "");
				UserLogin.CompanyID = Convert.ToInt32(Preferences.Get("LastCompanyID", "0"));

				if (UserLogin.WebAPIURL.Trim().Length == 0 || UserLogin.CompanyID == 0)
				{
					throw new Exception("Server has not been configured for this device.");
				}

				UserLogin.Username = Username;
				UserLogin.UserPassword = Password;
				UserLogin.AuthToken = LoginCoordinator.GetAuthToken(Username, Password); 
				UserLogin.DeviceID = DeviceID;

				var dependencyVersion = DependencyService.Get<IVersionNo>();
				UserLogin.AppVersionNo = dependencyVersion.Version;

				await ConnectToLogin(IsOverrideAlreadyLoggedIn);

				// If logon successful also check the status of the Print Service.
				if (!UserLogin.IsLoginSuccess)
					return;

				var printerStatus = await DataService.GetServiceStatus("Obbezo WebAPI Service 200c");

				if (!printerStatus.Content.ToString().Contains("Running"))
				{
					MessagingService.Current.SendMessage(
						"DisplayToast",
						new ToastRequest(ToastRequest.ToastType.Error, "Warning",
							"Print Service status is '" +
							printerStatus.Content.ToString().Replace("\\", "") + "'", 3));
				}
			}
			catch (Exception ex)
			{
				RequestAlert("Login Failed", "Server: " + UserLogin.WebAPIURL + Environment.NewLine + Environment.NewLine + ex.Message, "Ok", WMSoundPlayer.Sounds.Error);
			}
		}

		/// <summary>
		/// Called when [select server].
		/// </summary>
		/// <returns>Task.</returns>
		async Task OnSelectServer()
		{
			try
			{
				await PushAsync(new SelectServer());
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

		/// <summary>
		/// Gets the version tap command.
		/// </summary>
		/// <value>The version tap command.</value>
		public ICommand VersionTapCommand => new Command(async () =>
		{
			UserLogin = new UserLogin();

			UserLogin.WebAPIURL = Preferences.Get("LastWebAPIURL", "");
			UserLogin.CompanyID = Convert.ToInt32(Preferences.Get("LastCompanyID", "0"));

			if (UserLogin.WebAPIURL.Trim().Length == 0 || UserLogin.CompanyID == 0)
			{
				RequestAlert("Error", "Server has not been configured for this device.", "Ok", WMSoundPlayer.Sounds.Error);
				return;
			}

			UserLogin.AuthToken = LoginCoordinator.GetAuthToken("", ""); 

			await PushAsync(new Obbezo.WM.Views.Infrastructure.Version(UserLogin));
		});
		#endregion
		/// <summary>
		/// Handles the scan.
		/// </summary>
		/// <param name="barcode">The barcode.</param>
		public Task HandleScan(Barcode barcode)
		{
			try
			{
                // A login configuration has been scanned.
                if (barcode.Type != BarcodeType.LoginConfiguration)
                {
                    RequestAlert("Error",
                        "Barcode type not recognised" + Environment.NewLine + Environment.NewLine +
                        "Please scan a Login QR Code", "OK", WMSoundPlayer.Sounds.Error);
                }
                else
                {
                    try
                    {
                        UserLogin config = JsonConvert.DeserializeObject<UserLogin>(barcode.Value);

                        if (config != null)
                        {
                            Preferences.Set("LastWebAPIURL", config.WebAPIURL);
                            Preferences.Set("LastCompanyID", config.CompanyID.ToString("0"));
                        }
                    }
                    catch (JsonException)
                    {
                        RequestAlert("Error",
                            "Barcode is not recognised" + Environment.NewLine + Environment.NewLine +
                            "Please scan a Login QR Code", "OK", WMSoundPlayer.Sounds.Error);
                    }
                }

				return Task.Delay(0);
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
				return null;
			}
		}

		/// <summary>
		/// Handles the NFC.
		/// </summary>
		/// <param name="data">The data.</param>
		public async Task HandleNfc(string data)
		{
			try
			{
				UserLogin = JsonConvert.DeserializeObject<UserLogin>(data);
				if (UserLogin != null && !string.IsNullOrEmpty(UserLogin.Username))
				{
					// The user is already specified
					Username = UserLogin.Username;

					// Check if the password is also specified
					if (!string.IsNullOrEmpty(UserLogin.UserPassword))
					{
						Password = Classses.Password.DecryptString(UserLogin.UserPassword);
						await OnLoginButton(false);
					}
				}
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

		/// <summary>
		/// Sets the default warehouse.
		/// </summary>
		/// <returns>Task.</returns>
		private async Task SetDefaultWarehouse(long DefaultWarehouseID, string DefaultWarehouseName)
		{
			try
			{
				UserLogin userLogin = await Models.Context.AppContext.Instance.GetCurrentUserLogin();
				userLogin.WarehouseID = DefaultWarehouseID;
				userLogin.WarehouseName = DefaultWarehouseName;
				UserLogin loginUpdated = await DataService.QueryLogin(userLogin);
				userLogin.CompanyName = loginUpdated.CompanyName;
				userLogin.IntegratedUserNameEncrypted = loginUpdated.IntegratedUserNameEncrypted;
				await LocalRepo.Update(userLogin, true);
				App.AppCenterSetUserId(userLogin.Username + "|" + userLogin.CompanyName);

				if (!AppDataCoordinator.IsUpdateCacheRunning)
				{
					if (!userLogin.SessionOptions.Contains("*BypassLoadingApplicationData"))
					{
						AppDataCoordinator.IsUpdateCacheRunning = true;
						try
						{
							await AppDataCoordinator.UpdateWarehouseItemsCache();
						}
						finally
						{
							AppDataCoordinator.IsUpdateCacheRunning = false;
						}
					}

					await PushAsync(new MainMenuPage(false));
				}
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

		/// <summary>
		/// Connects to login.
		/// </summary>
		/// <returns>Task.</returns>
		private async Task ConnectToLogin(bool IsOverrideAlreadyLoggedIn)
		{
			try
			{
				UserLogin.IsLoginSuccess = false;

				Tuple<bool, string, string> loginResult = null;
				await LoadAction(async () => loginResult = await AppContainer.Container.Resolve<LoginCoordinator.Factory>().Invoke(UserLogin).Login(UserLogin.DeviceID, IsOverrideAlreadyLoggedIn), "Logging In");

				if (loginResult == null)
				{
					RequestAlert("Login Failed", "Server: " + UserLogin.WebAPIURL + Environment.NewLine + Environment.NewLine + "Error: Communication failure. Check WiFi connection and WebAPI logs.", "Ok", WMSoundPlayer.Sounds.Error);
					return;
				}

				if (!loginResult.Item1)
				{
					// Login failure, check if it is because user is already logged into another device.
					if (loginResult.Item2.StartsWith("Already logged-in to device"))
					{
						var loginError = loginResult.Item2 + Environment.NewLine + Environment.NewLine +
						                 "Would you like to force logout of the other device?";

						MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
						{
							Title = "Login Failed",
							Question = loginError,
							OnCompleted = proceed =>
							{
								if (proceed)
								{
									Xamarin.Forms.MessagingCenter.Send(new Object(), "LoginWithOverrideAlreadyLoggedIn");
								}
							},
							Positive = "Yes",
							Negative = "No"
						});

						return;
					}

					var loginError2 = loginResult.Item2;
					if (loginResult.Item2.Contains("<title>"))
					{
						// Error is likely coming back from Web API, lets GET just the title tag for a proper error output to the user
						var iStart = loginResult.Item2.IndexOf("<title>");
						var iEnd = loginResult.Item2.IndexOf("</title>");

						iStart = iStart + 7;

						if (iStart != -1 && iEnd != -1 && iEnd > iStart)
						{
							loginError2 = "Server: " + UserLogin.WebAPIURL + Environment.NewLine + Environment.NewLine + "Error: " +
							              loginResult.Item2.Substring(iStart, iEnd - iStart);
						}
					}

					RequestAlert("Login Failed", loginError2, "Ok", WMSoundPlayer.Sounds.Error);
					return;
				}


				UserLogin.IsLoginSuccess = true;


				// Store details of the user that logged on; the password, and the token made from it, in secure storage
				Preferences.Set("LastUsername", UserLogin.Username);
				await SecureStorage.SetAsync("LastUserPassword", UserLogin.UserPassword ?? "");
				await SecureStorage.SetAsync("LastAuthToken", UserLogin.AuthToken);


				// Update the user ID for App Center tracking
				App.AppCenterSetUserId(UserLogin.Username + "|CompanyName=TBC");

				// Get a list of allowed warehouses for user.
				var userWarehouses = await DataService.GetObbezoWABUserWarehouses(UserLogin.Username);

				// Check if there was only one warehouse allocated for this user and automatically select it.
				// Or could check if user has marked a warehouse as default.
				// Otherwise present user with the list of allocated warehouses to select.
				if (userWarehouses.Count == 1)
				{
					var warehouseID = userWarehouses.FirstOrDefault().WarehouseID;
					var warehouseName = userWarehouses.FirstOrDefault().WarehouseName;

					await SetDefaultWarehouse(warehouseID, warehouseName);
				}
				else
				{
					var userWarehousesDefault = userWarehouses.Where(w => w.IsDefault).ToList();
					if (userWarehousesDefault.FirstOrDefault() != null)
					{
						var warehouseID = userWarehousesDefault.FirstOrDefault().WarehouseID;
						var warehouseName = userWarehousesDefault.FirstOrDefault().WarehouseName;

						await SetDefaultWarehouse(warehouseID, warehouseName);
					}
					else
					{
						await PushAsync(new SelectWarehouse(null, false, "Login Warehouse"));
					}
				}
			}
			catch { throw; }
		}
	}
}
