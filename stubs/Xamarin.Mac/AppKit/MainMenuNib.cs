// Stand-in for macOS (AppKit): MainMenu.xib, which Info.plist names and the repo lacks. It holds the
// main menu (the app menu, Edit, Help, Window) with items at the positions the app delegate reads,
// and the delegate's menu outlets. The delegate sets the items' titles and actions itself; the tags
// are the ones its menu handler maps to commands; separators stand where it reads none; the
// standard items (Hide, Edit's Cut/Copy/Paste, ...) send AppKit's standard actions.
using System;
using System.Linq;
using System.Reflection;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    internal static class MainMenuNib
    {
        /// <summary>The titles the nib gave its items, which the delegate may retitle (with its
        /// hidden strings, to their keys): the host finds an item by either.</summary>
        internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<NSMenuItem, string> NibTitles
            = new System.Runtime.CompilerServices.ConditionalWeakTable<NSMenuItem, string>();

        // title, action, tag, key equivalent; null title = separator
        static readonly (string title, string action, int tag, string key)[] AppMenu =
        {
            ("About", null, 1, ""),                     // 0
            (null, null, 0, ""),                        // 1
            ("Preferences…", null, 2, ","),             // 2
            ("Account", null, 3, ""),                   // 3
            ("Check for Updates…", null, 7, ""),        // 4
            ("Feedback", null, 4, ""),                  // 5
            ("Verbose Log", null, 6, ""),               // 6
            ("Switch Mode", null, 8, ""),               // 7
            ("Open Log Folder", null, 9, ""),           // 8
            (null, null, 0, ""),                        // 9
            ("Sign Out", null, 5, ""),                  // 10
            (null, null, 0, ""),                        // 11
            ("Hide", "hide:", 0, "h"),                  // 12
            ("Hide Others", "hideOtherApplications:", 0, ""), // 13
            ("Show All", "unhideAllApplications:", 0, ""),    // 14
            (null, null, 0, ""),                        // 15
            ("Quit", null, 10, "q"),                    // 16
        };

        static readonly (string title, string action, int tag, string key)[] EditMenu =
        {
            ("Undo", "undo:", 0, "z"),
            ("Redo", "redo:", 0, "Z"),
            (null, null, 0, ""),
            ("Cut", "cut:", 0, "x"),
            ("Copy", "copy:", 0, "c"),
            ("Paste", "paste:", 0, "v"),
            ("Paste and Match Style", "pasteAsPlainText:", 0, "V"),
            ("Delete", "delete:", 0, ""),
            ("Select All", "selectAll:", 0, "a"),
        };

        static readonly (string title, string action, int tag, string key)[] HelpMenu =
        {
            ("Help", null, 999, "?"),
        };

        static readonly (string title, string action, int tag, string key)[] WindowMenu =
        {
            ("Minimize", "performMiniaturize:", 0, "m"),
            ("Zoom", "performZoom:", 0, ""),
            (null, null, 0, ""),
            ("Bring All to Front", "arrangeInFront:", 0, ""),
        };

        // outlet name -> item path in the main menu ("" = the menu itself, "0/10" = item 10 of item 0's submenu)
        static readonly (string outlet, string path)[] Outlets =
        {
            ("mainMenu", ""), ("mnuGarroVik", "0"), ("mnuChangeAcct", "0/10"), ("mnuEdit", "1"),
            ("mnuHelp", "2"), ("mnuShowHelp", "2/0"), ("mnuWindow", "3"),
        };

        internal static void Load(NSApplication app, NSObject owner)
        {
            string appName = (owner?.GetType().Assembly ?? Assembly.GetEntryAssembly())?.GetName().Name ?? "";
            var main = new NSMenu("Main Menu");
            main.AddItem(Top(appName, AppMenu));
            main.AddItem(Top("Edit", EditMenu));
            main.AddItem(Top("Help", HelpMenu));
            main.AddItem(Top("Window", WindowMenu));
            app.MainMenu = main;
            app.HelpMenu = main.ItemAt(2).Submenu;
            app.WindowsMenu = main.ItemAt(3).Submenu;
            if (owner == null) return;

            foreach (var (outlet, path) in Outlets)
            {
                var p = FindOutlet(owner.GetType(), outlet);
                if (p == null) continue;
                object value = main;
                foreach (var step in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                    value = value is NSMenu m ? m.ItemAt(int.Parse(step)) : ((NSMenuItem)value).Submenu.ItemAt(int.Parse(step));
                if (p.PropertyType.IsInstanceOfType(value)) p.SetValue(owner, value);
            }
            owner.AwakeFromNib();
        }

        static NSMenuItem Top(string title, (string title, string action, int tag, string key)[] entries)
        {
            var sub = new NSMenu(title);
            foreach (var e in entries)
            {
                if (e.title == null) { sub.AddItem(NSMenuItem.SeparatorItem); continue; }
                var entry = new NSMenuItem(e.title, e.action == null ? null : new Selector(e.action), e.key) { Tag = e.tag };
                NibTitles.Add(entry, e.title);
                sub.AddItem(entry);
            }
            var item = new NSMenuItem(title) { Submenu = sub };
            return item;
        }

        static PropertyInfo FindOutlet(Type t, string name)
        {
            for (; t != null && t != typeof(NSObject); t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite && p.IsDefined(typeof(OutletAttribute), false)) return p;
            }
            return null;
        }
    }
}
