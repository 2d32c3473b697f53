// Stands in for Android.Widget and Android.Text of Mono.Android: text views with their editable text and watchers,
// the small widgets the head's renderers build, and toasts, which are shown on the device's screen (Toast.Shown).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
        readonly Editable editable;

        public TextView(Context context) : base(context) { editable = new Editable(this); }

        public string Text
        {
            get => editable.ToString();
            set => editable.Replace(0, editable.Length(), value ?? "");
        }

        public string Hint { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; }
        public InputTypes InputType { get; set; }
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);

        internal void Changing(string old, int start, int count, int after)
        {
            // Watchers get a copy of the old text here, and a copy of the new text below, where
            // Android hands them the live text itself.
            foreach (var w in watchers.ToList()) w.BeforeTextChanged(new Java.Lang.String(old), start, count, after);
        }

        internal void Changed(int start, int before, int count)
        {
            foreach (var w in watchers.ToList()) w.OnTextChanged(new Java.Lang.String(Text), start, before, count);
            foreach (var w in watchers.ToList()) w.AfterTextChanged(editable);
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        /// <summary>A focused field takes the characters typed on a key down, and Del removes the last one.</summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (base.DispatchKeyEvent(e)) return true;
            if (e.Action != KeyEventActions.Down) return false;
            // Typed characters always go at the end and Del drops the last one, because this field
            // has no cursor; Android edits at the selection. InputType filters nothing here.
            if (e.KeyCode == Keycode.Del)
            {
                if (Text.Length > 0) Text = Text.Substring(0, Text.Length - 1);
                return true;
            }
            if (e.UnicodeChar == 0 || e.KeyCode == Keycode.Enter) return false;
            Text += (char)e.UnicodeChar;
            return true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
    }

    public class NumberPicker : View
    {
        int value;
        public NumberPicker(Context context) : base(context) { }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public string[] DisplayedValues { get; private set; }
        public event EventHandler<ValueChangeEventArgs> ValueChanged;

        public void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;

        /// <summary>Set by code: clamped, no event. The user turning the wheel is <see cref="Pick"/>.</summary>
        public int Value
        {
            get => value;
            set => this.value = Math.Min(Math.Max(value, MinValue), MaxValue);
        }

        public void Pick(int newValue)
        {
            var old = value;
            Value = newValue;
            if (old != value) ValueChanged?.Invoke(this, new ValueChangeEventArgs(old, value));
        }

        public class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(int oldVal, int newVal) { OldVal = oldVal; NewVal = newVal; }
            public int OldVal { get; }
            public int NewVal { get; }
        }
    }

    public class DatePicker : View
    {
        public DatePicker(Context context) : base(context) { }
        public DateTime DateTime { get; set; } = DateTime.Today;
        /// <summary>The month is 0-based, as in Android; a month or day past its end rolls over, as Android's calendar does.</summary>
        public void UpdateDate(int year, int month, int dayOfMonth) => DateTime = new DateTime(year, 1, 1).AddMonths(month).AddDays(dayOfMonth - 1);
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A short message on the device's screen; each one shown is kept in <see cref="Shown"/>.</summary>
    public class Toast : Java.Lang.Object
    {
        static readonly List<Toast> shown = new List<Toast>();

        public static event Action<Toast> Showing;
        public static IReadOnlyList<Toast> Shown { get { lock (shown) return shown.ToList(); } }

        public string Text { get; private set; }
        public ToastLength Duration { get; private set; }
        public GravityFlags Gravity { get; private set; }
        public (int x, int y) Offset { get; private set; }
        public DateTime ShownAt { get; private set; }

        /// <summary>
        /// The context is ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text, Duration = duration };

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
            Gravity = gravity;
            Offset = (xOffset, yOffset);
        }

        /// <summary>
        /// Nothing is drawn and toasts do not wait in turn as Android's do: each one counts as
        /// shown at once.
        /// </summary>
        public void Show()
        {
            ShownAt = DateTime.Now;
            lock (shown) shown.Add(this);
            Showing?.Invoke(this);
        }

        /// <summary>On screen for 2 s (Short) or 3.5 s (Long) after Show.</summary>
        public bool IsVisible => ShownAt != default && DateTime.Now - ShownAt < TimeSpan.FromMilliseconds(Duration == ToastLength.Long ? 3500 : 2000);
    }
}

namespace Android.Text
{
    public interface ITextWatcher
    {
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
        void AfterTextChanged(IEditable s);
    }

    public interface IEditable : Java.Lang.ICharSequence
    {
        IEditable Append(char text);
        IEditable Insert(int where, string text, int start, int end);
    }

    /// <summary>The text of a TextView; each change tells the view's watchers.</summary>
    public sealed class Editable : Java.Lang.Object, IEditable
    {
        readonly StringBuilder text = new StringBuilder();
        readonly Widget.TextView owner;

        internal Editable(Widget.TextView owner) { this.owner = owner; }

        public int Length() => text.Length;
        public override string ToString() => text.ToString();
        public IEditable Append(char c) => Replace(text.Length, text.Length, c.ToString());
        public IEditable Insert(int where, string s, int start, int end) => Replace(where, where, s.Substring(start, end - start));

        public IEditable Replace(int st, int en, string s)
        {
            owner.Changing(text.ToString(), st, en - st, s.Length);
            text.Remove(st, en - st).Insert(st, s);
            owner.Changed(st, en - st, s.Length);
            return this;
        }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, DatetimeVariationDate = 16 }
}
