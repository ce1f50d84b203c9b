using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
    public static class NSObjectExtension
    {
        /// <summary>
        /// 定时器运行
        /// </summary>
        /// <param name="timer"></param>
        /// <param name="runLoopMode"></param>
        public static void Run(this NSTimer timer, NSRunLoopMode runLoopMode = NSRunLoopMode.Common)
        {
            // The timer is added to the current thread's run loop in the common modes by default.
            NSRunLoop.Current.AddTimer(timer, runLoopMode);
        }

        /// <summary>
        /// 定时器关闭
        /// </summary>
        /// <param name="timer"></param>
        public static void Close(this NSTimer timer)
        {
            // Null-safe; once a timer is invalidated it cannot be run again.
            timer?.Invalidate();
        }

        /// <summary>
        /// 清理对象
        /// </summary>
        /// <param name="obj"></param>
        public static void DisposeEx(this NSObject obj)
        {
            if (obj != null)
            {
                // Images are disposed inside their own autorelease pool, which drains any objects
                // released during disposal right away.
                if (obj.IsEqualOrSubclassOf<NSImage>())
                {
                    using (new NSAutoreleasePool())
                    {
                        obj.Dispose();
                    }
                }
                else
                {
                    obj.Dispose();
                }
            }
        }

        /// <summary>
        /// 关闭菜单
        /// </summary>
        /// <param name="menu"></param>
        public static void Close(this NSMenu menu)
        {
            menu?.CancelTracking();
        }

        /// <summary>
        /// 去除菜单当中多余的分隔符
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public static NSMenu ToHiddenSeparator(this NSMenu menu)
        {
            // This holds the last visible item seen, whether a separator or not, so runs of
            // separators collapse to one.
            NSMenuItem lastSeparatorItem = null;
            foreach (var item in menu.ItemArray())
            {
                if (item.Hidden==false)
                {
                    if (lastSeparatorItem != null)
                    {
                        if (item.IsSeparatorItem && lastSeparatorItem.IsSeparatorItem)
                        {
                            item.Hidden = true;
                        }
                        else
                        {
                            lastSeparatorItem = item;
                        }
                    }
                    else
                    {
                        // A separator before any visible item is hidden, so the menu never starts
                        // with one.
                        if (item.IsSeparatorItem)
                        {
                            item.Hidden = true;
                        }
                        else
                        {
                            lastSeparatorItem = item;
                        }
                    }
                }
            }
            // A separator left as the last visible item is hidden, so the menu never ends with
            // one.
            if (lastSeparatorItem != null && lastSeparatorItem.IsSeparatorItem == true)
            {
                lastSeparatorItem.Hidden = true;
            }
            return menu;
        }

        /// <summary>
        /// The screen argument is unused; this gives the widest frame among all screens, or 0 if
        /// there are none.
        /// </summary>
        public static float MaxWidth(this NSScreen screen)
        {
            float width=0;
            foreach (var scr in NSScreen.Screens)
            {
                if (width < scr.Frame.Width)
                {
                    width =(float)scr.Frame.Width;
                }
            }
            return width;
        }

        /// <summary>
        /// The screen argument is unused; this gives the tallest frame among all screens, or 0 if
        /// there are none.
        /// </summary>
        public static float MaxHeight(this NSScreen screen)
        {
            float height=0;
            foreach (var scr in NSScreen.Screens)
            {
                if (height < scr.Frame.Height)
                {
                    height = (float)scr.Frame.Height;
                }
            }
            return height;
        }

        /// <summary>
        /// Only the monochrome and RGB colour models are read; any other model gives 0, 0, 0.
        /// </summary>
        public static void GetRgb(this NSColor color, out nfloat red, out nfloat green, out nfloat blue)
        {
            nfloat[] nfloats = color.CGColor.Components;
            red = 0;
            green = 0;
            blue = 0;
            if (color.CGColor.ColorSpace.Model==CGColorSpaceModel.Monochrome)
            {
                red = nfloats[0];
                green = nfloats[0];
                blue = nfloats[0];
            }
            if (color.CGColor.ColorSpace.Model == CGColorSpaceModel.RGB)
            {
                red = nfloats[0];
                green = nfloats[1];
                blue = nfloats[2];
            }
        }

        public static NSColor ToAlpha(this NSColor color,float alpha)
        {
            nfloat red, green, blue;
            color.GetRgb(out red,out green,out blue);
            // Components are turned into 0 to 255 integers by truncating, so for example 0.999
            // gives 254.
            return ThemeColor.FromRgb((int)(red * 255),(int)(green * 255),(int)(blue * 255),alpha);
        }

        /// <summary>
        /// The Windows key (virtual-key code) of the key a key event pressed, from its Mac key code,
        /// so a remote computer gets the same key whatever the keyboard layout gives as text. A key
        /// with no Windows counterpart (e.g. fn) gives 0.
        /// </summary>
        public static System.Windows.Forms.Keys GetKeyData(this NSEvent theEvent)
        {
            int key;
            return macKeyToWindowsKey.TryGetValue(theEvent.KeyCode, out key) ? (System.Windows.Forms.Keys)key : 0;
        }

        // Mac key code (HIToolbox kVK_*) to Windows virtual-key code.
        static readonly System.Collections.Generic.Dictionary<ushort, int> macKeyToWindowsKey = new System.Collections.Generic.Dictionary<ushort, int>
        {
            // letters (VK 'A'..'Z')
            {0x00, 0x41}, {0x0B, 0x42}, {0x08, 0x43}, {0x02, 0x44}, {0x0E, 0x45}, {0x03, 0x46}, {0x05, 0x47},
            {0x04, 0x48}, {0x22, 0x49}, {0x26, 0x4A}, {0x28, 0x4B}, {0x25, 0x4C}, {0x2E, 0x4D}, {0x2D, 0x4E},
            {0x1F, 0x4F}, {0x23, 0x50}, {0x0C, 0x51}, {0x0F, 0x52}, {0x01, 0x53}, {0x11, 0x54}, {0x20, 0x55},
            {0x09, 0x56}, {0x0D, 0x57}, {0x07, 0x58}, {0x10, 0x59}, {0x06, 0x5A},
            // digits (VK '0'..'9')
            {0x1D, 0x30}, {0x12, 0x31}, {0x13, 0x32}, {0x14, 0x33}, {0x15, 0x34}, {0x17, 0x35}, {0x16, 0x36},
            {0x1A, 0x37}, {0x1C, 0x38}, {0x19, 0x39},
            // punctuation (OEM keys of a US layout)
            {0x18, 0xBB}, {0x1B, 0xBD}, {0x21, 0xDB}, {0x1E, 0xDD}, {0x2A, 0xDC}, {0x29, 0xBA}, {0x27, 0xDE},
            {0x2B, 0xBC}, {0x2F, 0xBE}, {0x2C, 0xBF}, {0x32, 0xC0},
            // editing and navigation: Return, Tab, Space, Backspace, Escape, forward Delete, Help/Insert,
            // Home, End, Page Up, Page Down, arrows
            {0x24, 0x0D}, {0x30, 0x09}, {0x31, 0x20}, {0x33, 0x08}, {0x35, 0x1B}, {0x75, 0x2E}, {0x72, 0x2D},
            {0x73, 0x24}, {0x77, 0x23}, {0x74, 0x21}, {0x79, 0x22}, {0x7B, 0x25}, {0x7E, 0x26}, {0x7C, 0x27},
            {0x7D, 0x28},
            // modifiers: Command (Windows key), Shift, Caps Lock, Option (Alt), Control, right-hand ones
            {0x37, 0x5B}, {0x36, 0x5C}, {0x38, 0x10}, {0x3C, 0x10}, {0x39, 0x14}, {0x3A, 0x12}, {0x3D, 0x12},
            {0x3B, 0x11}, {0x3E, 0x11},
            // function keys F1..F20
            {0x7A, 0x70}, {0x78, 0x71}, {0x63, 0x72}, {0x76, 0x73}, {0x60, 0x74}, {0x61, 0x75}, {0x62, 0x76},
            {0x64, 0x77}, {0x65, 0x78}, {0x6D, 0x79}, {0x67, 0x7A}, {0x6F, 0x7B}, {0x69, 0x7C}, {0x6B, 0x7D},
            {0x71, 0x7E}, {0x6A, 0x7F}, {0x40, 0x80}, {0x4F, 0x81}, {0x50, 0x82}, {0x5A, 0x83},
            // keypad: 0..9, . * + / - Enter Clear =
            {0x52, 0x60}, {0x53, 0x61}, {0x54, 0x62}, {0x55, 0x63}, {0x56, 0x64}, {0x57, 0x65}, {0x58, 0x66},
            {0x59, 0x67}, {0x5B, 0x68}, {0x5C, 0x69}, {0x41, 0x6E}, {0x43, 0x6A}, {0x45, 0x6B}, {0x4B, 0x6F},
            {0x4E, 0x6D}, {0x4C, 0x0D}, {0x47, 0x0C}, {0x51, 0xBB},
        };
    }
}
