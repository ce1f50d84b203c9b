// Stand-in for macOS (AppKit): the screen and the mouse of this host, which has no display.
// It writes one line to stderr for each window shown, hidden or closed, each alert or panel run
// and each notification shown, and reads plain commands from stdin (one per line), run on the
// main thread:
//   windows                 list the open windows
//   show <window>           a window's outlets: name, type, text or title, state, hidden; under a
//                           table or outline its rows, numbered, with their cells' text
//   click <outlet|title>    click a button (or choose a menu item) in the open windows; another
//                           view gets the mouse-down and mouse-up in its middle
//   click <view> at <x>,<y> click that view at that point of its own coordinates (its bounds)
//   click statusitem        click the status bar item (its view gets mouseDown and mouseUp)
//   click <table> <row> <identifier>   click the view of that identifier in a row of a table: the
//                           row is hovered (as select does), the pointer enters the view, then
//                           the mouse goes down and up on it
//   choose <popup> <title>  pick an item of a popup button's menu
//   select <table> <row>    click a row of a table or outline; open <table> <row> double-clicks it
//   type <outlet> <text>    type text into a field (then Return), as a person would
//   menu [<title>]          choose an item of the main menu (without a title: list them)
//   dock                    click the Dock icon (the delegate's ApplicationShouldHandleReopen)
//   url <link>              open a link to the app (a GetURL Apple event, the link its direct parameter)
//   quit                    NSApplication.Terminate
// <window> is a window's number (#2 or 2), its controller's or class name, or its title. An outlet
// may be given as <controller>.<outlet> (the nib's owner class), for a page's outlet whose name
// its window's nib also has.
// While an alert or panel waits, a line that answers it goes to it (the last one asked first):
// for an alert a button number or title (empty line = the first button), for a panel a path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    internal static class HostScreen
    {
        static readonly object outGate = new object();
        static readonly object gate = new object();
        static readonly List<Question> questions = new List<Question>();
        static Thread reader;
        static volatile bool reading;

        sealed class Question
        {
            public Func<string, string> Match;
            public Action<string> Then;
            public volatile bool Done;
            public string Answer;
        }

        public static void Write(string line)
        {
            lock (outGate)
            {
                Console.Error.WriteLine(line);
                Console.Error.Flush();
            }
        }

        internal static void WindowEvent(NSWindow w, string what) => Write($"window {what}: {Describe(w)}");

        /// <summary>Hook for a notification shown to the user (NSUserNotificationCenter).</summary>
        internal static void Notification(string title, string subtitle, string text)
            => Write("notification: " + string.Join(" | ", new[] { title, subtitle, text }.Where(s => !string.IsNullOrEmpty(s))));

        // ---- Questions (alerts, panels) ----

        /// <summary>Writes the prompt and waits, running the main loop, for the stdin line that
        /// answers it (match gives the answer, or null for a line that is no answer). Null when
        /// nothing reads stdin (no host, or stdin ended).</summary>
        internal static string Ask(string prompt, Func<string, string> match)
        {
            Write(prompt);
            var q = Enqueue(match, null);
            if (q == null) return null;
            while (!q.Done)
            {
                if (MainQueue.IsMainThread)
                {
                    try { MainQueue.RunOnce(TimeSpan.FromMilliseconds(100)); }
                    catch (Exception e) { NSApplication.ReportException(e); }
                }
                else Thread.Sleep(50);
            }
            return q.Answer;
        }

        /// <summary>Writes the prompt; then runs on the main thread with the answer (null when nothing
        /// reads stdin).</summary>
        internal static void AskLater(string prompt, Func<string, string> match, Action<string> then)
        {
            Write(prompt);
            if (Enqueue(match, then) != null) return;
            if (MainQueue.IsPumping) MainQueue.Post(() => then(null));
            else then(null);
        }

        static Question Enqueue(Func<string, string> match, Action<string> then)
        {
            lock (gate)
            {
                if (!reading) return null;
                var q = new Question { Match = match, Then = then };
                questions.Add(q);
                return q;
            }
        }

        static void Complete(Question q, string answer)
        {
            q.Answer = answer;
            q.Done = true;
            if (q.Then != null) MainQueue.Post(() => q.Then(answer));
            MainQueue.Wake();
        }

        static bool TryAnswer(string line)
        {
            lock (gate)
            {
                if (questions.Count == 0) return false;
                var q = questions[questions.Count - 1];     // the one asked last (an alert run from another's loop ends first)
                var answer = q.Match(line);
                if (answer == null) return false;
                questions.RemoveAt(questions.Count - 1);
                Complete(q, answer);
                return true;
            }
        }

        // ---- Reading stdin ----

        internal static void StartReading()
        {
            lock (gate)
            {
                if (reader != null) return;
                reading = true;
                reader = new Thread(ReadLoop) { IsBackground = true, Name = "stdin commands" };
            }
            reader.Start();
        }

        static void ReadLoop()
        {
            try
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    if (TryAnswer(line)) continue;
                    var command = line;
                    MainQueue.Post(() => Run(command));
                }
            }
            catch (Exception e) { Write("stdin: " + e.Message); }
            lock (gate)
            {
                reading = false;
                foreach (var q in questions) Complete(q, null);
                questions.Clear();
            }
        }

        // ---- Commands ----

        const string Usage = "commands: windows | show <window> | click <outlet|title|statusitem> | click <view> at <x>,<y> | click <table> <row> <identifier> | choose <popup> <title> | select <table> <row> | open <table> <row> | type <outlet> <text> | menu [<title>] | dock | url <link> | quit";

        internal static void Run(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0) return;
            int sp = line.IndexOf(' ');
            string verb = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "windows": ListWindows(); break;
                    case "show": Show(rest); break;
                    case "click": Click(rest); break;
                    case "choose": ChoosePopupItem(rest); break;
                    case "select": ClickRow(rest, false); break;
                    case "open": ClickRow(rest, true); break;
                    case "type": TypeText(rest); break;
                    case "menu": ChooseMenu(rest); break;
                    case "dock":
                        Write("dock: click");
                        (NSApplication.SharedApplication.Delegate as NSApplicationDelegate)?.ApplicationShouldHandleReopen(NSApplication.SharedApplication, OpenWindows().Any());
                        break;
                    case "url": OpenUrl(rest); break;
                    case "quit": NSApplication.SharedApplication.Terminate(null); break;
                    default: Write(Usage); break;
                }
            }
            catch (Exception e) { NSApplication.ReportException(e); }
        }

        static IEnumerable<NSWindow> OpenWindows()
        {
            var all = NSApplication.SharedApplication.Windows.Where(w => w.IsVisible).ToList();
            var key = all.FirstOrDefault(w => w.IsKeyWindow);
            if (key != null) { all.Remove(key); all.Insert(0, key); }
            return all;
        }

        static string NameOf(NSWindow w)
            => w.WindowController?.GetType().Name ?? w.ContentViewController?.GetType().Name ?? w.GetType().Name;

        static string Describe(NSWindow w)
        {
            var s = $"#{w.WindowNumber} {NameOf(w)}";
            if (!string.IsNullOrEmpty(w.Title)) s += $" \"{w.Title}\"";
            if (w.IsKeyWindow) s += " (key)";
            if (w.SheetParent != null) s += $" (sheet of #{w.SheetParent.WindowNumber})";
            return s;
        }

        static void ListWindows()
        {
            var list = OpenWindows().ToList();
            Write($"windows: {list.Count}");
            foreach (var w in list) Write("  " + Describe(w));
        }

        static NSWindow FindWindow(string name)
        {
            var all = NSApplication.SharedApplication.Windows;
            string n = name.TrimStart('#');
            if (long.TryParse(n, out long num)) return all.FirstOrDefault(w => (long)w.WindowNumber == num);
            return OpenWindows().Concat(all).FirstOrDefault(w => Same(NameOf(w), name) || Same(w.GetType().Name, name) || Same(w.Title, name));
        }

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim().TrimEnd('…', '.'), b.Trim().TrimEnd('…', '.'), StringComparison.OrdinalIgnoreCase);

        /// <summary>A window's outlets: those of the nibs whose root is the window or a view in it;
        /// for a window made in code, its views.</summary>
        static List<KeyValuePair<string, NSObject>> OutletsOf(NSWindow w)
        {
            var result = new List<KeyValuePair<string, NSObject>>();
            foreach (var nib in NibLoader.Loaded)
            {
                if (nib.Root == w || (nib.Root is NSView v && v.Window == w))
                    foreach (var o in nib.Outlets)
                        if (!result.Any(r => r.Key == o.Key && r.Value == o.Value)) result.Add(o);
            }
            if (result.Count == 0 && w.ContentView != null)
            {
                // A nib's view shown in a window made in code (a popover's content) keeps its outlet name.
                var named = NibLoader.Loaded.SelectMany(n => n.Outlets).ToList();
                foreach (var v in Descendants(w.ContentView))
                {
                    string name = named.FirstOrDefault(o => o.Value == v).Key;
                    result.Add(new KeyValuePair<string, NSObject>(name ?? (string.IsNullOrEmpty(v.Identifier) ? "-" : v.Identifier), v));
                }
            }
            return result;
        }

        static IEnumerable<NSView> Descendants(NSView root)
        {
            foreach (var v in root.Subviews)
            {
                yield return v;
                foreach (var d in Descendants(v)) yield return d;
            }
        }

        static void Show(string name)
        {
            var w = FindWindow(name);
            if (w == null) { Write($"show: no window '{name}'"); return; }
            Write("window " + Describe(w) + (w.IsVisible ? "" : " (not shown)"));
            foreach (var o in OutletsOf(w))
            {
                Write("  " + DescribeOutlet(o.Key, o.Value));
                if (o.Value is NSTableView table) ShowRows(table);
            }
        }

        /// <summary>A table's rows, as the delegate's views or the data source's values show them;
        /// an outline's children indented under their parent.</summary>
        static void ShowRows(NSTableView table)
        {
            for (nint row = 0; row < table.RowCount; row++)
            {
                var rowView = table.GetRowView(row, false);
                var cells = rowView != null ? rowView.Subviews.Select(CellText)
                    : table.TableColumns().Where(c => !c.Hidden).Select(c => CellText(table, c, row)).ToList();
                int level = (int)Math.Max(0L, (long)((table as NSOutlineView)?.LevelForRow(row) ?? 0));
                string text = string.Join(" | ", cells.Select(c => "\"" + c.Replace("\n", "\\n") + "\""));
                Write($"    {new string(' ', 2 * level)}{row}: {(text.Length == 0 ? "(no cells)" : text)}" + (table.IsRowSelected(row) ? "  (selected)" : ""));
            }
        }

        /// <summary>The text a view-based cell shows: its visible labels, fields and button titles.</summary>
        static string CellText(NSView cell)
        {
            bool shown(NSView v) { for (; v != null && v != cell.Superview; v = v.Superview) if (v.Hidden) return false; return true; }
            var texts = new[] { cell }.Concat(Descendants(cell)).Where(shown)
                .Select(v => v is NSButton b ? b.Title : v is NSTextField f ? f.StringValue : null).Where(t => !string.IsNullOrEmpty(t)).ToList();
            if (texts.Count == 0 && cell is NSTableCellView cv && cv.ObjectValue != null) texts.Add(cv.ObjectValue.ToString());
            return string.Join(" ", texts);
        }

        /// <summary>A cell-based table's cell: the data source's value, as the delegate sets it up for display.</summary>
        static string CellText(NSTableView table, NSTableColumn column, nint row)
        {
            var value = table.AskValue(column, row);
            var cell = column.DataCell;
            if (cell == null) return value?.ToString() ?? "";
            cell.ObjectValue = value;
            table.TellWillDisplayCell(cell, column, row);
            return (cell is NSButtonCell bc ? bc.Title : cell.StringValue) ?? "";
        }

        static string DescribeOutlet(string name, NSObject o)
        {
            var parts = new List<string> { name, o.GetType().Name };
            string text = o is NSButton b ? b.Title
                : o is NSControl c ? c.StringValue
                : o is NSTextView tv ? tv.Value
                : o is NSMenuItem mi ? mi.Title
                : null;
            if (text != null) parts.Add("\"" + text.Replace("\n", "\\n") + "\"");
            if (o is NSButton button) parts.Add("state=" + button.State);
            if (o is NSControl control && !control.Enabled) parts.Add("disabled");
            if (o is NSView view && view.IsHiddenOrHasHiddenAncestor) parts.Add("hidden");
            if (o is NSMenuItem item && item.Hidden) parts.Add("hidden");
            return string.Join("  ", parts);
        }

        /// <summary>An outlet (by name) or a button (by title) in the open windows, key window first.</summary>
        static NSObject FindControl(string what)
        {
            var windows = OpenWindows().ToList();
            // <controller>.<outlet>: the outlet of that owner's nib, where two nibs in one window
            // have outlets of one name (a page's txtSearch under its window's txtSearch).
            int dot = what.IndexOf('.');
            foreach (var nib in NibLoader.Loaded)
                if (dot > 0 && nib.Owner?.GetType().Name == what.Substring(0, dot) && windows.Any(w => nib.Root == w || (nib.Root as NSView)?.Window == w))
                    foreach (var o in nib.Outlets)
                        if (o.Key == what.Substring(dot + 1)) return o.Value;
            foreach (var w in windows)
                foreach (var o in OutletsOf(w))
                    if (o.Key == what) return o.Value;
            foreach (var w in windows)
                foreach (var o in OutletsOf(w))
                    if (Same(o.Key, what)) return o.Value;
            foreach (var w in windows)
                foreach (var v in Descendants(w.ContentView))
                    if (v is NSButton b && !b.IsHiddenOrHasHiddenAncestor && Same(b.Title, what)) return b;
            return null;
        }

        static void Click(string what)
        {
            if (what.Length == 0) { Write(Usage); return; }
            if (Same(what, "statusitem")) { ClickStatusItem(); return; }
            var at = Regex.Match(what, @"^(\S+)\s+at\s+(-?\d+(?:\.\d+)?),\s*(-?\d+(?:\.\d+)?)$");
            CGPoint? point = null;
            if (at.Success) (what, point) = (at.Groups[1].Value, new CGPoint(double.Parse(at.Groups[2].Value, CultureInfo.InvariantCulture), double.Parse(at.Groups[3].Value, CultureInfo.InvariantCulture)));
            var target = FindControl(what) ?? FindMenuItem(what);
            var words = what.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (target == null && words.Length == 3 && long.TryParse(words[1], out _)) { ClickInRow(words[0], words[1], words[2]); return; }
            switch (target)
            {
                case NSControl _ when point != null:
                case NSMenuItem _ when point != null:
                    Write($"click: {what} is a {target.GetType().Name}; click it without `at`");
                    break;
                case NSControl control:
                    if (control.IsHiddenOrHasHiddenAncestor) { Write($"click: {what} is hidden"); return; }
                    if (!control.Enabled) { Write($"click: {what} is disabled"); return; }
                    Write($"click: {what}");
                    control.PerformClick(null);
                    break;
                case NSMenuItem item:
                    Choose(item, what);
                    break;
                case NSView view:
                    // A clickable view of the program's (not a control): the mouse goes down and up on it.
                    if (view.IsHiddenOrHasHiddenAncestor) { Write($"click: {what} is hidden"); return; }
                    var b = view.Bounds;
                    if (point is CGPoint p && !b.Contains(p)) { Write($"click: {p.X},{p.Y} is outside {what}'s bounds {b.X},{b.Y} {b.Width}x{b.Height}"); return; }
                    Write($"click: {what}" + (point is CGPoint q ? $" at {q.X},{q.Y}" : ""));
                    MouseClick(view, point);
                    break;
                default:
                    Write(target == null ? $"click: nothing named '{what}' in the open windows or the menu" : $"click: {what} is a {target.GetType().Name}, not a button");
                    break;
            }
        }

        static NSEvent Mouse(NSEventType type, NSView view, CGPoint point, nint clicks = 1)
            => NSEvent.MouseEvent(type, view.ConvertPointToView(point, null), 0, 0, view.Window?.WindowNumber ?? 0, null, 0, clicks, 1);

        /// <summary>The mouse goes down and up at the point of the view (its own coordinates; by
        /// default its middle), as a click does. The mouse-up waits in the event queue: a view that
        /// tracks the mouse in its MouseDown takes it there (NextEventMatchingMask); where none
        /// did, it is sent as MouseUp.</summary>
        static void MouseClick(NSView view, CGPoint? point = null)
        {
            var where = point ?? new CGPoint(view.Bounds.MidX, view.Bounds.MidY);
            var up = Mouse(NSEventType.LeftMouseUp, view, where);
            var app = NSApplication.SharedApplication;
            app.PostEvent(up, false);
            try { view.MouseDown(Mouse(NSEventType.LeftMouseDown, view, where)); }
            finally { if (!app.Unpost(up)) up = null; }
            if (up != null) view.MouseUp(up);
        }

        /// <summary>`click <table> <row> <identifier>`: the row is hovered, then its view of that
        /// identifier (at any depth) is clicked as a person would: the pointer enters it, then the
        /// mouse goes down and up on it (a control is clicked as `click` clicks it).</summary>
        static void ClickInRow(string name, string rowText, string identifier)
        {
            var table = FindRow("click", name, rowText, out nint row);
            if (table == null) return;
            HoverRow(table, row);
            var rowView = table.GetRowView(row, false);
            var view = rowView == null ? null : Descendants(rowView).FirstOrDefault(v => v.Identifier == identifier);
            if (view == null) { Write($"click: {name} row {row} has no view '{identifier}'"); return; }
            if (view.IsHiddenOrHasHiddenAncestor) { Write($"click: {identifier} of {name} row {row} is hidden"); return; }
            if (view is NSControl c && !c.Enabled) { Write($"click: {identifier} of {name} row {row} is disabled"); return; }
            Write($"click: {name} row {row} {identifier}");
            MouseEnter(view);
            if (view is NSControl control) control.PerformClick(null);
            else MouseClick(view);
        }

        /// <summary>The pointer comes onto the middle of the view: its tracking areas, brought up to
        /// date as AppKit does once a view is shown in a window (UpdateTrackingAreas), send
        /// MouseEntered to their owners.</summary>
        static void MouseEnter(NSView view)
        {
            view.UpdateTrackingAreas();
            var center = new CGPoint(view.Bounds.MidX, view.Bounds.MidY);
            foreach (var area in view.TrackingAreas())
                if ((area.Options & NSTrackingAreaOptions.MouseEnteredAndExited) != 0 && area.Owner is NSResponder owner)
                {
                    var entered = Mouse(NSEventType.MouseEntered, view, center, 0);
                    entered.TrackingArea = area;
                    owner.MouseEntered(entered);
                }
        }

        static void ClickStatusItem()
        {
            var item = NSStatusBar.SystemStatusBar.Items.LastOrDefault(i => i.Visible);
            if (item == null) { Write("click: there is no status item"); return; }
            Write("click: statusitem");
            if (item.View is NSView view) MouseClick(view);
            else if (item.Menu != null) item.PopUpStatusItemMenu(item.Menu);
            else NSApplication.SharedApplication.SendAction(item.Action, item.Target, item);
        }

        /// <summary>`choose <popup> <title>`: picks the item of that title from the popup's menu.</summary>
        static void ChoosePopupItem(string rest)
        {
            int sp = rest.IndexOf(' ');
            string name = sp < 0 ? rest : rest.Substring(0, sp);
            string title = sp < 0 ? "" : rest.Substring(sp + 1).Trim();
            if (!(FindControl(name) is NSPopUpButton popup)) { Write($"choose: no popup button '{name}' in the open windows"); return; }
            if (popup.IsHiddenOrHasHiddenAncestor || !popup.Enabled) { Write($"choose: {name} is {(popup.Enabled ? "hidden" : "disabled")}"); return; }
            var items = popup.Items();
            int index = Array.FindIndex(items, i => i.Title == title);
            if (index < 0) index = Array.FindIndex(items, i => Same(i.Title, title));
            if (index < 0 || !items[index].Enabled || items[index].Hidden)
            {
                Write($"choose: {name} has no item '{title}'; items: " + string.Join(", ", items.Where(i => !i.IsSeparatorItem).Select(i => "\"" + i.Title + "\"")));
                return;
            }
            Write($"choose: {name} {items[index].Title}");
            popup.ChooseItem(index);
        }

        /// <summary>`select <table> <row>` clicks the row (the mouse is moved onto it first);
        /// `open` double-clicks it: the first click's action, then the double action.</summary>
        static void ClickRow(string rest, bool open)
        {
            string verb = open ? "open" : "select";
            var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) { Write(Usage); return; }
            var table = FindRow(verb, parts[0], parts[1], out nint row);
            if (table == null) return;
            Write($"{verb}: {parts[0]} row {row}");
            HoverRow(table, row);
            table.ClickRow(row, false);
            if (open) table.ClickRow(row, true);
        }

        /// <summary>The shown table of that name and its row; null (the reason written) where there is none.</summary>
        static NSTableView FindRow(string verb, string name, string rowText, out nint row)
        {
            row = -1;
            if (!long.TryParse(rowText, out long r)) { Write(Usage); return null; }
            if (!(FindControl(name) is NSTableView table)) { Write($"{verb}: no table '{name}' in the open windows"); return null; }
            if (table.IsHiddenOrHasHiddenAncestor) { Write($"{verb}: {name} is hidden"); return null; }
            if (r < 0 || r >= (long)table.RowCount) { Write($"{verb}: {name} has rows 0 to {(long)table.RowCount - 1}"); return null; }
            row = (nint)r;
            return table;
        }

        /// <summary>The mouse moves onto the middle of the row.</summary>
        static void HoverRow(NSTableView table, nint row)
        {
            var r = table.RectOfRow(row);
            table.MouseMoved(Mouse(NSEventType.MouseMoved, table, new CGPoint(r.MidX, r.MidY)));
        }

        static void OpenUrl(string link)
        {
            if (link.Length == 0) { Write(Usage); return; }
            var theEvent = new NSAppleEventDescriptor();
            theEvent.SetParamDescriptorforKeyword(NSAppleEventDescriptor.DescriptorWithString(link), 0x2d2d2d2d);   // '----', the direct parameter
            Write($"url: {link}");
            if (!NSAppleEventManager.SharedAppleEventManager.Dispatch(AEEventClass.Internet, AEEventID.GetURL, theEvent))
                Write("url: no handler for the GetURL event");
        }

        static void TypeText(string rest)
        {
            int sp = rest.IndexOf(' ');
            string name = sp < 0 ? rest : rest.Substring(0, sp);
            string text = sp < 0 ? "" : rest.Substring(sp + 1);
            var found = FindControl(name);
            if (found is NSView v && v.IsHiddenOrHasHiddenAncestor) { Write($"type: {name} is hidden"); return; }
            switch (found)
            {
                case NSTextField field:
                    Write($"type: {name}");
                    field.Window?.MakeFirstResponder(field);
                    field.EnterText(text);
                    break;
                case NSTextView view:
                    Write($"type: {name}");
                    view.Window?.MakeFirstResponder(view);
                    view.Value = text;
                    break;
                case null:
                    Write($"type: no field '{name}' in the open windows");
                    break;
                case NSObject other:
                    Write($"type: {name} is a {other.GetType().Name}, not a text field");
                    break;
            }
        }

        static NSMenuItem FindMenuItem(string title)
        {
            var items = NSApplication.SharedApplication.MainMenu?.Leaves().Select(l => l.item).ToList() ?? new List<NSMenuItem>();
            return items.FirstOrDefault(i => Same(i.Title, title)) ?? items.FirstOrDefault(i => Same(NibTitle(i), title));
        }

        static string NibTitle(NSMenuItem item) => MainMenuNib.NibTitles.TryGetValue(item, out var t) ? t : null;

        static void ChooseMenu(string title)
        {
            if (title.Length == 0)
            {
                foreach (var (path, leaf) in NSApplication.SharedApplication.MainMenu?.Leaves() ?? Enumerable.Empty<(string, NSMenuItem)>())
                    if (!leaf.IsHiddenOrHasHiddenAncestor)
                        Write("  " + path + (NibTitle(leaf) is string t && t != leaf.Title ? $"  [{t}]" : "") + (Available(leaf) ? "" : "  (disabled)"));
                return;
            }
            var item = FindMenuItem(title);
            if (item == null) { Write($"menu: no item '{title}'"); return; }
            Choose(item, title);
        }

        static void Choose(NSMenuItem item, string what)
        {
            if (item.IsHiddenOrHasHiddenAncestor || !Available(item))
            {
                Write($"menu: '{what}' is not available");
                return;
            }
            Write($"menu: {item.Title}");
            if (!item.Perform()) Write($"menu: nothing answers '{item.Title}'");
        }

        /// <summary>An item with nothing to send is disabled, as AppKit shows it.</summary>
        static bool Available(NSMenuItem item) => item.Enabled && (item.Action != null || item.HasActivatedHandler);
    }
}
