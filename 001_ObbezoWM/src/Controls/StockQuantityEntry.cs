/*
 * Shows a quantity as the text of one label and, on tap, asks the user for a new one through the
 * "DisplayAskInput" message. The tap handler checks AllowEntry, IsEnabled and TapValidationItem
 * before asking. OnQuantityEntered gets the typed text and checks it, then sets Quantity and runs
 * QuantityChangedCommand on the main thread. Every change to Quantity, ExpectedQuantity,
 * ShowExpectedQuantity or FontSize redraws the label through Update.
 */
using System.Windows.Input;
using FormsToolkit;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    /// <summary>
    /// Shows a quantity (and the expected quantity when asked). A tap, if TapValidationItem allows
    /// it, prompts for a new quantity; the quantity is set and QuantityChangedCommand runs.
    /// </summary>
    public class StockQuantityEntry : ContentView
    {
        /// <summary>
        /// This is two-way, so a quantity entered here flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty QuantityProperty = BindableProperty.Create(nameof(Quantity), typeof(decimal), typeof(StockQuantityEntry), 0m, BindingMode.TwoWay, propertyChanged: Update);
        public static readonly BindableProperty ExpectedQuantityProperty = BindableProperty.Create(nameof(ExpectedQuantity), typeof(decimal), typeof(StockQuantityEntry), 0m, propertyChanged: Update);
        public static readonly BindableProperty ShowExpectedQuantityProperty = BindableProperty.Create(nameof(ShowExpectedQuantity), typeof(bool), typeof(StockQuantityEntry), false, propertyChanged: Update);
        /// <summary>
        /// Changing this does not redraw the label: it is read only when the prompt opens and when
        /// input arrives.
        /// </summary>
        public static readonly BindableProperty CanExceedExpectedQuantityProperty = BindableProperty.Create(nameof(CanExceedExpectedQuantity), typeof(bool), typeof(StockQuantityEntry), true);
        public static readonly BindableProperty QuantityChangedCommandProperty = BindableProperty.Create(nameof(QuantityChangedCommand), typeof(ICommand), typeof(StockQuantityEntry));
        public static readonly BindableProperty TapValidationItemProperty = BindableProperty.Create(nameof(TapValidationItem), typeof(ITapValidation), typeof(StockQuantityEntry));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(StockQuantityEntry), 18d, propertyChanged: Update);
        /// <summary>
        /// Used both as the prompt's title and as the alert's title.
        /// </summary>
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create(nameof(TitleText), typeof(string), typeof(StockQuantityEntry), "Quantity");
        public static readonly BindableProperty AllowEntryProperty = BindableProperty.Create(nameof(AllowEntry), typeof(bool), typeof(StockQuantityEntry), true);

        public decimal Quantity { get => (decimal)GetValue(QuantityProperty); set => SetValue(QuantityProperty, value); }
        public decimal ExpectedQuantity { get => (decimal)GetValue(ExpectedQuantityProperty); set => SetValue(ExpectedQuantityProperty, value); }
        public bool ShowExpectedQuantity { get => (bool)GetValue(ShowExpectedQuantityProperty); set => SetValue(ShowExpectedQuantityProperty, value); }
        public bool CanExceedExpectedQuantity { get => (bool)GetValue(CanExceedExpectedQuantityProperty); set => SetValue(CanExceedExpectedQuantityProperty, value); }
        public ICommand QuantityChangedCommand { get => (ICommand)GetValue(QuantityChangedCommandProperty); set => SetValue(QuantityChangedCommandProperty, value); }
        public ITapValidation TapValidationItem { get => (ITapValidation)GetValue(TapValidationItemProperty); set => SetValue(TapValidationItemProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string TitleText { get => (string)GetValue(TitleTextProperty); set => SetValue(TitleTextProperty, value); }
        public bool AllowEntry { get => (bool)GetValue(AllowEntryProperty); set => SetValue(AllowEntryProperty, value); }

        /// <summary>
        /// The label is the only content, and UpdateText rewrites its text and size.
        /// </summary>
        readonly Label label = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

        public StockQuantityEntry()
        {
            Content = label;
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) =>
            {
                // TapValidationItem's own handler decides on the item asynchronously. Without one,
                // AllowEntry and IsEnabled alone decide.
                if (!AllowEntry || !IsEnabled || (TapValidationItem != null && !await TapValidationItem.ItemCanTapHandler.CanTapSelection(TapValidationItem)))
                    return;

                MessagingService.Current.SendMessage("DisplayAskInput", new MessagingServiceAskInput
                {
                    Title = TitleText,
                    Question = ShowExpectedQuantity || !CanExceedExpectedQuantity ? $"Expected: {ExpectedQuantity:0.#####}" : "",
                    InputType = Keyboard.Numeric,
                    CurrentValue = Quantity.ToString("0.#####"),
                    OnCompleted = OnQuantityEntered
                });
            };
            GestureRecognizers.Add(tap);
            UpdateText();
        }

        /// <summary>
        /// Empty or unreadable input changes nothing; above the expected quantity is refused unless
        /// allowed.
        /// </summary>
        void OnQuantityEntered(string text)
        {
            // Parsing uses the current culture, and a negative number is dropped as well.
            if (!decimal.TryParse(text, out var quantity) || quantity < 0)
                return;

            // With ExpectedQuantity 5 and CanExceedExpectedQuantity false, entering 6 shows an
            // alert and keeps the old quantity, while 5 is accepted.
            if (!CanExceedExpectedQuantity && quantity > ExpectedQuantity)
            {
                MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert { Title = TitleText, Message = $"The quantity cannot be more than {ExpectedQuantity:0.#####}.", Cancel = "OK" });
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // Quantity is set before the command runs, so the command sees the new value;
                // setting it also redraws the label.
                Quantity = quantity;
                QuantityChangedCommand?.Execute(null);
            });
        }

        /// <summary>
        /// Several properties share this handler. It ignores the old and new values and redraws
        /// from the current ones.
        /// </summary>
        static void Update(BindableObject bindable, object oldValue, object newValue) => ((StockQuantityEntry)bindable).UpdateText();

        void UpdateText()
        {
            label.FontSize = FontSize;
            // Quantity 2 and ExpectedQuantity 5 show as "2 / 5".
            label.Text = ShowExpectedQuantity ? $"{Quantity:0.#####} / {ExpectedQuantity:0.#####}" : Quantity.ToString("0.#####");
        }
    }
}
