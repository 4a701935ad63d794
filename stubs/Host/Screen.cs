// Stand-in for the Android platform's renderers: instead of drawing the app's top page, it prints it
// as text (title, toolbar, each visible element numbered) and turns typed commands into what touches
// and keys do on a phone (taps, typing, picking, list rows, the back key, alert answers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace lansavik.WorkshopAssistant.Host
{
    /// <summary>An alert, action sheet, prompt or the gallery, waiting for the user's answer.</summary>
    public sealed class Dialog
    {
        public string Kind, Title, Message;
        public string[] Buttons;
        internal Func<string, string> Answer;   // null when the answer was taken, else why not
        internal Action Cancel;                  // the back key

        public override string ToString() =>
            $"!! {Kind}: {Title}{(string.IsNullOrEmpty(Message) ? "" : " - " + Screen.OneLine(Message))}" +
            (Buttons.Length == 0 ? "" : "\n   answer with: " + string.Join(" | ", Buttons.Select((b, i) => $"{i + 1} {b}")) + (Kind == "prompt" ? " (or the text)" : ""));
    }

    /// <summary>
    /// The phone's screen as text: Render prints the top page, Execute runs one command and returns the
    /// reply and the new screen, Run reads commands until `quit` or the end of the input.
    /// </summary>
    public partial class Screen
    {
        sealed class Item
        {
            public string Kind, Text;
            public bool Enabled;
            public Func<string, string> Tap, Type, Pick;   // each returns null, or why it could not
        }

        readonly TextReader m_in;
        readonly TextWriter m_out;
        List<Item> m_items;
        readonly Dictionary<string, Func<string, string>> m_commands = new Dictionary<string, Func<string, string>>();
        readonly ConditionalWeakTable<object, View> m_itemViews = new ConditionalWeakTable<object, View>();

        /// <summary>The longest a command's work is waited for before the screen is printed anyway.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        /// <summary>Async work still running with nothing queued for this long is waiting for the user (a scan, a picture).</summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromSeconds(1);
        /// <summary>Runs on the main thread before every command, as the activity's touch dispatch does.</summary>
        public Action BeforeCommand;
        public bool Quit { get; private set; }

        public Screen(TextReader input, TextWriter output)
        {
            m_in = input;
            m_out = output;
            m_commands["tap"] = a => Act(a, it => it.Tap, "can't be tapped");
            m_commands["row"] = a => Act(a, it => it.Kind == "row" ? it.Tap : null, "is not a list row");
            m_commands["type"] = a => Act(a, it => it.Type, "takes no typing");
            m_commands["pick"] = a => Act(a, it => it.Pick, "is not a picker");
            m_commands["toolbar"] = a => Phone.Main.Invoke(() => Toolbar(a));
            m_commands["back"] = _ => Phone.Main.Invoke(Back);
            m_commands["wait"] = a => a.Length == 0 ? Sleep() : WaitFor(a) ? null : $"'{a}' did not show within {Timeout.TotalSeconds:0} s";
            m_commands["quit"] = _ => { Quit = true; return "bye"; };
            m_commands["help"] = _ => "commands: tap N, type N text, pick N item, row N, toolbar NAME, back, scan CODE, photo PATH, sign, wait [TEXT], quit; a pending alert takes its answer (a button's number or text)";
            AddDeviceCommands(m_commands);
        }

        /// <summary>The device commands (scan, photo, sign), from Devices.cs.</summary>
        partial void AddDeviceCommands(Dictionary<string, Func<string, string>> commands);
        /// <summary>Prints the stand-in devices' views (camera, signature pad, PDF viewer, carousel), from Devices.cs.</summary>
        partial void WalkDevice(Element e, ref bool blnDone);

        /// <summary>The page on top (of the modal stack, else down the navigation stack).</summary>
        public Page Page => Phone.Main.Invoke(() => Phone.TopPage);
        /// <summary>The oldest unanswered alert, action sheet, prompt or open gallery, if any.</summary>
        public Dialog Dialog => Phone.Main.Invoke(() => Phone.Dialogs.FirstOrDefault());

        /// <summary>Waits until the main thread's queue and the async work started on it are done, or wait for the user.</summary>
        public bool WaitIdle(TimeSpan? timeout = null) => Phone.Main.WaitIdle(timeout ?? Timeout, Quiet, () => Phone.Dialogs.Count > 0);

        /// <summary>Renders until the screen shows strText (WaitIdle does not wait for other threads, e.g. the background sync).</summary>
        public bool WaitFor(string strText, TimeSpan? timeout = null)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (Render().IndexOf(strText, StringComparison.OrdinalIgnoreCase) < 0)
            {
                if (sw.Elapsed > (timeout ?? Timeout)) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        static string Sleep() { Thread.Sleep(1000); return null; }

        /// <summary>The number of the first element now on the screen whose text contains strText (and of that kind), or -1.</summary>
        public int Find(string strText, string strKind = null)
        {
            Render();
            return m_items.FindIndex(i => (strKind == null || i.Kind == strKind) && i.Text.IndexOf(strText, StringComparison.OrdinalIgnoreCase) >= 0) is int n && n >= 0 ? n + 1 : -1;
        }

        public void Run()
        {
            m_out.WriteLine(Render());
            string strLine;
            while (!Quit && (strLine = m_in.ReadLine()) != null)
            {
                m_out.WriteLine("> " + strLine);
                m_out.WriteLine(Execute(strLine));
            }
        }

        /// <summary>Runs one command (or answers the pending dialog), waits for idle, returns the reply and the new screen.</summary>
        public string Execute(string strCommand)
        {
            strCommand = (strCommand ?? "").Trim();
            int intSpace = strCommand.IndexOf(' ');
            string strWord = (intSpace < 0 ? strCommand : strCommand.Substring(0, intSpace)).ToLowerInvariant();
            string strArgs = intSpace < 0 ? "" : strCommand.Substring(intSpace + 1).Trim();
            string strReply = null;
            try
            {
                if (strCommand.Length > 0 && BeforeCommand != null) Phone.Main.Invoke(BeforeCommand);
                if (strCommand.Length == 0) { }
                else if (Dialog != null && strWord == "back") Phone.Main.Invoke(() => { Phone.Dialogs[0].Cancel(); Phone.Dialogs.RemoveAt(0); });
                else if (Dialog != null && strWord != "quit") strReply = Answer(strCommand);
                else strReply = m_commands.TryGetValue(strWord, out var run) ? run(strArgs) : $"unknown command '{strWord}' (help lists them)";
            }
            catch (Exception ex)
            {
                strReply = "!! the app threw: " + Describe(ex);
            }
            if (Quit) return strReply;
            return (strReply == null ? "" : strReply + "\n") + Render();
        }

        /// <summary>Answers the pending dialog with a button's number or text (a prompt takes any text; the gallery `photo PATH`); null when taken.</summary>
        public string Answer(string strAnswer)
        {
            string strError = Phone.Main.Invoke(() =>
            {
                var dlg = Phone.Dialogs.FirstOrDefault();
                string s = dlg == null ? "nothing to answer" : dlg.Answer(strAnswer.Trim());
                if (s == null) Phone.Dialogs.Remove(dlg);
                return s;
            });
            if (strError == null) WaitIdle();
            return strError;
        }

        string Act(string strArgs, Func<Item, Func<string, string>> action, string strCannot)
        {
            int intSpace = strArgs.IndexOf(' ');
            string strNum = intSpace < 0 ? strArgs : strArgs.Substring(0, intSpace);
            if (m_items == null) Render();
            if (!int.TryParse(strNum, out int n)) return strNum.Length == 0 ? "which element? give its number" : $"'{strNum}' is not an element number";
            if (n < 1 || n > m_items.Count) return $"there is no element {n} (1 to {m_items.Count})";
            var it = m_items[n - 1];
            var f = action(it);
            if (f == null) return $"{n} ({it.Kind}) {strCannot}";
            if (!it.Enabled) return $"{n} ({it.Kind}) is disabled";
            return Phone.Main.Invoke(() => f(intSpace < 0 ? "" : strArgs.Substring(intSpace + 1)));
        }

        #region Printing

        /// <summary>Waits for idle, then prints the top page and any pending dialog.</summary>
        public string Render()
        {
            WaitIdle();
            return Phone.Main.Invoke(() =>
            {
                var sb = new StringBuilder();
                while (Phone.Main.Errors.TryDequeue(out var ex)) sb.AppendLine("!! the app threw on the main thread: " + Describe(ex));
                m_items = new List<Item>();
                Page pTop = Phone.TopPage;
                if (pTop == null) return sb.Append("(no page)").ToString();

                View vTitle = NavigationPage.GetTitleView(pTop);
                var lstTitle = new[] { pTop.Title }.Concat(vTitle != null && vTitle.IsVisible ? Texts(vTitle) : new List<string>()).Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
                sb.AppendLine($"== {(lstTitle.Count > 0 ? string.Join(" ", lstTitle) : "(untitled)")} == ({pTop.GetType().Name})");
                var lstTools = ToolbarItems().Select(ti => ti.Text + (ti.IsEnabled ? "" : " (disabled)")).ToList();
                if (lstTools.Count > 0) sb.AppendLine("toolbar: " + string.Join(" | ", lstTools));

                var visited = new HashSet<Element>();
                if (vTitle != null && vTitle.IsVisible) Walk(vTitle, Mode.Row, visited);
                Walk(pTop, Mode.Full, visited);
                for (int i = 0; i < m_items.Count; i++)
                    sb.AppendLine($"{i + 1,3} {m_items[i].Kind,-7} {m_items[i].Text}{(m_items[i].Enabled ? "" : " (disabled)")}");
                foreach (var dlg in Phone.Dialogs) sb.AppendLine(dlg.ToString());
                return sb.ToString().TrimEnd();
            });
        }

        enum Mode { Full, Row, Inert }   // Row: labels are in the row's text already; Inert: inside a tappable area

        void AddItem(string strKind, string strText, bool blnEnabled, Func<string, string> tap = null, Func<string, string> type = null, Func<string, string> pick = null) =>
            m_items.Add(new Item { Kind = strKind, Text = OneLine(strText), Enabled = blnEnabled, Tap = tap, Type = type, Pick = pick });

        static Func<string, string> Do(Action<string> a) => s => { a(s); return null; };

        void Walk(Element e, Mode mode, HashSet<Element> visited)
        {
            if (e == null || !visited.Add(e) || (e is VisualElement ve && !ve.IsVisible)) return;
            bool blnDone = false;
            WalkDevice(e, ref blnDone);
            if (blnDone) return;
            bool blnOn = (e as VisualElement)?.IsEnabled ?? true;
            switch (e)
            {
                case Label l:
                    if (mode != Mode.Inert && HasTap(l)) AddItem("tap", LabelText(l), TapEnabled(l), SendTapped(l));
                    else if (mode == Mode.Full && !string.IsNullOrWhiteSpace(LabelText(l))) AddItem("label", LabelText(l), true);
                    return;
                case Image img:
                    if (mode != Mode.Inert && HasTap(img)) AddItem("tap", ("image " + ImageName(img.Source)).Trim() + NearText(img), TapEnabled(img), SendTapped(img));
                    return;
                case Button b:
                    AddItem("button", b.Text, blnOn, Do(_ => { var bc = (IButtonController)b; bc.SendPressed(); bc.SendReleased(); bc.SendClicked(); }));
                    return;
                case Entry en:   // typing ends with the keyboard's return key
                    AddItem("entry", Field(en.Text, en.Placeholder, en.IsPassword), blnOn && !en.IsReadOnly, type: Do(s => { en.Text = s; ((IEntryController)en).SendCompleted(); }));
                    return;
                case Editor ed:
                    AddItem("editor", Field(ed.Text, ed.Placeholder, false), blnOn && !ed.IsReadOnly, type: Do(s => { ed.Text = s; ((IEditorController)ed).SendCompleted(); }));
                    return;
                case SearchBar sb:
                    AddItem("search", Field(sb.Text, sb.Placeholder, false), blnOn, type: Do(s => { sb.Text = s; ((ISearchBarController)sb).OnSearchButtonPressed(); }));
                    return;
                case Switch sw:
                    AddItem("switch", sw.IsToggled ? "on" : "off", blnOn, Do(_ => sw.IsToggled = !sw.IsToggled));
                    return;
                case Picker p:
                    AddItem("picker", PickerText(p), blnOn, pick: s => PickItem(p, s));
                    return;
                case DatePicker dp:
                    Func<string, string> setDate = s => DateTime.TryParse(s, out var dt) ? Do(_ => dp.Date = dt.Date)(s) : $"'{s}' is not a date";
                    AddItem("date", dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "d" : dp.Format), blnOn, type: setDate, pick: setDate);
                    return;
                case ListView lv:
                    WalkList(lv, visited);
                    return;
                case ItemsView iv:
                    WalkItems(iv, visited);
                    return;
            }
            if (mode != Mode.Inert && e is View v && HasTap(v))
            {
                var lstTexts = Texts(v);   // an icon with no words, or only a count (a badge), is told by its picture
                AddItem("tap", string.Join(" · ", (lstTexts.All(t => int.TryParse(t, out _)) ? Pictures(v) : new string[0]).Concat(lstTexts)), TapEnabled(v), SendTapped(v));
                mode = Mode.Inert;
            }
            foreach (var child in ((IElementController)e).LogicalChildren) Walk(child, mode, visited);
            // a ControlTemplate may leave the page's own content out of its logical children
            if (e is ContentPage cp) Walk(cp.Content, mode, visited);
            else if (e is ContentView cv) Walk(cv.Content, mode, visited);
        }

        void WalkList(ListView lv, HashSet<Element> visited)
        {
            if (lv.Header is View vHeader) Walk(vHeader, Mode.Full, visited);
            if (lv.IsPullToRefreshEnabled && lv.RefreshCommand != null)
                AddItem("refresh", lv.IsRefreshing ? "the list is refreshing" : "pull the list down to refresh", lv.IsEnabled && !lv.IsRefreshing && lv.RefreshCommand.CanExecute(null), Do(_ => ((IListViewController)lv).SendRefreshing()));
            var til = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            for (int g = 0; g < (lv.IsGroupingEnabled ? til.Count : 1); g++)
            {
                var grp = lv.IsGroupingEnabled ? til.GetGroup(g) : til;
                if (lv.IsGroupingEnabled && grp.HeaderContent != null) AddItem("group", string.Join(" · ", CellTexts(grp.HeaderContent)), true);
                for (int i = 0; i < grp.Count; i++)
                {
                    Cell c = grp[i];
                    int intGroup = g, intIndex = i;
                    bool blnSelected = lv.SelectedItem != null && Equals(lv.SelectedItem, c.BindingContext);
                    AddItem("row", string.Join(" · ", CellTexts(c)) + (blnSelected ? " (selected)" : "") + (Marked((c as ViewCell)?.View) ? " (marked)" : ""), lv.IsEnabled && c.IsEnabled, Do(_ => lv.NotifyRowTapped(intGroup, intIndex, c)));
                    if (c is ViewCell vc) Walk(vc.View, Mode.Row, visited);
                    foreach (var mi in c.ContextActions) AddItem("menu", mi.Text, mi.IsEnabled, Do(_ => ((IMenuItemController)mi).Activate()));
                }
            }
            if (lv.Footer is View vFooter) Walk(vFooter, Mode.Full, visited);
        }

        /// <summary>CollectionView and kin: each item's view made from the template and kept with the item.</summary>
        void WalkItems(ItemsView iv, HashSet<Element> visited)
        {
            foreach (object o in iv.ItemsSource ?? new object[0])
            {
                View v = null;
                if (o != null && iv.ItemTemplate != null && !(m_itemViews.TryGetValue(o, out v) && v.Parent == iv))
                {
                    object content = (iv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(o, iv) : iv.ItemTemplate).CreateContent();
                    v = content as View ?? (content as ViewCell)?.View;
                    if (v != null) { v.BindingContext = o; v.Parent = iv; m_itemViews.AddOrUpdate(o, v); }
                }
                var siv = iv as SelectableItemsView;
                bool blnSelected = siv?.SelectedItem != null && Equals(siv.SelectedItem, o);
                AddItem("row", (v != null ? string.Join(" · ", Texts(v)) : o?.ToString()) + (blnSelected ? " (selected)" : ""), iv.IsEnabled,
                    s => siv == null || siv.SelectionMode == SelectionMode.None ? "the rows of this list can't be selected" : Do(_ => siv.SelectedItem = o)(s));
                Walk(v, Mode.Row, visited);
            }
        }

        static IEnumerable<string> CellTexts(Cell c)
        {
            switch (c)
            {
                case TextCell tc: return new[] { tc.Text, tc.Detail }.Where(s => !string.IsNullOrEmpty(s));
                case SwitchCell sc: return new[] { sc.Text, sc.On ? "on" : "off" };
                case EntryCell ec: return new[] { ec.Label, ec.Text };
                case ViewCell vc: return Texts(vc.View);
                default: return Enumerable.Empty<string>();
            }
        }

        /// <summary>The visible label texts under e, in order.</summary>
        static List<string> Texts(Element e, List<string> lst = null)
        {
            lst = lst ?? new List<string>();
            if (e == null || (e is VisualElement ve && !ve.IsVisible)) return lst;
            if (e is Label l) { if (!string.IsNullOrWhiteSpace(LabelText(l))) lst.Add(LabelText(l)); return lst; }
            var children = ((IElementController)e).LogicalChildren;
            foreach (var child in children) Texts(child, lst);
            if (e is ContentView cv && !children.Contains(cv.Content)) Texts(cv.Content, lst);
            return lst;
        }

        /// <summary>For a picture with no text of its own: the nearest text around it (its caption), to tell it apart.</summary>
        static string NearText(Element e)
        {
            for (Element p = e.Parent; p != null && !(p is Page); p = p.Parent)
                if (Texts(p) is var lst && lst.Count > 0) return " · " + lst[0];
            return "";
        }

        static string LabelText(Label l) => l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

        static string Field(string strText, string strPlaceholder, bool blnPassword) =>
            string.IsNullOrEmpty(strText) ? "\"\"" + (string.IsNullOrEmpty(strPlaceholder) ? "" : $" ({strPlaceholder})")
            : "\"" + (blnPassword ? new string('*', strText.Length) : strText) + "\"";

        static string PickerText(Picker p)
        {
            string strSel = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "(none)";
            string strMore = p.Items.Count > 12 ? $" | ... {p.Items.Count - 12} more" : "";
            return $"{(string.IsNullOrEmpty(p.Title) ? "" : p.Title + ": ")}{strSel}  [{string.Join(" | ", p.Items.Take(12))}{strMore}]";
        }

        /// <summary>A row the app colours as picked (its style's key names it Selected), as its multi-select lists do: printed "(marked)".</summary>
        static bool Marked(View v) => v?.Style != null && StyleKey(Application.Current?.Resources, v.Style) is string k && k.Contains("Selected");

        static string StyleKey(ResourceDictionary rd, Style st) =>
            rd == null ? null : rd.FirstOrDefault(kv => kv.Value == st).Key ?? rd.MergedDictionaries.Select(m => StyleKey(m, st)).FirstOrDefault(k => k != null);

        /// <summary>The app's own pictures (embedded resources) in a tappable area, by name.</summary>
        static IEnumerable<string> Pictures(Element e) =>
            e is Image img && img.IsVisible ? (ResourceName(img.Source) is string s && s.Length > 0 ? new[] { "image " + s } : new string[0])
            : e is VisualElement ve && !ve.IsVisible ? new string[0] : ((IElementController)e).LogicalChildren.SelectMany(Pictures);

        /// <summary>ImageSource.FromResource keeps the resource name only in its loader's closure: found there, without its namespace.</summary>
        static string ResourceName(ImageSource src, object target = null, int depth = 0)
        {
            target = target ?? (src as StreamImageSource)?.Stream?.Target;
            if (target == null || depth > 2) return null;
            foreach (var fi in target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                object v = fi.GetValue(target);
                if (v is string s && s.Contains(".Resources.")) return s.Substring(s.IndexOf(".Resources.") + 11);
                if (v is Delegate d && d.Target != null && ResourceName(null, d.Target, depth + 1) is string r) return r;
            }
            return null;
        }

        static string ImageName(ImageSource src) => src is FileImageSource f ? f.File : src is UriImageSource u ? u.Uri?.ToString() : ResourceName(src) ?? "";

        static bool HasTap(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static bool TapEnabled(View v) => v.IsEnabled && v.GestureRecognizers.OfType<TapGestureRecognizer>().All(t => t.Command == null || t.Command.CanExecute(t.CommandParameter));

        static Func<string, string> SendTapped(View v) => Do(_ => { foreach (var t in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) t.SendTapped(v); });

        internal static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", " / ");

        static string Describe(Exception ex)
        {
            while (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            return $"{ex.GetType().Name}: {ex.Message}";
        }

        #endregion

        #region Commands

        /// <summary>The item with that text, or the only one containing it.</summary>
        static string PickItem(Picker p, string strItem)
        {
            var lst = p.Items.Where(s => string.Equals(s, strItem, StringComparison.OrdinalIgnoreCase)).ToList();
            if (lst.Count == 0) lst = p.Items.Where(s => s != null && s.IndexOf(strItem, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            if (lst.Count != 1) return lst.Count == 0 ? $"no item '{strItem}' in that picker" : $"'{strItem}' matches {lst.Count} items: {string.Join(" | ", lst.Take(8))}";
            p.SelectedIndex = p.Items.IndexOf(lst[0]);
            return null;
        }

        /// <summary>The toolbar items of the top page and the pages holding it (a navigation page's own).</summary>
        static List<ToolbarItem> ToolbarItems()
        {
            var lst = new List<ToolbarItem>();
            for (Element e = Phone.TopPage; e != null; e = e.Parent)
                if (e is Page p) lst.AddRange(p.ToolbarItems);
            return lst;
        }

        static string Toolbar(string strName)
        {
            var lst = ToolbarItems();
            var lstMatch = lst.Where(t => string.Equals(t.Text, strName, StringComparison.OrdinalIgnoreCase)).ToList();
            if (lstMatch.Count == 0 && strName.Length > 0) lstMatch = lst.Where(t => (t.Text ?? "").StartsWith(strName, StringComparison.OrdinalIgnoreCase)).ToList();
            if (lstMatch.Count != 1) return $"no toolbar item '{strName}'" + (lst.Count > 0 ? $" (there are: {string.Join(" | ", lst.Select(t => t.Text))})" : "");
            if (!lstMatch[0].IsEnabled) return $"'{lstMatch[0].Text}' is disabled";
            ((IMenuItemController)lstMatch[0]).Activate();
            return null;
        }

        /// <summary>The back key: the top modal page, else the main page, may handle it; else the modal page is closed.</summary>
        static string Back()
        {
            Page pMain = Application.Current?.MainPage;
            var modals = pMain?.Navigation.ModalStack;
            if (modals != null && modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed()) pMain.Navigation.PopModalAsync();
                return null;
            }
            if (pMain != null && !pMain.SendBackButtonPressed()) return "(back on the first page: Android puts the app in the background)";
            return null;
        }

        #endregion
    }
}
