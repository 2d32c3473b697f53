// Stands in for Acr.UserDialogs' default implementation: shows each dialog as a Xamarin.Forms page dialog of the main page, which the platform shows and answers.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class FormsUserDialogs : IUserDialogs
    {
        static Page Page => Application.Current.MainPage;

        public virtual void Alert(string message, string title = null, string okText = null) =>
            AlertAsync(new AlertConfig { Message = message, Title = title, OkText = okText });

        public virtual Task AlertAsync(AlertConfig config) => Page.DisplayAlert(config.Title, config.Message, config.OkText ?? "OK");

        public virtual Task<bool> ConfirmAsync(ConfirmConfig config) =>
            Page.DisplayAlert(config.Title, config.Message, config.OkText ?? "OK", config.CancelText ?? "Cancel");

        public virtual Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] items) =>
            Page.DisplayActionSheet(title, cancel, destructive, items);

        public virtual async void Prompt(PromptConfig config) => config.OnAction?.Invoke(await PromptAsync(config));

        public virtual async Task<PromptResult> PromptAsync(PromptConfig config)
        {
            // Every input type other than Default gets the numeric keyboard in this stub, whereas
            // Acr.UserDialogs handles types such as Email and Password with their own input.
            var keyboard = config.InputType == InputType.Default ? Keyboard.Default : Keyboard.Numeric;
            // Xamarin.Forms answers a cancelled prompt with null.
            var text = await Page.DisplayPromptAsync(config.Title, config.Message, config.OkText ?? "OK", config.CancelText ?? "Cancel",
                config.Placeholder, -1, keyboard, config.Text ?? "");
            return new PromptResult(text != null, text);
        }
    }
}
