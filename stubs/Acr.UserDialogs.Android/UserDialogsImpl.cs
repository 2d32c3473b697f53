// Stands in for Acr.UserDialogs' Android implementation: each dialog is an Android AlertDialog in a dialog fragment added to
// the top activity (ShowDialog), and each call completes when the user answers that dialog on the device's screen.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Acr.UserDialogs
{
    public class UserDialogsImpl : IUserDialogs
    {
        protected const string FragmentTag = "UserDialogs";
        readonly Func<Activity> getTopActivity;

        public UserDialogsImpl(Func<Activity> getTopActivity) { this.getTopActivity = getTopActivity; }

        /// <summary>
        /// Alert returns nothing here, unlike Acr.UserDialogs, whose Alert returns an IDisposable
        /// that closes the dialog.
        /// </summary>
        public virtual void Alert(string message, string title = null, string okText = null) =>
            AlertAsync(new AlertConfig { Message = message, Title = title, OkText = okText });

        public virtual Task AlertAsync(AlertConfig config)
        {
            var done = new TaskCompletionSource<bool>();
            var then = config.OnAction;
            config.OnAction = () => { then?.Invoke(); done.TrySetResult(true); };
            Show<AlertAppCompatDialogFragment, AlertConfig>(config);
            return done.Task;
        }

        public virtual Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var done = new TaskCompletionSource<bool>();
            var then = config.OnAction;
            config.OnAction = ok => { then?.Invoke(ok); done.TrySetResult(ok); };
            Show<ConfirmAppCompatDialogFragment, ConfirmConfig>(config);
            return done.Task;
        }

        /// <summary>
        /// No cancellation token is taken here, unlike Acr.UserDialogs, whose ActionSheetAsync has
        /// an optional token before the options.
        /// </summary>
        public virtual Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] items)
        {
            var done = new TaskCompletionSource<string>();
            Show<ActionSheetAppCompatDialogFragment, ActionSheetConfig>(new ActionSheetConfig
            {
                Title = title, Cancel = cancel, Destructive = destructive, Options = items ?? new string[0], OnAction = s => done.TrySetResult(s)
            });
            return done.Task;
        }

        /// <summary>
        /// Prompt returns nothing here, unlike Acr.UserDialogs, whose Prompt returns an IDisposable
        /// that closes the dialog.
        /// </summary>
        public virtual void Prompt(PromptConfig config) => Show<PromptAppCompatDialogFragment, PromptConfig>(config);

        public virtual Task<PromptResult> PromptAsync(PromptConfig config)
        {
            var done = new TaskCompletionSource<PromptResult>();
            var then = config.OnAction;
            config.OnAction = r => { then?.Invoke(r); done.TrySetResult(r); };
            Prompt(config);
            return done.Task;
        }

        IDisposable Show<TFragment, TConfig>(TConfig config) where TFragment : AbstractAppCompatDialogFragment<TConfig> where TConfig : class, new() =>
            ShowDialog<TFragment, TConfig>(getTopActivity() as AppCompatActivity, config);

        protected virtual IDisposable ShowDialog<TFragment, TConfig>(AppCompatActivity activity, TConfig config)
            where TFragment : AbstractAppCompatDialogFragment<TConfig> where TConfig : class, new()
        {
            var frag = (TFragment)Activator.CreateInstance(typeof(TFragment));
            frag.Config = config;
            activity.RunOnUiThread(() => activity.SupportFragmentManager.BeginTransaction().Add(frag, FragmentTag).Commit());
            return new DisposableAction(() => activity.RunOnUiThread(frag.Dismiss));
        }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public string Cancel { get; set; }
        public string Destructive { get; set; }
        public IList<string> Options { get; set; } = new string[0];
        public Action<string> OnAction { get; set; }
    }

    public class DisposableAction : IDisposable
    {
        Action action;
        public DisposableAction(Action action) { this.action = action; }
        public void Dispose()
        {
            var a = action;
            action = null;
            a?.Invoke();
        }
    }

    /// <summary>A dialog fragment that builds its dialog from its Config when the fragment starts.</summary>
    public abstract class AbstractAppCompatDialogFragment<T> : AppCompatDialogFragment where T : class, new()
    {
        public T Config { get; set; }
        protected abstract Dialog CreateDialog(T config);
        public override Dialog OnCreateDialog(Bundle savedInstanceState) => CreateDialog(Config);
    }

    public class AlertAppCompatDialogFragment : AbstractAppCompatDialogFragment<AlertConfig>
    {
        protected override Dialog CreateDialog(AlertConfig config)
        {
            var dialog = new AlertDialog.Builder(Activity).SetTitle(config.Title).SetMessage(config.Message)
                .SetPositiveButton(config.OkText ?? "OK", (s, e) => config.OnAction?.Invoke()).Create();
            dialog.CancelEvent += (s, e) => config.OnAction?.Invoke();
            return dialog;
        }
    }

    public class ConfirmAppCompatDialogFragment : AbstractAppCompatDialogFragment<ConfirmConfig>
    {
        protected override Dialog CreateDialog(ConfirmConfig config)
        {
            var dialog = new AlertDialog.Builder(Activity).SetTitle(config.Title).SetMessage(config.Message)
                .SetPositiveButton(config.OkText ?? "OK", (s, e) => config.OnAction?.Invoke(true))
                .SetNegativeButton(config.CancelText ?? "Cancel", (s, e) => config.OnAction?.Invoke(false)).Create();
            dialog.CancelEvent += (s, e) => config.OnAction?.Invoke(false);
            return dialog;
        }
    }

    public class PromptAppCompatDialogFragment : AbstractAppCompatDialogFragment<PromptConfig>
    {
        protected override Dialog CreateDialog(PromptConfig config)
        {
            // Every input type other than Default gives a plain number field with no decimal or
            // sign flag, unlike Acr.UserDialogs, which adds the decimal flag for its decimal type.
            var input = new EditText(Activity)
            {
                Text = config.Text ?? "",
                Hint = config.Placeholder,
                InputType = config.InputType == InputType.Default ? InputTypes.ClassText : InputTypes.ClassNumber
            };
            var builder = new AlertDialog.Builder(Activity).SetTitle(config.Title).SetMessage(config.Message).SetView(input)
                .SetPositiveButton(config.OkText ?? "OK", (s, e) => config.OnAction?.Invoke(new PromptResult(true, input.Text)));
            if (config.IsCancellable)
                builder.SetNegativeButton(config.CancelText ?? "Cancel", (s, e) => config.OnAction?.Invoke(new PromptResult(false, input.Text)));
            var dialog = builder.Create();
            dialog.CancelEvent += (s, e) => config.OnAction?.Invoke(new PromptResult(false, input.Text));
            return dialog;
        }
    }

    public class ActionSheetAppCompatDialogFragment : AbstractAppCompatDialogFragment<ActionSheetConfig>
    {
        protected override Dialog CreateDialog(ActionSheetConfig config)
        {
            var builder = new AlertDialog.Builder(Activity).SetTitle(config.Title);
            var options = new List<string>(config.Options);
            builder.SetItems(options.ToArray(), (s, e) => config.OnAction?.Invoke(options[e.Which]));
            if (config.Destructive != null)
                builder.SetNeutralButton(config.Destructive, (s, e) => config.OnAction?.Invoke(config.Destructive));
            if (config.Cancel != null)
                builder.SetNegativeButton(config.Cancel, (s, e) => config.OnAction?.Invoke(config.Cancel));
            var dialog = builder.Create();
            dialog.CancelEvent += (s, e) => config.OnAction?.Invoke(config.Cancel);
            return dialog;
        }
    }
}
