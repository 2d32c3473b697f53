using System;
using FormsToolkit;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// Shows an error to the user as an alert with the error sound, unless asked to stay quiet.
    /// </summary>
    public class ErrorHandler : Models.Interfaces.IErrorHandler
    {
        public bool HandleError(Exception ex, string actionThatFailed = "", bool quietly = false)
        {
            System.Diagnostics.Debug.WriteLine($"{actionThatFailed} {ex}");
            if (quietly)
                return false;

            // A serial the server refused comes with its reasons: they are listed on SerialErrorList.
            if (ex is Models.Classes.SerialSelectionExceptionShared serial && serial.Details != null)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(new Views.SerialErrorList(serial.Details)));
                WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Error);
                return true;
            }

            MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert
            {
                Title = string.IsNullOrEmpty(actionThatFailed) ? "Error" : actionThatFailed,
                Message = ex.Message,
                Cancel = "OK"
            });
            WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Error);
            return true;
        }
    }
}
