// Stand-in for macOS (AppKit): NSWindow, NSPanel and the window delegate. A window is a plain object
// that keeps its frame, style and state; showing, hiding and closing it change its state, tell its
// delegate and events as AppKit does, and write one line to stderr (HostScreen). No drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSWindowButton : ulong
    {
        CloseButton = 0, MiniaturizeButton = 1, ZoomButton = 2, ToolbarButton = 3,
        DocumentIconButton = 4, DocumentVersionsButton = 6, FullScreenButton = 7
    }

    [Flags]
    public enum NSWindowCollectionBehavior : ulong
    {
        Default = 0, CanJoinAllSpaces = 1, MoveToActiveSpace = 2, Managed = 4, Transient = 8,
        Stationary = 16, ParticipatesInCycle = 32, IgnoresCycle = 64, FullScreenPrimary = 128,
        FullScreenAuxiliary = 256, FullScreenNone = 512, FullScreenAllowsTiling = 2048, FullScreenDisallowsTiling = 4096
    }

    public enum NSWindowLevel : long
    {
        Normal = 0, Floating = 3, Submenu = 3, TornOffMenu = 3, ModalPanel = 8, Dock = 20,
        MainMenu = 24, Status = 25, PopUpMenu = 101, ScreenSaver = 1000
    }

    public enum NSWindowOrderingMode : long { Below = -1, Out = 0, Above = 1 }

    [Flags]
    public enum NSWindowStyle : ulong
    {
        Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8, Utility = 16,
        DocModal = 64, NonactivatingPanel = 128, TexturedBackground = 256, Unscaled = 2048,
        UnifiedTitleAndToolbar = 4096, Hud = 8192, FullScreenWindow = 16384, FullSizeContentView = 32768
    }

    public enum NSWindowAnimationBehavior : long { Default = 0, None = 2, DocumentWindow = 3, UtilityWindow = 4, AlertPanel = 5 }

    public enum NSBackingStore : ulong { Retained = 0, Nonretained = 1, Buffered = 2 }

    public enum NSWindowTitleVisibility : long { Visible = 0, Hidden = 1 }

    public delegate bool NSObjectPredicate(NSObject sender);
    public delegate CGSize NSWindowResize(NSWindow sender, CGSize toFrameSize);
    public delegate CGRect NSWindowSheetRect(NSWindow window, NSWindow sheet, CGRect usingRect);

    public interface INSWindowDelegate : INativeObject, IDisposable { }

    [Register("NSWindowDelegate", false)]
    public class NSWindowDelegate : NSObject, INSWindowDelegate
    {
        public NSWindowDelegate() { }
        protected NSWindowDelegate(NSObjectFlag t) { }
        protected internal NSWindowDelegate(IntPtr handle) : base(handle) { }

        public virtual bool WindowShouldClose(NSObject sender) => true;
        public virtual void WillClose(NSNotification notification) { }
        public virtual CGSize WillResize(NSWindow sender, CGSize toFrameSize) => toFrameSize;
        public virtual void DidResize(NSNotification notification) { }
        public virtual void WillMove(NSNotification notification) { }
        public virtual void DidMove(NSNotification notification) { }
        public virtual void DidBecomeKey(NSNotification notification) { }
        public virtual void DidResignKey(NSNotification notification) { }
        public virtual void DidBecomeMain(NSNotification notification) { }
        public virtual void DidResignMain(NSNotification notification) { }
        public virtual void WillMiniaturize(NSNotification notification) { }
        public virtual void DidMiniaturize(NSNotification notification) { }
        public virtual void DidDeminiaturize(NSNotification notification) { }
        public virtual void WillEnterFullScreen(NSNotification notification) { }
        public virtual void DidEnterFullScreen(NSNotification notification) { }
        public virtual void WillExitFullScreen(NSNotification notification) { }
        public virtual void DidExitFullScreen(NSNotification notification) { }
        public virtual void DidChangeScreen(NSNotification notification) { }
        public virtual void WillStartLiveResize(NSNotification notification) { }
        public virtual void DidEndLiveResize(NSNotification notification) { }
        public virtual void WillBeginSheet(NSNotification notification) { }
        public virtual void DidEndSheet(NSNotification notification) { }
        public virtual CGRect WillPositionSheet(NSWindow window, NSWindow sheet, CGRect usingRect) => usingRect;
        public virtual bool ShouldZoom(NSWindow window, CGRect newFrame) => true;
        public virtual CGRect WillUseStandardFrame(NSWindow window, CGRect newFrame) => newFrame;
    }

    [Register("NSWindow", true)]
    public class NSWindow : NSResponder
    {
        const double TitleBarHeight = 22;
        static long lastNumber;

        CGRect frame = new CGRect(0, 0, 480, 360);
        NSView contentView;
        NSWindowStyle style = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable;
        bool visible, key, main, open, miniaturized, zoomed, fullScreen, shownOnce;
        NSResponder firstResponder;
        NSWindow parent, sheetParent, attachedSheet;
        readonly List<NSWindow> children = new List<NSWindow>();
        readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton>();
        readonly nint number = (nint)Interlocked.Increment(ref lastNumber);

        public NSWindow() { Setup(); }
        public NSWindow(NSCoder coder) { Setup(); }
        protected NSWindow(NSObjectFlag t) { Setup(); }
        protected internal NSWindow(IntPtr handle) : base(handle) { Setup(); }

        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
            style = aStyle;
            frame = FrameRectFor(contentRect, aStyle);
            Setup();
        }

        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen)
            : this(contentRect, aStyle, bufferingType, deferCreation) { }

        void Setup()
        {
            if (this is NSPanel) ReleasedWhenClosed = false;
            NSApplication.SharedApplication.AddWindow(this);
            open = true;
        }

        public static CGRect FrameRectFor(CGRect contentRect, NSWindowStyle aStyle)
        {
            bool bar = (aStyle & NSWindowStyle.Titled) != 0 && (aStyle & NSWindowStyle.FullSizeContentView) == 0;
            return bar ? new CGRect(contentRect.X, contentRect.Y, contentRect.Width, contentRect.Height + TitleBarHeight) : contentRect;
        }

        public static CGRect ContentRectFor(CGRect frameRect, NSWindowStyle aStyle)
        {
            bool bar = (aStyle & NSWindowStyle.Titled) != 0 && (aStyle & NSWindowStyle.FullSizeContentView) == 0;
            return bar ? new CGRect(frameRect.X, frameRect.Y, frameRect.Width, Math.Max(0, frameRect.Height - TitleBarHeight)) : frameRect;
        }

        public CGRect FrameRectFor(CGRect contentRect) => FrameRectFor(contentRect, style);
        public CGRect ContentRectFor(CGRect frameRect) => ContentRectFor(frameRect, style);

        // ---- State kept for the code ----

        public virtual string Title { get; set; } = "";
        public virtual string Identifier { get; set; }
        public virtual NSWindowStyle StyleMask { get => style; set { style = value; LayoutContent(); } }
        public virtual NSWindowLevel Level { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool IsOpaque { get; set; } = true;
        public virtual bool HasShadow { get; set; } = true;
        public virtual nfloat AlphaValue { get; set; } = 1;
        public virtual bool MovableByWindowBackground { get; set; }
        public virtual bool Movable { get; set; } = true;
        public virtual bool AcceptsMouseMovedEvents { get; set; }
        public virtual bool IgnoresMouseEvents { get; set; }
        public virtual bool ReleasedWhenClosed { get; set; } = true;
        public virtual bool HidesOnDeactivate { get; set; }
        public virtual bool CanHide { get; set; } = true;
        public virtual NSWindowCollectionBehavior CollectionBehavior { get; set; }
        public virtual NSWindowAnimationBehavior AnimationBehavior { get; set; }
        public virtual NSWindowTitleVisibility TitleVisibility { get; set; }
        public virtual bool TitlebarAppearsTransparent { get; set; }
        public virtual NSAppearance Appearance { get; set; }
        public virtual NSAppearance EffectiveAppearance => Appearance ?? NSApplication.SharedApplication.Appearance;
        public virtual CGSize MinSize { get; set; }
        public virtual CGSize MaxSize { get; set; } = new CGSize(float.MaxValue, float.MaxValue);
        public virtual CGSize ContentMinSize { get; set; }
        public virtual CGSize ContentMaxSize { get; set; } = new CGSize(float.MaxValue, float.MaxValue);
        public virtual NSView InitialFirstResponder { get; set; }
        public virtual NSButtonCell DefaultButtonCell { get; set; }
        public virtual bool Restorable { get; set; }
        public virtual string FrameAutosaveName { get; set; }
        public virtual nfloat BackingScaleFactor => NSScreen.MainScreen.BackingScaleFactor;
        public virtual nint WindowNumber => number;
        public virtual NSGraphicsContext GraphicsContext => null;
        public virtual NSViewController ContentViewController { get; set; }
        public virtual NSWindowController WindowController { get; set; }
        public virtual NSScreen Screen => NSScreen.MainScreen;
        public virtual NSScreen DeepestScreen => NSScreen.MainScreen;
        public virtual NSObject Animator => this;
        public virtual bool IsDocumentEdited { get; set; }
        public virtual bool DocumentEdited { get => IsDocumentEdited; set => IsDocumentEdited = value; }
        public virtual string RepresentedFilename { get; set; }
        public virtual NSWindowTabbingMode TabbingMode { get; set; }

        public virtual INSWindowDelegate Delegate { get; set; }
        public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSWindowDelegate; }
        NSWindowDelegate DelegateObject => Delegate as NSWindowDelegate;

        public virtual bool IsVisible
        {
            get => visible;
            set { if (value) OrderFront(null); else OrderOut(null); }
        }

        public virtual bool IsKeyWindow => key;
        public virtual bool IsMainWindow => main;
        public virtual bool IsMiniaturized
        {
            get => miniaturized;
            set { if (value) Miniaturize(null); else Deminiaturize(null); }
        }
        public virtual bool IsZoomed => zoomed;
        public virtual bool IsSheet => sheetParent != null;
        public virtual bool IsOnActiveSpace => true;
        public virtual bool IsExcludedFromWindowsMenu { get; set; }
        public virtual bool CanBecomeKeyWindow => true;
        public virtual bool CanBecomeMainWindow => true;
        public virtual bool CanBecomeVisibleWithoutLogin { get; set; }
        public virtual NSWindow ParentWindow { get => parent; set => parent = value; }
        public virtual NSWindow[] ChildWindows { get { lock (children) return children.ToArray(); } }
        public virtual NSWindow AttachedSheet => attachedSheet;
        public virtual NSWindow SheetParent => sheetParent;
        public virtual NSWindow[] Sheets => attachedSheet == null ? new NSWindow[0] : new[] { attachedSheet };

        /// <summary>True until the window is closed (false while closed, true again when shown).</summary>
        internal bool IsOpen => open;

        public virtual NSResponder FirstResponder => firstResponder ?? this;

        public virtual bool MakeFirstResponder(NSResponder aResponder)
        {
            if (aResponder == firstResponder) return true;
            if (firstResponder != null && !firstResponder.ResignFirstResponder()) return false;
            if (aResponder != null && aResponder != this && !aResponder.BecomeFirstResponder())
            {
                firstResponder = null;
                return false;
            }
            firstResponder = aResponder == this ? null : aResponder;
            return true;
        }

        public virtual NSView ContentView
        {
            get
            {
                if (contentView == null)
                {
                    contentView = new NSView(ContentRectFor(new CGRect(0, 0, frame.Width, frame.Height)));
                    contentView.SetWindow(this);
                    FrameView.AddSubview(contentView, NSWindowOrderingMode.Below, FrameView.Subviews.FirstOrDefault());
                }
                return contentView;
            }
            set
            {
                if (contentView == value) return;
                contentView?.RemoveFromSuperview();
                contentView?.SetWindow(null);
                contentView = value;
                if (value != null)
                {
                    FrameView.AddSubview(value, NSWindowOrderingMode.Below, FrameView.Subviews.FirstOrDefault());
                    value.SetWindow(this);
                    LayoutContent();
                }
            }
        }

        void LayoutContent()
        {
            if (contentView == null) return;
            var c = ContentRectFor(new CGRect(0, 0, frame.Width, frame.Height));
            contentView.Frame = new CGRect(0, 0, c.Width, c.Height);
        }

        // The frame view (the content view's superview) and the title bar inside it that holds the
        // standard buttons, as AppKit's theme frame does: code reaches them through
        // ContentView.Superview and StandardWindowButton(...).Superview.Superview.
        NSView frameView, titlebar;
        NSView FrameView
        {
            get
            {
                if (frameView == null)
                {
                    frameView = new NSView(new CGRect(0, 0, frame.Width, frame.Height));
                    frameView.SetWindow(this);
                    var container = new NSView(new CGRect(0, frame.Height - 22, frame.Width, 22));
                    titlebar = new NSView(new CGRect(0, 0, frame.Width, 22));
                    container.AddSubview(titlebar);
                    frameView.AddSubview(container);
                }
                return frameView;
            }
        }
        public virtual NSButton StandardWindowButton(NSWindowButton b)
        {
            lock (buttons)
            {
                if (!buttons.TryGetValue(b, out var button))
                {
                    buttons[b] = button = new NSButton(new CGRect(7 + 20 * (int)b, 3, 14, 16));
                    var _ = FrameView; titlebar.AddSubview(button);
                }
                return button;
            }
        }

        public static NSButton StandardWindowButton(NSWindowButton b, NSWindowStyle styleMask) => new NSButton(new CGRect(0, 0, 14, 16));

        // ---- Frame ----

        public virtual CGRect Frame => frame;

        public virtual void SetFrame(CGRect frameRect, bool display) => SetFrameCore(frameRect);
        public virtual void SetFrame(CGRect frameRect, bool display, bool animate) => SetFrameCore(frameRect);
        public virtual void SetFrameOrigin(CGPoint aPoint) => SetFrameCore(new CGRect(aPoint, frame.Size));
        public virtual void SetFrameTopLeftPoint(CGPoint aPoint) => SetFrameCore(new CGRect(aPoint.X, aPoint.Y - frame.Height, frame.Width, frame.Height));
        public virtual CGPoint CascadeTopLeftFromPoint(CGPoint topLeftPoint) { SetFrameTopLeftPoint(topLeftPoint); return new CGPoint(topLeftPoint.X + 20, topLeftPoint.Y - 20); }

        public virtual void SetContentSize(CGSize aSize)
        {
            var f = FrameRectFor(new CGRect(frame.X, frame.Y, aSize.Width, aSize.Height));
            SetFrameCore(new CGRect(frame.X, frame.Y + frame.Height - f.Height, f.Width, f.Height));
        }

        public virtual bool SetFrameUsingName(string name) => false;
        public virtual void SaveFrameUsingName(string name) { }
        public virtual bool SetFrameAutosaveName(string name) { FrameAutosaveName = name; return true; }

        void SetFrameCore(CGRect r)
        {
            bool moved = r.X != frame.X || r.Y != frame.Y;
            bool resized = r.Width != frame.Width || r.Height != frame.Height;
            frame = r;
            if (resized)
            {
                LayoutContent();
                Post(d => d.DidResize, DidResize, "NSWindowDidResizeNotification");
            }
            if (moved) Post(d => d.DidMove, DidMove, "NSWindowDidMoveNotification");
        }

        public virtual void Center()
        {
            var s = NSScreen.MainScreen.VisibleFrame;
            SetFrameOrigin(new CGPoint(Math.Round(s.X + (s.Width - frame.Width) / 2), Math.Round(s.Y + (s.Height - frame.Height) * 2 / 3)));
        }

        public virtual CGRect ConvertRectToScreen(CGRect aRect) => new CGRect(aRect.X + frame.X, aRect.Y + frame.Y, aRect.Width, aRect.Height);
        public virtual CGRect ConvertRectFromScreen(CGRect aRect) => new CGRect(aRect.X - frame.X, aRect.Y - frame.Y, aRect.Width, aRect.Height);
        public virtual CGPoint ConvertPointToScreen(CGPoint aPoint) => new CGPoint(aPoint.X + frame.X, aPoint.Y + frame.Y);
        public virtual CGPoint ConvertPointFromScreen(CGPoint aPoint) => new CGPoint(aPoint.X - frame.X, aPoint.Y - frame.Y);
        public virtual CGPoint ConvertBaseToScreen(CGPoint aPoint) => ConvertPointToScreen(aPoint);
        public virtual CGPoint ConvertScreenToBase(CGPoint aPoint) => ConvertPointFromScreen(aPoint);
        public virtual CGPoint MouseLocationOutsideOfEventStream => CGPoint.Empty;

        // ---- Ordering, key and main ----

        public virtual void MakeKeyAndOrderFront(NSObject sender)
        {
            OrderFrontCore("shown");
            MakeKeyWindow();
            MakeMainWindow();
        }

        public virtual void OrderFront(NSObject sender) => OrderFrontCore("shown");
        public virtual void OrderFrontRegardless() => OrderFrontCore("shown");
        public virtual void OrderBack(NSObject sender) => OrderFrontCore("shown");

        public virtual void OrderOut(NSObject sender)
        {
            if (!visible) return;
            visible = false;
            bool wasKey = key;
            ResignKeyState();
            if (main) { main = false; ResignMainWindow(); Post(d => d.DidResignMain, DidResignMain, "NSWindowDidResignMainNotification"); }
            HostScreen.WindowEvent(this, "hidden");
            if (wasKey) NSApplication.SharedApplication.KeyNextWindow();
        }

        public virtual void OrderWindow(NSWindowOrderingMode place, nint relativeTo)
        {
            if (place == NSWindowOrderingMode.Out) OrderOut(null);
            else OrderFrontCore("shown");
        }

        internal void OrderFrontCore(string how)
        {
            if (!open)
            {
                open = true;
                NSApplication.SharedApplication.AddWindow(this);
            }
            NSApplication.SharedApplication.BringToFront(this);
            if (miniaturized) { miniaturized = false; Post(d => d.DidDeminiaturize, DidDeminiaturize, "NSWindowDidDeminiaturizeNotification"); }
            if (visible) return;
            visible = true;
            shownOnce = true;
            HostScreen.WindowEvent(this, how);
        }

        internal void ShowModal()
        {
            OrderFrontCore("shown (modal)");
            MakeKeyWindow();
        }

        internal void ShowAsSheet(NSWindow docWindow)
        {
            sheetParent = docWindow;
            if (docWindow != null) docWindow.attachedSheet = this;
            DelegateObjectOf(docWindow)?.WillPositionSheet(docWindow, this, docWindow.Frame);
            Post(docWindow, d => d.WillBeginSheet, null, "NSWindowWillBeginSheetNotification");
            OrderFrontCore("shown");
            MakeKeyWindow();
        }

        internal void DetachSheet()
        {
            var doc = sheetParent;
            sheetParent = null;
            if (doc != null && doc.attachedSheet == this) doc.attachedSheet = null;
            Post(doc, d => d.DidEndSheet, null, "NSWindowDidEndSheetNotification");
            if (doc != null && doc.visible) doc.MakeKeyWindow();
        }

        public virtual void MakeKeyWindow()
        {
            if (key || !CanBecomeKeyWindow) return;
            NSApplication.SharedApplication.MakeKey(this);
            key = true;
            BecomeKeyWindow();
            Post(d => d.DidBecomeKey, DidBecomeKey, "NSWindowDidBecomeKeyNotification");
        }

        public virtual void MakeMainWindow()
        {
            if (main || !CanBecomeMainWindow) return;
            foreach (var w in NSApplication.SharedApplication.Windows)
                if (w != this && w.main) { w.main = false; w.ResignMainWindow(); w.Post(d => d.DidResignMain, w.DidResignMain, "NSWindowDidResignMainNotification"); }
            main = true;
            BecomeMainWindow();
            Post(d => d.DidBecomeMain, DidBecomeMain, "NSWindowDidBecomeMainNotification");
        }

        internal void ResignKeyState()
        {
            if (!key) return;
            key = false;
            ResignKeyWindow();
            Post(d => d.DidResignKey, DidResignKey, "NSWindowDidResignKeyNotification");
        }

        public virtual void BecomeKeyWindow() { }
        public virtual void ResignKeyWindow() { }
        public virtual void BecomeMainWindow() { }
        public virtual void ResignMainWindow() { }

        public virtual void AddChildWindow(NSWindow childWin, NSWindowOrderingMode place)
        {
            if (childWin == null) return;
            lock (children) { if (!children.Contains(childWin)) children.Add(childWin); }
            childWin.parent = this;
            if (visible) childWin.OrderFrontCore("shown");
        }

        public virtual void RemoveChildWindow(NSWindow childWin)
        {
            if (childWin == null) return;
            lock (children) children.Remove(childWin);
            if (childWin.parent == this) childWin.parent = null;
        }

        // ---- Closing, miniaturizing, zooming, full screen ----

        public virtual void PerformClose(NSObject sender)
        {
            var d = DelegateObject;
            if (d != null && !d.WindowShouldClose(this)) return;
            if (WindowShouldClose != null && !WindowShouldClose(this)) return;
            Close();
        }

        public virtual void Close()
        {
            if (!open) return;
            Post(d => d.WillClose, WillClose, "NSWindowWillCloseNotification");
            if (attachedSheet != null) attachedSheet.Close();
            if (sheetParent != null) DetachSheet();
            foreach (var child in ChildWindows) child.Close();
            parent?.RemoveChildWindow(this);
            bool wasVisible = visible, wasKey = key;
            visible = false;
            ResignKeyState();
            main = false;
            open = false;
            NSApplication.SharedApplication.RemoveWindow(this);
            if (wasVisible || shownOnce) HostScreen.WindowEvent(this, "closed");
            if (wasKey) NSApplication.SharedApplication.KeyNextWindow();
            NSApplication.SharedApplication.LastWindowClosed();
        }

        public virtual void Miniaturize(NSObject sender)
        {
            if (miniaturized) return;
            Post(d => d.WillMiniaturize, WillMiniaturize, "NSWindowWillMiniaturizeNotification");
            miniaturized = true;
            ResignKeyState();
            Post(d => d.DidMiniaturize, DidMiniaturize, "NSWindowDidMiniaturizeNotification");
        }

        public virtual void PerformMiniaturize(NSObject sender) => Miniaturize(sender);

        public virtual void Deminiaturize(NSObject sender)
        {
            if (!miniaturized) return;
            miniaturized = false;
            Post(d => d.DidDeminiaturize, DidDeminiaturize, "NSWindowDidDeminiaturizeNotification");
        }

        public virtual void Zoom(NSObject sender) => zoomed = !zoomed;
        public virtual void PerformZoom(NSObject sender) => Zoom(sender);

        public virtual void ToggleFullScreen(NSObject sender)
        {
            if (!fullScreen)
            {
                Post(d => d.WillEnterFullScreen, WillEnterFullScreen, "NSWindowWillEnterFullScreenNotification");
                fullScreen = true;
                style |= NSWindowStyle.FullScreenWindow;
                Post(d => d.DidEnterFullScreen, DidEnterFullScreen, "NSWindowDidEnterFullScreenNotification");
            }
            else
            {
                Post(d => d.WillExitFullScreen, WillExitFullScreen, "NSWindowWillExitFullScreenNotification");
                fullScreen = false;
                style &= ~NSWindowStyle.FullScreenWindow;
                Post(d => d.DidExitFullScreen, DidExitFullScreen, "NSWindowDidExitFullScreenNotification");
            }
        }

        // ---- Sheets (10.9 API) ----

        public virtual void BeginSheet(NSWindow sheetWindow, Action<nint> completionHandler)
            => NSApplication.SharedApplication.BeginSheetCore(sheetWindow, this, completionHandler);

        public virtual void BeginCriticalSheet(NSWindow sheetWindow, Action<nint> completionHandler)
            => BeginSheet(sheetWindow, completionHandler);

        /// <summary>Ends the sheet and orders it out, as -[NSWindow endSheet:] does.</summary>
        public virtual void EndSheet(NSWindow sheetWindow) => EndSheet(sheetWindow, (nint)(long)NSModalResponse.Stop);

        public virtual void EndSheet(NSWindow sheetWindow, nint returnCode)
        {
            if (sheetWindow == null) return;
            NSApplication.SharedApplication.EndSheetCore(sheetWindow, returnCode);
            sheetWindow.OrderOut(this);
        }

        // ---- Events and display ----

        public virtual void SendEvent(NSEvent theEvent) { }
        public virtual NSEvent NextEventMatchingMask(NSEventMask mask) => NextEventMatchingMask(mask, NSDate.DistantFuture, NSRunLoop.NSDefaultRunLoopMode, true);
        public virtual NSEvent NextEventMatchingMask(NSEventMask mask, NSDate expiration, string mode, bool deqFlag)
            => NSApplication.SharedApplication.NextEventMatchingMask(mask, expiration, mode, deqFlag);
        public virtual NSEvent CurrentEvent() => NSApplication.SharedApplication.CurrentEvent;
        public virtual NSText FieldEditor(bool createFlag, NSObject forObject) => null;
        public virtual void Display() { }
        public virtual void DisplayIfNeeded() { }
        public virtual void Update() { }
        public virtual void InvalidateShadow() { }
        public virtual void EnableCursorRects() { }
        public virtual void DisableCursorRects() { }
        public virtual void InvalidateCursorRectsForView(NSView aView) { }
        public virtual void ResetCursorRects() { }
        public virtual void RecalculateKeyViewLoop() { }
        public virtual void SelectNextKeyView(NSObject sender) { }
        public virtual void SelectPreviousKeyView(NSObject sender) { }

        public event EventHandler WillClose;
        public event EventHandler DidResize;
        public event EventHandler DidMove;
        public event EventHandler DidBecomeKey;
        public event EventHandler DidResignKey;
        public event EventHandler DidBecomeMain;
        public event EventHandler DidResignMain;
        public event EventHandler WillMiniaturize;
        public event EventHandler DidMiniaturize;
        public event EventHandler DidDeminiaturize;
        public event EventHandler WillEnterFullScreen;
        public event EventHandler DidEnterFullScreen;
        public event EventHandler WillExitFullScreen;
        public event EventHandler DidExitFullScreen;
        public NSObjectPredicate WindowShouldClose { get; set; }

        static NSWindowDelegate DelegateObjectOf(NSWindow w) => w?.DelegateObject;

        void Post(Func<NSWindowDelegate, Action<NSNotification>> pick, EventHandler handler, string name)
            => Post(this, pick, handler, name);

        static void Post(NSWindow w, Func<NSWindowDelegate, Action<NSNotification>> pick, EventHandler handler, string name)
        {
            if (w == null) return;
            var note = NSNotification.FromName(name, w);
            var d = w.DelegateObject;
            if (d != null) pick(d)(note);
            handler?.Invoke(w, EventArgs.Empty);
        }
    }

    public enum NSWindowTabbingMode : long { Automatic = 0, Preferred = 1, Disallowed = 2 }

    [Register("NSPanel", true)]
    public class NSPanel : NSWindow
    {
        public NSPanel() { }
        public NSPanel(NSCoder coder) : base(coder) { }
        protected NSPanel(NSObjectFlag t) : base(t) { }
        protected internal NSPanel(IntPtr handle) : base(handle) { }
        public NSPanel(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
            : base(contentRect, aStyle, bufferingType, deferCreation) { }
        public NSPanel(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen)
            : base(contentRect, aStyle, bufferingType, deferCreation, screen) { }

        public virtual bool FloatingPanel { get; set; }
        public virtual bool IsFloatingPanel { get => FloatingPanel; set => FloatingPanel = value; }
        public virtual bool BecomesKeyOnlyIfNeeded { get; set; }
        public virtual bool WorksWhenModal { get; set; }
    }

    public enum NSColorPanelMode : long
    {
        None = -1, Gray = 0, RGB = 1, CMYK = 2, HSB = 3, CustomPalette = 4, ColorList = 5, Wheel = 6, Crayon = 7
    }

    [Register("NSColorPanel", true)]
    public class NSColorPanel : NSPanel
    {
        static NSColorPanel shared;

        public NSColorPanel() { }
        protected internal NSColorPanel(IntPtr handle) : base(handle) { }

        public static NSColorPanel SharedColorPanel => shared ?? (shared = new NSColorPanel { Title = "Colors" });
        public static bool SharedColorPanelExists => shared != null;

        public virtual NSColorPanelMode Mode { get; set; } = NSColorPanelMode.Wheel;
        public virtual NSColor Color { get; set; }
        public virtual bool ShowsAlpha { get; set; }
        public virtual bool Continuous { get; set; } = true;
        public virtual nfloat Alpha => 1;
        public virtual NSView AccessoryView { get; set; }

        public virtual void SetTarget(NSObject target) => Target = target;
        public virtual void SetAction(Selector action) => Action = action;
        public NSObject Target { get; set; }
        public Selector Action { get; set; }
    }
}
