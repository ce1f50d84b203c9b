// Stand-in for macOS (AppKit): loading a nib. The .xib/.nib files are not in the repo, so a nib is
// made from the code alone: its root object (the window, or the view controller's view) is the
// class registered under the nib's name ([Register("Name")]), else a plain NSWindow/NSView; each
// [Outlet] property of the owner and of the objects made gets a new object of its declared type
// (one object per outlet name, as one nib object may sit behind the same outlet of several
// objects), or of the custom class the bundle's `NibName.outlets` file names for it (the line
// `contentView ClassName` names a window's content view class; a third column `checkbox`, `radio`
// or `toggle` gives a button its type); views go into the root view. Lines `outlet.part value`
// give what the nib sets on or puts inside an outlet:
//   table.columns id id ...        a table's or outline's columns, by identifier, in order
//   table.identifier id            the table view's own identifier
//   table.id ClassName             the cell (or row) view registered under id: MakeView(id) makes a
//                                  new one each call (each column has one, NSTableCellView if unnamed)
//   table.id.sub ClassName [kind]  a subview of it with identifier sub; kind is a button type, or
//                                  textField/imageView to make it the cell view's TextField/ImageView
//   collection.itemView ClassName  a collection view's item view (its subviews as above)
//   scroll.documentView outlet     the outlet the scroll view shows; every text view, table and
//                                  collection view sits in a clip view in a scroll view (a new one
//                                  when no line names it), as Interface Builder nests them
//   scroll.verticalScroller ClassName, scroll.horizontalScroller ClassName   its scrollers' classes
//   outlet.frame x y width height  the view's frame in its superview (a view without one starts empty)
// Then AwakeFromNib is sent to every object, the owner last.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    internal static class NibLoader
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 4;

        /// <summary>Nibs loaded so far: owner, root object and the outlets filled (for the host's `show`).</summary>
        internal sealed class LoadedNib
        {
            public string Name;
            public NSObject Owner;
            public NSObject Root;
            public readonly List<KeyValuePair<string, NSObject>> Outlets = new List<KeyValuePair<string, NSObject>>();
        }

        static readonly List<WeakReference<LoadedNib>> loaded = new List<WeakReference<LoadedNib>>();
        static readonly ConditionalWeakTable<NSObject, LoadedNib> byRoot = new ConditionalWeakTable<NSObject, LoadedNib>();

        internal static IEnumerable<LoadedNib> Loaded
        {
            get
            {
                lock (loaded)
                    return loaded.Select(w => w.TryGetTarget(out var n) ? n : null).Where(n => n != null).ToList();
            }
        }

        // ---- Registered classes ----

        static IEnumerable<Assembly> ProgramAssemblies(Assembly first)
        {
            var own = typeof(NibLoader).Assembly;
            var list = new List<Assembly>();
            if (first != null && first != own) list.Add(first);
            var entry = Assembly.GetEntryAssembly();
            if (entry != null && entry != own && !list.Contains(entry)) list.Add(entry);
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if (a != own && !a.IsDynamic && !list.Contains(a) && References(a, own)) list.Add(a);
            return list;
        }

        static bool References(Assembly a, Assembly own)
            => a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name);

        static Type[] TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        /// <summary>The name a class is registered under ([Register]), else its name.</summary>
        internal static string RegisteredName(Type t)
        {
            var reg = t.GetCustomAttributes(typeof(RegisterAttribute), false).Cast<RegisterAttribute>().FirstOrDefault();
            return reg?.Name ?? t.Name;
        }

        /// <summary>The program's app delegate: what MainMenu.xib creates on macOS.</summary>
        internal static Type FindAppDelegateType()
        {
            foreach (var a in ProgramAssemblies(null))
            {
                var t = TypesOf(a).FirstOrDefault(x => !x.IsAbstract && typeof(NSApplicationDelegate).IsAssignableFrom(x)
                    && x.IsDefined(typeof(RegisterAttribute), false));
                if (t != null) return t;
            }
            return null;
        }

        /// <summary>The class registered under name ([Register("name")]), else the class of that name
        /// (the program's classes first, then AppKit's).</summary>
        static Type FindRegistered(Assembly first, string name, Type baseType)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var types = ProgramAssemblies(first).Append(typeof(NibLoader).Assembly).SelectMany(TypesOf)
                .Where(x => !x.IsAbstract && baseType.IsAssignableFrom(x)).ToList();
            return types.FirstOrDefault(x => x.GetCustomAttributes(typeof(RegisterAttribute), false).Cast<RegisterAttribute>().Any(r => r.Name == name))
                ?? types.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>The custom classes a nib gives its outlets, as Interface Builder's "Custom Class"
        /// field does: read from the bundle's resource `NibName.outlets` when there is one, a text
        /// file of lines `outletName ClassName [buttonType]` (ClassName as registered; # starts a
        /// comment); the button types go into buttonTypes, the lines `outlet.part value ...` into content.</summary>
        static Dictionary<string, string> CustomClasses(string nibName, Dictionary<string, string> buttonTypes, List<string[]> content)
        {
            var map = new Dictionary<string, string>();
            string path = null;
            try { path = NSBundle.MainBundle.PathForResource(nibName, "outlets"); } catch (Exception) { }
            if (path == null || !System.IO.File.Exists(path)) return map;
            foreach (var raw in System.IO.File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2 && parts[0].Contains(".")) { content.Add(parts); continue; }
                if (parts.Length >= 2) map[parts[0]] = parts[1];
                if (parts.Length >= 3) buttonTypes[parts[0]] = parts[2];
            }
            return map;
        }

        /// <summary>The button types of an `.outlets` file's third column, as Interface Builder names them.</summary>
        static readonly Dictionary<string, NSButtonType> ButtonTypes = new Dictionary<string, NSButtonType>
        {
            ["checkbox"] = NSButtonType.Switch, ["radio"] = NSButtonType.Radio, ["toggle"] = NSButtonType.PushOnPushOff,
        };

        // ---- Loading ----

        /// <summary>The root object's class: the one registered under the nib's name, else the type
        /// of the owner's own Window/View property (`public new NSPanel Window`), else the plain one.</summary>
        static Type RootType(NSObject owner, string nibName, string property, Type plain)
        {
            Type declared = plain;
            for (var t = owner.GetType(); t != null && t.Assembly != typeof(NibLoader).Assembly; t = t.BaseType)
            {
                var p = t.GetProperty(property, Members);
                if (p != null && plain.IsAssignableFrom(p.PropertyType)) { declared = p.PropertyType; break; }
            }
            var type = FindRegistered(owner.GetType().Assembly, nibName, declared);
            return type ?? (declared.IsAbstract ? plain : declared);
        }

        internal static void LoadWindowNib(NSWindowController owner, string nibName)
        {
            var nib = new Context(owner, nibName);
            var type = RootType(owner, nibName, "Window", typeof(NSWindow));
            var window = (NSWindow)nib.Create(type) ?? new NSWindow();
            nib.Root = window;
            owner.SetWindow(window);
            if (nib.CustomClass("contentView", typeof(NSView)) is Type contentType && nib.Create(contentType) is NSView content)
                window.ContentView = content;
            nib.Load(window.ContentView);
        }

        internal static void LoadViewNib(NSViewController owner, string nibName)
        {
            var nib = new Context(owner, nibName);
            var type = RootType(owner, nibName, "View", typeof(NSView));
            var view = (NSView)nib.Create(type) ?? new NSView();
            nib.Root = view;
            owner.SetViewFromNib(view);
            nib.Load(view);
        }

        sealed class Context
        {
            readonly NSObject owner;
            readonly LoadedNib record;
            readonly Dictionary<string, string> customClasses;
            readonly Dictionary<string, string> buttonTypes = new Dictionary<string, string>();
            readonly List<string[]> content = new List<string[]>();
            readonly Dictionary<string, NSObject> byName = new Dictionary<string, NSObject>();
            readonly List<NSObject> made = new List<NSObject>();
            public NSObject Root;

            public Context(NSObject owner, string name)
            {
                this.owner = owner;
                record = new LoadedNib { Name = name, Owner = owner };
                customClasses = CustomClasses(name, buttonTypes, content);
            }

            public void Load(NSView rootView)
            {
                record.Root = Root;
                lock (loaded) { loaded.RemoveAll(w => !w.TryGetTarget(out _)); loaded.Add(new WeakReference<LoadedNib>(record)); }
                byRoot.Remove(Root);
                byRoot.Add(Root, record);

                var work = new Queue<(NSObject obj, NSView container, int depth)>();
                work.Enqueue((owner, rootView, 0));
                work.Enqueue((Root, rootView, 0));
                var filled = new HashSet<NSObject>();
                while (work.Count > 0)
                {
                    var (obj, container, depth) = work.Dequeue();
                    if (!filled.Add(obj)) continue;
                    foreach (var (name, value, isNew) in Fill(obj, depth))
                    {
                        if (obj == owner || obj == Root) record.Outlets.Add(new KeyValuePair<string, NSObject>(name, value));
                        if (!isNew) continue;
                        if (value is NSView v && container != null && v != container) container.AddSubview(v);
                        if (depth + 1 < MaxDepth) work.Enqueue((value, value as NSView ?? container, depth + 1));
                    }
                }

                AddContent();
                foreach (var o in made) if (o != Root) o.AwakeFromNib();
                Root.AwakeFromNib();
                owner.AwakeFromNib();
            }

            /// <summary>The registered class the `.outlets` file names for name, if it fits baseType.</summary>
            public Type CustomClass(string name, Type baseType)
                => customClasses.TryGetValue(name, out var custom) ? FindRegistered(owner.GetType().Assembly, custom, baseType) : null;

            /// <summary>Gives each empty [Outlet] property of obj the nib's object of that name,
            /// making a new one of the declared type the first time the name is seen.</summary>
            IEnumerable<(string name, NSObject value, bool isNew)> Fill(NSObject obj, int depth)
            {
                var result = new List<(string, NSObject, bool)>();
                for (var t = obj.GetType(); t != null && t != typeof(NSObject) && t.Assembly != typeof(NibLoader).Assembly; t = t.BaseType)
                {
                    foreach (var p in t.GetProperties(Members))
                    {
                        var outlet = (OutletAttribute)p.GetCustomAttributes(typeof(OutletAttribute), false).FirstOrDefault();
                        if (outlet == null || !p.CanWrite || !typeof(NSObject).IsAssignableFrom(p.PropertyType)) continue;
                        string name = string.IsNullOrEmpty(outlet.Selector) ? p.Name : outlet.Selector;
                        if (p.GetIndexParameters().Length > 0 || p.GetValue(obj) != null) continue;
                        bool isNew = false;
                        if (!byName.TryGetValue(name, out var value) || !p.PropertyType.IsInstanceOfType(value))
                        {
                            if (Root is NSWindow && typeof(NSWindow).IsAssignableFrom(p.PropertyType) && p.PropertyType.IsInstanceOfType(Root)) value = Root;
                            else if ((typeof(NSWindowController).IsAssignableFrom(p.PropertyType) || typeof(NSViewController).IsAssignableFrom(p.PropertyType))
                                && p.PropertyType.IsInstanceOfType(owner)) value = owner;
                            else
                            {
                                Type type = null;
                                if (customClasses.TryGetValue(name, out var custom)
                                    && (type = FindRegistered(owner.GetType().Assembly, custom, p.PropertyType)) == null)
                                    HostScreen.Write($"nib {record.Name}: no class {custom} fits outlet {name} ({p.PropertyType.Name})");
                                value = Create(type ?? p.PropertyType);
                                if (value == null) continue;
                                isNew = true;
                                if (buttonTypes.TryGetValue(name, out var kind)) SetKind(name, value, kind, null);
                            }
                            byName[name] = value;
                        }
                        p.SetValue(obj, value);
                        result.Add((name, value, isNew));
                    }
                }
                return result;
            }

            public NSObject Create(Type type)
            {
                var o = Make(type, record.Name);
                if (o != null) made.Add(o);
                return o;
            }

            void SetKind(string name, NSObject value, string kind, NSTableCellView cell)
            {
                if (value is NSButton button && ButtonTypes.TryGetValue(kind, out var buttonType)) button.SetButtonType(buttonType);
                else if (cell != null && kind == "textField" && value is NSTextField field) cell.TextField = field;
                else if (cell != null && kind == "imageView" && value is NSImageView image) cell.ImageView = image;
                else HostScreen.Write($"nib {record.Name}: no {kind} for outlet {name} ({value.GetType().Name})");
            }

            /// <summary>The registered class a line names for name, if it fits baseType (else a warning).</summary>
            Type ClassOf(string name, string custom, Type baseType)
            {
                var type = FindRegistered(owner.GetType().Assembly, custom, baseType);
                if (type == null) HostScreen.Write($"nib {record.Name}: no class {custom} fits {name} ({baseType.Name})");
                return type;
            }

            string[] Line(string key) => content.FirstOrDefault(p => p[0] == key);

            static double Number(string s) => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

            /// <summary>Puts into the outlets made what the `.outlets` file's dotted lines say the nib
            /// holds inside them (frames, columns, cell views, scrollers), and each text view, table and
            /// collection view into a clip view in a scroll view.</summary>
            void AddContent()
            {
                foreach (var kv in byName.ToList())
                {
                    string name = kv.Key;
                    if (kv.Value is NSView view && Line(name + ".frame") is string[] f && f.Length == 5)
                        view.Frame = new CGRect(Number(f[1]), Number(f[2]), Number(f[3]), Number(f[4]));
                    switch (kv.Value)
                    {
                        case NSTableView table:
                            var columns = Line(name + ".columns")?.Skip(1).ToList() ?? new List<string>();
                            foreach (var id in columns) table.AddColumn(new NSTableColumn(id));
                            if (Line(name + ".identifier") is string[] tableId) table.Identifier = tableId[1];
                            var ids = columns.Concat(content.Where(p => p[0].StartsWith(name + ".")).Select(p => p[0].Split('.')[1]));
                            foreach (var id in ids.Except(new[] { "columns", "identifier", "frame" }).Distinct().ToList())
                                if (Prototype(name + "." + id, id) is Func<NSView> make) table.RegisterPrototype(id, make);
                            break;
                        case NSCollectionView collection when Line(name + ".itemView") != null:
                            collection.ItemViewMaker = Prototype(name + ".itemView", null);
                            collection.ItemPrototype = new NSCollectionViewItem { View = collection.ItemViewMaker?.Invoke() };
                            break;
                        case NSScrollView scroll:
                            if (Line(name + ".verticalScroller") is string[] v && ClassOf(v[0], v[1], typeof(NSScroller)) is Type vt)
                                scroll.VerticalScroller = (NSScroller)Make(vt, record.Name);
                            if (Line(name + ".horizontalScroller") is string[] h && ClassOf(h[0], h[1], typeof(NSScroller)) is Type ht)
                                scroll.HorizontalScroller = (NSScroller)Make(ht, record.Name);
                            break;
                    }
                }
                foreach (var kv in byName.ToList())
                {
                    if (!(kv.Value is NSTextView || kv.Value is NSTableView || kv.Value is NSCollectionView) || ((NSView)kv.Value).Superview is NSClipView) continue;
                    var doc = (NSView)kv.Value;
                    var line = content.FirstOrDefault(p => p[0].EndsWith(".documentView") && p[1] == kv.Key);
                    NSObject found = null;
                    var scroll = line != null && byName.TryGetValue(line[0].Substring(0, line[0].Length - ".documentView".Length), out found) ? found as NSScrollView : null;
                    scroll = scroll ?? new NSScrollView();
                    if (scroll.Superview == null) doc.Superview?.AddSubview(scroll);
                    scroll.DocumentView = doc;
                }
            }

            /// <summary>How MakeView(identifier) makes the view of the lines `key ClassName` and
            /// `key.sub ClassName [kind]`: a new view with its identified subviews, each awoken from
            /// the nib.</summary>
            Func<NSView> Prototype(string key, string identifier)
            {
                var type = ClassOf(key, Line(key)?[1] ?? "NSTableCellView", typeof(NSView));
                if (type == null) return null;
                var subviews = content.Where(p => p[0].StartsWith(key + "."))
                    .Select(p => (p, type: ClassOf(p[0], p[1], typeof(NSView)))).Where(s => s.type != null).ToList();
                return () =>
                {
                    if (!(Make(type, record.Name) is NSView view)) return null;
                    view.Identifier = identifier;
                    foreach (var (p, subType) in subviews)
                    {
                        if (!(Make(subType, record.Name) is NSView sub)) continue;
                        sub.Identifier = p[0].Substring(key.Length + 1);
                        if (p.Length > 2) SetKind(p[0], sub, p[2], view as NSTableCellView);
                        view.AddSubview(sub);
                        sub.AwakeFromNib();
                    }
                    view.AwakeFromNib();
                    return view;
                };
            }
        }

        /// <summary>Makes an object as a nib does: the program's own classes through their
        /// initWithCoder: constructor (or the handle one), AppKit's through the plain one.</summary>
        static NSObject Make(Type type, string nibName)
        {
            if (type.IsAbstract || type.IsInterface) return null;
            object o = null;
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            bool program = type.Assembly != typeof(NibLoader).Assembly;
            ConstructorInfo pick(params Type[] ps) => ctors.FirstOrDefault(c => c.GetParameters().Select(x => x.ParameterType).SequenceEqual(ps));
            try
            {
                ConstructorInfo c;
                if (program && (c = pick(typeof(NSCoder))) != null) o = c.Invoke(new object[] { null });
                else if (program && (c = pick(typeof(IntPtr))) != null) o = c.Invoke(new object[] { IntPtr.Zero });
                else if ((c = pick()) != null) o = c.Invoke(new object[0]);
                else if ((c = pick(typeof(CGRect))) != null) o = c.Invoke(new object[] { CGRect.Empty });
            }
            catch (TargetInvocationException e)
            {
                HostScreen.Write($"nib {nibName}: {type.Name} could not be made: {e.InnerException?.Message}");
                return null;
            }
            return o as NSObject;
        }

        /// <summary>The nib a window or view came from (its owner and outlets), if any.</summary>
        internal static LoadedNib NibOf(NSObject root) => root != null && byRoot.TryGetValue(root, out var n) ? n : null;
    }
}
