using System;
using System.Threading.Tasks;
using FormsToolkit;
using NdefLibrary.Ndef;
using Newtonsoft.Json;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Nfc;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
	/// <summary>
	/// Writes the logged-in user to an NFC tag held to the device: the user name and the encrypted
	/// password as login JSON, which the login page reads to log in.
	/// </summary>
	public class NFCSetupVM : WHNavigationViewModel
	{
		public string ViewPageTitle => "NFC Setup";

		private string _Username;
		public string Username { get => _Username; set { _Username = value; OnPropertyChanged(); } }

		UserLogin UserLogin;
		readonly INfcForms Nfc = DependencyService.Get<INfcForms>();

		public NFCSetupVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
		{
			if (Nfc != null)
				Nfc.TagConnected += Nfc_TagConnected;
			_ = LoadUser();
		}

		async Task LoadUser()
		{
			UserLogin = await Models.Context.AppContext.Instance.GetCurrentUserLogin();
			Username = UserLogin?.Username;
		}

		private async void Nfc_TagConnected(object sender, NfcFormsTag e)
		{
			try
			{
				await WriteTag();
			}
			catch (Exception ex)
			{
				ErrorHandler.HandleError(ex);
			}
		}

		/// <summary>
		/// A tag that already holds login JSON is read here; it is written with this user.
		/// </summary>
		public Task HandleNfc(string data) => WriteTag();

		async Task WriteTag()
		{
			if (UserLogin == null)
				await LoadUser();

			var json = JsonConvert.SerializeObject(new UserLogin
			{
				Username = UserLogin.Username,
				UserPassword = Password.EncryptString(UserLogin.UserPassword ?? "")
			});
			Nfc.WriteTag(new NdefMessage { new NdefTextRecord { Text = json } });
			MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "NFC Setup", $"NFC tag updated for {UserLogin.Username}"));
			WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
		}

		public void HandlePageClose()
		{
			if (Nfc != null)
				Nfc.TagConnected -= Nfc_TagConnected;
		}
	}
}
