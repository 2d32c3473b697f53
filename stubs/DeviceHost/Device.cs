// The handheld: launches the app's activity as the Android launcher does, shows its screen (Screen) and takes the
// user's and the hardware's input as commands: touches, typing, the hardware back key, scanner broadcasts, a
// keyboard-wedge scanner, NFC tags, a USB scale, a Bluetooth scanner and the camera. After each command it waits
// until the app is idle and returns the screen. Tests drive it through Start, Run and Screen.
using System;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Hardware.Usb;
using Android.Host;
using Android.Nfc;
using Android.Views;
using Android.Widget;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using Activity = Android.App.Activity;
using Application = Xamarin.Forms.Application;
using Button = Xamarin.Forms.Button;
using DatePicker = Xamarin.Forms.DatePicker;
using View = Xamarin.Forms.View;

namespace DeviceHost
{
    public sealed class Device : IDisposable
    {
        public const string MainActivity = "Obbezo.WM.Droid.MainActivity, Obbezo.WM.Droid";
        public const string DefaultScanAction = "com.obbezo.barcoding";

        /// <summary>The extra each scanner family puts its code in, by broadcast action (and the category it adds).</summary>
        public static readonly IReadOnlyDictionary<string, (string extra, string category)> ScannerIntents = new Dictionary<string, (string, string)>
        {
            ["com.obbezo.barcoding"] = ("com.symbol.datawedge.data_string", null),
            ["obbezo"] = ("barcode", null),
            ["com.se4500.onDecodeComplete"] = ("se4500", null),
            ["com.android.server.scannerservice.broadcast"] = ("scannerdata", null),
            ["com.datalogic.decodewedge.decode_action"] = ("com.datalogic.decode.intentwedge.barcode_string", "com.datalogic.decodewedge.decode_category"),
            ["unitech.scanservice.data"] = ("text", null),
            ["scan.rcv.message"] = ("barcodeData", null),
        };

        readonly System.Type activityType;
        readonly List<object> dialogOrder = new List<object>();
        readonly List<string> toasts = new List<string>();
        readonly List<string> errors = new List<string>();
        readonly List<Stream> btLinks = new List<Stream>();
        VisualElement focused;
        bool ended;

        /// <param name="dataDir">The app's data folder (preferences, SQLite file); null keeps the user's own.</param>
        /// <param name="activityType">The activity to launch; null for the app's MainActivity.</param>
        public Device(string dataDir = null, System.Type activityType = null)
        {
            DataDir = dataDir;
            this.activityType = activityType;
        }

        public string DataDir { get; }
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public Activity Activity { get; private set; }
        public NfcAdapter Nfc { get; private set; }
        /// <summary>The USB weighing scale (FTDI serial), plugged in by "usb attach" or the first "scale".</summary>
        public UsbDevice Scale { get; } = new UsbDevice("/dev/bus/usb/001/002", 0x0403, 0x6001, "FTDI");
        /// <summary>The paired Bluetooth barcode scanner; the app connects to it from its Bluetooth screen.</summary>
        public BluetoothDevice BluetoothScanner { get; } = new BluetoothDevice("BT Barcode Scanner", "00:1C:97:19:5A:01", DeviceClass.PeripheralNonKeyboardNonPointing);
        /// <summary>What the last screen listed (numbers as printed).</summary>
        public IReadOnlyList<Target> Targets { get; private set; } = new Target[0];
        UsbManager Usb => (UsbManager)Activity.GetSystemService(Context.UsbService);

