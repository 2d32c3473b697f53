/*
 * A base page that shows a loader while an async action runs. The constructor pulls a page style
 * and a loader control template from the application resources. LoadAction turns loading on with
 * the given text, runs the action, then on the main thread turns loading off and shows an alert if
 * the task faulted.
 */
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class WMContentPage : ContentPage
    {
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(WMContentPage), false, BindingMode.OneWay);
        public static readonly BindableProperty LoadingTextProperty = BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(WMContentPage), "Loading", BindingMode.OneWay);

        public bool IsLoading
        {
            get => (bool)GetValue(IsLoadingProperty);
            set
            {
                // Returns early when the value is unchanged, so no SetValue call and no change
                // notification are made.
                if (IsLoading == value)
                    return;

                SetValue(IsLoadingProperty, value);
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public string LoadingText
        {
            get => (string)GetValue(LoadingTextProperty);
            set
            {
                if (string.Equals(LoadingText, value, StringComparison.Ordinal))
                    return;

                SetValue(LoadingTextProperty, value);
                OnPropertyChanged(nameof(LoadingText));
            }
        }

        public WMContentPage()
        {
            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];
            this.ControlTemplate = (ControlTemplate)Application.Current.Resources["PageWithLoaderTemplate"];
        }

        public Task LoadAction(Func<Task> action, string loadingText)
        {
            this.IsLoading = true;
            this.LoadingText = loadingText;
            // The continuation runs whether the action succeeds, faults or is cancelled.
            // Task.Exception is an AggregateException, so the alert shows the aggregate's message.
            return action().ContinueWith(task =>
                 {
                     Device.BeginInvokeOnMainThread(() =>
                     {
                         this.IsLoading = false;
                         if (task.Exception != null)
                             DisplayAlert("Error", task.Exception.Message, "Ok");
                     });
                 });
        }
    }
}
