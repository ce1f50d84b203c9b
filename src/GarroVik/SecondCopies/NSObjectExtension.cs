/*
 * Provides small AppKit helpers. They stop a timer and dispose objects with null checks, hide
 * unneeded separators in menus, and find the largest screen width and height. The colour helpers
 * read RGB components and rebuild a colour with a new alpha. ToAlpha depends on GetRgb, so colour
 * models that GetRgb does not read come out black.
 */
using System;
using System.Timers;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public static class NSObjectExtension
    {
        public static void Close(this NSTimer timer)
        {
            if (timer != null)
                timer.Invalidate();
        }

        /// <summary>
        /// 释放NSObject对象
        /// </summary>
        /// <param name="obj">Object.</param>
        public static void DisposeEx(this NSObject obj)
        {
            if (obj != null)
            {
                if (obj.IsEqualOrSubclassOf<NSImage>())
                {
                    // Images are disposed inside their own autorelease pool, so objects
                    // autoreleased during disposal are drained when the pool ends.
                    using (var pool = new NSAutoreleasePool())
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

        public static NSMenu ToHiddenSeparator(this NSMenu menu)
        {
            NSMenuItem quitItem = null;
            // The loop walks the visible items and keeps the last one in quitItem. It hides
            // leading separators and any separator right after a visible separator, and the check
            // after the loop hides a trailing one. Example: sep, A, sep, sep, B, sep leaves A,
            // sep, B. Items already hidden are skipped and never shown again.
            foreach (var item in menu.ItemArray())
            {
                if (item.Hidden == false)
                {
                    if (quitItem != null)
                    {
                        if (item.IsSeparatorItem && quitItem.IsSeparatorItem)
                        {
                            item.Hidden = true;
                        }
                        else
                        {
                            quitItem = item;
                        }
                    }
                    else
                    {
                        if (item.IsSeparatorItem)
                        {
                            item.Hidden = true;
                        }
                        else
                        {
                            quitItem = item;
                        }
                    }
                }
            }
            if (quitItem != null && quitItem.IsSeparatorItem)
            {
                quitItem.Hidden = true;
            }
            return menu;
        }

        public static float MaxWidth(this NSScreen screen)
        {
            // The receiver is ignored and the widest of all screens is returned, or 0 when there
            // are no screens. MaxHeight may come from a different screen than this width.
            float widthMax = 0;
            foreach (var item in NSScreen.Screens)
            {
                if (widthMax < item.Frame.Width)
                {
                    widthMax = (float)item.Frame.Width;
                }
            }
            return widthMax;
        }

        public static float MaxHeight(this NSScreen screen)
        {
            float heightMax = 0;
            foreach (var item in NSScreen.Screens)
            {
                if (heightMax < item.Frame.Height)
                {
                    heightMax = (float)item.Frame.Height;
                }
            }
            return heightMax;
        }

        public static void GetRgb(this NSColor color, out nfloat red, out nfloat green, out nfloat blue)
        {
            nfloat[] rgbs = color.CGColor.Components;
            red = 0.0f;
            green = 0.0f;
            blue = 0.0f;

            // A monochrome space has one shade component, which is copied to all three. Other
            // models, such as CMYK, leave 0, 0, 0, and the alpha component is never read.
            if (color.CGColor.ColorSpace.Model == CGColorSpaceModel.Monochrome)
            {
                red = rgbs[0];
                green = rgbs[0];
                blue = rgbs[0];
            }
            else if (color.CGColor.ColorSpace.Model == CGColorSpaceModel.RGB)
            {
                red = rgbs[0];
                green = rgbs[1];
                blue = rgbs[2];
            }
        }

        public static NSColor ToAlpha(this NSColor color, float alpha)
        {
            nfloat red, green, blue;
            color.GetRgb(out red, out green, out blue);
            // Components are 0..1, so they are scaled to the 0 to 255 that NSColorFromRgb takes.
            return ImageHelper.NSColorFromRgb((int)(red * 255), (int)(green * 255), (int)(blue * 255), alpha);
        }
    }
}
