// Stand-in for macOS (AppKit): NSWindowController and NSViewController. A controller made with a nib
// name loads that nib (NibLoader) the first time its Window or View is asked for, then calls
// WindowDidLoad / ViewDidLoad, as AppKit does. NSArrayController keeps its objects in a list.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSWindowController", true)]
    public class NSWindowController : NSResponder
    {
        NSWindow window;
        bool loading;

        public NSWindowController() { }
        public NSWindowController(NSCoder coder) { }
        protected NSWindowController(NSObjectFlag t) { }
        protected internal NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSWindow window) { Window = window; }
        public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }
        public NSWindowController(string windowNibName, NSObject owner) { WindowNibName = windowNibName; Owner = owner; }

        public virtual string WindowNibName { get; private set; }
        public virtual string WindowNibPath => WindowNibName;
        public virtual NSObject Owner { get; private set; }
        public virtual NSObject Document { get; set; }
        public virtual bool ShouldCascadeWindows { get; set; } = true;
        public virtual bool ShouldCloseDocument { get; set; }
        public virtual string WindowFrameAutosaveName { get; set; }
        public virtual NSViewController ContentViewController
        {
            get => Window?.ContentViewController;
            set { var w = Window; if (w != null) { w.ContentViewController = value; if (value != null) w.ContentView = value.View; } }
        }

        public virtual bool IsWindowLoaded => window != null;

        /// <summary>Loads the window from the nib the first time it is asked for.</summary>
        public virtual NSWindow Window
        {
            get
            {
                if (window == null && !loading && WindowNibName != null)
                {
                    loading = true;
                    try
                    {
                        WindowWillLoad();
                        LoadWindow();
                    }
                    finally { loading = false; }
                    if (window != null) WindowDidLoad();
                }
                return window;
            }
            set => SetWindow(value);
        }

        internal void SetWindow(NSWindow value)
        {
            if (window != null && window.WindowController == this) window.WindowController = null;
            window = value;
            if (value != null) value.WindowController = this;
        }

        public virtual void LoadWindow()
        {
            if (window == null && WindowNibName != null) NibLoader.LoadWindowNib(this, WindowNibName);
        }

        public virtual void WindowWillLoad() { }
        public virtual void WindowDidLoad() { }

        public virtual void ShowWindow(NSObject sender)
        {
            var w = Window;
            if (w == null) return;
            if (w is NSPanel p && p.BecomesKeyOnlyIfNeeded) w.OrderFront(sender);
            else w.MakeKeyAndOrderFront(sender);
        }

        public virtual void Close() => window?.Close();
        public virtual void DismissController(NSObject sender) => Close();
        public virtual void SynchronizeWindowTitleWithDocumentName() { }
        public virtual string WindowTitleForDocumentDisplayName(string displayName) => displayName;
    }

    [Register("NSViewController", true)]
    public class NSViewController : NSResponder
    {
        NSView view;
        bool loading;
        readonly List<NSViewController> children = new List<NSViewController>();

        public NSViewController() { }
        public NSViewController(NSCoder coder) { }
        protected NSViewController(NSObjectFlag t) { }
        protected internal NSViewController(IntPtr handle) : base(handle) { }
        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull) { NibName = nibNameOrNull; NibBundle = nibBundleOrNull; }

        public virtual string NibName { get; private set; }
        public virtual NSBundle NibBundle { get; private set; }
        public virtual string Title { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual CGSize PreferredContentSize { get; set; }
        public virtual NSViewController ParentViewController { get; private set; }
        public virtual NSViewController PresentingViewController { get; private set; }
        public virtual NSViewController[] ChildViewControllers { get { lock (children) return children.ToArray(); } }
        public virtual bool ViewLoaded => view != null;
        public bool IsViewLoaded => view != null;

        /// <summary>Loads the view (from the nib) the first time it is asked for, then ViewDidLoad.</summary>
        public virtual NSView View
        {
            get
            {
                if (view == null && !loading)
                {
                    loading = true;
                    try { LoadView(); }
                    finally { loading = false; }
                    if (view != null) ViewDidLoad();
                }
                return view;
            }
            set => view = value;
        }

        internal void SetViewFromNib(NSView value) => view = value;

        /// <summary>Loads the nib named NibName, or the one named after the class when none was given.</summary>
        public virtual void LoadView()
        {
            if (view != null) return;
            NibLoader.LoadViewNib(this, NibName ?? NibLoader.RegisteredName(GetType()));
        }

        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void ViewDidDisappear() { }
        public virtual void ViewWillLayout() { }
        public virtual void ViewDidLayout() { }
        public virtual void UpdateViewConstraints() { }

        public virtual void AddChildViewController(NSViewController childViewController)
        {
            if (childViewController == null) return;
            childViewController.RemoveFromParentViewController();
            lock (children) children.Add(childViewController);
            childViewController.ParentViewController = this;
        }

        public virtual void InsertChildViewController(NSViewController childViewController, nint index)
        {
            if (childViewController == null) return;
            childViewController.RemoveFromParentViewController();
            lock (children) children.Insert(Math.Min((int)index, children.Count), childViewController);
            childViewController.ParentViewController = this;
        }

        public virtual void RemoveChildViewController(nint index)
        {
            lock (children)
            {
                if (index < 0 || index >= children.Count) return;
                children[(int)index].ParentViewController = null;
                children.RemoveAt((int)index);
            }
        }

        public virtual void RemoveFromParentViewController()
        {
            var p = ParentViewController;
            if (p == null) return;
            lock (p.children) p.children.Remove(this);
            ParentViewController = null;
        }

        public virtual void PresentViewControllerAsSheet(NSViewController viewController)
        {
            if (viewController == null) return;
            var sheet = WindowFor(viewController);
            viewController.PresentingViewController = this;
            var parent = View?.Window;
            if (parent != null) parent.BeginSheet(sheet, null);
            else sheet.MakeKeyAndOrderFront(this);
        }

        public virtual void PresentViewControllerAsModalWindow(NSViewController viewController)
        {
            if (viewController == null) return;
            viewController.PresentingViewController = this;
            WindowFor(viewController).MakeKeyAndOrderFront(this);
        }

        static NSWindow WindowFor(NSViewController vc)
        {
            var v = vc.View;
            if (v?.Window != null) return v.Window;
            var w = new NSWindow(v?.Frame ?? new CGRect(0, 0, 480, 360), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false);
            w.Title = vc.Title ?? "";
            w.ContentViewController = vc;
            if (v != null) w.ContentView = v;
            return w;
        }

        public virtual void DismissViewController(NSViewController viewController)
        {
            if (viewController == null) return;
            var w = viewController.View?.Window;
            if (w != null)
            {
                if (w.SheetParent != null) w.SheetParent.EndSheet(w);
                else w.Close();
            }
            viewController.PresentingViewController = null;
        }

        public virtual void DismissController(NSObject sender)
        {
            if (PresentingViewController != null) PresentingViewController.DismissViewController(this);
            else View?.Window?.Close();
        }
    }

    [Register("NSArrayController", true)]
    public class NSArrayController : NSObject
    {
        readonly List<NSObject> objects = new List<NSObject>();

        public NSArrayController() { }

        public virtual void AddObject(NSObject aObject) { if (aObject != null) lock (objects) objects.Add(aObject); }
        public virtual void RemoveObject(NSObject aObject) { lock (objects) objects.Remove(aObject); }
        public virtual NSObject[] ArrangedObjects() { lock (objects) return objects.ToArray(); }
    }
}
