/*
 * Holds four pointer-sized values built from longs; the three-argument constructor sets the fourth
 * to zero, and a platform flag decides whether each value keeps all 64 bits or is cut to 32.
 */
using System;

namespace App.Native
{
    internal class NativeQuad
    {
        public IntPtr FirstValue = default;

        public IntPtr ThirdValue = default;

        public IntPtr SecondValue = default;

        public IntPtr FourthValue = default;

        /// <summary>
        /// Leaves all four values at IntPtr.Zero.
        /// </summary>
        public NativeQuad()
        {
        }

        public NativeQuad(long a, long b, long c)
            : this(a, b, c, 0L)
        {
        }

        public NativeQuad(long a, long b, long c, long e)
        {
            if (quameVik.CoreFoundation.Common.IsX64)
            {
                FirstValue = new IntPtr(a);
                SecondValue = new IntPtr(b);
                ThirdValue = new IntPtr(c);
                FourthValue = new IntPtr(e);
            }
            else
            {
                // The int cast keeps only the low 32 bits, so 4294967301 becomes 5.
                FirstValue = new IntPtr((int)a);
                SecondValue = new IntPtr((int)b);
                ThirdValue = new IntPtr((int)c);
                FourthValue = new IntPtr((int)e);
            }
        }
    }
}
