/*
 * Shows a decimal in a large entry inside a popup and, when the user taps outside it, parses the
 * typed text and hands the number to the caller's callback before closing. The constructor builds
 * the layout and stores the callback. OnBackgroundClicked then parses the text, invokes the
 * callback and pops the popup. Text that does not parse skips the callback, but the popup still
 * closes.
 */
using Autofac;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Infrastructure
{
    public class QuantityPopup : PopupPage
    {
        /// <summary>
        /// Raises a property-change notification only when a different delegate is assigned.
        /// </summary>
        private System.Action<decimal> ReturnAction { get => _returnAction; set { if (Equals(_returnAction, value)) return; _returnAction = value; OnPropertyChanged(nameof(ReturnAction)); } }
        private System.Action<decimal> _returnAction;
        private Entry Entry;

        public QuantityPopup(decimal currentValue, Action<decimal> returnAction)
        {
            HasSystemPadding = true;
            Padding = new Thickness(200d);

            CloseWhenBackgroundIsClicked = true;
            BackgroundClicked += QuantityPopup_BackgroundClicked;

            ReturnAction = returnAction;

            Entry = new Entry()
            {
                Text = string.Format("{0:0.#####}", currentValue),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            Entry.FontSize = 50;

            var frame = new Frame()
            {
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 100,
                WidthRequest = 200,
                Content = Entry,
            };
            Content = frame;
            Entry.Focus();
        }

        private void QuantityPopup_BackgroundClicked(object sender, EventArgs e)
        {

        }

        protected override bool OnBackgroundClicked()
        {
            // Empty or non-numeric text fails the parse, so the caller is not called and keeps its
            // old value.
            if (decimal.TryParse(Entry.Text, out var result))
            {
                ReturnAction?.Invoke(result);
            }

            // The pop is started without awaiting it, so the base result is returned at once.
            Navigation.PopPopupAsync();
            return base.OnBackgroundClicked();
        }
    }
}
