// The device's screen as text: the page shown (navigation path, tabs, toolbar, its visible elements, list rows),
// then any popup, dialog and toast over it. Each element the user can act on gets a number [n]; commands address it
// by that number or by its text. Runs on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ADialog = Android.App.Dialog;
using AAlertDialog = Android.App.AlertDialog;

namespace DeviceHost
{
    /// <summary>Something on the screen the user can act on.</summary>
    public sealed class Target
    {
        public int Number { get; internal set; }
        /// <summary>button, toolbar, tab, entry, editor, search, picker, date, time, switch, checkbox, row, item, tap, sign.</summary>
        public string Kind { get; internal set; }
        public string Name { get; internal set; }
        public object Element { get; internal set; }
        /// <summary>Why it can't be reached now (a dialog or popup covers it), else null.</summary>
        public string Covered { get; internal set; }
        internal object Owner;
        internal int Group = -1, Index;
    }

    /// <summary>A dialog on screen: Xamarin.Forms' page dialogs or an Android dialog.</summary>
    sealed class DialogView
    {
        public object Source;
        public string Kind, Title, Message, Placeholder;
        /// <summary>The controls of the dialog's body shown as text (sliders).</summary>
        public readonly List<string> Lines = new List<string>();
        public Func<string> Input;
        public Action<string> SetInput;
        public readonly List<(string text, Action click)> Buttons = new List<(string, Action)>();
        public readonly List<(string text, Action click)> Options = new List<(string, Action)>();
        public Action Back;
        public Action Accept;
    }

    sealed class Screen
    {
        static readonly ConditionalWeakTable<CollectionView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<CollectionView, Dictionary<object, View>>();
        static Dictionary<string, string> glyphs;

        readonly StringBuilder text = new StringBuilder();
        public readonly List<Target> Targets = new List<Target>();
        public readonly List<DialogView> Dialogs = new List<DialogView>();
        public readonly List<VisualElement> Shown = new List<VisualElement>();
        public Page Top;
        string lastLabel, covered, indent = "";
        int quiet;

        public override string ToString() => text.ToString();

        public static Screen Render(IList<object> dialogOrder, VisualElement focused)
        {
            var s = new Screen();
            s.Draw(dialogOrder, focused);
            return s;
        }

        void Draw(IList<object> dialogOrder, VisualElement focused)
        {
            this.focused = focused;
            var main = Application.Current?.MainPage;
            if (main == null)
            {
                Line("(no application)");
                return;
            }
            var modal = main.Navigation.ModalStack.LastOrDefault();
            Line("== " + Path(main) + (modal != null ? " >> " + Path(modal) : "") + " ==");
            var popups = PopupNavigation.Instance.PopupStack.ToList();
            foreach (var d in FormsDialogs.Open())
                Dialogs.Add(d);
            foreach (var d in ADialog.Showing)
                Dialogs.Add(AndroidDialog(d));
            foreach (var d in Dialogs.Where(d => !dialogOrder.Contains(d.Source)).ToList())
                dialogOrder.Add(d.Source);
            foreach (var o in dialogOrder.Where(o => !Dialogs.Any(d => d.Source == o)).ToList())
                dialogOrder.Remove(o);
            Dialogs.Sort((a, b) => dialogOrder.IndexOf(a.Source).CompareTo(dialogOrder.IndexOf(b.Source)));
            covered = Dialogs.Count > 0 ? "a dialog is open (answer it)" : popups.Count > 0 ? "a popup is open" : null;

            var chain = new List<Page>();
            for (var p = modal ?? main; p != null; p = Inner(p))
                chain.Add(p);
            Top = chain.Last();
            foreach (var tabs in chain.OfType<TabbedPage>())
                Line("tabs: " + string.Join(" | ", tabs.Children.Select(c =>
                    Add("tab", Title(c), c, tabs) + (c == tabs.CurrentPage ? "*" + Title(c) + "*" : Title(c)))));
            var toolbar = chain.SelectMany(p => p.ToolbarItems).ToList();
            if (toolbar.Count > 0)
                Line("toolbar: " + string.Join("  ", toolbar.Select(t => Add("toolbar", t.Text, t) + t.Text + (t.IsEnabled ? "" : " (disabled)"))));
            if (Top.IsBusy) Line("(busy...)");
            if (Top is ContentPage cp && cp.Content != null)
                Draw(cp.Content);

            foreach (var popup in popups)
            {
                covered = Dialogs.Count > 0 ? "a dialog is open (answer it)" : popup != popups.Last() ? "another popup covers it" : null;
                Line("+-- popup" + (string.IsNullOrEmpty(popup.Title) ? "" : ": " + popup.Title));
                indent = "| ";
                if (popup.Content != null) Draw(popup.Content);
                indent = "";
                Line("+--");
            }
            covered = null;
            foreach (var d in Dialogs)
            {
                Line("+-- " + d.Kind + (string.IsNullOrEmpty(d.Title) ? "" : ": " + d.Title));
                if (!string.IsNullOrEmpty(d.Message)) foreach (var l in d.Message.Split('\n')) Line("| " + l.TrimEnd('\r'));
                foreach (var l in d.Lines) Line("| " + l);
                if (d.Input != null) Line("| input" + (string.IsNullOrEmpty(d.Placeholder) ? "" : " (" + d.Placeholder + ")") + ": " + d.Input());
                if (d.Options.Count > 0) Line("| options: " + string.Join("  ", d.Options.Select(o => "<" + o.text + ">")));
                if (d.Buttons.Count > 0) Line("| buttons: " + string.Join("  ", d.Buttons.Select(b => "<" + b.text + ">")));
                Line("+--");
            }
        }

