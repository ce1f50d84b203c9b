// Stand-in for macOS (AppKit.NSGraphicsContext, NSGraphics, NSAffineTransform, NSShadow): the
// drawing state objects. A context keeps its settings and a saved-state stack; focusing an image
// makes a context for it current. The transform keeps its matrix. Nothing is drawn.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSGraphicsContext", true)]
    public class NSGraphicsContext : NSObject
    {
        [ThreadStatic] static Stack<NSGraphicsContext> stack;
        [ThreadStatic] static NSGraphicsContext idle;
        readonly Stack<Tuple<NSImageInterpolation, bool, NSCompositingOperation>> saved = new Stack<Tuple<NSImageInterpolation, bool, NSCompositingOperation>>();
        CGContext cgContext;
        CGSize size = new CGSize(1, 1);
        internal NSImage Image;

        public NSGraphicsContext() { }
        protected internal NSGraphicsContext(IntPtr handle) : base(handle) { }

        static Stack<NSGraphicsContext> Stack => stack ?? (stack = new Stack<NSGraphicsContext>());

        /// <summary>The focused context; outside any focus, a context of this thread that draws nowhere.</summary>
        public static NSGraphicsContext CurrentContext
        {
            get => Stack.Count > 0 ? Stack.Peek() : idle ?? (idle = new NSGraphicsContext());
            set { if (Stack.Count > 0) Stack.Pop(); if (value != null) Stack.Push(value); }
        }

        internal static NSImage FocusedImage => Stack.Count > 0 ? Stack.Peek().Image : null;

        internal static void PushImage(NSImage image) => Stack.Push(new NSGraphicsContext { Image = image, size = image.Size });

        internal static void PopImage(NSImage image)
        {
            if (Stack.Count > 0 && Stack.Peek().Image == image) Stack.Pop();
        }

        public virtual NSImageInterpolation ImageInterpolation { get; set; }
        public virtual bool ShouldAntialias { get; set; } = true;
        public virtual NSCompositingOperation CompositingOperation { get; set; } = NSCompositingOperation.SourceOver;
        public virtual bool IsFlipped { get; private set; }

        public virtual CGContext CGContext
        {
            get
            {
                if (cgContext != null) return cgContext;
                nint w = (nint)Math.Max(1L, (long)(double)size.Width), h = (nint)Math.Max(1L, (long)(double)size.Height);
                return cgContext = new CGBitmapContext(null, w, h, 8, w * 4, CGColorSpace.CreateDeviceRGB(), CGImageAlphaInfo.PremultipliedLast);
            }
        }

        public virtual void SaveGraphicsState() => saved.Push(Tuple.Create(ImageInterpolation, ShouldAntialias, CompositingOperation));

        public virtual void RestoreGraphicsState()
        {
            if (saved.Count == 0) return;
            var s = saved.Pop();
            ImageInterpolation = s.Item1; ShouldAntialias = s.Item2; CompositingOperation = s.Item3;
        }
    }

    public static class NSGraphics
    {
        public static void RectFill(CGRect rect) { }
        public static void RectFill(CGRect rect, NSCompositingOperation op) { }
    }

    [Register("NSAffineTransform", true)]
    public class NSAffineTransform : NSObject
    {
        // x' = m11 x + m21 y + tx; y' = m12 x + m22 y + ty
        double m11 = 1, m12, m21, m22 = 1, tx, ty;

        public NSAffineTransform() { }
        public NSAffineTransform(NSAffineTransform transform)
        {
            if (transform == null) return;
            m11 = transform.m11; m12 = transform.m12; m21 = transform.m21; m22 = transform.m22; tx = transform.tx; ty = transform.ty;
        }
        public NSAffineTransform(NSCoder coder) { }
        protected internal NSAffineTransform(IntPtr handle) : base(handle) { }

        // Each operation applies before the existing transform, as AppKit's translate/rotate/scale do.
        void Prepend(double a, double b, double c, double d, double x, double y)
        {
            double n11 = a * m11 + b * m21, n12 = a * m12 + b * m22;
            double n21 = c * m11 + d * m21, n22 = c * m12 + d * m22;
            double ntx = x * m11 + y * m21 + tx, nty = x * m12 + y * m22 + ty;
            m11 = n11; m12 = n12; m21 = n21; m22 = n22; tx = ntx; ty = nty;
        }

        public virtual void Translate(nfloat deltaX, nfloat deltaY) => Prepend(1, 0, 0, 1, deltaX, deltaY);
        public virtual void Scale(nfloat scale) => Prepend(scale, 0, 0, scale, 0, 0);
        public virtual void Scale(nfloat scaleX, nfloat scaleY) => Prepend(scaleX, 0, 0, scaleY, 0, 0);
        public virtual void RotateByDegrees(nfloat angle) => RotateByRadians((nfloat)(angle * Math.PI / 180));
        public virtual void RotateByRadians(nfloat angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Prepend(c, s, -s, c, 0, 0);
        }

        public virtual CGPoint TransformPoint(CGPoint aPoint)
            => new CGPoint(m11 * aPoint.X + m21 * aPoint.Y + tx, m12 * aPoint.X + m22 * aPoint.Y + ty);

        public virtual void Concat() { }
        public virtual void Set() { }
    }

    [Register("NSShadow", true)]
    public class NSShadow : NSObject
    {
        public NSShadow() { }
        public NSShadow(NSCoder coder) { }
        protected internal NSShadow(IntPtr handle) : base(handle) { }

        public virtual CGSize ShadowOffset { get; set; }
        public virtual nfloat ShadowBlurRadius { get; set; }
        public virtual NSColor ShadowColor { get; set; } = NSColor.Black.ColorWithAlphaComponent(1f / 3);
        public virtual void Set() { }
    }
}
