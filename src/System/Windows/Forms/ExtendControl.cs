/*
 * Adds Windows Forms style helpers to AppKit views: running delegates on the main thread, adding
 * or removing subviews, and docking or anchoring a view inside its superview. SetDock places the
 * frame and then calls SetAnchor, which turns anchor flags into an autoresizing mask. Both read
 * the shared static IsWindowAnchor flag, which changes how Top and Bottom map onto AppKit's
 * vertical axis. It should therefore be set before docking or anchoring, because changing it later
 * does not update masks already applied.
 */
using System;
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

using System.Drawing;

using CoreGraphics;
using AppKit;
using Foundation;
namespace System.Windows.Forms
{
    public static class ExtendControl
    {
        /// <summary>
        /// Process-wide setting: when true, a Top dock or anchor is placed at or pinned to the
        /// superview's largest y values, and Bottom to y = 0.
        /// </summary>
        private static bool isWindowAnchor;

        private static readonly AnchorStyles anchorAll = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

        public static bool IsWindowAnchor
        {
            get
            {
                return isWindowAnchor;
            }
            set
            {
                isWindowAnchor = value;
            }
        }

        public static AnchorStyles AnchorAll
        {
            get
            {
                return anchorAll;
            }
        }
		/// <summary>
		/// Runs the delegate with no arguments on the main thread and waits for it to finish, so
		/// objReturn already holds its result when returned.
		/// </summary>
		public static object Invoke(this NSView view, Delegate method)
		{
			object objReturn = null;
            NSBundle.MainBundle.InvokeOnMainThread(delegate {
                objReturn = method.DynamicInvoke(null);
            });
            return objReturn;
		}
        public static object Invoke (this NSView view, Delegate method, params object[] args)
        {
            object objReturn = null;
            NSBundle.MainBundle.InvokeOnMainThread (delegate {
                objReturn = method.DynamicInvoke (args);
            });
            return objReturn;
        }
		/// <summary>
		/// Queues the delegate on the main thread and returns at once. The delegate's return value
		/// is later stored in AsyncState, and IsCompleted turns true after that. No wait handle is
		/// assigned here, so callers poll IsCompleted instead of waiting on AsyncWaitHandle.
		/// </summary>
		public static IAsyncResult BeginInvoke(this NSView view, Delegate method)
		{
			ViewAsyncResult result = new ViewAsyncResult();
            NSBundle.MainBundle.BeginInvokeOnMainThread(delegate {
                result.AsyncState = method.DynamicInvoke(null);
                result.IsCompleted = true;
            });
            return result;
		}
        public static IAsyncResult BeginInvoke (this NSView view, Delegate method, params object[] args)
        {
            ViewAsyncResult result = new ViewAsyncResult ();
            NSBundle.MainBundle.BeginInvokeOnMainThread (delegate {
                result.AsyncState = method.DynamicInvoke (args);
                result.IsCompleted = true;
            });
            return result;
        }

        /// <summary>
        /// Adds the subview to the first view in the array only; a null or empty array leaves
        /// subView unattached.
        /// </summary>
        public static void Add(this NSView[] viewArray, NSView subView)
        {
            if (viewArray != null && viewArray.Length > 0)
            {
                viewArray[0].AddSubview(subView);
            }
        }

        /// <summary>
        /// Detaches subView from whatever superview it has, without consulting the array.
        /// </summary>
        public static void Remove(this NSView[] viewArray, NSView subView)
        {
            subView.RemoveFromSuperview();
        }


        /// <summary>
        /// Docks the item to one edge or fills the superview by setting the frame directly. It
        /// keeps the item's own width for Left/Right and its own height for Top/Bottom, then
        /// anchors it so it follows later resizes. Example with IsWindowAnchor true, a superview
        /// 400 high and an item 30 high: Top is swapped to Bottom, the origin becomes (0, 370), and
        /// the anchor is Top, giving MinYMargin.
        /// </summary>
        public static void SetDock(this NSView item, DockStyle dock)
        {
            if (item.Superview == null || dock == DockStyle.None) return;

            if (IsWindowAnchor)
            {
                if (dock == DockStyle.Top)
                {
                    dock = DockStyle.Bottom;
                }
                else if (dock == DockStyle.Bottom)
                {
                    dock = DockStyle.Top;
                }
            }

            switch (dock)
            {
                case DockStyle.Left:
                    item.Frame = new CGRect(CGPoint.Empty, new CGSize(item.Frame.Width, item.Superview.Frame.Height));
                    SetAnchor(item, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
                    break;
                case DockStyle.Right:
                    item.Frame = new CGRect(new CGPoint(item.Superview.Frame.Width - item.Frame.Width, 0), new CGSize(item.Frame.Width, item.Superview.Frame.Height));
                    SetAnchor(item, AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right);
                    break;
                case DockStyle.Top:
                    item.Frame = new CGRect(CGPoint.Empty, new CGSize(item.Superview.Frame.Width, item.Frame.Height));
                    SetAnchor(item, (IsWindowAnchor ? AnchorStyles.Bottom : AnchorStyles.Top) | AnchorStyles.Left | AnchorStyles.Right);
                    break;
                case DockStyle.Bottom:
                    item.Frame = new CGRect(new CGPoint(0, item.Superview.Frame.Height - item.Frame.Height), new CGSize(item.Superview.Frame.Width, item.Frame.Height));
                    SetAnchor(item, (IsWindowAnchor ? AnchorStyles.Top : AnchorStyles.Bottom) | AnchorStyles.Left | AnchorStyles.Right);
                    break;
                case DockStyle.Fill:
                    item.Frame = new CGRect(CGPoint.Empty, item.Superview.Frame.Size);
                    SetAnchor(item, AnchorAll);
                    break;
            }
        }

        /// <summary>
        /// Left plus Right makes the width follow the superview. Left alone makes the right margin
        /// flexible so the left edge stays put, and Right alone does the reverse. Vertical flags
        /// work the same way, but which margin Top or Bottom frees depends on IsWindowAnchor. The
        /// new mask replaces any earlier one.
        /// </summary>
        public static void SetAnchor(this NSView item, AnchorStyles value)
        {
            NSViewResizingMask mask = NSViewResizingMask.NotSizable;
            if ((value & AnchorStyles.Left) == AnchorStyles.Left && (value & AnchorStyles.Right) == AnchorStyles.Right)
            {
                mask |= NSViewResizingMask.WidthSizable;
            }
            else
            {
                if ((value & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    mask |= NSViewResizingMask.MaxXMargin;
                }
                if ((value & AnchorStyles.Right) == AnchorStyles.Right)
                {
                    mask |= NSViewResizingMask.MinXMargin;
                }
            }
            if ((value & AnchorStyles.Bottom) == AnchorStyles.Bottom && (value & AnchorStyles.Top) == AnchorStyles.Top)
            {
                mask |= NSViewResizingMask.HeightSizable;
            }
            else
            {
                if ((value & AnchorStyles.Bottom) == AnchorStyles.Bottom)
                {
                    if (IsWindowAnchor)
                    {
                        mask |= NSViewResizingMask.MaxYMargin;
                    }
                    else
                    {
                        mask |= NSViewResizingMask.MinYMargin;
                    }
                }

                if ((value & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    if (IsWindowAnchor)
                    {
                        mask |= NSViewResizingMask.MinYMargin;
                    }
                    else
                    {
                        mask |= NSViewResizingMask.MaxYMargin;
                    }
                }
            }

            item.AutoresizingMask = mask;

            
        }
    }
}
