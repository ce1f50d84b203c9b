// Stand-in for macOS (AppKit): NSApplication and its delegate. Main does what NSApplicationMain
// does with the main nib named in Info.plist (MainMenu.xib: the registered app delegate and the
// main menu), then runs the main loop (the main-thread queue and its timers) until Terminate.
// Terminate asks the delegate, sends WillTerminate and ends the process with code 0, as AppKit does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSApplicationActivationPolicy : long { Regular = 0, Accessory = 1, Prohibited = 2 }

    public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1, Later = 2 }

    public enum NSRequestUserAttentionType : ulong { CriticalRequest = 0, InformationalRequest = 10 }

    public enum NSModalResponse : long { OK = 1, Cancel = 0, Stop = -1000, Abort = -1001, Continue = -1002 }

    [Flags]
    public enum NSApplicationPresentationOptions : ulong
    {
        Default = 0, AutoHideDock = 1, HideDock = 2, AutoHideMenuBar = 4, HideMenuBar = 8,
        DisableAppleMenu = 16, DisableProcessSwitching = 32, DisableForceQuit = 64,
        DisableSessionTermination = 128, DisableHideApplication = 256, DisableMenuBarTransparency = 512,
        FullScreen = 1024, AutoHideToolbar = 2048
    }

    public interface INSApplicationDelegate : INativeObject, IDisposable { }

    [Register("NSApplicationDelegate", false)]
    public class NSApplicationDelegate : NSObject, INSApplicationDelegate
    {
        public NSApplicationDelegate() { }
        protected NSApplicationDelegate(NSObjectFlag t) { }
        protected internal NSApplicationDelegate(IntPtr handle) : base(handle) { }

        public virtual void WillFinishLaunching(NSNotification notification) { }
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
        public virtual void WillHide(NSNotification notification) { }
        public virtual void DidHide(NSNotification notification) { }
        public virtual void WillUnhide(NSNotification notification) { }
        public virtual void DidUnhide(NSNotification notification) { }
        public virtual void WillBecomeActive(NSNotification notification) { }
        public virtual void DidBecomeActive(NSNotification notification) { }
        public virtual void WillResignActive(NSNotification notification) { }
        public virtual void DidResignActive(NSNotification notification) { }
        public virtual void WillUpdate(NSNotification notification) { }
        public virtual void DidUpdate(NSNotification notification) { }
        public virtual void ScreenParametersChanged(NSNotification notification) { }
        public virtual NSMenu ApplicationDockMenu(NSApplication sender) => null;
        public virtual bool OpenFile(NSApplication sender, string filename) => false;
        public virtual void OpenFiles(NSApplication sender, string[] filenames) { }
        public virtual void OpenUrls(NSApplication application, NSUrl[] urls) { }
        public virtual bool OpenUntitledFile(NSApplication sender) => false;
        public virtual bool ApplicationShouldOpenUntitledFile(NSApplication sender) => false;
    }

    [Register("NSApplication", true)]
    public class NSApplication : NSResponder
    {
        static NSApplication shared;
        static bool initialized;
        static readonly object sharedGate = new object();

        public static readonly NSString DidFinishLaunchingNotification = new NSString("NSApplicationDidFinishLaunchingNotification");
        public static readonly NSString WillFinishLaunchingNotification = new NSString("NSApplicationWillFinishLaunchingNotification");
        public static readonly NSString WillTerminateNotification = new NSString("NSApplicationWillTerminateNotification");
        public static readonly NSString DidBecomeActiveNotification = new NSString("NSApplicationDidBecomeActiveNotification");
        public static readonly NSString DidResignActiveNotification = new NSString("NSApplicationDidResignActiveNotification");
        public static readonly NSString WillBecomeActiveNotification = new NSString("NSApplicationWillBecomeActiveNotification");
        public static readonly NSString WillResignActiveNotification = new NSString("NSApplicationWillResignActiveNotification");
        public static readonly NSString DidHideNotification = new NSString("NSApplicationDidHideNotification");
        public static readonly NSString DidUnhideNotification = new NSString("NSApplicationDidUnhideNotification");
        public static readonly NSString DidChangeScreenParametersNotification = new NSString("NSApplicationDidChangeScreenParametersNotification");

        public static bool CheckForIllegalCrossThreadCalls = false;
        public static bool CheckForEventAndDelegateMismatches = false;

        readonly List<NSWindow> windows = new List<NSWindow>();
        readonly Stack<ModalSession> modal = new Stack<ModalSession>();
        bool launched, mainNibLoaded, active, hidden;
        volatile bool running, terminated;
        NSApplicationActivationPolicy policy = NSApplicationActivationPolicy.Regular;
        NSDockTile dockTile;
        INSApplicationDelegate appDelegate;

        internal NSApplication() { }
        protected internal NSApplication(IntPtr handle) : base(handle) { }

        /// <summary>Marks the calling thread as the main thread and gives it a synchronization
        /// context that posts to the main queue, as Xamarin.Mac's Init does.</summary>
        public static void Init()
        {
            lock (sharedGate)
            {
                if (initialized) return;
                initialized = true;
            }
            MainQueue.SetMainThread(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new MainQueueSynchronizationContext());
        }

        public static void EnsureUIThread()
        {
            if (CheckForIllegalCrossThreadCalls && !MainQueue.IsMainThread)
                throw new AppKitThreadAccessException();
        }

        public static NSApplication SharedApplication
        {
            get { lock (sharedGate) return shared ?? (shared = new NSApplication()); }
        }

        /// <summary>NSApplicationMain: loads the main nib, finishes launching, runs the main loop.
        /// Terminate ends the process from here with exit code 0.</summary>
        public static void Main(string[] args)
        {
            Init();
            var app = SharedApplication;
            app.LoadMainNib();
            HostScreen.StartReading();
            app.Run();
            if (app.terminated)
            {
                Console.Out.Flush();
                Console.Error.Flush();
                Environment.Exit(0);
            }
        }

        public INSApplicationDelegate Delegate
        {
            get => appDelegate;
            set => appDelegate = value;
        }

        public NSObject WeakDelegate
        {
            get => appDelegate as NSObject;
            set => appDelegate = value as INSApplicationDelegate;
        }

        NSApplicationDelegate AppDelegateObject => appDelegate as NSApplicationDelegate;

        public NSMenu MainMenu { get; set; }
        public NSMenu WindowsMenu { get; set; }
        public NSMenu ServicesMenu { get; set; }
        public NSMenu HelpMenu { get; set; }
        public NSImage ApplicationIconImage { get; set; }
        public NSAppearance Appearance { get; set; }
        public NSAppearance EffectiveAppearance => Appearance;
        public NSApplicationPresentationOptions PresentationOptions { get; set; }
        public NSEvent CurrentEvent { get; internal set; }
        public bool Running => running;
        public bool Active => active;
        public bool IsActive => active;
        public bool IsHidden => hidden;
        public bool IsRunning => running;

        public NSDockTile DockTile => dockTile ?? (dockTile = new NSDockTile());

        /// <summary>The app's windows that have not been closed, front to back.</summary>
        public NSWindow[] Windows { get { lock (windows) return windows.ToArray(); } }

        public NSWindow KeyWindow { get { lock (windows) return windows.FirstOrDefault(w => w.IsKeyWindow); } }
        public NSWindow MainWindow { get { lock (windows) return windows.FirstOrDefault(w => w.IsMainWindow); } }
        public NSWindow ModalWindow { get { lock (modal) return modal.Count > 0 ? modal.Peek().Window : null; } }

        public NSWindow WindowWithWindowNumber(nint windowNum)
        {
            lock (windows) return windows.FirstOrDefault(w => w.WindowNumber == windowNum);
        }

        internal void AddWindow(NSWindow w)
        {
            lock (windows) { windows.Remove(w); windows.Insert(0, w); }
        }

        internal void BringToFront(NSWindow w) => AddWindow(w);

        internal void RemoveWindow(NSWindow w)
        {
            lock (windows) windows.Remove(w);
        }

        /// <summary>After a window closed: quits when none is left and the delegate asks for that.</summary>
        internal void LastWindowClosed()
        {
            if (!launched || terminated || Windows.Any(w => w.IsVisible)) return;
            var d = AppDelegateObject;
            if (d != null && d.ApplicationShouldTerminateAfterLastWindowClosed(this)) MainQueue.Post(() => Terminate(this));
        }

        /// <summary>After the key window went away: the frontmost visible window that can be key becomes key, as AppKit does.</summary>
        internal void KeyNextWindow()
        {
            NSWindow[] all;
            lock (windows) all = windows.ToArray();
            if (all.Any(w => w.IsKeyWindow)) return;
            all.FirstOrDefault(w => w.IsVisible && w.CanBecomeKeyWindow)?.MakeKeyWindow();
        }

        internal void MakeKey(NSWindow w)
        {
            NSWindow[] all;
            lock (windows) all = windows.ToArray();
            foreach (var other in all)
                if (other != w && other.IsKeyWindow) other.ResignKeyState();
            if (!active) ActivateIgnoringOtherApps(true);
        }

        // ---- Launching, the loop, termination ----

        /// <summary>What loading MainMenu.xib does: creates the registered application delegate
        /// (unless one is set already), builds the main menu and fills the delegate's outlets.</summary>
        internal void LoadMainNib()
        {
            if (mainNibLoaded) return;
            mainNibLoaded = true;
            if (appDelegate == null)
            {
                var type = NibLoader.FindAppDelegateType();
                if (type != null) appDelegate = (INSApplicationDelegate)Activator.CreateInstance(type, true);
            }
            if (MainMenu == null) MainMenuNib.Load(this, appDelegate as NSObject);
        }

        /// <summary>Sends WillFinishLaunching and DidFinishLaunching (loading the main nib first when
        /// Main has not). A test can call this to start the app delegate without the main loop.</summary>
        public virtual void FinishLaunching()
        {
            if (launched) return;
            launched = true;
            LoadMainNib();
            Notify(WillFinishLaunchingNotification, d => d.WillFinishLaunching);
            active = true;
            Notify(DidFinishLaunchingNotification, d => d.DidFinishLaunching);
            Notify(DidBecomeActiveNotification, d => d.DidBecomeActive);
        }

        void Notify(NSString name, Func<NSApplicationDelegate, Action<NSNotification>> pick)
        {
            var note = NSNotification.FromName(name, this);
            var d = AppDelegateObject;
            if (d != null) pick(d)(note);
            NSNotificationCenter.DefaultCenter.PostNotification(note);
        }

        /// <summary>Runs the main loop until Stop or Terminate.</summary>
        public virtual void Run()
        {
            FinishLaunching();
            running = true;
            using (MainQueue.Pumping())
            {
                while (running && !terminated)
                {
                    try { MainQueue.RunOnce(TimeSpan.FromMilliseconds(200)); }
                    catch (Exception e) { ReportException(e); }
                }
            }
            running = false;
        }

        /// <summary>An exception that reaches the loop is logged and the loop goes on, as
        /// -[NSApplication reportException:] does.</summary>
        internal static void ReportException(Exception e) => HostScreen.Write("exception: " + e);

        public virtual void Stop(NSObject sender)
        {
            running = false;
            MainQueue.Wake();
        }

        public virtual void Terminate(NSObject sender)
        {
            if (!MainQueue.IsMainThread && MainQueue.IsPumping) { MainQueue.Post(() => Terminate(sender)); return; }
            if (terminated) return;
            var reply = AppDelegateObject?.ApplicationShouldTerminate(this) ?? NSApplicationTerminateReply.Now;
            if (reply == NSApplicationTerminateReply.Now) DoTerminate();
            else if (reply == NSApplicationTerminateReply.Later) terminateLater = true;
        }

        bool terminateLater;

        public void ReplyToApplicationShouldTerminate(bool shouldTerminate)
        {
            if (!terminateLater) return;
            terminateLater = false;
            if (shouldTerminate) DoTerminate();
        }

        void DoTerminate()
        {
            terminated = true;
            Notify(WillTerminateNotification, d => d.WillTerminate);
            HostScreen.Write("application terminated");
            running = false;
            MainQueue.Wake();
        }

        // ---- Activation, hiding ----

        public NSApplicationActivationPolicy ActivationPolicy
        {
            get => policy;
            set => policy = value;
        }

        public bool SetActivationPolicy(NSApplicationActivationPolicy activationPolicy)
        {
            policy = activationPolicy;
            return true;
        }

        public void ActivateIgnoringOtherApps(bool flag)
        {
            if (active) return;
            active = true;
            if (launched) Notify(DidBecomeActiveNotification, d => d.DidBecomeActive);
        }

        public void Deactivate()
        {
            if (!active) return;
            active = false;
            Notify(DidResignActiveNotification, d => d.DidResignActive);
        }

        public void Hide(NSObject sender)
        {
            if (hidden) return;
            hidden = true;
            Notify(DidHideNotification, d => d.DidHide);
            Deactivate();
        }

        public void Unhide(NSObject sender)
        {
            if (!hidden) return;
            hidden = false;
            Notify(DidUnhideNotification, d => d.DidUnhide);
        }

        public void UnhideWithoutActivation() => Unhide(null);
        public void HideOtherApplications(NSObject sender) { }
        public void UnhideAllApplications(NSObject sender) { }

        public nint RequestUserAttention(NSRequestUserAttentionType requestType) => 0;
        public void CancelUserAttentionRequest(nint request) { }

        public void OrderFrontStandardAboutPanel(NSObject sender) { }
        public void OrderFrontColorPanel(NSObject sender) => NSColorPanel.SharedColorPanel.OrderFront(sender);
        public void ArrangeInFront(NSObject sender) { }
        public void MiniaturizeAll(NSObject sender) { foreach (var w in Windows) w.Miniaturize(sender); }
        public void ChangeWindowsItem(NSWindow win, string title, bool isFilename) { }
        public void AddWindowsItem(NSWindow win, string title, bool isFilename) { }
        public void RemoveWindowsItem(NSWindow win) { }
        public void UpdateWindows() { }
        public void RegisterServicesMenu(string[] sendTypes, string[] returnTypes) { }

        // ---- Actions ----

        /// <summary>Sends an action to its target, or when the target is null, along the responder
        /// chain of the key window, then the main window, the application and its delegate.</summary>
        public bool SendAction(Selector theAction, NSObject theTarget, NSObject sender)
        {
            if (theAction == null) return false;
            var target = theTarget ?? TargetForAction(theAction);
            return target != null && theAction.Perform(target, sender);
        }

        public NSObject TargetForAction(Selector theAction)
        {
            if (theAction == null) return null;
            foreach (var candidate in ResponderChain())
                if (candidate != null && theAction.FindMethod(candidate) != null) return candidate;
            return null;
        }

        public NSObject TargetForAction(Selector theAction, NSObject theTarget, NSObject sender)
            => theTarget ?? TargetForAction(theAction);

        IEnumerable<NSObject> ResponderChain()
        {
            foreach (var w in new[] { KeyWindow, MainWindow }.Where(x => x != null).Distinct())
            {
                for (NSResponder r = w.FirstResponder; r != null && r != w; r = r.NextResponder) yield return r;
                yield return w;
                yield return w.Delegate as NSObject;
                yield return w.WindowController;
            }
            yield return this;
            yield return appDelegate as NSObject;
        }

        // ---- Modal windows and sheets ----

        sealed class ModalSession
        {
            public NSWindow Window;
            public nint Code = (nint)(long)NSModalResponse.Continue;
            public bool Stopped;
            public readonly IntPtr Id = new IntPtr(Interlocked.Increment(ref lastSession));
            static long lastSession;
        }

        /// <summary>Shows the window and runs a nested main loop until StopModal, AbortModal or the
        /// window closes (so that nothing can hang this host for good).</summary>
        public nint RunModalForWindow(NSWindow theWindow)
        {
            var s = new ModalSession { Window = theWindow };
            lock (modal) modal.Push(s);
            theWindow?.ShowModal();
            try
            {
                using (MainQueue.Pumping())
                {
                    while (!s.Stopped && !terminated && (theWindow == null || theWindow.IsOpen))
                    {
                        try { MainQueue.RunOnce(TimeSpan.FromMilliseconds(100)); }
                        catch (Exception e) { ReportException(e); }
                    }
                }
            }
            finally { lock (modal) RemoveSession(s); }
            return s.Stopped ? s.Code : (nint)(long)NSModalResponse.Abort;
        }

        void RemoveSession(ModalSession s)
        {
            var rest = modal.Where(x => x != s).Reverse().ToList();
            modal.Clear();
            foreach (var x in rest) modal.Push(x);
        }

        public void StopModal() => StopModalWithCode((nint)(long)NSModalResponse.Stop);

        public void AbortModal() => StopModalWithCode((nint)(long)NSModalResponse.Abort);

        public void StopModalWithCode(nint returnCode)
        {
            lock (modal)
            {
                if (modal.Count == 0) return;
                var s = modal.Peek();
                s.Stopped = true;
                s.Code = returnCode;
            }
            MainQueue.Wake();
        }

        public IntPtr BeginModalSession(NSWindow theWindow)
        {
            var s = new ModalSession { Window = theWindow };
            lock (modal) modal.Push(s);
            theWindow?.ShowModal();
            return s.Id;
        }

        public nint RunModalSession(IntPtr session)
        {
            try { MainQueue.RunOnce(TimeSpan.Zero); }
            catch (Exception e) { ReportException(e); }
            lock (modal)
            {
                var s = modal.FirstOrDefault(x => x.Id == session);
                return s == null || !s.Stopped ? (nint)(long)NSModalResponse.Continue : s.Code;
            }
        }

        public void EndModalSession(IntPtr session)
        {
            lock (modal)
            {
                var s = modal.FirstOrDefault(x => x.Id == session);
                if (s != null) RemoveSession(s);
            }
        }

        readonly Dictionary<NSWindow, Action<nint>> sheetEnds = new Dictionary<NSWindow, Action<nint>>();

        internal void BeginSheetCore(NSWindow sheet, NSWindow docWindow, Action<nint> ended)
        {
            if (sheet == null) return;
            lock (sheetEnds) sheetEnds[sheet] = ended;
            sheet.ShowAsSheet(docWindow);
        }

        internal bool EndSheetCore(NSWindow sheet, nint returnCode)
        {
            Action<nint> ended;
            lock (sheetEnds)
            {
                if (sheet == null || !sheetEnds.TryGetValue(sheet, out ended)) return false;
                sheetEnds.Remove(sheet);
            }
            sheet.DetachSheet();
            ended?.Invoke(returnCode);
            return true;
        }

        public void BeginSheet(NSWindow sheet, NSWindow docWindow) => BeginSheetCore(sheet, docWindow, null);

        public void BeginSheet(NSWindow sheet, NSWindow docWindow, Action onEnded)
            => BeginSheetCore(sheet, docWindow, code => onEnded?.Invoke());

        public void BeginSheet(NSWindow sheet, NSWindow docWindow, NSObject modalDelegate, Selector didEndSelector, IntPtr contextInfo)
            => BeginSheetCore(sheet, docWindow, code => didEndSelector?.Perform(modalDelegate, sheet, code, contextInfo));

        public void EndSheet(NSWindow sheet) => EndSheetCore(sheet, (nint)(long)NSModalResponse.Stop);

        public void EndSheet(NSWindow sheet, nint returnCode) => EndSheetCore(sheet, returnCode);

        // ---- Events ----

        // The queue holds only what the host posts: a click's mouse-up waits here for the clicked
        // view's own event loop. NextEventMatchingMask gives null when nothing queued matches.
        readonly List<NSEvent> pendingEvents = new List<NSEvent>();

        public virtual void SendEvent(NSEvent theEvent) { }

        public void PostEvent(NSEvent theEvent, bool atStart)
        {
            lock (pendingEvents) pendingEvents.Insert(atStart ? 0 : pendingEvents.Count, theEvent);
        }

        /// <summary>Takes the event out of the queue; false when something has dequeued it.</summary>
        internal bool Unpost(NSEvent theEvent)
        {
            lock (pendingEvents) return pendingEvents.Remove(theEvent);
        }

        public NSEvent NextEventMatchingMask(NSEventMask mask, NSDate expiration, NSString mode, bool deqFlag)
            => NextEventMatchingMask(mask, expiration, (string)mode, deqFlag);

        public NSEvent NextEventMatchingMask(NSEventMask mask, NSDate expiration, string mode, bool deqFlag)
        {
            lock (pendingEvents)
            {
                var e = pendingEvents.FirstOrDefault(p => p.Matches(mask));
                if (e != null && deqFlag) pendingEvents.Remove(e);
                if (e != null) CurrentEvent = e;
                return e;
            }
        }

        public void DiscardEventsMatchingMask(NSEventMask mask, NSEvent lastEvent)
        {
            lock (pendingEvents) pendingEvents.RemoveAll(p => p.Matches(mask));
        }
    }

    /// <summary>The main-thread synchronization context (await continues on the main thread).</summary>
    sealed class MainQueueSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => MainQueue.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => MainQueue.Send(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }

    public class AppKitThreadAccessException : Exception
    {
        public AppKitThreadAccessException() : base("AppKit Consistency error: you are calling a method that can only be invoked from the UI thread.") { }
    }

    [Register("NSDockTile", true)]
    public class NSDockTile : NSObject
    {
        public string BadgeLabel { get; set; }
        public NSView ContentView { get; set; }
        public CGSize Size => new CGSize(128, 128);
        public bool ShowsApplicationBadge { get; set; } = true;
        public NSObject Owner { get; set; }
        public void Display() { }
    }
}
