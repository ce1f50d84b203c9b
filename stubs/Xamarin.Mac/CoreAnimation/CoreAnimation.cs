// Stand-in for macOS (CoreAnimation): layers keep the state the code sets; transactions keep their
// duration and timing and, having nothing to animate, run their completion block on the main thread
// as soon as they are committed.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
    [Register("CALayer", true)]
    public class CALayer : NSObject
    {
        public CALayer() { }
        public CALayer(IntPtr handle) : base(handle) { }

        public CGColor BackgroundColor { get; set; }
        public CGColor BorderColor { get; set; }
        public nfloat BorderWidth { get; set; }
        public nfloat CornerRadius { get; set; }
        public float Opacity { get; set; } = 1;
        public bool MasksToBounds { get; set; }
    }

    [Register("CAMediaTimingFunction", true)]
    public class CAMediaTimingFunction : NSObject
    {
        CAMediaTimingFunction(NSString name) { Name = name; }

        public static NSString EaseInEaseOut { get; } = new NSString("easeInEaseOut");

        internal NSString Name { get; }

        public static CAMediaTimingFunction FromName(NSString name) => new CAMediaTimingFunction(name);
    }

    public static class CATransaction
    {
        sealed class Frame
        {
            public double Duration = 0.25;
            public CAMediaTimingFunction Timing;
            public Action Completion;
        }

        // The implicit transaction of each thread sits at the bottom of its stack.
        [ThreadStatic] static Stack<Frame> frames;

        static Frame Current
        {
            get
            {
                if (frames == null) { frames = new Stack<Frame>(); frames.Push(new Frame()); }
                return frames.Peek();
            }
        }

        public static void Begin()
        {
            var outer = Current;
            frames.Push(new Frame { Duration = outer.Duration, Timing = outer.Timing });
        }

        /// <summary>Ends the innermost transaction; its completion block runs on the main thread.</summary>
        public static void Commit()
        {
            var done = Current;
            var completion = done.Completion;
            if (frames.Count > 1) frames.Pop();
            else done.Completion = null;
            if (completion == null) return;
            if (MainQueue.IsPumping) MainQueue.Post(completion);
            else MainQueue.Send(completion);
        }

        public static double AnimationDuration { get => Current.Duration; set => Current.Duration = value; }
        public static CAMediaTimingFunction AnimationTimingFunction { get => Current.Timing; set => Current.Timing = value; }
        public static Action CompletionBlock { get => Current.Completion; set => Current.Completion = value; }
    }
}
