// Stands in for Rg.Plugins.Popup's PopupPage: a page shown over the app through PopupNavigation; a tap outside it comes in through SendBackgroundClick.
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool HasSystemPadding { get; set; }

        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public event EventHandler BackgroundClicked;

        // True closes the popup.
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        public void SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked())
                PopupNavigation.Instance.Remove(this);
        }
    }
}
