/*
 * Static extension helpers for an AppKit app: finding, removing and reordering child views by
 * identifier, z-order changes made by reassigning a parent's Subviews array, point and rect
 * conversion between views, windows, screens and a top-left-origin virtual screen space, nfloat
 * rounding, JSON and plist text, NSImage encoding and rotation, file rename and directory copy,
 * and loose enum-name matching. Several image and coordinate methods check NSThread.IsMain and,
 * off the main thread, call themselves again inside InvokeOnMainThread, so the caller receives the
 * value computed on the main thread. The identifier lookups compare against GetName, which reads
 * NSView.Identifier, so children must be tagged with SetName for them to match. The file-path Save
 * overloads all end in the overload taking an NSBitmapImageFileType, which rasterizes through
 * NSBitmapImageRep inside an autorelease pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using Foundation;
using CoreGraphics;
using AppKit;
using MobileCoreServices;
using ImageIO;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 辅助类
    /// </summary>
    public static partial class ClassExtend3
    {
        #region SystemNative_Rename
        /// <summary>
        /// Binds to the runtime's native rename shim; SetLastError keeps the OS error code
        /// available through Marshal after the call, though Rename below reads File.Exists instead
        /// of the returned int.
        /// </summary>
        [DllImport("System.Native", EntryPoint = "SystemNative_Rename", SetLastError = true)]
        private extern static int SystemNative_Rename(string oldPath, string newPath);
        #endregion

        #region NSView
        /// <summary>
        /// 是否包含某一个子元素
        /// </summary>
        /// <param name="parent">父元素</param>
        /// <returns>处理后的结果</returns>
        public static bool Contains(this NSView parent, NSView subView)
        {
            // Searches direct children only; a grandchild is not found. A null subView returns
            // false without walking Subviews.
            bool blnReturn = false;
            if (subView != null)
            {
                // Stops at the first child that compares equal with ==.
                foreach (var item in parent.Subviews)
                {
                    if (item == subView)
                    {
                        blnReturn = true;
                        break;
                    }
                }
            }
            return blnReturn;
        }

        /// <summary>
        /// 获取名称
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static string GetName(this NSView view)
        {
            // Identifier is the only name store these helpers use; ContainsKey, GetItem and
            // RemoveItem all match against it with exact, case-sensitive string equality.
            return view.Identifier;
        }

        /// <summary>
        /// 设置名称
        /// </summary>
        /// <param name="view">元素</param>
        public static void SetName(this NSView view, string strName)
        {
            view.Identifier = strName;
        }

        /// <summary>
        /// 子元素是否存在
        /// </summary>
        /// <param name="parent">父元素</param>
        /// <returns>处理后的结果</returns>
        public static bool ContainsKey(this NSView parent, string identify)
        {
            // Only direct children are checked. Because string == is used, a null key matches a
            // child whose Identifier is null.
            bool blnReturn = false;
            foreach (var item in parent.Subviews)
            {
                if (item.GetName() == identify)
                {
                    blnReturn = true;
                    break;
                }
            }
            return blnReturn;
        }

        /// <summary>
        /// 查找子元素
        /// </summary>
        /// <param name="parent">父元素</param>
        /// <returns>处理后的结果</returns>
        public static NSView GetItem(this NSView parent, string identify)
        {
            NSView returnView = null;
            // Off the main thread the lookup is re-run synchronously on the main thread; the
            // delegate writes the captured returnView, which is read only after InvokeOnMainThread
            // returns.
            if (NSThread.IsMain == false)
            {
                parent.InvokeOnMainThread(delegate
                {
                    returnView = parent.GetItem(identify);
                });
            }
            else
            {
                foreach (var item in parent.Subviews)
                {
                    if (item.GetName() == identify)
                    {
                        // A match on a scroll view yields its DocumentView, so a caller that named
                        // the scroll view gets the content view inside it; this can be null if no
                        // document view is set.
                        if (item is NSScrollView)
                        {
                            returnView = (item as NSScrollView).DocumentView as NSView;
                            break;
                        }
                        else
                        {
                            returnView = item;
                            break;
                        }
                    }
                }
            }

            return returnView;
        }

        /// <summary>
        /// 移除子元素
        /// </summary>
        /// <param name="parent">父元素</param>
        /// <returns>处理后的结果</returns>
        public static bool RemoveItem(this NSView parent, string identify)
        {
            // Only the first child with the identifier is removed; returning straight after
            // RemoveFromSuperview stops the loop once the hierarchy has changed, and further
            // children with the same name stay.
            foreach (var item in parent.Subviews)
            {
                if (item.GetName() == identify)
                {
                    item.RemoveFromSuperview();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取子元素索引
        /// </summary>
        /// <param name="child">子元素</param>
        /// <returns>索引(不存在返回-1)</returns>
        public static int GetChildIndex(this NSView parent, NSView child, bool throwException = false)
        {
            // The index is the position in Subviews, which runs back to front in drawing order.
            // Example: children [A, B, C] and child C gives 2; a view that is not a direct child
            // gives -1.
            int index = -1;
            int i = 0;
            foreach (NSView item in parent.Subviews)
            {
                if (item == child)
                {
                    index = i;
                    break;
                }
                i++;
            }
            return index;
        }

        /// <summary>
        /// 设置子元素索引
        /// </summary>
        /// <param name="parent">父元素</param>
        /// <returns>处理后的结果</returns>
        public static bool SetChildIndex(this NSView parent, NSView child, int index)
        {
            // Returns false only for a null child; otherwise the child ends up at the clamped
            // index among the parent's children and true is returned.
            bool isSuccess = false;

            if (child != null)
            {
                // ls collects every other child in order; i counts only those, so when the child
                // is reached i equals its current position.
                List<NSView> ls = new List<NSView>();

                bool blnFind = false;
                int i = 0;
                foreach (NSView item in parent.Subviews)
                {
                    if (item == child)
                    {
                        blnFind = true;
                        // Already at the requested position: return without touching the
                        // hierarchy. Example: [A, B, C], child B, index 1 returns here.
                        if (i == index)
                        {
                            isSuccess = true;
                            return isSuccess;
                        }
                        // The child itself is left out of ls so it can be reinserted at the new
                        // position below.
                        continue;
                    }
                    ls.Add(item);
                    i++;
                }
                // A child from elsewhere is detached from its old superview and added to this
                // parent first, so it belongs to parent before the Subviews array is replaced.
                if (!blnFind)
                {
                    if (child.Superview != null)
                    {
                        child.RemoveFromSuperview();
                    }
                    parent.AddSubview(child);
                }

                // Out-of-range indexes are clamped to 0..ls.Count. Example: [A, B, C], child C,
                // index 9 becomes 2 and the order stays [A, B, C]; index -3 becomes 0 giving [C,
                // A, B].
                if (index < 0)
                {
                    index = 0;
                }
                else if (index > ls.Count)
                {
                    index = ls.Count;
                }

                ls.Insert(index, child);
                // Assigning the whole array both reorders and sets membership, so the order in ls
                // becomes the drawing order.
                parent.Subviews = ls.ToArray();
                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// 当前空间所在的屏幕
        /// </summary>
        /// <param name="frame">区域</param>
        /// <returns>处理后的结果</returns>
        public static NSScreen IntersectScreen(CGRect frame)
        {
            // MainScreen is the fallback when no screen's frame intersects the rect; when the rect
            // spans several screens the first in Screens order wins.
            NSScreen matchScreen = NSScreen.MainScreen;

            foreach (NSScreen item in NSScreen.Screens)
            {
                if (item.Frame.IntersectsWith(frame))
                {
                    matchScreen = item;
                    break;
                }
            }

            return matchScreen;
        }
        public static NSScreen IntersectScreen(this NSView view)
        {
            // A null view, or one not in a window, passes CGRect.Empty to the rect overload.
            CGRect frame = CGRect.Empty;
            if (view != null)
            {
                if (view.Window != null)
                {
                    frame = view.Window.Frame;
                }
            }
            return IntersectScreen(frame);
        }
        public static NSScreen IntersectScreen(this NSWindow win)
        {
            return IntersectScreen(win.Frame);
        }

        /// <summary>
        /// 显示到最前面
        /// </summary>
        /// <param name="view">元素</param>
        public static void BringToFront(this NSView view, Type typeSubViewHide = null)
        {
            // A null view is ignored; a view without a superview is still un-hidden before
            // returning.
            if (view == null)
            {
                return;
            }
            view.Hidden = false;

            if (view.Superview == null)
            {
                return;
            }

            // For a document view hosted in clip view inside scroll view, the scroll view is the
            // sibling that must move, so the reordering and the optional hiding below act on it.
            if (view.Superview != null && view.Superview is NSClipView && view.Superview.Superview != null && view.Superview.Superview is NSScrollView)
            {
                view = view.Superview.Superview;
            }
            // Rebuilds the sibling list with the view appended last; the last entry in Subviews is
            // drawn on top.
            List<NSView> ls = new List<NSView>();
            foreach (NSView item in view.Superview.Subviews)
            {
                if (item != view)
                {
                    ls.Add(item);
                }
            }
            ls.Add(view);

            view.Superview.Subviews = ls.ToArray();

            // Hides direct subviews whose type equals typeSubViewHide or derives from it. When
            // view was replaced by its scroll view above, these are the scroll view's own
            // subviews.
            if (typeSubViewHide != null)
            {
                foreach (NSView subView in view.Subviews)
                {
                    Type subViewType = subView.GetType();
                    if (subViewType == typeSubViewHide || subViewType.IsSubclassOf(typeSubViewHide))
                    {
                        subView.Hidden = true;
                    }
                }
            }
        }
        /// <summary>
        /// Unlike BringToFront, the sibling order is kept: every sibling except the view (or its
        /// enclosing scroll view) is hidden and that one is shown.
        /// </summary>
        public static void BringToFrontVisible(this AppKit.NSView view)
        {
            if (view == null)
            {
                return;
            }
            view.Hidden = false;

            if (view.Superview == null)
            {
                return;
            }

            if (view.Superview != null && view.Superview is AppKit.NSClipView && view.Superview.Superview != null && view.Superview.Superview is AppKit.NSScrollView)
            {
                view = view.Superview.Superview;
            }
            foreach (AppKit.NSView subView in view.Superview.Subviews)
            {
                subView.Hidden = (subView != view);
            }
        }
        /// <summary>
        /// 显示到最后面
        /// </summary>
        /// <param name="item">元素</param>
        public static void SendToBack(this NSView item)
        {
            // Null items and items without a superview are ignored.
            if (item == null || item.Superview == null)
            {
                return;
            }
            List<NSView> ls = new List<NSView>();
            // Putting the item first in the array draws it beneath all its siblings; the others
            // keep their relative order.
            ls.Add(item);
            foreach (NSView view in item.Superview.Subviews)
            {
                if (view != item)
                {
                    ls.Add(view);
                }
            }
            item.Superview.Subviews = ls.ToArray();
            ls.Clear();
        }

        /// <summary>
        /// 清空子项
        /// </summary>
        /// <param name="item">元素</param>
        public static void ClearSubView(this NSView item)
        {
            if (item == null)
            {
                return;
            }
            // Removes each direct child from this view; their own children go with them.
            foreach (NSView view in item.Subviews)
            {
                view.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// 获取指定元素当前坐标
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint LocationInView(this NSView view, NSView specifyView, CGPoint locationInSpecifyView)
        {
            // Converts from specifyView's coordinate space into this view's; a null specifyView
            // means window base coordinates, as in AppKit's convertPoint:fromView:.
            return view.ConvertPointFromView(locationInSpecifyView, specifyView);
        }

        /// <summary>
        /// 转换到虚拟屏幕坐标
        /// </summary>
        /// <param name="posInScreen">屏幕坐标</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint PointToVirtualScreen(this CGPoint posInScreen)
        {
            CGPoint pos = CGPoint.Empty;
            // Marshals to the main thread synchronously via NSBundle.MainBundle, so pos holds the
            // result when this returns.
            if (NSThread.IsMain == false)
            {
                NSBundle.MainBundle.InvokeOnMainThread(delegate
                {
                    pos = PointToVirtualScreen(posInScreen);
                });
            }
            else
            {
                // MainScreen is used unless a screen has its frame origin at (0,0), which is then
                // the reference screen.
                NSScreen currentScreen = NSScreen.MainScreen;
                //所有屏幕范围
                nfloat left = 0, right = 0, top = 0, bottom = 0;
                // Builds the union of all screen frames; the bounds start at 0, so the union
                // always contains the origin. Top is the smallest Y and Bottom the largest, since
                // CGRect.Top is Y and Bottom is Y + Height.
                foreach (NSScreen screen in NSScreen.Screens)
                {
                    if (screen.Frame.Left < left) left = screen.Frame.Left;
                    if (screen.Frame.Right > right) right = screen.Frame.Right;
                    if (screen.Frame.Top < top) top = screen.Frame.Top;
                    if (screen.Frame.Bottom > bottom) bottom = screen.Frame.Bottom;
                    if (screen.Frame.X == 0 && screen.Frame.Y == 0)
                    {
                        currentScreen = screen;
                    }
                }
                nfloat height = bottom - top;
                // Flips Y from AppKit's bottom-up screen space to a top-down one; X is unchanged.
                // Example: one 1920x1080 screen gives top 0, bottom 1080, height 1080, so Y 1000
                // becomes 1080 - 1000 + 0 = 80. With a second screen reaching down to Y -200,
                // height is 1280 and Y 1000 becomes 1280 - 1200 + 0 = 80.
                pos = new CGPoint(posInScreen.X, height - (posInScreen.Y - top) + (currentScreen.Frame.Bottom - bottom));
            }
            return pos;
        }
        /// <summary>
        /// 转换到虚拟屏幕坐标
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint PointToVirtualScreen(this NSView view, CGPoint posInView)
        {
            CGPoint pos = CGPoint.Empty;
            if (NSThread.IsMain == false)
            {
                NSBundle.MainBundle.InvokeOnMainThread(delegate
                {
                    pos = PointToVirtualScreen(view, posInView);
                });
            }
            else
            {
                // Goes view to screen with PointToScreen, then screen to the flipped virtual
                // space.
                CGPoint posInScreen = view.PointToScreen(posInView);
                pos = posInScreen.PointToVirtualScreen();
            }
            return pos;
        }

        /// <summary>
        /// 转换到屏幕坐标
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint PointToScreen(this NSView view, CGPoint posInView)
        {
            // A null view or one without a window returns the input point unchanged.
            CGPoint retVal = posInView;
            if (view != null && view.Window != null)
            {
                // The point is first expressed in the content view's space, then offset by the
                // screen position of the window's origin. Example: content point (110, 220) and
                // window origin on screen (300, 400) give (410, 620).
                retVal = view.ConvertPointToView(posInView, view.Window.ContentView);
                CGPoint posInWindow = view.Window.ConvertPointToScreen(CGPoint.Empty);
                retVal = new CGPoint(posInWindow.X + retVal.X, posInWindow.Y + retVal.Y);
            }
            return retVal;
        }

        /// <summary>
        /// 转换屏幕坐标到相对view位置
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint PointFromScreen(this NSView view, CGPoint posInSceen)
        {
            // Without a window this returns CGPoint.Empty, whereas PointToScreen returns its
            // input.
            CGPoint retVal = CGPoint.Empty;
            if (view != null && view.Window != null)
            {
                // Screen to window base coordinates, then converted from the content view's space
                // into this view's.
                CGPoint posInWindow = view.Window.ConvertPointFromScreen(posInSceen);
                retVal = view.Window.ContentView.ConvertPointToView(posInWindow, view);
            }
            return retVal;
        }

        /// <summary>
        /// 获取事件位置
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint LocationInView(this NSView view, NSEvent theEvent)
        {
            // A null fromView converts from window base coordinates, which is where
            // LocationInWindow of the event is expressed.
            return view.ConvertPointFromView(theEvent.LocationInWindow, null);
        }

        /// <summary>
        /// 获取事件位置
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint LocationInView(this NSEvent theEvent, NSView view)
        {
            return view.ConvertPointFromView(theEvent.LocationInWindow, null);
        }

        /// <summary>
        /// 获取事件位置
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint LocationInWindow(this NSEvent theEvent, NSView view)
        {
            // After converting into the view, Y is measured from the top of the view's frame.
            // Example: frame height 300 and converted Y 50 give 250.
            CGPoint pos = view.ConvertPointFromView(theEvent.LocationInWindow, null);
            pos = new CGPoint(pos.X, view.Frame.Height - pos.Y);
            return pos;
        }

        /// <summary>
        /// 获取指定位置在本view的位置
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint LocationInView(this NSView view, CGPoint locationInWindow)
        {
            return view.ConvertPointFromView(locationInWindow, null);
        }

        /// <summary>
        /// 获取当前在window中位置
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGPoint LocationInWindow(this NSView view, CGPoint locationInCurrentView)
        {
            // Walks up the superview chain adding each frame origin, starting with the view
            // itself; for a scroll view the visible rect origin is subtracted to undo scrolling.
            // Example: (5, 5) in a view at frame (10, 20) whose ancestors sit at (0, 0) gives (15,
            // 25).
            CGPoint pos = locationInCurrentView;
            NSView wView = view;
            while (wView != null)
            {
                pos.X += wView.Frame.X;
                pos.Y += wView.Frame.Y;
                if (wView is NSScrollView)
                {
                    CGRect rcVisibleRect = (wView as NSScrollView).DocumentVisibleRect;
                    pos.Y -= rcVisibleRect.Y;
                    pos.X -= rcVisibleRect.X;
                }
                wView = wView.Superview;
            }
            return pos;
        }

        /// <summary>
        /// 获取指定位置在本view的位置
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGRect RectInView(this NSView view, NSView specifyView, CGRect rectInSpecifyView)
        {
            return view.ConvertRectFromView(rectInSpecifyView, specifyView);
        }

        /// <summary>
        /// 获取当前在window中区域
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static CGRect RectInWindow(this NSView view, CGRect rectInCurrentView)
        {
            // Same walk as LocationInWindow for the rect origin; the size is passed through
            // unchanged.
            CGPoint startLocation = rectInCurrentView.Location;
            NSView wView = view;
            while (wView != null)
            {
                startLocation.X += wView.Frame.X;
                startLocation.Y += wView.Frame.Y;
                if (wView is NSScrollView)
                {
                    CGRect rcVisibleRect = (wView as NSScrollView).DocumentVisibleRect;
                    startLocation.X -= rcVisibleRect.X;
                    // At a scroll view Y is rewritten as visible height minus the offset inside
                    // the visible rect. Example: visible rect Y 100, height 400 and accumulated Y
                    // 150 give 400 - 50 = 350.
                    startLocation.Y = (rcVisibleRect.Height - (startLocation.Y - rcVisibleRect.Y));
                }
                wView = wView.Superview;
            }

            return new CGRect(startLocation, rectInCurrentView.Size);
        }

        /// <summary>
        /// 本控件获取了焦点
        /// </summary>
        /// <param name="view">元素</param>
        /// <returns>处理后的结果</returns>
        public static bool IsFocused(this NSView view)
        {
            // True only when the window's FirstResponder is this exact view object.
            if (view.Window == null || view.Window.FirstResponder != view)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取焦点
        /// </summary>
        /// <param name="item">元素</param>
        public static void Focus(this NSView item)
        {
            if ((item == null))
            {
                return;
            }
            // When the view is in a window and not yet first responder, the window is asked to
            // make it so; otherwise, including when it already is first responder or has no
            // window, BecomeFirstResponder is called on it directly.
            if ((item.Window != null) && item.Window.FirstResponder != item)
            {
                item.Window.MakeFirstResponder(item);
            }
            else
            {
                item.BecomeFirstResponder();
            }
        }

        /// <summary>
        /// 失去焦点
        /// </summary>
        /// <param name="item">元素</param>
        public static void LostFocus(this NSView item)
        {
            if (item == null)
            {
                return;
            }

            if (item.Window != null)
            {
                // MakeFirstResponder(null) makes the window itself first responder, so focus is
                // taken from whichever view held it, not only from item.
                item.Window.MakeFirstResponder(null);
            }
            else
            {
                item.ResignFirstResponder();
            }
        }

        /// <summary>
        /// 获取所在窗体（顶级View）
        /// </summary>
        /// <param name="item">元素</param>
        /// <returns>处理后的结果</returns>
        public static NSView GetTopView(this NSView item)
        {
            NSView view = item;
            // Returns the outermost ancestor, which for a view in a window can lie above the
            // window's ContentView.
            while (view.Superview != null)
            {
                view = view.Superview;
            }
            return view;
        }
        #endregion

        #region nfloat
        /// <summary>
        /// 先获取到double类型，再将double类型转换为int类型
        /// </summary>
        /// <param name="num">一个数字</param>
        /// <returns>处理后的结果</returns>
        public static int ToInt(this nfloat num)
        {
            // Convert.ToInt32 on a double rounds to nearest with ties to even: 2.5 gives 2, 3.5
            // gives 4; values outside the int range throw OverflowException.
            return Convert.ToInt32((double)num);
        }
        /// <summary>
        /// 先获取到double类型，再将double类型转换为long类型
        /// </summary>
        /// <param name="num">一个数字</param>
        /// <returns>处理后的结果</returns>
        public static long ToLong(this nfloat num)
        {
            // Same rounding as ToInt, to the long range.
            return Convert.ToInt64((double)num);
        }
        /// <summary>
        /// 先获取到double类型，再将double类型转换为single类型
        /// </summary>
        /// <param name="num">一个数字</param>
        /// <returns>处理后的结果</returns>
        public static float ToSingle(this nfloat num)
        {
            // Narrows to single precision, so large or very precise values lose digits.
            return Convert.ToSingle((double)num);
        }
        /// <summary>
        /// 先获取到double类型，再将double类型转换为double类型
        /// </summary>
        /// <param name="num">一个数字</param>
        /// <returns>处理后的结果</returns>
        public static double ToDouble(this nfloat num)
        {
            return Convert.ToDouble((double)num);
        }
        /// <summary>
        /// 先获取到double类型，再向上取整将double类型转换为int类型
        /// </summary>
        /// <param name="num">一个数字</param>
        /// <returns>处理后的结果</returns>
        public static int ToCeilingInt(this nfloat num)
        {
            // Ceiling is taken on a decimal, so Convert.ToDecimal throws OverflowException for
            // NaN, infinity or values past the decimal range. Examples: 2.1 gives 3, -2.1 gives
            // -2.
            return Convert.ToInt32(Math.Ceiling(Convert.ToDecimal((double)num)));
        }
        /// <summary>
        /// 先获取到double类型，再向上取整将double类型转换为long类型
        /// </summary>
        /// <param name="num">一个数字</param>
        /// <returns>处理后的结果</returns>
        public static long ToCeiling(this nfloat num)
        {
            // Same ceiling path as ToCeilingInt with a long result.
            return Convert.ToInt64(Math.Ceiling(Convert.ToDecimal((double)num)));
        }

        /// <summary>
        /// 先获取到double类型，再向下取整将double类型转换为int类型
        /// </summary>
        /// <param name="num">一个数字</param>
        /// <returns>处理后的结果</returns>
        public static int ToFloorInt(this nfloat num)
        {
            // Floor through decimal: 2.9 gives 2, -2.1 gives -3.
            return Convert.ToInt32(Math.Floor(Convert.ToDecimal((double)num)));
        }
        /// <summary>
        /// 先获取到double类型，再向下取整将double类型转换为long类型
        /// </summary>
        /// <param name="num">一个数字</param>
        /// <returns>处理后的结果</returns>
        public static long ToFloor(this nfloat num)
        {
            // Same floor path as ToFloorInt with a long result.
            return Convert.ToInt64(Math.Floor(Convert.ToDecimal((double)num)));
        }
        #endregion

        #region NSObject
        /// <summary>
        /// 转换为Json字符串
        /// </summary>
        /// <param name="objValue">配置对象</param>
        /// <returns>处理后的结果</returns>
        public static string ToJson(this NSObject objValue)
        {
            // Returns an empty string for a null object, a serialization error or any caught
            // exception; errors are only written to the console.
            string result = string.Empty;
            try
            {
                if (objValue == null)
                {
                    return result;
                }
                NSError err = null;
                // PrettyPrinted produces indented JSON; the object must hold only types
                // NSJsonSerialization accepts.
                NSData outputData = NSJsonSerialization.Serialize(objValue, NSJsonWritingOptions.PrettyPrinted, out err);
                if (err != null)
                {
                    Console.WriteLine(string.Format("生成Json数据错误！", err.LocalizedDescription));
                    err.Dispose();
                    return result;
                }
                // The NSString from the UTF-8 bytes is converted to a managed string before
                // outputData is disposed.
                result = NSString.FromData(outputData, NSStringEncoding.UTF8);
                if (outputData != null)
                {
                    outputData.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 转换为plist字符串
        /// </summary>
        /// <param name="objValue">配置对象</param>
        /// <returns>转换后的字符串</returns>
        public static string ToPlist(this NSObject objValue)
        {
            // Same contract as ToJson: empty string on null, error or exception.
            string result = string.Empty;
            try
            {
                if (objValue == null)
                {
                    return result;
                }
                NSError err = null;
                // Serializes to XML property list format, so the returned text is plist XML.
                NSData outputData = NSPropertyListSerialization.DataWithPropertyList(objValue, NSPropertyListFormat.Xml, out err);
                if (err != null)
                {
                    Console.WriteLine(string.Format("生成Json数据错误！", err.LocalizedDescription));
                    err.Dispose();
                    return result;
                }
                result = NSString.FromData(outputData, NSStringEncoding.UTF8);
                if (outputData != null)
                {
                    outputData.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return result;
        }
        #endregion

        #region NSImage
        /// <summary>
        /// 保存NSImage为图片文件
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="imgFile">保存文件路径</param>
        /// <returns>保存是否成功</returns>
        public static bool Save(this NSImage img, string imgFile)
        {
            // GetExtension keeps the leading dot and the extension is uppercased before
            // comparison, so case in the file name does not matter.
            string ext = Path.GetExtension(imgFile).ToUpper();
            // PNG stays the format when there is no extension or none of the five compared strings
            // matches.
            NSBitmapImageFileType imgType = NSBitmapImageFileType.Png;
            if (ext == E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306040))
            {
                imgType = NSBitmapImageFileType.Jpeg;
            }
            else if (ext == E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306052))
            {
                imgType = NSBitmapImageFileType.Png;
            }
            else if (ext == E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306064))
            {
                imgType = NSBitmapImageFileType.Bmp;
            }
            else if (ext == E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306076))
            {
                imgType = NSBitmapImageFileType.Gif;
            }
            else if (ext == E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306088))
            {
                imgType = NSBitmapImageFileType.Tiff;
            }

            // Delegates to the overload taking NSBitmapImageFileType, which does the encoding and
            // writing.
            return img.Save(imgFile, imgType);
        }

        /// <summary>
        /// 保存NSImage为图片文件
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="imgFile">保存文件路径</param>
        /// <param name="imgType">图片类型</param>
        /// <returns>保存是否成功</returns>
        public static bool Save(this NSImage img, string imgFile, System.Drawing.Imaging.ImageFormat imgType)
        {
            // Matches the format's ToString text to a member name through ConvertEnumType; known
            // formats print their names. Example: "Png" matches Png exactly, while "Emf" matches
            // nothing in any pass and falls back to Jpeg.
            NSBitmapImageFileType imgSaveType = ConvertEnumType<NSBitmapImageFileType>(typeof(NSBitmapImageFileType), imgType.ToString(), NSBitmapImageFileType.Jpeg);
            return img.Save(imgFile, imgSaveType);
        }

        /// <summary>
        /// 保存NSImage为图片文件
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="imgFile">保存文件路径</param>
        /// <param name="imgType">图片类型</param>
        /// <returns>保存是否成功</returns>
        public static bool Save(this NSImage img, string imgFile, NSBitmapImageFileType imgType)
        {
            bool blnResult = false;
            try
            {
                // Off the main thread the same call is queued with BeginInvokeOnMainThread, which
                // does not wait for it to run.
                if (NSThread.IsMain == false)
                {
                    NSBundle.MainBundle.BeginInvokeOnMainThread(delegate
                    {
                        blnResult = img.Save(imgFile, imgType);
                    });
                }
                else
                {
                    // A null or empty path returns false before any directory or image work.
                    if (string.IsNullOrEmpty(imgFile))
                    {
                        return blnResult;
                    }
                    // Makes sure the target directory exists before writing.
                    Folder.CheckFolder(Path.GetDirectoryName(imgFile));

                    using (NSAutoreleasePool pool = new NSAutoreleasePool())
                    {
                        // LockFocus makes the image the current drawing context so the rect
                        // initializer captures its pixels; UnlockFocus must follow before anything
                        // else draws.
                        img.LockFocus();
                        NSBitmapImageRep imagerep = new NSBitmapImageRep(new CGRect(0, 0, img.Size.Width, img.Size.Height));
                        img.UnlockFocus();
                        NSData imgData = imagerep.RepresentationUsingTypeProperties(imgType);
                        // The second argument asks NSData to write atomically, through a temporary
                        // file that replaces the target.
                        blnResult = imgData.Save(imgFile, true);

                        imgData.Dispose();
                        imagerep.Dispose();
                    }
                    // blnResult holds the result of imgData.Save.
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the method returns false.
                Utility.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306102));
            }
            return blnResult;
        }

        /// <summary>
        /// 保存NSImage为图片文件
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="ms">保存流</param>
        /// <param name="imgFormat">图片格式</param>
        /// <param name="useBeginInvoke">使用异步处理</param>
        public static void Save(this NSImage img, MemoryStream ms, System.Drawing.Imaging.ImageFormat imgFormat, bool useBeginInvoke = true)
        {
            try
            {
                if (NSThread.IsMain == false)
                {
                    // useBeginInvoke picks between queuing the work without waiting and running it
                    // synchronously on the main thread.
                    if (useBeginInvoke)
                    {
                        NSBundle.MainBundle.BeginInvokeOnMainThread(delegate
                        {
                            img.Save(ms, imgFormat);
                        });
                    }
                    else
                    {
                        NSBundle.MainBundle.InvokeOnMainThread(delegate
                        {
                            img.Save(ms, imgFormat);
                        });
                    }
                }
                else
                {
                    if (ms == null)
                    {
                        ms = new MemoryStream();
                    }

                    // PNG is used for any format other than Jpeg, Tiff, Bmp or Gif.
                    NSBitmapImageFileType imgSaveType = NSBitmapImageFileType.Png;
                    if (imgFormat == System.Drawing.Imaging.ImageFormat.Jpeg)
                    {
                        imgSaveType = NSBitmapImageFileType.Jpeg;
                    }
                    else if (imgFormat == System.Drawing.Imaging.ImageFormat.Tiff)
                    {
                        imgSaveType = NSBitmapImageFileType.Tiff;
                    }
                    else if (imgFormat == System.Drawing.Imaging.ImageFormat.Bmp)
                    {
                        imgSaveType = NSBitmapImageFileType.Bmp;
                    }
                    else if (imgFormat == System.Drawing.Imaging.ImageFormat.Gif)
                    {
                        imgSaveType = NSBitmapImageFileType.Gif;
                    }

                    using (NSAutoreleasePool pool = new NSAutoreleasePool())
                    {
                        img.LockFocus();
                        NSBitmapImageRep imagerep = new NSBitmapImageRep(new CGRect(0, 0, img.Size.Width, img.Size.Height));
                        img.UnlockFocus();
                        NSData imgData = imagerep.RepresentationUsingTypeProperties(imgSaveType);
                        var b = imgData.ToArray();
                        // Writing restarts at the beginning of the stream, so the encoded bytes
                        // overwrite from offset 0 and the position ends after the last byte
                        // written.
                        ms.Seek(0, SeekOrigin.Begin);
                        ms.Write(b, 0, b.Length);

                        imgData.Dispose();
                        imagerep.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; the stream may be partly written.
                Utility.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306142));
            }
        }

        /// <summary>
        /// 保存NSImage为图片文件
        /// </summary>
        /// <param name="img">图片</param>
        /// <param name="imgType">图片格式</param>
        /// <returns>保存流</returns>
        public static MemoryStream Save(this NSImage img, NSBitmapImageFileType imgType)
        {
            MemoryStream ms = null;
            try
            {
                // Runs synchronously on the main thread when called elsewhere, so ms is set when
                // this returns.
                if (NSThread.IsMain == false)
                {
                    NSBundle.MainBundle.InvokeOnMainThread(delegate
                    {
                        ms = img.Save(imgType);
                    });
                }
                else
                {
                    using (NSAutoreleasePool pool = new NSAutoreleasePool())
                    {
                        img.LockFocus();
                        NSBitmapImageRep imagerep = new NSBitmapImageRep(new CGRect(0, 0, img.Size.Width, img.Size.Height));
                        img.UnlockFocus();
                        NSData imgData = imagerep.RepresentationUsingTypeProperties(imgType);
                        // A MemoryStream built over a byte array is positioned at 0 and cannot
                        // grow.
                        ms = new MemoryStream(imgData.ToArray());

                        imgData.Dispose();
                        imagerep.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the method returns null.
                Utility.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306142));
            }
            return ms;
        }

        /// <summary>
        /// 将NSImage转换为NSData
        /// </summary>
        /// <param name="img">图片</param>
        /// <returns>NSData</returns>
        public static NSData ToNSData(this NSImage img)
        {
            if (img == null)
            {
                return null;
            }
            // Encodes the image's representations as TIFF; a null image returns null.
            return img.AsTiff();
        }

        /// <summary>
        /// 将NSImage转换为NSBitmapImageRep
        /// </summary>
        /// <param name="img">图片</param>
        /// <returns>NSBitmapImageRep</returns>
        public static NSBitmapImageRep ToNSBitmap(this NSImage img)
        {
            NSBitmapImageRep bitmap = null;
            try
            {
                // Runs synchronously on the main thread when called from another thread.
                if (NSThread.IsMain == false)
                {
                    NSBundle.MainBundle.InvokeOnMainThread(delegate
                    {
                        bitmap = img.ToNSBitmap();
                    });
                }
                else
                {
                    if (img == null)
                    {
                        return bitmap;
                    }
                    using (NSAutoreleasePool pool = new NSAutoreleasePool())
                    {
                        // Round-trips through TIFF data to build a bitmap representation; the
                        // temporary data is disposed once the rep exists.
                        NSData data = img.AsTiff();
                        bitmap = new NSBitmapImageRep(data);
                        data.Dispose();
                        data = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and null is returned.
                Utility.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306172));
            }
            return bitmap;
        }

        /// <summary>
        /// 将指定的Image对象按指定的旋转和翻转类型进行旋转和翻转。
        /// </summary>
        /// <param name="rotateFlipType">如果需要旋转前进行翻转，指定 .NET Framework 枚举值以进行旋转和市镇</param>
        /// <returns>新的图像</returns>
        public static NSImage RotateFlip(this NSImage sourceImage, System.Drawing.RotateFlipType rotateFlipType)
        {
            nfloat degree = 0;
            // The mapping passes the enum member names through as they stand. Any flip value, and
            // RotateNoneFlipNone, lands in the default case and yields an unrotated clone.
            switch (rotateFlipType)
            {
                // RotateFlipType's rotations are clockwise while RotateByDegrees turns
                // counterclockwise, so Rotate270 maps to 90 and Rotate90 maps to 270.
                case System.Drawing.RotateFlipType.Rotate270FlipNone:
                    degree = 90;//旋转90度
                    break;
                case System.Drawing.RotateFlipType.Rotate180FlipNone:
                    degree = 180;//旋转180度
                    break;
                case System.Drawing.RotateFlipType.Rotate90FlipNone:
                    degree = 270;//旋转270度
                    break;
                default:
                    degree = 0;
                    break;
            }

            return sourceImage.RotateFlip(degree);
        }

        /// <summary>
        /// 将指定的Image对象按指定的度数进行旋转和翻转。
        /// </summary>
        /// <param name="sourceImage">当前图片</param>
        /// <param name="degree">旋转角度</param>
        /// <returns>新的图像</returns>
        public static NSImage RotateFlip(this NSImage sourceImage, nfloat degree)
        {
            NSImage img = null;
            try
            {
                // 原始需要角度的长和宽
                nfloat width = sourceImage.Size.Width;// 原始需要角度的长和宽
                nfloat height = sourceImage.Size.Height;// 原始需要角度的长和宽
                nfloat newWidth = width;// 旋转后的图片长宽
                nfloat newHeight = height;// 旋转后的图片长宽
                // The angle is truncated to int before the remainder, and the remainder keeps the
                // sign. Example: 45.7 becomes 45, 450 becomes 90, -90 stays -90.
                degree = (nfloat)((int)degree % 360);//360度相当于没有旋转
                if (degree != 0)
                {
                    // 计算旋转以后的图片长宽
                    if (degree <= 90)
                    {
                        newWidth = height;
                        newHeight = width;
                        degree = 90;
                    }
                    else if (degree <= 180)
                    {
                        degree = 180;
                    }
                    else if (degree <= 270)
                    {
                        newWidth = height;
                        newHeight = width;
                        degree = 270;
                    }
                    else if (degree <= 360)
                    {
                        degree = 360;
                    }
                }

                // Zero and a full turn return a TIFF copy through Clone, which is null for an
                // invalid image.
                if (degree == 0 || degree == 360)
                {
                    //未旋转
                    img = sourceImage.Clone();
                    return img;
                }
                // The new canvas already has the rotated size; drawing into it happens between
                // LockFocus and UnlockFocus.
                img = new NSImage(new CGSize(newWidth, newHeight));
                img.LockFocus();
                NSAffineTransform rotation = new NSAffineTransform();//创建一个单位矩阵的变换对象
                // Translate to the centre, rotate, translate back: the net transform rotates
                // around the canvas centre, and Concat applies it to the focused context.
                rotation.Translate(0.5f * newWidth, 0.5f * newHeight);//会创建一个平移变换矩阵,这个矩阵的径向的偏移量是width/2，纬向的偏移量是height/2 

                rotation.RotateByDegrees(degree);
                rotation.Translate(-0.5f * newWidth, -0.5f * newHeight);
                rotation.Concat();
                //将图片进行旋转，然后在拷贝到新的内存区域上
                CGRect fromRect = new CGRect(0, 0, width, height);//裁剪框
                CGRect toRect = CGRect.Empty;//输出框
                if (degree == 180)
                {
                    toRect = new CGRect(0, 0, width, height);
                }
                else
                {
                    // Offsets the unrotated-size rect so its centre sits on the canvas centre.
                    // Example: 200x100 source on a 100x200 canvas gives x -50, y 50; rotating
                    // about (50, 100) maps it onto 0..100 by 0..200.
                    toRect = new CGRect(0.5f * (newWidth - newHeight), 0.5f * (newHeight - newWidth), width, height);
                }
                // Copy replaces destination pixels instead of blending, at full opacity.
                sourceImage.DrawInRect(toRect, fromRect, NSCompositingOperation.Copy, 1);
                img.UnlockFocus();
                rotation.Dispose();
            }
            catch (Exception ex)
            {
                // Exceptions are logged; img is returned as far as it got, or null.
                Utility.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306214));
            }
            return img;
        }

        /// <summary>
        /// 克隆Image对象。
        /// </summary>
        /// <param name="img">图片</param>
        /// <returns>新的图像</returns>
        public static NSImage Clone(this NSImage img)
        {
            // Null or invalid images give null; otherwise a new NSImage is built from the TIFF
            // encoding, so it does not share representations with the source.
            if (img == null)
            {
                return null;
            }
            if (!img.IsValid)
            {
                return null;
            }
            return new NSImage(img.AsTiff());
        }

        /// <summary>
        /// 将图片转换成位图
        /// </summary>
        /// <param name="img">图片</param>
        /// <returns>位图</returns>
        public static NSImage ToBitmap(this NSImage img)
        {
            // Returns the same instance with no conversion.
            return img;
        }

        /// <summary>
        /// 判断NSImage是否Gif动画
        /// </summary>
        /// <param name="img">图片</param>
        /// <returns>是否Gif图片</returns>
        public static bool IsGif(this NSImage img)
        {
            // GetImageType probes the image re-encoded as TIFF, which no longer tells the format it
            // was loaded from; a bitmap read from a GIF keeps the GIF's frame count.
            return img != null && img.Representations().Any(rep => (rep as NSBitmapImageRep)?.ValueForProperty(NSBitmapImageRep.FrameCount) != null);
        }

        /// <summary>
        /// 获取图片类型
        /// </summary>
        /// <param name="img">图片</param>
        /// <returns>图片类型</returns>
        public static string GetImageType(this NSImage img)
        {
            // Returns the type identifier ImageIO reports for the TIFF data from AsTiff, or an
            // empty string when img is null or no image source can be created.
            string imgType = string.Empty;
            //https://developer.apple.com/library/content/documentation/GraphicsImaging/Conceptual/ImageIOGuide/introduction/introduction.html
            if (img != null)
            {
                using (NSData data = img.AsTiff())
                {
                    using (CGImageSource cgimgSource = CGImageSource.FromData(data))
                    {
                        if (cgimgSource != null)
                        {
                            imgType = cgimgSource.TypeIdentifier;
                        }
                    }
                }
            }
            return imgType;
        }

        /// <summary>
        /// 在目标区域中绘制当前图像表示。此方法考虑了图像表示的分辨率。
        /// </summary>
        /// <param name="imageRep">当前图片</param>
        /// <param name="dstSpacePortionRect">用于显示的区域</param>
        /// <param name="srcSpacePortionRect">用于绘制的区域</param>
        /// <param name="op">合并方式</param>
        /// <param name="requestedAlpha">透明度</param>
        /// <param name="respectContextIsFlipped">遵从上下文翻转</param>
        public static void DrawInRect(this NSImageRep imageRep, CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, float requestedAlpha = 1, bool respectContextIsFlipped = true)
        {
            // A null rep is ignored; no hints dictionary is passed, and alpha and flip handling
            // use the defaults unless given.
            if (imageRep == null)
            {
                return;
            }
            imageRep.DrawInRect(dstSpacePortionRect, srcSpacePortionRect, op, requestedAlpha, respectContextIsFlipped, null);
        }
        #endregion

        #region 文件操作
        /// <summary>
        /// 复制文件名
        /// </summary>
        /// <param name="oldPath">旧文件名</param>
        /// <param name="newPath">新文件名</param>
        /// <returns>是否成功</returns>
        public static bool Rename(string oldPath, string newPath)
        {
            // The result is File.Exists(newPath) after the call, not the native return code, so it
            // is true whenever a file is present at newPath afterwards.
            SystemNative_Rename(oldPath, newPath);
            return File.Exists(newPath);
        }
        /// <summary>
        /// 复制文件夹到目标文件夹（子文件夹也复制）
        /// </summary>
        /// <param name="dirSrc">源目录</param>
        /// <param name="dirDes">目标目录</param>
        public static void CopyDirectory(string dirSrc, string dirDes)
        {
            // A missing source directory makes this a no-op.
            if (!Directory.Exists(dirSrc))
            {
                return;
            }
            // The copy goes into a folder named after the source inside dirDes. Example: "/a/src"
            // into "/b" gives "/b/src". A source path ending in a separator has an empty file
            // name, so its contents go straight into dirDes.
            string dirPath = Path.Combine(dirDes, Path.GetFileName(dirSrc));

            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            string[] files = Directory.GetFiles(dirSrc);
            foreach (string fileSrc in files)
            {
                string fileDes = Path.Combine(dirPath, Path.GetFileName(fileSrc));
                // File.Copy without overwrite throws if the target file exists; exceptions
                // propagate and leave a partial copy.
                File.Copy(fileSrc, fileDes);
            }
            string[] dirs = Directory.GetDirectories(dirSrc);
            foreach (string subDirSrc in dirs)
            {
                // Passing dirPath as the destination reproduces the nested folder structure level
                // by level.
                CopyDirectory(subDirSrc, dirPath);
            }
        }
        #endregion

        /// <summary>
        /// 显存泄露问题
        /// 修复cgcolorref
        /// </summary>
        public static CGColor ToCGColor(this NSColor c)
        {
            // On OS versions below the one parsed from the fetched string, a new CGColor is built
            // from the RGBA components; GetRgba only works for colors in an RGB-compatible color
            // space.
            if (Utility.OSVersion < new Version(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(306238)))
            {
                nfloat r = 0, g = 0, b = 0, a = 0;
                c.GetRgba(out r, out g, out b, out a);
                return new CGColor(r, g, b, a);
            }
            return c.CGColor;
        }

        /// <summary>
        /// 将CGRect中各参数先用Math.Ceiling转为上入取整，再返回到CGRect里
        /// </summary>
        /// <param name="rect">CGRect对象</param>
        /// <returns>新生成的CGRect对象</returns>
        public static CGRect ToInt(this CGRect rect)
        {
            // Each field is rounded up on its own. Example: (1.2, 2.7, 10.1, 5.0) gives (2, 3, 11,
            // 5).
            return new CGRect(Math.Ceiling((double)rect.Left), Math.Ceiling((double)rect.Top), Math.Ceiling((double)rect.Width), Math.Ceiling((double)rect.Height));
        }
        /// <summary>
        /// 将CGPoint中各参数先用Math.Ceiling转为上入取整，再返回到CGPoint里
        /// </summary>
        /// <param name="point">CGPoint对象</param>
        /// <returns>新生成的CGPoint对象</returns>
        public static CGPoint ToInt(this CGPoint point)
        {
            // Rounds each coordinate up: (1.2, -1.5) gives (2, -1).
            return new CGPoint(Math.Ceiling((double)point.X), Math.Ceiling((double)point.Y));
        }
        /// <summary>
        /// 将CGSize中各参数先用Math.Ceiling转为上入取整，再返回到CGSize里
        /// </summary>
        /// <param name="size">CGSize对象</param>
        /// <param name="appendWidth">追加宽度</param>
        /// <returns>新生成的CGSize对象</returns>
        public static CGSize ToInt(this CGSize size, int appendWidth = 0)
        {
            // appendWidth is added after rounding up. Example: (10.2, 4.1) with 3 gives (14, 5).
            return new CGSize(Math.Ceiling((double)size.Width) + appendWidth, Math.Ceiling((double)size.Height));
        }

        /// <summary>
        /// 转换枚举类型
        /// </summary>
        /// <param name="t">枚举</param>
        /// <param name="enumValue">枚举值</param>
        /// <param name="defaultValue">默认从枚举</param>
        /// <returns>匹配成功的枚举值</returns>
        public static T ConvertEnumType<T>(Type t, string enumValue, T defaultValue)
        {
            // Falls back to defaultValue when t is null, enumValue is null or empty, or all three
            // passes fail. The (T)e casts throw InvalidCastException when T is not the enum type
            // t.
            T tFind = defaultValue;
            if (t != null && !string.IsNullOrEmpty(enumValue))
            {
                string strFind = string.Empty;
                // Pass one: exact member name, ignoring case. Enum.GetValues orders members by
                // value, so the first match in that order wins.
                foreach (var e in Enum.GetValues(t))
                {
                    if (e.ToString().Equals(enumValue, StringComparison.OrdinalIgnoreCase))
                    {
                        strFind = e.ToString();
                        tFind = (T)e;
                        break;
                    }
                }
                if (string.IsNullOrEmpty(strFind))
                {
                    // Pass two: first member whose lowercased name contains the input. Example:
                    // for NSBitmapImageFileType, "jpe" matches Jpeg before Jpeg2000.
                    enumValue = enumValue.ToLower();
                    foreach (var e in Enum.GetValues(t))
                    {
                        if (e.ToString().ToLower().Contains(enumValue))
                        {
                            strFind = e.ToString();
                            tFind = (T)e;
                            break;
                        }
                    }
                }
                if (string.IsNullOrEmpty(strFind))
                {
                    // Pass three: first member whose lowercased name occurs inside the input.
                    // Example: "image/png" matches Png, while "jpg" finds no member and returns
                    // defaultValue.
                    foreach (var e in Enum.GetValues(t))
                    {
                        if (enumValue.Contains(e.ToString().ToLower()))
                        {
                            strFind = e.ToString();
                            tFind = (T)e;
                            break;
                        }
                    }
                }
            }
            return tFind;
        }
    }
}
