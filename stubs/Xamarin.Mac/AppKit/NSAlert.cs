// Stand-in for macOS (AppKit): NSAlert and the open/save panels. Running one writes it to stderr
// and takes the answer from stdin (HostScreen): for an alert a button (its number or title; an
// empty line, or no stdin, takes the first button), for a panel a path (an empty line cancels).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }

    public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }

    public enum NSAlertType : long { DefaultReturn = 1, AlternateReturn = 0, OtherReturn = -1, ErrorReturn = -2 }

    [Register("NSAlert", true)]
    public class NSAlert : NSObject
    {
        readonly List<NSButton> buttons = new List<NSButton>();
        NSPanel window;
        NSButton suppression;

        public NSAlert() { }
        protected internal NSAlert(IntPtr handle) : base(handle) { }

        public static NSAlert WithMessage(string message, string defaultButton, string alternateButton, string otherButton, string full)
        {
            var a = new NSAlert { MessageText = message ?? "", InformativeText = full ?? "" };
            a.AddButton(string.IsNullOrEmpty(defaultButton) ? "OK" : defaultButton);
            if (!string.IsNullOrEmpty(alternateButton)) a.AddButton(alternateButton);
            if (!string.IsNullOrEmpty(otherButton)) a.AddButton(otherButton);
            return a;
        }

        public static NSAlert WithError(NSError error) => new NSAlert { MessageText = error?.LocalizedDescription ?? "" };

        public virtual string MessageText { get; set; } = "";
        public virtual string InformativeText { get; set; } = "";
        public virtual NSImage Icon { get; set; }
        public virtual NSAlertStyle AlertStyle { get; set; }
        public virtual bool ShowsHelp { get; set; }
        public virtual string HelpAnchor { get; set; }
        public virtual bool ShowsSuppressionButton { get; set; }
        public virtual NSButton SuppressionButton => suppression ?? (suppression = new NSButton { Title = "Do not show this message again" });
        public virtual NSView AccessoryView { get; set; }
        public virtual NSObject WeakDelegate { get; set; }
        public virtual NSButton[] Buttons { get { lock (buttons) return buttons.ToArray(); } }

        /// <summary>The alert's panel: it stays off screen and out of the app's window list (the alert
        /// itself is the stderr line).</summary>
        public virtual NSWindow Window
        {
            get
            {
                if (window != null) return window;
                window = new NSPanel(new CGRect(0, 0, 420, 150), NSWindowStyle.Titled, NSBackingStore.Buffered, true);
                NSApplication.SharedApplication.RemoveWindow(window);
                return window;
            }
        }

        public virtual NSButton AddButton(string title)
        {
            var b = new NSButton { Title = title ?? "" };
            lock (buttons)
            {
                b.Tag = (nint)(1000 + buttons.Count);
                buttons.Add(b);
            }
            return b;
        }

        public virtual void Layout() { }

        /// <summary>Runs the alert: writes it, waits for the answer, returns 1000 + the button's index.</summary>
        public virtual nint RunModal() => CodeOf(HostScreen.Ask(Describe(), MatchButton));

        public virtual void BeginSheet(NSWindow window) => BeginSheetForResponse(window, null);

        /// <summary>Shows the alert on the window; onEnded gets the button's code on the main thread.</summary>
        public virtual void BeginSheetForResponse(NSWindow window, Action<nint> onEnded)
            => HostScreen.AskLater(Describe(), MatchButton, answer => onEnded?.Invoke(CodeOf(answer)));

        public virtual void BeginSheet(NSWindow window, NSObject modalDelegate, Selector didEndSelector, IntPtr contextInfo)
            => BeginSheetForResponse(window, code => didEndSelector?.Perform(modalDelegate, this, code, contextInfo));

        public virtual nint RunSheetModal(NSWindow window) => RunModal();
        public virtual nint RunSheetModal(NSWindow window, NSApplication application) => RunModal();

        string[] Titles()
        {
            var t = Buttons.Select(b => b.Title).ToArray();
            return t.Length == 0 ? new[] { "OK" } : t;
        }

        string Describe()
        {
            var titles = Titles();
            var list = string.Join(" ", titles.Select((t, i) => $"[{i + 1}] {t}"));
            var text = string.Join(" | ", new[] { MessageText, InformativeText }.Where(t => !string.IsNullOrEmpty(t)));
            return $"alert: {text} | buttons: {list} (answer with a number or a title; empty line = first)";
        }

        /// <summary>An answer line: empty, a button number, a title, or `click title`.</summary>
        string MatchButton(string line)
        {
            var titles = Titles();
            var s = (line ?? "").Trim();
            if (s.StartsWith("click ", StringComparison.OrdinalIgnoreCase)) s = s.Substring(6).Trim();
            if (s.Length == 0) return "1";
            if (int.TryParse(s, out int n)) return n >= 1 && n <= titles.Length ? n.ToString() : null;
            int i = Array.FindIndex(titles, t => string.Equals(t?.Trim(), s, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? (i + 1).ToString() : null;
        }

        static nint CodeOf(string answer)
        {
            int n = int.TryParse(answer, out int k) ? k : 1;
            return (nint)(999 + n);
        }
    }

    [Register("NSSavePanel", true)]
    public class NSSavePanel : NSPanel
    {
        /// <summary>A panel is a question on stdin here, never a window on screen: it stays out of the
        /// app's window list.</summary>
        public NSSavePanel() : base(new CGRect(0, 0, 640, 400), NSWindowStyle.Titled | NSWindowStyle.Resizable, NSBackingStore.Buffered, true)
        {
            NSApplication.SharedApplication.RemoveWindow(this);
        }
        protected internal NSSavePanel(IntPtr handle) : base(handle) { }

        public static NSSavePanel SavePanel => new NSSavePanel();

        public virtual string Message { get; set; }
        public virtual string Prompt { get; set; }
        public virtual string NameFieldLabel { get; set; }
        public virtual string NameFieldStringValue { get; set; } = "";
        public virtual NSUrl DirectoryUrl { get; set; }
        public virtual string Directory { get => DirectoryUrl?.Path; set => DirectoryUrl = value == null ? null : NSUrl.FromFilename(value); }
        public virtual string[] AllowedFileTypes { get; set; }
        public virtual bool AllowsOtherFileTypes { get; set; }
        public virtual bool CanCreateDirectories { get; set; }
        public virtual bool CanSelectHiddenExtension { get; set; }
        public virtual bool ExtensionHidden { get; set; }
        public virtual bool ShowsHiddenFiles { get; set; }
        public virtual bool ShowsTagField { get; set; }
        public virtual bool TreatsFilePackagesAsDirectories { get; set; }
        public virtual bool IsExpanded => true;
        public virtual NSView AccessoryView { get; set; }

        /// <summary>The chosen file (the first when several were chosen).</summary>
        public virtual NSUrl Url => Chosen.Length > 0 ? Chosen[0] : null;
        public virtual string Filename => Url?.Path;

        internal NSUrl[] Chosen = new NSUrl[0];

        internal virtual string Kind => "save panel";

        string Describe()
        {
            var what = string.Join(" | ", new[] { Title, Message, NameFieldStringValue }.Where(s => !string.IsNullOrEmpty(s)));
            return $"{Kind}: {what} (answer with a full path, several separated by ';'; empty line = cancel)";
        }

        static string MatchPath(string line)
        {
            var s = (line ?? "").Trim();
            if (s.Length == 0 || s.Equals("cancel", StringComparison.OrdinalIgnoreCase)) return "";
            return s.StartsWith("/") || s.StartsWith("~") ? s : null;
        }

        nint Finish(string answer)
        {
            var paths = (answer ?? "").Split(';').Select(p => p.Trim()).Where(p => p.Length > 0)
                .Select(p => p.StartsWith("~") ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + p.Substring(1) : p).ToArray();
            Chosen = paths.Select(p => NSUrl.FromFilename(p)).ToArray();
            if (Chosen.Length > 0) NameFieldStringValue = Path.GetFileName(paths[0]);
            return Chosen.Length > 0 ? (nint)(long)NSModalResponse.OK : (nint)(long)NSModalResponse.Cancel;
        }

        public virtual nint RunModal() => Finish(HostScreen.Ask(Describe(), MatchPath));

        public virtual nint RunModal(string directory, string fileName)
        {
            if (fileName != null) NameFieldStringValue = fileName;
            return RunModal();
        }

        public virtual void Begin(Action<nint> onComplete)
            => HostScreen.AskLater(Describe(), MatchPath, answer => onComplete?.Invoke(Finish(answer)));

        public new virtual void BeginSheet(NSWindow window, Action<nint> onComplete) => Begin(onComplete);

        public virtual void Cancel(NSObject sender) { }
        public virtual void Ok(NSObject sender) { }
        public virtual void ValidateVisibleColumns() { }
    }

    [Register("NSOpenPanel", true)]
    public class NSOpenPanel : NSSavePanel
    {
        public NSOpenPanel() { }
        protected internal NSOpenPanel(IntPtr handle) : base(handle) { }

        public static NSOpenPanel OpenPanel => new NSOpenPanel();

        internal override string Kind => "open panel";

        public virtual bool CanChooseFiles { get; set; } = true;
        public virtual bool CanChooseDirectories { get; set; }
        public virtual bool AllowsMultipleSelection { get; set; }
        public virtual bool ResolvesAliases { get; set; } = true;
        public virtual bool CanDownloadUbiquitousContents { get; set; }
        public virtual bool CanResolveUbiquitousConflicts { get; set; }
        public virtual bool AccessoryViewDisclosed { get; set; }
        public virtual NSUrl[] Urls => Chosen;
        public virtual string[] Filenames => Chosen.Select(u => u.Path).ToArray();

        public virtual nint RunModal(string[] types)
        {
            AllowedFileTypes = types;
            return RunModal();
        }

        public virtual nint RunModal(string directory, string fileName, string[] types)
        {
            AllowedFileTypes = types;
            return RunModal(directory, fileName);
        }
    }
}
