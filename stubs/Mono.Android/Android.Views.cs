// Stands in for Android.Views of Mono.Android: views, the window, menu items and key events with the characters
// of the generic (US) key character map.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        IOnKeyListener keyListener;

        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool DrawingCacheEnabled { get; set; }
        public ViewGroup Parent { get; internal set; }
        public (int left, int top, int right, int bottom) Padding { get; private set; }
        public event EventHandler Click;

        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);
        public void SetOnKeyListener(IOnKeyListener listener) => keyListener = listener;
        public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }

        public void BringToFront()
        {
            if (Parent == null) return;
            Parent.Children.Remove(this);
            Parent.Children.Add(this);
        }

        /// <summary>Nothing is drawn on a headless device, so there is no drawing cache.</summary>
        public Bitmap GetDrawingCache(bool autoScale) => null;

        public virtual View FindViewById(int id) => Id == id ? this : null;

        /// <summary>
        /// Only the key listener sees the event in this stub, while an Android view falls through
        /// to its own key handling (OnKeyDown, OnKeyUp) when the listener returns false.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e) => keyListener != null && keyListener.OnKey(this, e.KeyCode, e);

        public interface IOnKeyListener
        {
            bool OnKey(View v, Keycode keyCode, KeyEvent e);
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
        public List<View> Children { get; } = new List<View>();

        public void AddView(View child)
        {
            // A child that already has a parent is re-parented here and stays in the old parent's
            // Children, unlike Android, which throws IllegalStateException for such a child.
            child.Parent = this;
            Children.Add(child);
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children)
                if (c.FindViewById(id) is View v) return v;
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class Window : Java.Lang.Object
    {
        public Window(Context context) { DecorView = new ViewGroup(context); }
        public View DecorView { get; }
        public SoftInput SoftInputMode { get; private set; }
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    [Flags]
    public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateVisible = 4, AdjustResize = 16 }

    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80 }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }

    [Flags]
    public enum KeyEventFlags { None = 0, SoftKeyboard = 2, KeepTouchMode = 4, FromSystem = 8 }

    [Flags]
    public enum MetaKeyStates { None = 0, ShiftOn = 1, AltOn = 2, ShiftLeftOn = 0x40, ShiftRightOn = 0x80, CapsLockOn = 0x100000 }

    public enum Keycode
    {
        Unknown = 0, Home = 3, Back = 4, Num0 = 7, Num1, Num2, Num3, Num4, Num5, Num6, Num7, Num8, Num9, Star = 17, Pound = 18,
        A = 29, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Comma = 55, Period = 56, ShiftLeft = 59, ShiftRight = 60, Tab = 61, Space = 62, Enter = 66, Del = 67, Grave = 68, Minus = 69,
        Equals = 70, LeftBracket = 71, RightBracket = 72, Backslash = 73, Semicolon = 74, Apostrophe = 75, Slash = 76, At = 77, Plus = 81,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) : this(0, 0, action, code, 0, 0, -1, 0, 0) { }

        /// <summary>
        /// The down time, event time, repeat count and scan code are dropped in this stub, while
        /// Android keeps them on the event.
        /// </summary>
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat, MetaKeyStates metaState, int deviceId, int scancode, KeyEventFlags flags)
        {
            Action = action;
            KeyCode = code;
            MetaState = metaState;
            DeviceId = deviceId;
            Flags = flags;
        }

        /// <summary>A Multiple event that carries a whole string (KeyCode Unknown).</summary>
        public KeyEvent(long time, string characters, int deviceId, KeyEventFlags flags)
        {
            Action = KeyEventActions.Multiple;
            Characters = characters;
            DeviceId = deviceId;
            Flags = flags;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public MetaKeyStates MetaState { get; }
        public int DeviceId { get; }
        public KeyEventFlags Flags { get; }
        public string Characters { get; }
        public int UnicodeChar => GetUnicodeChar(MetaState);
        public char Number => KeyCharacterMap.NumberOf(KeyCode);
        public int GetUnicodeChar(MetaKeyStates metaState) => KeyCharacterMap.CharOf(KeyCode, metaState);
    }

    /// <summary>The generic key character map (US layout): the character each key gives, with and without shift.</summary>
    public class KeyCharacterMap : Java.Lang.Object
    {
        public const int VirtualKeyboard = -1;
        static readonly Dictionary<Keycode, (char normal, char shift)> keys = new Dictionary<Keycode, (char, char)>
        {
            [Keycode.Num0] = ('0', ')'), [Keycode.Num1] = ('1', '!'), [Keycode.Num2] = ('2', '@'), [Keycode.Num3] = ('3', '#'),
            [Keycode.Num4] = ('4', '$'), [Keycode.Num5] = ('5', '%'), [Keycode.Num6] = ('6', '^'), [Keycode.Num7] = ('7', '&'),
            [Keycode.Num8] = ('8', '*'), [Keycode.Num9] = ('9', '('), [Keycode.Star] = ('*', '*'), [Keycode.Pound] = ('#', '#'),
            [Keycode.Comma] = (',', '<'), [Keycode.Period] = ('.', '>'), [Keycode.Tab] = ('\t', '\t'), [Keycode.Space] = (' ', ' '),
            [Keycode.Enter] = ('\n', '\n'), [Keycode.Grave] = ('`', '~'), [Keycode.Minus] = ('-', '_'), [Keycode.Equals] = ('=', '+'),
            [Keycode.LeftBracket] = ('[', '{'), [Keycode.RightBracket] = (']', '}'), [Keycode.Backslash] = ('\\', '|'),
            [Keycode.Semicolon] = (';', ':'), [Keycode.Apostrophe] = ('\'', '"'), [Keycode.Slash] = ('/', '?'), [Keycode.At] = ('@', '@'), [Keycode.Plus] = ('+', '+'),
        };

        static KeyCharacterMap()
        {
            for (var k = Keycode.A; k <= Keycode.Z; k++)
                keys[k] = ((char)('a' + (k - Keycode.A)), (char)('A' + (k - Keycode.A)));
        }

        KeyCharacterMap(int deviceId) { DeviceId = deviceId; }
        public int DeviceId { get; }
        /// <summary>
        /// Any device id gives the generic US map in this stub, while Android loads that device's
        /// own map and throws for an unknown device.
        /// </summary>
        public static KeyCharacterMap Load(int deviceId) => new KeyCharacterMap(deviceId);

        /// <summary>
        /// Only the shift bits pick the shifted character here, so CapsLockOn alone still gives 'a'
        /// for Keycode.A, unlike Android, where caps lock gives uppercase letters.
        /// </summary>
        internal static int CharOf(Keycode code, MetaKeyStates meta) =>
            keys.TryGetValue(code, out var c) ? ((meta & (MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn | MetaKeyStates.ShiftRightOn)) != 0 ? c.shift : c.normal) : 0;

        /// <summary>A digit the key gives, else the last of the symbols ( ) # * - + , . ' : ; / it gives, else 0.</summary>
        internal static char NumberOf(Keycode code)
        {
            if (!keys.TryGetValue(code, out var c)) return '\0';
            char digit = '\0', symbol = '\0';
            foreach (var ch in new[] { c.normal, c.shift })
                if (char.IsDigit(ch)) digit = ch;
                else if ("()#*-+,.':;/".IndexOf(ch) >= 0) symbol = ch;
            return digit != '\0' ? digit : symbol;
        }

        /// <summary>The key events that type <paramref name="chars"/> on this device (shift pressed around shifted keys); null if a character has no key.</summary>
        public KeyEvent[] GetEvents(char[] chars)
        {
            var events = new List<KeyEvent>();
            foreach (var ch in chars)
            {
                Keycode code = 0;
                bool shift = false;
                foreach (var kv in keys)
                    if (kv.Value.normal == ch || kv.Value.shift == ch) { code = kv.Key; shift = kv.Value.normal != ch; break; }
                if (code == 0) return null;
                var meta = shift ? MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn : 0;
                if (shift) events.Add(new KeyEvent(0, 0, KeyEventActions.Down, Keycode.ShiftLeft, 0, meta, DeviceId, 0, 0));
                events.Add(new KeyEvent(0, 0, KeyEventActions.Down, code, 0, meta, DeviceId, 0, 0));
                events.Add(new KeyEvent(0, 0, KeyEventActions.Up, code, 0, meta, DeviceId, 0, 0));
                if (shift) events.Add(new KeyEvent(0, 0, KeyEventActions.Up, Keycode.ShiftLeft, 0, 0, DeviceId, 0, 0));
            }
            return events.ToArray();
        }
    }
}
