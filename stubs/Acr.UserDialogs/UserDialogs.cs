// Stands in for Acr.UserDialogs: IUserDialogs and UserDialogs.Instance; each call completes when its dialog is answered.
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(string message, string title = null, string okText = null);
        Task AlertAsync(AlertConfig config);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] items);
        void Prompt(PromptConfig config);
        Task<PromptResult> PromptAsync(PromptConfig config);
    }

    public static class UserDialogs
    {
        // The platform head may put its own implementation here.
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();
    }
}
