/*
 * Holds one gesture sample (finger, kind, keep count, points and mouse button) and turns it into
 * MyTouch records. ToList emits a record sequence for the primary point and, when present, for a
 * second point.
 */
using System;
using System.Collections.Generic;

using CoreGraphics;
using System.Windows.Forms;

using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class skGestureRtcArgs
    {
        public int Finger { get; set; }
        public int KeepCs { get; set; }
        public CGPoint Location { get; set; }
        public CGPoint EndLocation { get; set; }
        public CGPoint LocationOther { get; set; }
        public skMouseType Type { get; set; }
        public MouseButtons Button;

        public override string ToString()
        {
            return string.Format("{0} keepCs={1} {2}", Finger.ToString(), Type.ToString(), Location.ToString());
        }
        /// <summary>
        /// Compares only Finger, Type and Location and ignores KeepCs, EndLocation, LocationOther
        /// and Button. As an overload it is not what object.Equals or default collection lookups
        /// call.
        /// </summary>
        public bool Equals(skGestureRtcArgs other)
        {
            return other.Finger == Finger
                && other.Type == Type
                && other.Location == Location;
        }

        /// <summary>
        /// Emits five records per point in a fixed order: kind, keep count, pointer id, X and Y.
        /// Kind goes through GetTouch's default branch as one byte. The first point always uses id
        /// 0. Coordinates are truncated to int and encoded in 2 bytes.
        /// </summary>
        public List<byte> ToList()
        {
            List<byte> ResultCs = new List<byte>();

            try
            {
                ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_KIND, (int)Type));
                ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_KEEP_CS, KeepCs));
                ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_ID, 0));
                ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_X, (int)Location.X));
                ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_Y, (int)Location.Y));

                // The second point, with id 1, is added only when LocationOther differs from
                // CGPoint.Empty, so a second finger at exactly (0, 0) is not sent.
                if (LocationOther != CGPoint.Empty)
                {
                    ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_KIND, (int)Type));
                    ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_KEEP_CS, KeepCs));
                    ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_ID, 1));
                    ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_X, (int)LocationOther.X));
                    ResultCs.AddRange(MyTouch.GetTouch(skTouchType.TOUCH_Y, (int)LocationOther.Y));
                    Console.WriteLine(string.Format("{0} {1} p1{2} p2{3}",
                                                    Type.ToString(), KeepCs,
                                                    Location.ToString(),
                                                    LocationOther.ToString()));
                }
            }
            catch (System.Exception e)
            {
                // The exception is logged and the records built so far are still returned, so the
                // caller may receive a partial list.
                Common.LogException(e, "ToList");
            }

            return ResultCs;
        }
    }
}
