// Stand-in for macOS (CoreGraphics geometry: CGPoint, CGSize, CGRect), plain value types.
using System;

namespace CoreGraphics
{
    [Serializable]
    public struct CGPoint : IEquatable<CGPoint>
    {
        public static readonly CGPoint Empty;
        public nfloat X { get; set; }
        public nfloat Y { get; set; }
        public CGPoint(nfloat x, nfloat y) { X = x; Y = y; }
        public CGPoint(double x, double y) { X = (nfloat)x; Y = (nfloat)y; }
        public CGPoint(float x, float y) { X = x; Y = y; }
        public CGPoint(CGPoint point) { X = point.X; Y = point.Y; }
        public bool IsEmpty => X == 0 && Y == 0;
        public static CGPoint Add(CGPoint pt, CGSize sz) => new CGPoint(pt.X + sz.Width, pt.Y + sz.Height);
        public static CGPoint Subtract(CGPoint pt, CGSize sz) => new CGPoint(pt.X - sz.Width, pt.Y - sz.Height);
        public static CGPoint operator +(CGPoint pt, CGSize sz) => Add(pt, sz);
        public static CGPoint operator -(CGPoint pt, CGSize sz) => Subtract(pt, sz);
        public static bool operator ==(CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(CGPoint a, CGPoint b) => !(a == b);
        public static implicit operator CGPoint(System.Drawing.PointF p) => new CGPoint(p.X, p.Y);
        public static implicit operator CGPoint(System.Drawing.Point p) => new CGPoint(p.X, p.Y);
        public System.Drawing.PointF ToPointF() => new System.Drawing.PointF((float)X, (float)Y);
        public bool Equals(CGPoint other) => this == other;
        public override bool Equals(object obj) => obj is CGPoint p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() << 7);
        public override string ToString() => $"{{X={X}, Y={Y}}}";
    }

