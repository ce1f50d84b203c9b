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
        public static void Run(this NSTimer timer, NSRunLoopMode runLoopMode = NSRunLoopMode.ModalPanel)
        {
            // The timer is added to the current thread's run loop in ModalPanel mode by default.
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
    }
}