        VisualElement focused;

        void Line(string s) => text.Append(indent).AppendLine(s);

        string Add(string kind, string name, object element, object owner = null, int group = -1, int index = 0)
        {
            var t = new Target { Number = Targets.Count + 1, Kind = kind, Name = Clean(name ?? ""), Element = element, Owner = owner, Group = group, Index = index, Covered = covered };
            Targets.Add(t);
            return "[" + t.Number + "] ";
        }

        static string Title(Page p) => string.IsNullOrEmpty(p.Title) ? p.GetType().Name : p.Title;

        static Page Inner(Page p) =>
            p is IPageContainer<Page> c ? c.CurrentPage : p is FlyoutPage f ? f.Detail : p is MasterDetailPage m ? m.Detail : null;

        static string Path(Page root)
        {
            var parts = new List<string>();
            for (var p = root; p != null; p = Inner(p))
                if (p is NavigationPage nav)
                    parts.AddRange(nav.Navigation.NavigationStack.Where(q => q != nav.CurrentPage).Select(Title));
                else if (!(p is MultiPage<Page> || p is FlyoutPage || p is MasterDetailPage) || !string.IsNullOrEmpty(p.Title))
                    parts.Add(Title(p));
            return string.Join(" > ", parts);
        }

        // ---- views ----

        void Draw(Element e)
        {
            if (e is VisualElement ve)
            {
                if (!ve.IsVisible) return;
                Shown.Add(ve);
            }
            var disabled = e is VisualElement v0 && !v0.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case ListView lv: DrawList(lv); return;
                case CollectionView cv: DrawItems(cv); return;
                case Label l:
                    var t = TextOf(l);
                    if (Tappable(l)) Line(Add("tap", t, l) + t);
                    else if (t.Length > 0 && quiet == 0) Lines(t);
                    if (t.Length > 0) lastLabel = t;
                    return;
                case Button b:
                    var name = ButtonName(b);
                    Line(Add("button", name, b) + "[ " + name + " ]" + disabled);
                    return;
                case Entry en:
                    Field("entry", en.Placeholder, en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text, en, disabled + (en.IsReadOnly ? " (read only)" : ""));
                    return;
                case Editor ed: Field("editor", ed.Placeholder, ed.Text, ed, disabled); return;
                case SearchBar sb: Field("search", sb.Placeholder, sb.Text, sb, disabled); return;
                case Picker pk:
                    var items = pk.Items.ToList();
                    var nm = string.IsNullOrEmpty(pk.Title) ? lastLabel : pk.Title;
                    Line(Add("picker", nm, pk) + "picker" + (nm != null ? " (" + Clean(nm) + ")" : "") + ": "
                        + (pk.SelectedIndex >= 0 && pk.SelectedIndex < items.Count ? items[pk.SelectedIndex] : "(none)")
                        + (items.Count <= 12 ? "  {" + string.Join(" | ", items) + "}" : "  {" + items.Count + " options}") + disabled);
                    return;
                case DatePicker dp:
                    var nullable = dp.GetType().GetProperty("NullableDate");
                    var none = nullable != null && nullable.GetValue(dp) == null;
                    Line(Add("date", lastLabel, dp) + "date" + Named() + ": " + (none ? "(none)" : dp.Date.ToString("yyyy-MM-dd")) + disabled);
                    return;
                case TimePicker tp: Line(Add("time", lastLabel, tp) + "time" + Named() + ": " + tp.Time.ToString(@"hh\:mm") + disabled); return;
                case Switch sw: Line(Add("switch", lastLabel, sw) + "switch" + Named() + ": " + (sw.IsToggled ? "on" : "off") + disabled); return;
                case CheckBox cb: Line(Add("checkbox", lastLabel, cb) + (cb.IsChecked ? "[x]" : "[ ]") + Named() + disabled); return;
                case ActivityIndicator ai: if (ai.IsRunning) Line("(busy...)"); return;
                case SignaturePad.Forms.SignaturePadView pad: Line(Add("sign", lastLabel ?? "signature", pad) + "signature pad: " + pad.Strokes.Count() + " strokes"); return;
                case Image img:
                    if (Tappable(img)) Line(Add("tap", ImageName(img), img) + "(image " + ImageName(img) + ")");
                    return;
            }
            if (e is View view && Tappable(view))
            {
                var summary = Summary(view);
                Line(Add("tap", summary, view) + (summary.Length > 0 ? summary : "(" + view.GetType().Name + ")"));
                quiet++;
                Children(e);
                quiet--;
                return;
            }
            Children(e);
        }

