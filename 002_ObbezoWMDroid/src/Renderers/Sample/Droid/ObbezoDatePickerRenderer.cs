/*
 * Restyles the Android dialog of every Forms DatePicker from a per-login setting: "Sliders" shows
 * day, month and year number pickers, and "Keyboard" shows a text field masked as ##/##/##. The
 * style is taken from the current login or, when empty, from the stored DatePickerStyle setting.
 * Slider and text handlers write each change into the dialog's DatePicker, and the Enter key
 * presses the dialog's positive button. MaskWatcher fills in the slashes as digits are typed.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Obbezo.WM.Droid.Renderers.Sample.Droid;
using Obbezo.WM.Models.Context;
using Obbezo.WM.SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using Context = Android.Content.Context;
using Exception = System.Exception;
using String = System.String;

[assembly: ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(ObbezoDatePickerRenderer))]

namespace Obbezo.WM.Droid.Renderers.Sample.Droid
{
    /// <summary>
    /// Implements IOnKeyListener so OnKey below can handle Enter in the Keyboard-style text field.
    /// </summary>
    public class ObbezoDatePickerRenderer : DatePickerRenderer, Android.Views.View.IOnKeyListener
    {
        public ObbezoDatePickerRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Kept from the last CreateDatePickerDialog call; the handlers below write into its
        /// DatePicker.
        /// </summary>
        DatePickerDialog _datePickerDialog;
        /// <summary>
        /// The day slider is kept because the month and year handlers read its value to rebuild the
        /// date; it is set only in Sliders style.
        /// </summary>
        NumberPicker dayPicker;

        protected override DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
        {
            _datePickerDialog = base.CreateDatePickerDialog(year, month, day);

            var calendarPickerStyle = AppContext.Instance.CurrentUserLogin.CalendarPickerStyle;

            // The resolved style is cached on the current login, so the repository is read at most
            // once per login while the setting resolves non-empty.
            if (string.IsNullOrEmpty(calendarPickerStyle))
            {
                var repo = new WHM_SQLLiteRepository();
                var calendarPickerStyleSetting = repo.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key== "DatePickerStyle");
                // A missing setting or a null value gives "Keyboard"; any style other than Sliders
                // or Keyboard leaves the base dialog unchanged.
                calendarPickerStyle = AppContext.Instance.CurrentUserLogin.CalendarPickerStyle = calendarPickerStyleSetting.Result?.Value ?? "Keyboard";
            }

            if (calendarPickerStyle == "Sliders")
            {
                dayPicker = new NumberPicker(Context);
                dayPicker.MinValue = 1;
                dayPicker.MaxValue = 31;
                dayPicker.Value = day;
                dayPicker.ValueChanged += DayPicker_ValueChanged;

                NumberPicker monthPicker = new NumberPicker(Context);
                monthPicker.MinValue = 1;
                monthPicker.MaxValue = 12;
                monthPicker.SetDisplayedValues(new [] {"January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December"});
                // The month argument is taken as zero-based, so 2 (March) shows as value 3 on the
                // 1-to-12 slider.
                monthPicker.Value = month+1;
                monthPicker.ValueChanged += MonthPicker_ValueChanged;

                NumberPicker yearPicker = new NumberPicker(Context);
                yearPicker.MinValue = 1980;
                yearPicker.MaxValue = 2050;
                yearPicker.Value = year;
                yearPicker.ValueChanged += YearPicker_ValueChanged;

                var numberPickerLayout = new LinearLayout(Context);
                numberPickerLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                numberPickerLayout.AddView(dayPicker);
                numberPickerLayout.AddView(monthPicker);
                numberPickerLayout.AddView(yearPicker);

                // This layout becomes the dialog's shown view, while the dialog's DatePicker
                // object is still the one the handlers update.
                _datePickerDialog.SetView(numberPickerLayout);
            }
            if (calendarPickerStyle == "Keyboard")
            {
                EditText txtEditText = new EditText(Context);
                txtEditText.Hint = _datePickerDialog.DatePicker.DateTime.ToString("dd/MM/yy");
                txtEditText.TextAlignment = Android.Views.TextAlignment.Center;
                txtEditText.Gravity = GravityFlags.Center;
                txtEditText.TextSize = 50;
                txtEditText.AfterTextChanged += TxtEditText_AfterTextChanged;
                txtEditText.InputType = InputTypes.ClassDatetime | InputTypes.DatetimeVariationDate;
                txtEditText.AddTextChangedListener(new MaskWatcher("##/##/##"));
                // Registering this renderer as the key listener lets Enter confirm the dialog
                // through OnKey.
                txtEditText.SetOnKeyListener(this);


                var nubmerPickerLayout = new LinearLayout(Context);
                nubmerPickerLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                nubmerPickerLayout.SetGravity(GravityFlags.Center);
                nubmerPickerLayout.SetPadding(10, 10, 10, 10);
                nubmerPickerLayout.AddView(txtEditText);

                _datePickerDialog.SetView(nubmerPickerLayout);
                _datePickerDialog.Window.SetSoftInputMode(SoftInput.StateVisible);
            }

            return _datePickerDialog;
        }

        /// <summary>
        /// The date takes the day slider's day, kept within the month: 31 in April is 30 April, and 31
        /// with the month then moved to May is 31 May.
        /// </summary>
        void YearPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            try
            {
                _datePickerDialog.DatePicker.DateTime = new DateTime(((NumberPicker)sender).Value, _datePickerDialog.DatePicker.DateTime.Month, System.Math.Min(dayPicker.Value, DateTime.DaysInMonth(((NumberPicker)sender).Value, _datePickerDialog.DatePicker.DateTime.Month)));
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Same clamping as the year handler with the new month: day slider 31 with the month moved
        /// to February 2024 gives 29 February.
        /// </summary>
        void MonthPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            try
            {
                _datePickerDialog.DatePicker.DateTime = new DateTime(_datePickerDialog.DatePicker.DateTime.Year, ((NumberPicker)sender).Value, System.Math.Min(dayPicker.Value, DateTime.DaysInMonth(_datePickerDialog.DatePicker.DateTime.Year, ((NumberPicker)sender).Value)));
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Uses the dialog's current year and month, so choosing 30 while the date is in February
        /// 2023 gives 28 February.
        /// </summary>
        void DayPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            try
            {
                _datePickerDialog.DatePicker.DateTime = new DateTime(_datePickerDialog.DatePicker.DateTime.Year, _datePickerDialog.DatePicker.DateTime.Month, System.Math.Min(((NumberPicker)sender).Value, DateTime.DaysInMonth(_datePickerDialog.DatePicker.DateTime.Year, _datePickerDialog.DatePicker.DateTime.Month)));
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Only text that parses as the mask's dd/MM/yy (two-digit years in the current culture's
        /// window) updates the dialog; partial input such as "01/0" is ignored until it parses.
        /// </summary>
        void TxtEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            if (DateTime.TryParseExact(((EditText) sender).Text, @"dd\/MM\/yy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime dt))
            {
                _datePickerDialog.DatePicker.UpdateDate(dt.Year, dt.Month, dt.Day);
                _datePickerDialog.DatePicker.DateTime = dt;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);
        }

        public bool OnKey(Android.Views.View v, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Only Enter is consumed; any other key returns false so the text field handles it,
            // while Enter clicks the positive button to confirm the current date.
            if (keyCode == Keycode.Enter)
            {
                _datePickerDialog.GetButton((int)DialogButtonType.Positive).PerformClick();
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Formats typed text to a mask in which # stands for a typed character and every other
    /// character is inserted automatically.
    /// </summary>
    public class MaskWatcher : Java.Lang.Object, ITextWatcher
    {
        /// <summary>
        /// Guards against re-entry, since editing the text inside AfterTextChanged raises the
        /// callback again.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Set before each change when more characters are removed than added, so deletions never
        /// get separators added.
        /// </summary>
        private bool isDeleting;
        private string mask;

        public MaskWatcher(string mask)
        {
            this.mask = mask;
        }

        public static MaskWatcher buildCpf()
        {
            return new MaskWatcher("##/##/##");
        }

        public void BeforeTextChanged(ICharSequence charSequence, int start, int count, int after)
        {
            isDeleting = count > after;
        }

        public void OnTextChanged(ICharSequence charSequence, int start, int before, int count)
        {

        }

        public void AfterTextChanged(IEditable editable)
        {
            if (isRunning || isDeleting) { return; }

            isRunning = true;
            int editableLength = editable.Length();

            // Only text shorter than the mask is touched; at or beyond its length nothing is
            // inserted.
            if (editableLength < mask.Length)
            {
                // After two digits the next mask character is a slash, so it is appended: "12"
                // becomes "12/".
                if (mask[editableLength] != '#')
                {
                    editable.Append(mask[editableLength]);
                }
                else if (mask[editableLength - 1] != '#')
                {
                    // When a digit lands where the mask has a separator, the separator is inserted
                    // before it: deleting "12/" back to "12" and typing 3 gives "123", which
                    // becomes "12/3".
                    editable.Insert(editableLength - 1, mask, editableLength - 1, editableLength);
                }
            }
            isRunning = false;
        }
    }
}
