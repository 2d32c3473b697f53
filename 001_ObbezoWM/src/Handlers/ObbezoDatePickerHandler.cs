/*
 * Shows a NullableDatePicker2 as a read-only Android text box that opens a date dialog when
 * tapped. The property mapper puts the placeholder into the hint. It writes the nullable date into
 * the text as dd/MM/yyyy, or clears the text when there is no date. On a tap, ShowDatePicker
 * builds a DatePickerDialog from the view's Date and reads a style from the current login or the
 * local settings table. Depending on that style it swaps the dialog's body for three number wheels
 * or a masked text box, and both of these only write into the dialog's own DatePicker. Accepting
 * the dialog runs OnDateSelected, which copies the date back to the view, while MaskWatcher
 * inserts the slashes of a ##/##/## pattern as digits are typed.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.SQLite;
using System;
using System.Threading.Tasks;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.Handlers
{
    public class ObbezoDatePickerHandler : ViewHandler<NullableDatePicker2, EditText>
    {
        /// <summary>
        /// Rebuilt on every tap; the wheel, text and key handlers all read this field, so they act
        /// on the dialog opened most recently.
        /// </summary>
        Android.App.DatePickerDialog _datePickerDialog;
        EditText _txtEditText;
        /// <summary>
        /// Kept so the month and year handlers can read the chosen day when they rebuild the date.
        /// </summary>
        NumberPicker _dayPicker;
        /// <summary>
        /// Routes taps on the platform text box to ShowDatePicker; it derives from Java.Lang.Object
        /// because Android calls it through a Java interface.
        /// </summary>
        private class ClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly ObbezoDatePickerHandler _handler;

            public ClickListener(ObbezoDatePickerHandler handler)
            {
                _handler = handler;
            }

            public void OnClick(View v)
            {
                _handler.ShowDatePicker();
            }
        }

        /// <summary>
        /// Starts from the standard view mapper and adds the two control properties; each entry
        /// runs when its property changes and when the handler is first connected.
        /// </summary>
        public static Microsoft.Maui.PropertyMapper<NullableDatePicker2, ObbezoDatePickerHandler> PropertyMapper = new(ViewHandler.ViewMapper)
        {
            [nameof(NullableDatePicker2.PlaceHolder)] = MapPlaceHolder,
            [nameof(NullableDatePicker2.NullableDate)] = MapNullableDate
        };

        public static void MapPlaceHolder(ObbezoDatePickerHandler handler, NullableDatePicker2 view)
        {
            if (handler.PlatformView is TextView textView) textView.Hint = view.PlaceHolder;
        }

        public static void MapNullableDate(ObbezoDatePickerHandler handler, NullableDatePicker2 view)
        {
            // For example 5 March 2024 shows as 05/03/2024, and a null date empties the text so
            // the hint becomes visible.
            if (handler.PlatformView is TextView textView)
                textView.Text = view.NullableDate?.Date.ToString("dd/MM/yyyy") ?? "";
        }

        public ObbezoDatePickerHandler() : base(PropertyMapper)
        {
        }

        protected override void ConnectHandler(EditText platformView)
        {
            base.ConnectHandler(platformView);
        }

        protected override void DisconnectHandler(EditText platformView)
        {
            platformView.Dispose();
            base.DisconnectHandler(platformView);
        }

        protected override EditText CreatePlatformView()
        {
            // Not focusable, so a tap neither opens the keyboard nor allows typing here; the click
            // listener opens the dialog instead.
            var textView = new EditText(Context)
            {
                Focusable = false,
                Clickable = true
            };

            // The Gray500 resource must exist and hold a Color, or the lookup or the casts below
            // throw.
            var color = Microsoft.Maui.Controls.Application.Current.Resources["Gray500"];

            textView.SetTextColor(((Microsoft.Maui.Graphics.Color)color).ToPlatform());
            textView.SetHintTextColor(((Microsoft.Maui.Graphics.Color)color).ToPlatform());
            textView.Background.SetTint(((Microsoft.Maui.Graphics.Color)color).ToPlatform());
            textView.TextSize = 18;

            textView.SetOnClickListener(new ClickListener(this));
            return textView;
        }

        private void ShowDatePicker()
        {
            // The dialog opens at Date, not NullableDate. Android counts months from zero, so 15
            // March 2024 is passed as 2024, 2, 15.
            DateTime currentDate = VirtualView.Date;

            _datePickerDialog = new Android.App.DatePickerDialog(Context,
                OnDateSelected,
                currentDate.Year,
                currentDate.Month - 1,
                currentDate.Day);

            // An empty style on the current login is filled from the DatePickerStyle setting, or
            // Keyboard when that row or its value is missing, and stored back so later taps skip
            // the query.
            var result = AppContext.Instance.CurrentUserLogin.CalendarPickerStyle;

            if (string.IsNullOrEmpty(result))
            {
                WHM_SQLLiteRepository repository = new WHM_SQLLiteRepository();

                // Reading Result waits for the query to finish before the dialog is built.
                Task<Setting> resultrepository = repository.SingleOrDefault<Setting>(c => c.Key == "DatePickerStyle");

                AppContext.Instance.CurrentUserLogin.CalendarPickerStyle = result = resultrepository.Result?.Value ?? "Keyboard";
            }

            // Any style other than Sliders and Keyboard leaves the dialog's standard picker in
            // place.
            if(result == "Sliders") 
            {

                #region ShowSliders

                // The day wheel always offers 1 to 31; a day past the month's end is cut back in
                // the handlers below.
                NumberPicker dayPicker = _dayPicker = new NumberPicker(Context)
                {
                    MinValue = 1,
                    MaxValue = 31,
                    Value = currentDate.Day
                };

                dayPicker.ValueChanged += DayPicker_ValueChanged;

                NumberPicker monthPicker = new NumberPicker(Context)
                {
                    MinValue = 1,
                    MaxValue = 12,
                    Value = currentDate.Month
                };

                // The names stand in for the values 1 to 12 one for one, so the wheel's Value is
                // still the month number.
                string[] months = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                monthPicker.SetDisplayedValues(months);
                monthPicker.ValueChanged += MonthPicker_ValueChanged;

                NumberPicker yearPicker = new NumberPicker(Context)
                {
                    MinValue = 1980,
                    MaxValue = 2079,
                    Value = currentDate.Year
                };
                yearPicker.ValueChanged += YearPicker_ValueChanged;

                // A LinearLayout is horizontal by default, so the wheels sit side by side in day,
                // month, year order.
                LinearLayout layout = new LinearLayout(Context)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
                };

                layout.AddView(dayPicker);
                layout.AddView(monthPicker);
                layout.AddView(yearPicker);

                // The wheels write only into the dialog's DatePicker, and that picker's date is
                // what the positive button passes to OnDateSelected.
                _datePickerDialog.SetView(layout);

                #endregion ShowSliders
            }
            else if(result == "Keyboard")
            {
                #region ShowKeyboard

                // The hint shows the starting date in the mask's short form, such as 15/03/24.
                _txtEditText = new EditText(Context)
                {
                    Hint = _datePickerDialog.DatePicker.DateTime.ToString("dd/MM/yy"),
                    TextAlignment = TextAlignment.Center,
                    Gravity = GravityFlags.Center,
                    TextSize = 50
                };

                // The mask watcher's own insertions change the text too, so the parse also runs on
                // the text once its slashes are in place.
                _txtEditText.AfterTextChanged += TxtEditText_AfterTextChanged;
                _txtEditText.InputType = Android.Text.InputTypes.ClassDatetime | Android.Text.InputTypes.DatetimeVariationDate;
                // The mask adds each slash as soon as the digits before it are typed.
                _txtEditText.AddTextChangedListener(new MaskWatcher("##/##/##"));
                // Typing goes through the key handler, which appends each key's label itself.
                _txtEditText.KeyPress += TxtEditText_KeyPress;

                LinearLayout layout = new LinearLayout(Context)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
                };

                layout.SetGravity(GravityFlags.Center);
                layout.SetPadding(10, 10, 10, 10);
                layout.AddView(_txtEditText);

                _datePickerDialog.SetView(layout);
                // Opens the soft keyboard together with the dialog so digits can be typed at once.
                _datePickerDialog.Window.SetSoftInputMode(SoftInput.StateVisible);

                #endregion ShowKeyboard

            }

            _datePickerDialog.Show();

            return;

        }

        private void YearPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            try
            {
                // The day wheel's day is kept within the month, so 29 February moved to 2023 is
                // 28 February.
                _datePickerDialog.DatePicker.DateTime = new DateTime((sender as NumberPicker).Value, _datePickerDialog.DatePicker.DateTime.Month, Math.Min(_dayPicker.Value, DateTime.DaysInMonth((sender as NumberPicker).Value, _datePickerDialog.DatePicker.DateTime.Month)));
            }
            catch
            {
            }
        }

        private void MonthPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            try
            {
                // The day wheel's day is kept within the new month, so 31 becomes the month's last
                // day, and 31 again when the month moves on to one of 31 days.
                _datePickerDialog.DatePicker.DateTime = new DateTime(_datePickerDialog.DatePicker.DateTime.Year, (sender as NumberPicker).Value, Math.Min(_dayPicker.Value, DateTime.DaysInMonth(_datePickerDialog.DatePicker.DateTime.Year, (sender as NumberPicker).Value)));
            }
            catch
            {
            }
        }

        /// <summary>
        /// The year and month are read from the dialog, so the three wheels together form one date.
        /// </summary>
        private void DayPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            try
            {
                // A day the current month lacks, such as 31 in April, gives the month's last day.
                _datePickerDialog.DatePicker.DateTime = new DateTime(_datePickerDialog.DatePicker.DateTime.Year, _datePickerDialog.DatePicker.DateTime.Month, Math.Min((sender as NumberPicker).Value, DateTime.DaysInMonth(_datePickerDialog.DatePicker.DateTime.Year, _datePickerDialog.DatePicker.DateTime.Month)));
            }
            catch
            {
            }
        }

        private void TxtEditText_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            // The text is read as the mask's dd/MM/yy whatever the culture's order; two-digit
            // years fall in the current culture's window. Text that does not parse leaves the
            // dialog's date unchanged.
            if (DateTime.TryParseExact((sender as EditText).Text, @"dd\/MM\/yy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out var newDate))
            {
                _datePickerDialog.DatePicker.UpdateDate(newDate.Year, newDate.Month, newDate.Day);
                _datePickerDialog.DatePicker.DateTime = newDate;
            }
        }

        private void TxtEditText_KeyPress(object sender, View.KeyEventArgs e)
        {
            // Keys are handled on key-up only, so each press is acted on once. A key with no
            // label, such as Back, Shift or Tab, is left to its normal action.
            e.Handled = e.KeyCode == Keycode.Enter || e.KeyCode == Keycode.Del || e.Event.DisplayLabel != '\0';
            // Down events are marked handled as well, which keeps the text box from inserting the
            // key itself, so the key-up branch below is the only edit.
            if (e.Handled && e.Event.Action == KeyEventActions.Up)
            {
                if (e.KeyCode == Keycode.Enter)
                {
                    // Enter presses the dialog's positive button, accepting the date now held in
                    // its DatePicker just as a tap on that button would.
                    _datePickerDialog.GetButton((int)DialogButtonType.Positive).PerformClick();
                }
                else if (e.KeyCode == Keycode.Del)
                {
                    // Se a tecla pressionada for Delete, remove o último caractere digitado
                    if (_txtEditText.Text.Length > 0)
                    {
                        // Replacing the text shortens it, so the mask watcher sees a deletion and
                        // adds no slash back.
                        _txtEditText.Text = _txtEditText.Text.Substring(0, _txtEditText.Text.Length - 1);
                        _txtEditText.SetSelection(_txtEditText.Text.Length);
                    }
                }
                else
                {
                    // Appending replaces the whole text, and the mask watcher then adds a slash
                    // where the new length needs one: typing 1 and then 2 gives 12/.
                    _txtEditText.Text += e.Event.DisplayLabel;
                    _txtEditText.SetSelection(_txtEditText.Text.Length);

                }
            }
        }

        /// <summary>
        /// Called by the dialog when its positive button is pressed. Both date properties are set
        /// so the control holds a value afterwards, and the text uses the mapper's dd/MM/yyyy form.
        /// </summary>
        private void OnDateSelected(object sender, Android.App.DatePickerDialog.DateSetEventArgs e)
        {
            VirtualView.Date = e.Date;
            VirtualView.NullableDate = e.Date;
            
            if (PlatformView is TextView textView)
            {
                textView.Text = e.Date.ToString("dd/MM/yyyy");
            }
        }
    }

    /// <summary>
    /// Keeps text in the shape of a mask in which # stands for a typed character and any other
    /// character is a literal the watcher inserts.
    /// </summary>
    public class MaskWatcher : Java.Lang.Object, Android.Text.ITextWatcher, Android.Text.INoCopySpan
    {
        /// <summary>
        /// Set while the watcher edits the text itself, so the nested AfterTextChanged call that
        /// its own edit triggers returns at once.
        /// </summary>
        private bool isRunning = false;
        /// <summary>
        /// True when the latest change removed more characters than it added; the mask is then not
        /// applied, so deleting a slash does not bring it back.
        /// </summary>
        private bool isDeleting = false;
        private string mask;

        public MaskWatcher(string mask)
        {
            this.mask = mask;
        }

        /// <summary>
        /// Returns a watcher for the same ##/##/## mask the keyboard dialog uses.
        /// </summary>
        public static MaskWatcher buildCpf()
        {
            return new MaskWatcher("##/##/##");
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence charSequence, int start, int count, int after)
        {
            isDeleting = count > after;
        }

        public void OnTextChanged(Java.Lang.ICharSequence charSequence, int start, int before, int count)
        {
        }

        public void AfterTextChanged(Android.Text.IEditable editable)
        {
            if (isRunning || isDeleting)
            {
                return;
            }

            isRunning = true;

            // Determine to where the mask should be applied
            int editableLength = editable.Length();

            // Text that is already as long as the mask is left as it is.
            if (editableLength < mask.Length)
            {
                // When the next mask position is a literal, it is appended: with ##/##/##, text 12
                // has length 2 and mask[2] is '/', so the text becomes 12/.
                if (mask[editableLength] != '#')
                {
                    editable.Append(mask[editableLength]);
                }
                else if (mask[editableLength - 1] != '#')
                {
                    // When the last character landed where a literal belongs, that literal is
                    // inserted before it: text 123 has length 3 and mask[2] is '/', so it becomes
                    // 12/3.
                    editable.Insert(editableLength - 1, mask, editableLength - 1, editableLength);
                }
            }

            isRunning = false;
        }
    }


}
