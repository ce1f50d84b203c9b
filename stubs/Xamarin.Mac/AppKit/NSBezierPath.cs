// Stand-in for macOS (AppKit.NSBezierPath): a path keeps its points (curves and arcs by their
// control/end points), line settings and bounds. Filling, stroking and clipping draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    [Register("NSBezierPath", true)]
    public class NSBezierPath : NSObject
    {
        readonly List<CGPoint> points = new List<CGPoint>();
        CGPoint current;
        CGPoint subpathStart;

        public NSBezierPath() { }
        public NSBezierPath(NSCoder coder) { }
        protected internal NSBezierPath(IntPtr handle) : base(handle) { }

        public static nfloat DefaultLineWidth { get; set; } = 1;

        public static NSBezierPath FromRect(CGRect rect) { var p = new NSBezierPath(); p.AppendPathWithRect(rect); return p; }
        public static NSBezierPath FromRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius)
        {
            var p = new NSBezierPath();
            p.AppendPathWithRoundedRect(rect, xRadius, yRadius);
            return p;
        }

        public static void FillRect(CGRect rect) { }
        public static void StrokeRect(CGRect rect) { }
        public static void StrokeLine(CGPoint point1, CGPoint point2) { }

        public virtual nfloat LineWidth { get; set; } = DefaultLineWidth;
        public virtual NSLineCapStyle LineCapStyle { get; set; }
        public virtual NSLineJoinStyle LineJoinStyle { get; set; }
        public virtual NSWindingRule WindingRule { get; set; }
        public virtual nfloat Flatness { get; set; } = (nfloat)0.6;

        public virtual bool IsEmpty => points.Count == 0;

        public virtual CGRect Bounds
        {
            get
            {
                if (points.Count == 0) return CGRect.Empty;
                nfloat minX = points.Min(p => p.X), minY = points.Min(p => p.Y), maxX = points.Max(p => p.X), maxY = points.Max(p => p.Y);
                return new CGRect(minX, minY, maxX - minX, maxY - minY);
            }
        }

        public virtual bool Contains(CGPoint point) => Bounds.Contains(point);

        public virtual void MoveTo(CGPoint point) { points.Add(point); current = subpathStart = point; }
        public virtual void LineTo(CGPoint point) { points.Add(point); current = point; }
        public virtual void CurveTo(CGPoint endPoint, CGPoint controlPoint1, CGPoint controlPoint2)
        {
            points.Add(controlPoint1); points.Add(controlPoint2); points.Add(endPoint); current = endPoint;
        }
        public virtual void ClosePath() => current = subpathStart;

        public virtual void AppendPathWithRect(CGRect rect)
        {
            MoveTo(rect.Location);
            LineTo(new CGPoint(rect.MaxX, rect.MinY));
            LineTo(new CGPoint(rect.MaxX, rect.MaxY));
            LineTo(new CGPoint(rect.MinX, rect.MaxY));
            ClosePath();
        }

        public virtual void AppendPathWithOvalInRect(CGRect rect)
        {
            MoveTo(new CGPoint(rect.MidX, rect.MinY));
            LineTo(new CGPoint(rect.MaxX, rect.MidY));
            LineTo(new CGPoint(rect.MidX, rect.MaxY));
            LineTo(new CGPoint(rect.MinX, rect.MidY));
            ClosePath();
        }

        public virtual void AppendPathWithRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius) => AppendPathWithRect(rect);

        public virtual void AppendPathWithArc(CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise)
        {
            var p0 = ArcPoint(center, radius, startAngle);
            if (points.Count == 0) MoveTo(p0); else LineTo(p0);
            double span = clockwise ? -(((startAngle - endAngle) % 360 + 360) % 360) : ((endAngle - startAngle) % 360 + 360) % 360;
            for (int i = 1; i <= 4; i++) LineTo(ArcPoint(center, radius, (nfloat)(startAngle + span * i / 4)));
        }

        public virtual void AppendPathWithArc(CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle)
            => AppendPathWithArc(center, radius, startAngle, endAngle, false);

        public virtual void AppendPathWithArc(CGPoint point1, CGPoint point2, nfloat radius) { LineTo(point1); LineTo(point2); }

        static CGPoint ArcPoint(CGPoint c, nfloat r, nfloat degrees)
        {
            double rad = degrees * Math.PI / 180;
            return new CGPoint(c.X + r * Math.Cos(rad), c.Y + r * Math.Sin(rad));
        }

        public virtual void Append(CGPoint[] points)
        {
            if (points == null || points.Length == 0) return;
            if (this.points.Count == 0) MoveTo(points[0]); else LineTo(points[0]);
            for (int i = 1; i < points.Length; i++) LineTo(points[i]);
        }

        public virtual void TransformUsingAffineTransform(NSAffineTransform transform)
        {
            if (transform == null) return;
            for (int i = 0; i < points.Count; i++) points[i] = transform.TransformPoint(points[i]);
            current = transform.TransformPoint(current);
        }

        public virtual void Fill() { }
        public virtual void Stroke() { }
        public virtual void AddClip() { }
        public virtual void SetClip() { }
    }
}
