/*
 * Shows a loading overlay over the page while an async action runs. The bindable IsLoading and
 * LoadingText values drive the control template taken from the app resources. LoadAction sets both
 * values, runs the action, then clears the flag and shows any error.
 */
namespace Microsoft.Maui;

public class WMContentPage : ContentPage
{
    public static readonly BindableProperty IsLoadingProperty =
        BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(WMContentPage), false,
            BindingMode.TwoWay);

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set
        {
            // Returning early on an equal value avoids raising a change notification when nothing
            // changed.
            if (IsLoading == value) return;

            SetValue(IsLoadingProperty, value);
            OnPropertyChanged(nameof(IsLoading));
        }
    }

    public static readonly BindableProperty LoadingTextProperty =
        BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(WMContentPage), "Loading",
            BindingMode.TwoWay);

    public string LoadingText
    {
        get => (string)GetValue(LoadingTextProperty);
        set
        {
            if (string.Equals(LoadingText, value, StringComparison.Ordinal)) return;

            SetValue(LoadingTextProperty, value);
            OnPropertyChanged(nameof(LoadingText));
        }
    }

    public WMContentPage()
    {
        // Both resource keys must exist in the current application's resources before any page is
        // built.
        Style = (Style)Application.Current.Resources["DefaultPageStyle"];
        ControlTemplate = (ControlTemplate)Application.Current.Resources["PageWithLoaderTemplate"];
    }

    public Task LoadAction(Func<Task> action, string loadingText)
    {
        IsLoading = true;
        LoadingText = loadingText;
        // The continuation may run off the UI thread, so UI updates are posted to the main thread.
        // The returned task completes once that work is queued, even if the action faulted.
        return action.Invoke().ContinueWith(task => MainThread.BeginInvokeOnMainThread(() =>
        {
            IsLoading = false;
            if (task.Exception is not null) DisplayAlert("Error", task.Exception.Message, "Ok");
        }));
    }
}
