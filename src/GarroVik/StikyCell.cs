/*
 * Models the entries of a device-information list as NSObject instances, each with a title, a
 * value, an icon and kind flags. The base constructor empties the text and clears the flags. Each
 * subclass constructor then runs after it and sets its own kind flag, and the title and value
 * variants can also set IsChidren.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public class AirDeviceInfo : NSObject
    {
        public string Title { get; set; }

        public string Value { get; set; }

        public bool DrawLine { get; set; }

        public string Index { get; set; }

        public bool IsTitle { get; set; }

        public bool IsGroup { get; set; }

        public bool IsValue { get; set; }

        public bool IsSeparator { get; set; }

        public bool IsChidren { get; set; }

        public NSImage Icon { get; set; }

        public AirDeviceInfo() : base()
        {
            Value = "";
            Title = "";
            // Index is the string form of DateTimeHelper.CurrentUnixMilliseconds, read during
            // construction, so its value depends on when the object is created.
            Index = DateTimeHelper.CurrentUnixMilliseconds.ToString();
            IsTitle = false;
            DrawLine = false;
            IsSeparator = false;
            IsChidren = false;
        }
    }

    public class AirDeviceInfoTitle : AirDeviceInfo
    {
        public AirDeviceInfoTitle() : base()
        {
            IsTitle = true;
        }
        /// <summary>
        /// The isChidren argument is copied as given, while the parameterless form leaves IsChidren
        /// false from the base constructor.
        /// </summary>
        public AirDeviceInfoTitle(bool isChidren) : base()
        {
            IsChidren = isChidren;
            IsTitle = true;
        }
    }

    public class AirDeviceInfoValue : AirDeviceInfo
    {
        public AirDeviceInfoValue() : base()
        {
            IsValue = true;
        }
        public AirDeviceInfoValue(bool isChidren) : base()
        {
            IsValue = true;
            IsChidren = isChidren;
        }
    }

    public class AirDeviceInfoGroup : AirDeviceInfo
    {
        public AirDeviceInfoGroup() : base()
        {
            IsGroup = true;
        }
    }

    public class AirDeviceInfoSeparator : AirDeviceInfo
    {
        public AirDeviceInfoSeparator() : base()
        {
            IsSeparator = true;
        }
    }
}