        string Named() => lastLabel != null ? " (" + Clean(lastLabel) + ")" : "";

        void Field(string kind, string placeholder, string value, VisualElement el, string notes)
        {
            var name = string.IsNullOrEmpty(placeholder) ? lastLabel : placeholder;
            Line(Add(kind, name, el) + kind + (name != null ? " (" + Clean(name) + ")" : "") + ": " + value + notes + (el == focused ? " (focused)" : ""));
        }

        void Lines(string t)
        {
            foreach (var l in t.Split('\n')) Line(l.TrimEnd('\r'));
        }

        void Children(Element e)
        {
            IEnumerable<Element> kids = ((IElementController)e).LogicalChildren;
            if (e is Grid)
                kids = kids.OrderBy(k => Grid.GetRow(k)).ThenBy(k => Grid.GetColumn(k)).ToList();
            foreach (var k in kids.ToList())
                Draw(k);
        }

        static bool Tappable(View v) => !v.InputTransparent && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string ButtonName(Button b)
        {
            var t = TextOf(b.Text, b.FontFamily);
            if (t.Length > 0) return t;
            var image = b is SuaveControls.Views.FloatingActionButton fab && fab.Image != null ? fab.Image.File : (b.ImageSource as FileImageSource)?.File;
            return image ?? b.AutomationId ?? b.GetType().Name;
        }

        static string ImageName(Image i) => (i.Source as FileImageSource)?.File ?? i.AutomationId ?? "image";

