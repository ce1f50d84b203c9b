// Stand-in for macOS (Foundation): NSDate, seconds since 2001-01-01 00:00:00 UTC, with Xamarin's
// explicit conversions to and from DateTime.
using System;
using System.Globalization;

namespace Foundation
{
    [Register("NSDate", true)]
    public class NSDate : NSObject
    {
        static readonly DateTime reference = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public NSDate() : this((DateTime.UtcNow - reference).TotalSeconds) { }
        NSDate(double secondsSinceReferenceDate) { SecondsSinceReferenceDate = secondsSinceReferenceDate; }

        public double SecondsSinceReferenceDate { get; }
        public double SecondsSinceNow => SecondsSinceReferenceDate - Now.SecondsSinceReferenceDate;

        public static NSDate Now => new NSDate();
        public static NSDate DistantFuture { get; } = new NSDate(63113904000);

        public static NSDate FromTimeIntervalSinceNow(double secs) => new NSDate(Now.SecondsSinceReferenceDate + secs);

        internal DateTime ToUtcDateTime()
        {
            double max = (DateTime.MaxValue - reference).TotalSeconds, min = (DateTime.MinValue - reference).TotalSeconds;
            if (SecondsSinceReferenceDate >= max) return DateTime.MaxValue;
            if (SecondsSinceReferenceDate <= min) return DateTime.MinValue;
            return reference.AddTicks((long)Math.Round(SecondsSinceReferenceDate * TimeSpan.TicksPerSecond));
        }

        internal static NSDate FromUtcDateTime(DateTime utc)
        {
            if (utc == DateTime.MaxValue) return DistantFuture;
            return new NSDate((utc - reference).Ticks / (double)TimeSpan.TicksPerSecond);
        }

        /// <summary>Xamarin's conversion: a DateTime of unspecified kind counts as UTC.</summary>
        public static explicit operator NSDate(DateTime dt)
            => FromUtcDateTime(dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : DateTime.SpecifyKind(dt, DateTimeKind.Utc));
        public static explicit operator DateTime(NSDate d) => DateTime.SpecifyKind(d.ToUtcDateTime(), DateTimeKind.Utc);

        public override bool IsEqual(NSObject anObject) => anObject is NSDate o && o.SecondsSinceReferenceDate == SecondsSinceReferenceDate;
        public override int GetHashCode() => SecondsSinceReferenceDate.GetHashCode();
        public override nuint GetNativeHash() => (nuint)(ulong)(uint)GetHashCode();
        public override string Description => ToUtcDateTime().ToString("yyyy-MM-dd HH:mm:ss +0000", CultureInfo.InvariantCulture);
    }
}
