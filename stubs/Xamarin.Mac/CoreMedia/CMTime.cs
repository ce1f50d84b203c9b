// Stand-in for macOS (CoreMedia CMTime): a time as value / timescale.
using System;

namespace CoreMedia
{
    public struct CMTime
    {
        public static readonly CMTime Zero = new CMTime(0, 1);
        public static readonly CMTime Invalid = default(CMTime);

        public CMTime(long value, int timescale)
        {
            Value = value;
            TimeScale = timescale;
        }

        public long Value { get; set; }
        public int TimeScale { get; set; }
        public bool IsInvalid => TimeScale == 0;
        public double Seconds => TimeScale == 0 ? double.NaN : (double)Value / TimeScale;
    }
}