        /// <summary>Launches the app and returns its first screen once it is idle.</summary>
        public string Start()
        {
            if (DataDir != null)
            {
                var dir = Path.GetFullPath(DataDir);
                Directory.CreateDirectory(dir);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);     // LocalApplicationData
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);   // ApplicationData (the SQLite file)
                Environment.SetEnvironmentVariable("OBBEZO_WM_PREFERENCES", Path.Combine(dir, "Obbezo.WM", "preferences.json"));
            }
            HttpRequests.Watch();
            MainLooper.UnhandledException += OnError;
            Toast.Showing += OnToast;
            var nfc = (NfcManager)new Context().GetSystemService(Context.NfcService);
            Nfc = nfc.DefaultAdapter ??= new NfcAdapter();
            BluetoothAdapter.DefaultAdapter ??= new BluetoothAdapter();
            if (!BluetoothAdapter.DefaultAdapter.BondedDevices.Contains(BluetoothScanner))
                BluetoothAdapter.DefaultAdapter.BondedDevices.Add(BluetoothScanner);
            BluetoothScanner.Connector = uuid => Link();
            lock (MainLooper.WaitingForUser)
            {
                MainLooper.WaitingForUser.Add(() => Dialog.Showing.Count > 0);
                // a page whose result the app awaits (a serial page): nothing has run or come back over HTTP for a second
                MainLooper.WaitingForUser.Add(() => MainLooper.Quiet.TotalSeconds >= 1 && HttpRequests.Quiet.TotalSeconds >= 1);
            }
            var type = activityType ?? System.Type.GetType(MainActivity, false)
                ?? throw new InvalidOperationException(MainActivity + " not found: DeviceHost needs its ProjectReference to 002_ObbezoWMDroid");
            Activity = (Activity)typeof(Activity).GetMethod(nameof(Activity.Launch)).MakeGenericMethod(type).Invoke(null, new object[] { null });
            return Idle();
        }

        /// <summary>The app leaves the screen and ends (pause, stop, destroy).</summary>
        public void Stop()
        {
            if (Activity == null) return;
            // Dialogs and popups left open are closed unanswered, so that the next device in this process starts clean.
            MainLooper.Invoke(() =>
            {
                foreach (var d in Xamarin.Forms.Platform.Android.Platform.OpenDialogs)
                    switch (d)
                    {
                        case Xamarin.Forms.Internals.AlertArguments a: a.SetResult(false); break;
                        case Xamarin.Forms.Internals.ActionSheetArguments a: a.SetResult(null); break;
                        case Xamarin.Forms.Internals.PromptArguments a: a.SetResult(null); break;
                    }
                foreach (var d in Dialog.Showing) d.Cancel();
                PopupNavigation.Instance.PopAllAsync();
            });
            try { if (!ended) { Activity.MoveToBackground(); Activity.PerformDestroy(); } }
            catch (Exception ex) { Console.Error.WriteLine("stop: " + ex.Message); }
            MainLooper.UnhandledException -= OnError;
            Toast.Showing -= OnToast;
            lock (btLinks) btLinks.ForEach(s => s.Dispose());
            scaleStream?.Dispose();
            Activity = null;
        }

        public void Dispose() => Stop();

        /// <summary>Idle: the main thread has nothing to do and no HTTP request the app sent is still out.</summary>
        public bool WaitForIdle()
        {
            var end = DateTime.UtcNow + IdleTimeout;
            for (var left = IdleTimeout; left > TimeSpan.Zero; left = end - DateTime.UtcNow)
            {
                if (HttpRequests.InFlight > 0) Thread.Sleep(20);
                else if (MainLooper.WaitForIdle(left) && HttpRequests.InFlight == 0 && !Busy()) return true;
            }
            return false;
        }

        /// <summary>The page shows it is busy (loading) with no dialog or popup waiting for the user.</summary>
        bool Busy()
        {
            var s = MainLooper.Invoke(() => DeviceHost.Screen.Render(dialogOrder, focused));
            var busy = s.Dialogs.Count == 0 && PopupNavigation.Instance.PopupStack.Count == 0 && s.ToString().Contains("(busy...)");
            if (busy) Thread.Sleep(50);
            return busy;
        }

        /// <summary>Counts the HTTP requests in flight, from HttpClient's diagnostic events.</summary>
        sealed class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static int inFlight;
            static long last = Environment.TickCount64;
            public static int InFlight => Volatile.Read(ref inFlight);
            /// <summary>How long since a request went out or its answer came back.</summary>
            public static TimeSpan Quiet => TimeSpan.FromMilliseconds(Environment.TickCount64 - Volatile.Read(ref last));
            static HttpRequests() => DiagnosticListener.AllListeners.Subscribe(new HttpRequests());
            public static void Watch() { }
            public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this); }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
                else return;
                Volatile.Write(ref last, Environment.TickCount64);
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        string Idle() => (WaitForIdle() ? "" : "(still busy after " + IdleTimeout.TotalSeconds + " s)\n") + Screen();

        /// <summary>The screen now, with any toast shown and error raised since the last one.</summary>
        public string Screen()
        {
            var s = MainLooper.Invoke(() =>
            {
                var screen = DeviceHost.Screen.Render(dialogOrder, focused);
                if (focused != null && !screen.Shown.Contains(focused)) SetFocus(null);
                return screen;
            });
            Targets = s.Targets;
            var sb = new StringBuilder(s.ToString());
            if (Activity?.IsFinishing == true) sb.AppendLine("(the app has finished: back left its first page)");
            lock (toasts)
            {
                foreach (var t in toasts) sb.AppendLine("-- toast: " + t.Replace("\n", " / "));
                toasts.Clear();
            }
            lock (errors)
            {
                foreach (var e in errors) sb.AppendLine("!! error: " + e);
                errors.Clear();
            }
            return sb.ToString();
        }

        void OnToast(Toast t) { lock (toasts) toasts.Add(t.Text); }
        void OnError(Exception ex) { lock (errors) errors.Add(ex.GetType().Name + ": " + ex.Message); Console.Error.WriteLine("main thread: " + ex); }

        /// <summary>Runs one command line; returns the screen once the app is idle, or one "error: …" line.</summary>
        public string Run(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0) return Screen();
            var sp = line.IndexOf(' ');
            var cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            var arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            if (Activity?.IsFinishing == true && cmd != "screen" && cmd != "wait" && cmd != "quit")
                return "error: the app has finished";
            try
            {
                switch (cmd)
                {
                    case "screen": return Screen();
                    case "tap": Tap(Find(arg, null)); break;
                    case "type": TypeText(arg); break;
                    case "pick": Pick(arg); break;
                    case "date": SetDate(arg); break;
                    case "back": Back(); break;
                    case "outside": Outside(); break;
                    case "answer": Answer(arg); break;
                    case "scan": Scan(arg); break;
                    case "wedge": Wedge(arg); break;
                    case "nfc": NfcTag(arg); break;
                    case "usb": UsbPlug(arg); break;
                    case "scale": ScaleReading(arg); break;
                    case "bt": Bluetooth(arg); break;
                    case "camera": Camera(arg); break;
                    case "sign": Sign(arg); break;
                    case "pause": Activity.PerformPause(); break;
                    case "resume": Activity.PerformResume(); break;
                    case "home": Activity.MoveToBackground(); break;
                    case "front": Activity.MoveToForeground(); break;
                    case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture))); break;
                    case "quit": Stop(); return "";
                    default: throw new CommandException("unknown command '" + cmd + "' (help lists them)");
                }
            }
            catch (CommandException ex) { return "error: " + ex.Message; }
            catch (FormatException ex) { return "error: " + ex.Message; }
            return Idle();
        }

        sealed class CommandException : Exception
        {
            public CommandException(string message) : base(message) { }
        }

        static void Ensure(bool ok, string message)
        {
            if (!ok) throw new CommandException(message);
        }

        // ---- finding elements ----

        /// <summary>The element by its number on the screen now, or by its text (exact, else the one that contains it).</summary>
        Target Find(string what, string[] kinds)
        {
            Ensure(what.Length > 0, "say which element (its [n] or its text)");
            Screen();
            var all = Targets.Where(t => kinds == null || kinds.Contains(t.Kind)).ToList();
            var t = int.TryParse(what, out var n) ? Targets.FirstOrDefault(x => x.Number == n)
                : all.FirstOrDefault(x => string.Equals(x.Name, what, StringComparison.OrdinalIgnoreCase));
            if (t == null && !int.TryParse(what, out _))
            {
                var like = all.Where(x => x.Name.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                Ensure(like.Count < 2, "'" + what + "' matches " + string.Join(", ", like.Select(x => "[" + x.Number + "]")));
                t = like.FirstOrDefault();
            }
            Ensure(t != null, "no element '" + what + "' on the screen");
            Ensure(kinds == null || kinds.Contains(t.Kind), "[" + t.Number + "] is a " + t.Kind + ", not a " + string.Join("/", kinds ?? new string[0]));
            Ensure(t.Covered == null, "[" + t.Number + "] can't be reached: " + t.Covered);
            return t;
        }

        /// <summary>Splits "target rest…": a number, a quoted name, or the longest run of leading words that names an element.</summary>
        (Target target, string rest) FindWithRest(string arg, string[] kinds)
        {
            arg = arg.Trim();
            if (arg.StartsWith("\""))
            {
                var end = arg.IndexOf('"', 1);
                Ensure(end > 0, "missing closing quote");
                return (Find(arg.Substring(1, end - 1), kinds), arg.Substring(end + 1).Trim());
            }
            var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Ensure(words.Length > 0, "say which element (its [n] or its text)");
            if (int.TryParse(words[0], out _)) return (Find(words[0], kinds), string.Join(" ", words.Skip(1)));
            Screen();
            for (var i = words.Length; i > 0; i--)
            {
                var name = string.Join(" ", words.Take(i));
                if (Targets.Any(t => kinds.Contains(t.Kind) && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
                    return (Find(name, kinds), string.Join(" ", words.Skip(i)));
            }
            return (Find(words[0], kinds), string.Join(" ", words.Skip(1)));
        }

        // ---- touches and typing ----

        void Tap(Target t) => MainLooper.Invoke(() =>
        {
            var el = t.Element as VisualElement;
            Ensure(el == null || el.IsEnabled || t.Kind == "tap", "[" + t.Number + "] is disabled");
            switch (t.Kind)
            {
                case "button":
                    var b = (IButtonController)t.Element;
                    b.SendPressed();
                    b.SendReleased();
                    b.SendClicked();
                    break;
                case "toolbar":
                    Ensure(((ToolbarItem)t.Element).IsEnabled, "[" + t.Number + "] is disabled");
                    ((IMenuItemController)t.Element).Activate();
                    break;
                case "tab": ((TabbedPage)t.Owner).CurrentPage = (Page)t.Element; break;
                case "row":
                    var lv = (ListView)t.Owner;
                    Ensure(lv.IsEnabled && ((Cell)t.Element).IsEnabled, "[" + t.Number + "] is disabled");
                    if (t.Group >= 0) lv.NotifyRowTapped(t.Group, t.Index, (Cell)t.Element);
                    else lv.NotifyRowTapped(t.Index, (Cell)t.Element);
                    break;
                case "item":
                    var cv = (CollectionView)t.Owner;
                    if (cv.SelectionMode == SelectionMode.Multiple) cv.SelectedItems.Add(t.Element);
                    else if (cv.SelectionMode == SelectionMode.Single) cv.SelectedItem = t.Element;
                    break;
                case "tap":
                    foreach (var g in ((View)t.Element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        g.SendTapped((View)t.Element);
                    break;
                case "switch": ((Switch)t.Element).IsToggled = !((Switch)t.Element).IsToggled; break;
                case "checkbox": ((CheckBox)t.Element).IsChecked = !((CheckBox)t.Element).IsChecked; break;
                case "entry": case "editor": case "search": SetFocus(el); break;
                case "picker": throw new CommandException("use: pick " + t.Number + " <option>");
                case "date": ((Xamarin.Forms.Platform.Android.DatePickerRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(el)).Control.PerformClick(); break;
                case "sign": throw new CommandException("use: sign " + t.Number);
                default: throw new CommandException("[" + t.Number + "] can't be tapped");
            }
        });

        /// <summary>The field gets (or loses) the input focus: the activity's focused view is then an EditText, as with a tapped entry.</summary>
        void SetFocus(VisualElement el)
        {
            if (focused == el) return;
            if (focused != null)
            {
                focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                if (focused is Editor ed) ((IEditorController)ed).SendCompleted();
            }
            focused = el;
            Activity.CurrentFocus = null;
            if (el == null) return;
            var edit = new EditText(Activity) { Text = (el as InputView)?.Text ?? "" };
            edit.AfterTextChanged += (s, e) => { if (el is InputView iv && iv.Text != edit.Text) iv.Text = edit.Text; };
            if (el is Entry entry) edit.SetOnKeyListener(new EnterKey(() => ((IEntryController)entry).SendCompleted()));
            if (el is SearchBar bar) edit.SetOnKeyListener(new EnterKey(() => ((ISearchBarController)bar).OnSearchButtonPressed()));
            Activity.CurrentFocus = edit;
            el.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        sealed class EnterKey : Java.Lang.Object, Android.Views.View.IOnKeyListener
        {
            readonly Action done;
            public EnterKey(Action done) { this.done = done; }
            public bool OnKey(Android.Views.View v, Keycode keyCode, KeyEvent e)
            {
                if (keyCode != Keycode.Enter) return false;
                if (e.Action == KeyEventActions.Up) done();
                return true;
            }
        }

        void TypeText(string arg)
        {
            var (t, text) = FindWithRest(arg, new[] { "entry", "editor", "search" });
            MainLooper.Invoke(() =>
            {
                var el = (InputView)t.Element;
                Ensure(el.IsEnabled && !el.IsReadOnly, "[" + t.Number + "] takes no input");
                SetFocus(el);
                el.Text = text;
                if (el is Entry en) ((IEntryController)en).SendCompleted();
                if (el is SearchBar sb) ((ISearchBarController)sb).OnSearchButtonPressed();
                SetFocus(null);
            });
        }

        void Pick(string arg)
        {
            var (t, option) = FindWithRest(arg, new[] { "picker" });
            MainLooper.Invoke(() =>
            {
                var picker = (Picker)t.Element;
                Ensure(picker.IsEnabled, "[" + t.Number + "] is disabled");
                var items = picker.Items.ToList();
                var i = items.FindIndex(x => string.Equals(x, option, StringComparison.OrdinalIgnoreCase));
                if (i < 0) i = items.FindIndex(x => x.IndexOf(option, StringComparison.OrdinalIgnoreCase) >= 0 && items.Count(y => y.IndexOf(option, StringComparison.OrdinalIgnoreCase) >= 0) == 1);
                if (i < 0 && int.TryParse(option, out var n) && n >= 1 && n <= items.Count) i = n - 1;
                Ensure(i >= 0, "no option '" + option + "' in [" + t.Number + "]");
                picker.SelectedIndex = i;
            });
        }

        void SetDate(string arg)
        {
            var (t, value) = FindWithRest(arg, new[] { "date" });
            var date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            MainLooper.Invoke(() => ((DatePicker)t.Element).Date = date);
        }

        void Sign(string arg)
        {
            var t = Find(arg.Length > 0 ? arg : "signature", new[] { "sign" });
            MainLooper.Invoke(() =>
            {
                var pad = (SignaturePad.Forms.SignaturePadView)t.Element;
                if (pad.Width <= 0) Xamarin.Forms.Platform.Android.Platform.LayOut(pad, new Rectangle(0, 0, 300, 100));   // on screen, the pad is laid out before it is drawn on
                pad.SendStroke(new[] { new Point(10, 40), new Point(60, 10), new Point(110, 40), new Point(160, 10) });
            });
        }

        // ---- keys, dialogs and popups ----

        /// <summary>The back key: it closes the keyboard of a focused field, else the top dialog, else the top popup, else goes to the activity.</summary>
        void Back() => MainLooper.Invoke(() =>
        {
            if (focused != null) { SetFocus(null); return; }
            var screen = DeviceHost.Screen.Render(dialogOrder, focused);
            if (screen.Dialogs.Count > 0) { screen.Dialogs.Last().Back?.Invoke(); return; }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null) { PopupNavigation.Instance.PopAsync(); return; }
            Activity.OnBackPressed();
            if (Activity.IsFinishing) { Activity.MoveToBackground(); Activity.PerformDestroy(); ended = true; }
        });

        /// <summary>A touch outside the top popup.</summary>
        void Outside()
        {
            var popup = MainLooper.Invoke(() => PopupNavigation.Instance.PopupStack.LastOrDefault());
            Ensure(popup != null, "no popup is open");
            MainLooper.Invoke(popup.SendBackgroundClick);
        }

        /// <summary>Answers the top dialog: a button or option by its text, else the text typed into a prompt and accepted.</summary>
        void Answer(string arg) => MainLooper.Invoke(() =>
        {
            var d = DeviceHost.Screen.Render(dialogOrder, focused).Dialogs.LastOrDefault();
            Ensure(d != null, "no dialog is open");
            var choice = d.Buttons.Concat(d.Options).Where(b => string.Equals(b.text, arg, StringComparison.OrdinalIgnoreCase)).Select(b => b.click).FirstOrDefault();
            if (choice == null && arg.Length == 0 && d.Input == null && d.Buttons.Count + d.Options.Count == 1)
                choice = d.Buttons.Concat(d.Options).First().click;
            if (choice == null && d.SetInput != null && d.Accept != null)
                choice = () => { if (arg.Length > 0) d.SetInput(arg); d.Accept(); };
            Ensure(choice != null, "the " + d.Kind + " has no answer '" + arg + "' (" + string.Join(", ", d.Buttons.Concat(d.Options).Select(b => b.text)) + ")");
            choice();
        });

        // ---- hardware ----

        /// <summary>A scanner's broadcast: the code in the extra its action uses (unknown actions: extra "data").</summary>
        void Scan(string arg)
        {
            var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Ensure(words.Length > 0, "use: scan <code> [action]");
            var action = words.Length > 1 ? words[words.Length - 1] : DefaultScanAction;
            var code = words.Length > 1 ? string.Join(" ", words.Take(words.Length - 1)) : words[0];
            var intent = new Intent(action);
            if (ScannerIntents.TryGetValue(action, out var how))
            {
                intent.PutExtra(how.extra, code);
                if (how.category != null) intent.AddCategory(how.category);
            }
            else intent.PutExtra("data", code);
            Activity.SendBroadcast(intent);
        }

        /// <summary>A keyboard-wedge scanner: each character as key events from an external keyboard, then Enter.</summary>
        void Wedge(string text)
        {
            var events = KeyCharacterMap.Load(3).GetEvents(text.ToCharArray());
            Ensure(events != null, "a character of '" + text + "' has no key");
            foreach (var e in events.Concat(new[] { new KeyEvent(0, 0, KeyEventActions.Down, Keycode.Enter, 0, 0, 3, 0, 0), new KeyEvent(0, 0, KeyEventActions.Up, Keycode.Enter, 0, 0, 3, 0, 0) }))
                Activity.PerformKeyEvent(e);
        }

        Tag lastTag;

        /// <summary>An NFC tag with one NDEF text record comes in range; with no text, the last tag again (as the app left it).</summary>
        void NfcTag(string text)
        {
            var message = new NdefLibrary.Ndef.NdefMessage { new NdefLibrary.Ndef.NdefTextRecord { Text = text } };
            var tag = lastTag = text == "" && lastTag != null ? lastTag : new Tag(Guid.NewGuid().ToByteArray().Take(7).ToArray(), new[] { "android.nfc.tech.Ndef", "android.nfc.tech.NfcA" }, new Android.Nfc.NdefMessage(message.ToByteArray()));
            Ensure(Nfc.Discover(tag), "the app does not take NFC tags now (dispatch is off)");
        }

        void UsbPlug(string arg)
        {
            var attached = Usb.DeviceList.ContainsKey(Scale.DeviceName);
            switch (arg)
            {
                case "attach": Ensure(!attached, "the scale is already attached"); Usb.Attach(Scale); break;
                case "detach": Ensure(attached, "the scale is not attached"); Usb.Detach(Scale); break;
                default: throw new CommandException("use: usb attach|detach");
            }
        }

        Timer scaleStream;

        /// <summary>The scale sends a reading line over its USB serial port: once in the app's Manual mode, else again at
        /// the app's read interval (ms) until the next reading, as a continuous scale does.</summary>
        void ScaleReading(string reading)
        {
            if (!Usb.DeviceList.ContainsKey(Scale.DeviceName))
            {
                Usb.Attach(Scale);
                WaitForIdle();
            }
            var line = Encoding.UTF8.GetBytes(reading + "\r\n");
            var settings = new Obbezo.WM.SQLite.WHM_SQLLiteRepository();
            var mode = settings.SingleOrDefault<Obbezo.WM.Models.Infrastructure.Setting>(c => c.Key == "ContinuousManual").Result?.Value;
            var interval = settings.SingleOrDefault<Obbezo.WM.Models.Infrastructure.Setting>(c => c.Key == "ContinuousReadInteval").Result?.Value;
            scaleStream?.Dispose();
            if (mode == "Manual") Scale.Transmit(line);
            else scaleStream = new Timer(_ => Scale.Transmit(line), null, 0, int.TryParse(interval, out var ms) ? ms : 200);
            Thread.Sleep(300);   // the app reads its port on a background thread
        }

        Stream Link()
        {
            var server = new AnonymousPipeServerStream(PipeDirection.Out);
            var client = new AnonymousPipeClientStream(PipeDirection.In, server.ClientSafePipeHandle);
            lock (btLinks) btLinks.Add(server);
            return client;
        }

        /// <summary>The Bluetooth scanner sends a line on each open connection.</summary>
        void Bluetooth(string line)
        {
            var bytes = Encoding.UTF8.GetBytes(line + "\r\n");
            var sent = 0;
            lock (btLinks)
                foreach (var s in btLinks.ToList())
                    try { s.Write(bytes, 0, bytes.Length); s.Flush(); sent++; }
                    catch (IOException) { btLinks.Remove(s); }
            Ensure(sent > 0, "the app is not connected to the Bluetooth scanner");
            Thread.Sleep(300);   // the app reads the connection on a background thread
        }

        /// <summary>The camera of the open scanner page reads a code ([format], default CODE_128).</summary>
        void Camera(string arg)
        {
            var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Ensure(words.Length > 0, "use: camera <code> [format]");
            var format = ZXing.BarcodeFormat.CODE_128;
            if (words.Length > 1 && Enum.TryParse<ZXing.BarcodeFormat>(words.Last(), true, out var f)) { format = f; words = words.Take(words.Length - 1).ToArray(); }
            var page = MainLooper.Invoke(() =>
            {
                var main = Application.Current?.MainPage;
                var top = main?.Navigation.ModalStack.LastOrDefault() ?? main;
                while (top is IPageContainer<Page> c) top = c.CurrentPage;
                return top as ZXingScannerPage;
            });
            Ensure(page != null, "no camera scanner is open");
            var code = string.Join(" ", words);
            page.SendScanResult(new ZXing.Result(code, Encoding.UTF8.GetBytes(code), new ZXing.ResultPoint[0], format));
        }
    }
}