    [Serializable]
    public struct CGSize : IEquatable<CGSize>
    {
        public static readonly CGSize Empty;
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
        public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
        public CGSize(double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
        public CGSize(float width, float height) { Width = width; Height = height; }
        public CGSize(CGSize size) { Width = size.Width; Height = size.Height; }
        public CGSize(CGPoint point) { Width = point.X; Height = point.Y; }
        public bool IsEmpty => Width == 0 && Height == 0;
        public static CGSize Add(CGSize a, CGSize b) => new CGSize(a.Width + b.Width, a.Height + b.Height);
        public static CGSize Subtract(CGSize a, CGSize b) => new CGSize(a.Width - b.Width, a.Height - b.Height);
        public static CGSize operator +(CGSize a, CGSize b) => Add(a, b);
        public static CGSize operator -(CGSize a, CGSize b) => Subtract(a, b);
        public static bool operator ==(CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(CGSize a, CGSize b) => !(a == b);
        public static implicit operator CGSize(System.Drawing.SizeF s) => new CGSize(s.Width, s.Height);
        public static implicit operator CGSize(System.Drawing.Size s) => new CGSize(s.Width, s.Height);
        public System.Drawing.SizeF ToSizeF() => new System.Drawing.SizeF((float)Width, (float)Height);
        public System.Drawing.Size ToSize() => new System.Drawing.Size((int)Width, (int)Height);
        public bool Equals(CGSize other) => this == other;
        public override bool Equals(object obj) => obj is CGSize s && this == s;
        public override int GetHashCode() => Width.GetHashCode() ^ (Height.GetHashCode() << 7);
        public override string ToString() => $"{{Width={Width}, Height={Height}}}";
    }

    [Serializable]
    public struct CGRect : IEquatable<CGRect>
    {
        public static readonly CGRect Empty;
        public nfloat X { get; set; }
        public nfloat Y { get; set; }
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
        public CGRect(double x, double y, double width, double height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
        public CGRect(float x, float y, float width, float height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
        public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height) { }

        public CGPoint Location { get => new CGPoint(X, Y); set { X = value.X; Y = value.Y; } }
        public CGSize Size { get => new CGSize(Width, Height); set { Width = value.Width; Height = value.Height; } }
        public nfloat Left => X;
        public nfloat Top => Y;
        public nfloat Right => X + Width;
        public nfloat Bottom => Y + Height;
        public nfloat MinX => Width < 0 ? X + Width : X;
        public nfloat MaxX => Width < 0 ? X : X + Width;
        public nfloat MidX => X + Width / 2;
        public nfloat MinY => Height < 0 ? Y + Height : Y;
        public nfloat MaxY => Height < 0 ? Y : Y + Height;
        public nfloat MidY => Y + Height / 2;
        public bool IsEmpty => Width <= 0 || Height <= 0;
        public bool IsNull() => this == Empty;
        public bool IsInfinite() => nfloat.IsInfinity(Width) || nfloat.IsInfinity(Height);

        public static CGRect FromLTRB(nfloat left, nfloat top, nfloat right, nfloat bottom) => new CGRect(left, top, right - left, bottom - top);
        public bool Contains(CGPoint pt) => pt.X >= MinX && pt.X < MaxX && pt.Y >= MinY && pt.Y < MaxY;
        public bool Contains(nfloat x, nfloat y) => Contains(new CGPoint(x, y));
        public bool Contains(CGRect r) => r.MinX >= MinX && r.MaxX <= MaxX && r.MinY >= MinY && r.MaxY <= MaxY;
        public bool IntersectsWith(CGRect r) => r.MinX < MaxX && MinX < r.MaxX && r.MinY < MaxY && MinY < r.MaxY;
        public static CGRect Intersect(CGRect a, CGRect b)
        {
            if (!a.IntersectsWith(b)) return Empty;
            return FromLTRB(Max(a.MinX, b.MinX), Max(a.MinY, b.MinY), Min(a.MaxX, b.MaxX), Min(a.MaxY, b.MaxY));
        }
        public void Intersect(CGRect r) => this = Intersect(this, r);
        public static CGRect Union(CGRect a, CGRect b) =>
            FromLTRB(Min(a.MinX, b.MinX), Min(a.MinY, b.MinY), Max(a.MaxX, b.MaxX), Max(a.MaxY, b.MaxY));
        public CGRect UnionWith(CGRect r) => Union(this, r);
        public static CGRect Inflate(CGRect r, nfloat x, nfloat y) => new CGRect(r.X - x, r.Y - y, r.Width + 2 * x, r.Height + 2 * y);
        public void Inflate(nfloat x, nfloat y) => this = Inflate(this, x, y);
        public void Inflate(CGSize size) => Inflate(size.Width, size.Height);
        public CGRect Inset(nfloat dx, nfloat dy) => new CGRect(X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);
        public void Offset(nfloat dx, nfloat dy) { X += dx; Y += dy; }
        public void Offset(CGPoint pos) => Offset(pos.X, pos.Y);
        public CGRect Standardize() => new CGRect(MinX, MinY, Math.Abs((double)Width), Math.Abs((double)Height));
        public CGRect Integral() => FromLTRB((nfloat)Math.Floor((double)MinX), (nfloat)Math.Floor((double)MinY), (nfloat)Math.Ceiling((double)MaxX), (nfloat)Math.Ceiling((double)MaxY));

        static nfloat Min(nfloat a, nfloat b) => a < b ? a : b;
        static nfloat Max(nfloat a, nfloat b) => a > b ? a : b;

        public static bool operator ==(CGRect a, CGRect b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(CGRect a, CGRect b) => !(a == b);
        public static implicit operator CGRect(System.Drawing.RectangleF r) => new CGRect(r.X, r.Y, r.Width, r.Height);
        public static implicit operator CGRect(System.Drawing.Rectangle r) => new CGRect(r.X, r.Y, r.Width, r.Height);
        public System.Drawing.RectangleF ToRectangleF() => new System.Drawing.RectangleF((float)X, (float)Y, (float)Width, (float)Height);
        public bool Equals(CGRect other) => this == other;
        public override bool Equals(object obj) => obj is CGRect r && this == r;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() << 5) ^ (Width.GetHashCode() << 11) ^ (Height.GetHashCode() << 17);
        public override string ToString() => $"{{X={X},Y={Y},Width={Width},Height={Height}}}";
    }
}
