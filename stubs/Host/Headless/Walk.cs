// Reads the screen as a user sees it: walks the shown pages and lists their controls with x:Name,
// value and list rows, numbering unnamed controls by kind (entry#1, button#2...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host.Headless
{
    class Walk
    {
        public readonly List<Phone.Node> Nodes = new List<Phone.Node>();
        readonly Dictionary<string, int> counters = new Dictionary<string, int>();
        readonly Dictionary<object, string> names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        readonly Dictionary<ListView, List<string>> rowLines = new Dictionary<ListView, List<string>>();
        const int MaxRows = 60;

        static readonly FieldInfo namesField = typeof(NameScope).GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance);

        void TakeNames(BindableObject element)
        {
            if (NameScope.GetNameScope(element) is NameScope scope && namesField?.GetValue(scope) is Dictionary<string, object> all)
                foreach (var pair in all)
                    if (pair.Value != null && !names.ContainsKey(pair.Value))
                        names[pair.Value] = pair.Key;
        }

        string NameOf(object element) => names.TryGetValue(element, out var name) ? name : null;

        public IEnumerable<string> RowLines(ListView list) => rowLines.TryGetValue(list, out var lines) ? lines : Enumerable.Empty<string>();

        public void Page(Page page, bool inMenu)
        {
            TakeNames(page);
            // the bar above a page in a NavigationPage shows its title view (a chat's name and "typing...")
            if (NavigationPage.GetTitleView(page) is View titleView)
                Visit(titleView, inMenu, -1, null);
            if (page is ContentPage content)
                Visit(content.Content, inMenu, -1, null);
            if (page is MultiPage<Page> tabs)
                foreach (var tab in tabs.Children)
                    Add(new Phone.Node { Element = tab, Kind = "tab", Text = string.IsNullOrEmpty(tab.Title) ? tab.GetType().Name : tab.Title, Tappable = true, InMenu = inMenu }, false);
            foreach (var item in page.ToolbarItems)
                Add(new Phone.Node { Element = item, Kind = "toolbar", Name = NameOf(item), Text = item.Text, Tappable = true, InMenu = inMenu }, true);
        }

        Phone.Node Add(Phone.Node node, bool handle)
        {
            if (node.Name == null && handle)
            {
                counters.TryGetValue(node.Kind, out var n);
                counters[node.Kind] = ++n;
                node.Handle = node.Kind + "#" + n;
            }
            Nodes.Add(node);
            return node;
        }

        static bool HasTap(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        void Visit(Element e, bool inMenu, int row, ListView list, List<string> rowTexts = null)
        {
            if (e == null)
                return;
            if (e is VisualElement ve && !ve.IsVisible)
                return;
            if (e is BindableObject b)
                TakeNames(b);
            // a list's rows are read once, for its count and its rows
            var rows = e is ListView listView ? Phone.Rows(listView) : null;
            var node = Describe(e, rows);
            if (node != null)
            {
                node.Name = NameOf(e);
                node.Row = row;
                node.List = list;
                node.InMenu = inMenu;
                if (HasTap(e))
                {
                    node.Tappable = true;
                    if (node.Kind == "tap" && node.Text == null)
                        node.Text = FirstText(e);
                }
                var handle = node.Tappable || node.Pickable || node.Kind != "label" && node.Kind != "busy" && node.Kind != "pie";
                Add(node, handle);
                if (rowTexts != null)
                    rowTexts.Add(Short(node));
            }
            if (e is ListView lv)
            {
                VisitRows(lv, rows, inMenu);
                return;
            }
            // a control drawn from views of its own (stars, a box) is one thing to the user; a pie shows the view placed in it
            if (node != null && (node.Kind == "rating" || node.Kind == "checkbox"))
                return;
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                Visit(child, inMenu, row, list, rowTexts);
        }

        static string FirstText(Element e)
        {
            foreach (var child in ((IElementController)e).LogicalChildren)
            {
                if (child is VisualElement v && !v.IsVisible)
                    continue;
                if (child is Label l && !string.IsNullOrWhiteSpace(LabelText(l)))
                    return LabelText(l);
                if (child is Button bt && !string.IsNullOrWhiteSpace(bt.Text))
                    return bt.Text;
                var inner = FirstText(child);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        static string LabelText(Label l) => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

        static string Short(Phone.Node n)
        {
            var label = n.Name ?? n.Handle;
            switch (n.Kind)
            {
                case "label": return (n.Tappable ? "(tap " + (label ?? "") + ") " : "") + Phone.OneLine(n.Text);
                case "button": return "[" + n.Text + "]" + (n.Name != null ? "(" + n.Name + ")" : "");
                case "tap": case "image": return "(tap " + label + ")";
                default: return Phone.Line(n);
            }
        }

        Phone.Node Describe(Element e, List<Phone.Row> rows)
        {
            switch (e)
            {
                case Label l:
                    return new Phone.Node { Element = e, Kind = "label", Text = LabelText(l), Value = HasTap(e) ? "(tap)" : null };
                case Entry en:
                    return new Phone.Node { Element = e, Kind = "entry", Text = en.Text ?? "", Value = Input(en.Placeholder, en.Text, en.IsPassword), Tappable = true };
                case Editor ed:
                    return new Phone.Node { Element = e, Kind = "editor", Text = ed.Text ?? "", Value = Input(ed.Placeholder, ed.Text, false) };
                case SearchBar sb:
                    return new Phone.Node { Element = e, Kind = "search", Text = sb.Text ?? "", Value = Input(sb.Placeholder, sb.Text, false), Tappable = true };
                case Button bt:
                    return new Phone.Node { Element = e, Kind = "button", Text = bt.Text, Tappable = true };
                case Picker p:
                    var items = p.Items.ToList();
                    return new Phone.Node { Element = e, Kind = "picker", Text = p.SelectedIndex >= 0 && p.SelectedIndex < items.Count ? items[p.SelectedIndex] : "", Value = "[" + string.Join("|", items.Take(12)) + (items.Count > 12 ? "|…" : "") + "]" + (p.SelectedIndex < 0 && !string.IsNullOrEmpty(p.Title) ? " (title \"" + p.Title + "\")" : ""), Pickable = true };
                case DatePicker dp:
                    return new Phone.Node { Element = e, Kind = "date", Value = dp.Date.ToString("yyyy-MM-dd"), Pickable = true };
                case TimePicker tp:
                    return new Phone.Node { Element = e, Kind = "time", Value = tp.Time.ToString(@"hh\:mm"), Pickable = true };
                case Switch sw:
                    return new Phone.Node { Element = e, Kind = "switch", Value = sw.IsToggled ? "on" : "off", Pickable = true };
                case CheckBox cb:
                    return new Phone.Node { Element = e, Kind = "checkbox", Value = cb.IsChecked ? "on" : "off", Pickable = true };
                case Slider sl:
                    return new Phone.Node { Element = e, Kind = "slider", Value = sl.Value + " (" + sl.Minimum + ".." + sl.Maximum + ")", Pickable = true };
                case Stepper st:
                    return new Phone.Node { Element = e, Kind = "stepper", Value = st.Value.ToString(), Pickable = true };
                case ActivityIndicator ai:
                    return ai.IsRunning ? new Phone.Node { Element = e, Kind = "busy" } : null;
                case ListView lv:
                    return new Phone.Node { Element = e, Kind = "list", Value = "(" + rows.Count + " rows" + (lv.IsRefreshing ? ", refreshing" : "") + ")", Tappable = lv.IsPullToRefreshEnabled };
                case WebView wv:
                    return new Phone.Node { Element = e, Kind = "web", Text = (wv.Source as UrlWebViewSource)?.Url };
                case Cross.Pie.Forms.CrossPie pie:
                    return new Phone.Node { Element = e, Kind = "pie", Value = string.Join(" | ", pie.Slices.Select(sl => sl.Key + " " + sl.Value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "%")) };
                case Image im when HasTap(e):
                    return new Phone.Node { Element = e, Kind = "image", Text = (im.Source as FileImageSource)?.File ?? Picture(im.Source as StreamImageSource) };
                case Messier16.Forms.Controls.Checkbox c:
                    return new Phone.Node { Element = e, Kind = "checkbox", Value = c.Checked ? "on" : "off", Pickable = true };
                case Laavor.RatingImage r:
                    return new Phone.Node { Element = e, Kind = "rating", Value = r.Value.ToString(System.Globalization.CultureInfo.InvariantCulture), Pickable = true };
            }
            if (HasTap(e))
                return new Phone.Node { Element = e, Kind = "tap", Tappable = true };
            return null;
        }

        /// <summary>A picture loaded from a stream, as its size and a short fingerprint, so a user sees which one it is.</summary>
        static string Picture(StreamImageSource source)
        {
            if (source?.Stream == null)
                return null;
            try
            {
                using (var stream = source.Stream(System.Threading.CancellationToken.None).GetAwaiter().GetResult())
                using (var bytes = new System.IO.MemoryStream())
                {
                    stream.CopyTo(bytes);
                    var hash = System.Security.Cryptography.SHA256.HashData(bytes.ToArray());
                    return "picture " + bytes.Length + " bytes #" + Convert.ToHexString(hash, 0, 4).ToLowerInvariant();
                }
            }
            catch (Exception)
            {
                return "(no picture)";
            }
        }

        static string Input(string placeholder, string text, bool password)
        {
            var parts = new List<string>();
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(placeholder))
                parts.Add("(placeholder \"" + placeholder + "\")");
            if (password)
                parts.Add("(password)");
            return parts.Count > 0 ? string.Join(" ", parts) : null;
        }

        void VisitRows(ListView list, List<Phone.Row> rows, bool inMenu)
        {
            var lines = new List<string>();
            rowLines[list] = lines;
            string group = null;
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var texts = new List<string>();
                TakeNames(row.Cell);
                switch (row.Cell)
                {
                    case TextCell tc:
                        texts.Add(tc.Text);
                        if (!string.IsNullOrEmpty(tc.Detail)) texts.Add(tc.Detail);
                        break;
                    case SwitchCell sc:
                        texts.Add(sc.Text + " " + (sc.On ? "on" : "off"));
                        break;
                    case EntryCell ec:
                        texts.Add(ec.Label + " \"" + ec.Text + "\"");
                        break;
                    case ViewCell vc:
                        Visit(vc.View, inMenu, i, list, texts);
                        break;
                }
                foreach (var action in row.Cell.ContextActions)
                {
                    var node = Add(new Phone.Node { Element = action, Kind = "context", Name = NameOf(action), Text = action.Text, Tappable = true, Row = i, List = list, InMenu = inMenu }, false);
                    texts.Add("{" + node.Text + "}");
                }
                if (i >= MaxRows)
                    continue;
                if (row.GroupTitle != group && row.Group >= 0)
                {
                    group = row.GroupTitle;
                    lines.Add("-- " + group);
                }
                lines.Add("[" + i + "] " + string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t))));
            }
            if (rows.Count > MaxRows)
                lines.Add("… " + (rows.Count - MaxRows) + " more rows");
        }
    }
}