        static string TextOf(Label l) =>
            l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => TextOf(s.Text, s.FontFamily ?? l.FontFamily))) : TextOf(l.Text, l.FontFamily);

        /// <summary>The text; an icon font's glyphs become {IconName}.</summary>
        static string TextOf(string s, string fontFamily)
        {
            s = (s ?? "").Trim();
            if (s.Length == 0 || fontFamily == null || fontFamily.IndexOf("Material", StringComparison.OrdinalIgnoreCase) < 0) return s;
            var names = Glyphs();
            return string.Concat(s.Select(c => names.TryGetValue(c.ToString(), out var n) ? "{" + n + "}" : c.ToString()));
        }

        static Dictionary<string, string> Glyphs()
        {
            if (glyphs != null) return glyphs;
            var map = new Dictionary<string, string>();
            foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } }).Where(t => t.Name == "MaterialIcons"))
                foreach (var p in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Where(p => p.PropertyType == typeof(string)))
                    if (p.GetValue(null) is string g && g.Length <= 2 && !map.ContainsKey(g))
                        map[g] = p.Name;
            return glyphs = map;
        }

        /// <summary>The texts shown inside a view (a row or a tappable area), joined.</summary>
        static string Summary(Element e)
        {
            var parts = new List<string>();
            void Walk(Element x)
            {
                if (x is VisualElement ve && !ve.IsVisible) return;
                if (x is Label l) { var t = TextOf(l); if (t.Length > 0) parts.Add(t.Replace("\n", " ")); return; }
                if (x is Button || x is InputView || x is Picker || x is DatePicker || x is Switch || x is CheckBox || x is ListView) return;
                foreach (var k in ((IElementController)x).LogicalChildren.ToList()) Walk(k);
            }
            Walk(e);
            return string.Join(" | ", parts);
        }

        static string Clean(string s) => s.Replace("\n", " ").Replace("\r", "").Trim();

        // ---- lists ----

        void DrawList(ListView lv)
        {
            if (lv.Header is View hv) Draw(hv);
            else if (lv.Header != null) Line(lv.Header.ToString());
            var til = (ITemplatedItemsList<Cell>)lv.TemplatedItems;
            var count = lv.IsGroupingEnabled ? Enumerable.Range(0, til.Count).Sum(g => til.GetGroup(g).Count) : til.Count;
            Line("list: " + count + " row" + (count == 1 ? "" : "s") + (lv.IsRefreshing ? " (refreshing...)" : "") + (lv.IsEnabled ? "" : " (disabled)"));
            var saved = indent;
            indent += "  ";
            if (lv.IsGroupingEnabled)
                for (var g = 0; g < til.Count; g++)
                {
                    var group = til.GetGroup(g);
                    var header = group.HeaderContent;
                    Line("# " + (header != null ? CellText(header) : group.BindingContext?.ToString()));
                    for (var i = 0; i < group.Count; i++) Row(lv, group[i], g, i);
                }
            else
                for (var i = 0; i < til.Count; i++) Row(lv, til[i], -1, i);
            indent = saved;
            if (lv.Footer is View fv) Draw(fv);
            else if (lv.Footer != null) Line(lv.Footer.ToString());
        }

        void Row(ListView lv, Cell cell, int group, int index)
        {
            if (cell is ViewCell vc && vc.View != null && !vc.View.IsVisible) return;
            var t = CellText(cell);
            Line(Add("row", t, cell, lv, group, index) + (t.Length > 0 ? t : "(row)") + (cell.IsEnabled ? "" : " (disabled)")
                + (lv.SelectedItem != null && Equals(cell.BindingContext, lv.SelectedItem) ? " (selected)" : ""));
            if (cell is ViewCell v && v.View != null)
            {
                var saved = indent;
                indent += "    ";
                quiet++;
                Draw(v.View);
                quiet--;
                indent = saved;
            }
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell tc: return Clean(string.IsNullOrEmpty(tc.Detail) ? tc.Text ?? "" : tc.Text + " | " + tc.Detail);
                case SwitchCell sc: return Clean(sc.Text + ": " + (sc.On ? "on" : "off"));
                case EntryCell ec: return Clean(ec.Label + ": " + ec.Text);
                case ViewCell vc: return vc.View != null ? Summary(vc.View) : "";
                default: return "";
            }
        }

        /// <summary>A CollectionView's items, each built once from its template with the item as binding context.</summary>
        void DrawItems(CollectionView cv)
        {
            var views = itemViews.GetOrCreateValue(cv);
            var items = (cv.ItemsSource ?? new object[0]).Cast<object>().ToList();
            Line("list: " + items.Count + " item" + (items.Count == 1 ? "" : "s"));
            var saved = indent;
            indent += "  ";
            foreach (var item in items)
            {
                if (!views.TryGetValue(item, out var view))
                {
                    var template = cv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, cv) : cv.ItemTemplate;
                    view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    view.Parent = cv;
                    views[item] = view;
                }
                var t = Summary(view);
                Line(Add("item", t, item, cv) + (t.Length > 0 ? t : item?.ToString()) + (Equals(cv.SelectedItem, item) ? " (selected)" : ""));
                indent += "    ";
                quiet++;
                Draw(view);
                quiet--;
                indent = saved + "  ";
            }
            indent = saved;
        }

        // ---- dialogs ----

        static DialogView AndroidDialog(ADialog d)
        {
            var v = new DialogView { Source = d, Kind = "dialog", Back = d.Cancel };
            if (d is AAlertDialog a)
            {
                v.Title = a.Title;
                v.Message = a.Message;
                for (var i = 0; i < a.Items.Count; i++)
                {
                    var which = i;
                    v.Options.Add((a.Items[i], () => a.ClickItem(which)));
                }
                foreach (var which in new[] { -1, -3, -2 })
                    if (a.GetButton(which) is Android.Widget.Button b)
                        v.Buttons.Add((b.Text, () => b.PerformClick()));
                v.Accept = a.GetButton(-1) is Android.Widget.Button ok ? () => ok.PerformClick() : null;
                var body = a.View is Android.Views.ViewGroup g ? g.Children : new List<Android.Views.View> { a.View };
                var sliders = body.OfType<Android.Widget.NumberPicker>().ToList();
                if (body.OfType<Android.Widget.EditText>().FirstOrDefault() is Android.Widget.EditText input)
                {
                    v.Kind = "prompt";
                    v.Placeholder = input.Hint;
                    v.Input = () => input.Text;
                    v.SetInput = s => input.Text = s;
                }
                else if (a.View is Android.Widget.DatePicker dp)
                {
                    v.Kind = "date";
                    v.Input = () => dp.DateTime.ToString("yyyy-MM-dd");
                    v.SetInput = s => dp.DateTime = DateTime.Parse(s);
                }
                else if (sliders.Count > 0)
                {
                    v.Kind = "sliders";
                    foreach (var n in sliders) v.Lines.Add("slider: " + SliderText(n, n.Value) + " (" + SliderText(n, n.MinValue) + ".." + SliderText(n, n.MaxValue) + ")");
                    v.SetInput = s =>
                    {
                        foreach (var (n, word) in sliders.Zip(s.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                        {
                            var i = Array.FindIndex(n.DisplayedValues ?? new string[0], d => string.Equals(d, word, StringComparison.OrdinalIgnoreCase));
                            n.Pick(i >= 0 ? n.MinValue + i : int.Parse(word));
                        }
                    };
                }
                else v.Kind = a.Items.Count > 0 ? "choose" : a.GetButton(-2) != null ? "confirm" : "alert";
            }
            return v;
        }

        /// <summary>What a slider shows for a value: its displayed text, else the number.</summary>
        static string SliderText(Android.Widget.NumberPicker n, int value) => n.DisplayedValues?[value - n.MinValue] ?? value.ToString();
    }

    /// <summary>Xamarin.Forms' page dialogs that the platform keeps open until answered.</summary>
    static class FormsDialogs
    {
        public static IEnumerable<DialogView> Open()
        {
            foreach (var o in Xamarin.Forms.Platform.Android.Platform.OpenDialogs)
            {
                var v = new DialogView { Source = o };
                switch (o)
                {
                    case AlertArguments a:
                        v.Kind = a.Accept != null ? "confirm" : "alert";
                        v.Title = a.Title;
                        v.Message = a.Message;
                        if (a.Accept != null) v.Buttons.Add((a.Accept, () => a.SetResult(true)));
                        if (a.Cancel != null) v.Buttons.Add((a.Cancel, () => a.SetResult(false)));
                        v.Back = () => a.SetResult(false);
                        v.Accept = a.Accept != null ? () => a.SetResult(true) : null;
                        break;
                    case ActionSheetArguments s:
                        v.Kind = "choose";
                        v.Title = s.Title;
                        foreach (var b in s.Buttons ?? new string[0]) v.Options.Add((b, () => s.SetResult(b)));
                        if (s.Destruction != null) v.Buttons.Add((s.Destruction, () => s.SetResult(s.Destruction)));
                        if (s.Cancel != null) v.Buttons.Add((s.Cancel, () => s.SetResult(s.Cancel)));
                        v.Back = () => s.SetResult(null);
                        break;
                    case PromptArguments p:
                        v.Kind = "prompt";
                        v.Title = p.Title;
                        v.Message = p.Message;
                        v.Placeholder = p.Placeholder;
                        var value = p.InitialValue ?? "";
                        v.Input = () => value;
                        v.SetInput = s => value = s;
                        v.Buttons.Add((p.Accept, () => p.SetResult(value)));
                        v.Buttons.Add((p.Cancel, () => p.SetResult(null)));
                        v.Back = () => p.SetResult(null);
                        v.Accept = () => p.SetResult(value);
                        break;
                    default: continue;
                }
                yield return v;
            }
        }
    }
}
