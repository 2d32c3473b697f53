/*
 * Holds the Web API URL and company ID that the login reads. The constructor loads both from
 * Preferences, and only the OK command writes them back, once both are present. A scanned login QR
 * code replaces both fields in memory until OK saves them. DeviceID is the result of
 * CalculateMD5Hash on the platform device ID and is fixed at construction.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Newtonsoft.Json;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Dependency;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
	/// <summary>
	/// The server the login uses: Web API URL and company, kept in Preferences LastWebAPIURL and
	/// LastCompanyID. A scanned login QR code fills both.
	/// </summary>
	public class SelectServerVM : WHNavigationViewModel, IScanHandler
	{
		private string _WebAPIURL;
		public string WebAPIURL
		{
			get => _WebAPIURL;
			set
			{
				// The static string.Equals is ordinal and case-sensitive, so only an exact repeat
				// of the value skips the PropertyChanged event.
				if (string.Equals(_WebAPIURL, value))
					return;

				_WebAPIURL = value;
				OnPropertyChanged();
			}
		}

		private int? _CompanyID;
		public int? CompanyID
		{
			get => _CompanyID;
			set
			{
				if (_CompanyID == value)
					return;

				_CompanyID = value;
				OnPropertyChanged();
			}
		}

		public string DeviceID { get; }

		public SelectServerVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
		{
			try
			{
				WebAPIURL = Preferences.Get("LastWebAPIURL", "");
				// The ID is stored as text. If that text is not a whole number, Convert.ToInt32
				// throws and the catch runs, so DeviceID is never assigned and stays null.
				CompanyID = Convert.ToInt32(Preferences.Get("LastCompanyID", "0"));
				DeviceID = DependencyService.Get<IDeviceInfo>().GetDeviceID().CalculateMD5Hash();
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

		/// <summary>
		/// Saves the server and returns to the login.
		/// </summary>
		public ICommand OKButtonCommand => new Command(async () =>
		{
			// A null company ID counts as 0, so both null and 0 are refused, as is a URL that is
			// empty or only whitespace.
			if (string.IsNullOrWhiteSpace(WebAPIURL) || (CompanyID ?? 0) == 0)
			{
				RequestAlert("Server", "Enter the Web API URL and the Company ID.", "OK", WMSoundPlayer.Sounds.Error);
				return;
			}

			Preferences.Set("LastWebAPIURL", WebAPIURL.Trim());
			// The custom format "0" writes the number without group separators, for example 1234
			// as "1234", which Convert.ToInt32 in the constructor reads back.
			Preferences.Set("LastCompanyID", CompanyID.Value.ToString("0"));
			await PopAsync();
		});

		public Task HandleScan(Barcode barcode)
		{
			// When this throws, the fields keep their current values.
			if (barcode.Type != BarcodeType.LoginConfiguration)
				throw new Exception("Please scan a Login QR Code");

			UserLogin config = JsonConvert.DeserializeObject<UserLogin>(barcode.Value);
			WebAPIURL = config.WebAPIURL;
			CompanyID = config.CompanyID;
			return Task.CompletedTask;
		}
	}
}
