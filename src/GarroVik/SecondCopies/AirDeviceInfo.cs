/*
 * Holds one row of device information: a title, a value and display flags. A new row starts with
 * empty text and both flags off, and Index is set to the current Unix time in milliseconds as a
 * string.
 */
using System;
using Foundation;

namespace GarroVik
{
    public class AirDeviceInfo : NSObject
    {
        public string Title { get; set; }
        public string Value { get; set; }

        public bool DrawLine { get; set; }

        public string Index { get; set; }

        public bool IsGroup { get; set; }

        public AirDeviceInfo()
        {
            Title = "";
            Value = "";
            Index = DateTimeHelper.CurrentUnixMilliseconds.ToString();
            IsGroup = false;
            DrawLine = false;
        }
    }
}
