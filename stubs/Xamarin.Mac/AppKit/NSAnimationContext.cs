// Stand-in for macOS (AppKit.NSAnimationContext, NSAppearance): animations take effect at once,
// so a grouping's changes apply as they are made and its completion handler runs when it ends.
// Appearances are named objects with a current one.
using System;
using System.Collections.Generic;
using CoreAnimation;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSAnimationContext", true)]
    public class NSAnimationContext : NSObject
    {
        [ThreadStatic] static Stack<NSAnimationContext> groups;

        public NSAnimationContext() { }
        protected internal NSAnimationContext(IntPtr handle) : base(handle) { }

        static Stack<NSAnimationContext> Groups => groups ?? (groups = new Stack<NSAnimationContext>());

        public static NSAnimationContext CurrentContext
        {
            get
            {
                if (Groups.Count == 0) Groups.Push(new NSAnimationContext());
                return Groups.Peek();
            }
        }

        public virtual double Duration { get; set; } = 0.25;
        public virtual CAMediaTimingFunction TimingFunction { get; set; }
        public virtual Action CompletionHandler { get; set; }

        public static void BeginGrouping() => Groups.Push(new NSAnimationContext());

        public static void EndGrouping()
        {
            if (Groups.Count == 0) return;
            Groups.Pop().CompletionHandler?.Invoke();
        }

        public static void RunAnimation(Action<NSAnimationContext> changes, Action completionHandler)
        {
            BeginGrouping();
            try { changes?.Invoke(CurrentContext); }
            finally
            {
                CurrentContext.CompletionHandler = completionHandler;
                EndGrouping();
            }
        }

        public static void RunAnimation(Action<NSAnimationContext> changes) => RunAnimation(changes, null);
    }

    [Register("NSAppearance", true)]
    public class NSAppearance : NSObject
    {
        protected internal NSAppearance(IntPtr handle) : base(handle) { }
        NSAppearance(string name) { Name = name; }

        public static NSString NameAqua { get; } = new NSString("NSAppearanceNameAqua");

        public static NSAppearance GetAppearance(NSString name) => name == null ? null : new NSAppearance(name.ToString());
        public static NSAppearance CurrentAppearance { get; set; } = new NSAppearance("NSAppearanceNameAqua");

        public virtual string Name { get; }
    }
}
