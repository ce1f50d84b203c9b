/*
 * View that can draw a centred image and, when selected, a coloured bar. Clicks raise Activated
 * with the third of the width that was hit. Dragged files are accepted and their URLs passed to
 * DragFiles. DraggingUpdated decides acceptance on each move and can refuse a dragged folder when
 * CanDragDirectory is false, while PerformDragOperation handles the drop itself. Setting
 * IsSelected requests a redraw, and DrawRect reads the selection and line settings on each pass.
 * Cursor switching relies on the tracking area that UpdateTrackingAreas rebuilds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("ActionView")]
    public class ActionView : NSView
    {
        #region Delegates & Events

        /// <summary>
        /// 触发事件
        /// </summary>
        public event ActionViewHandler Activated;
      

        /// <summary>
        /// Public delegate field rather than an event; raised only when a drop yields at least one
        /// URL.
        /// </summary>
        public EventHandler<NSUrl[]> DragFiles;

        #endregion

        #region Properties

        /// <summary>
        /// 图片
        /// </summary>
        public NSImage Image { get; set; } = null;
        public bool AddHandCursor = false;
        public bool CanClick { get; set; } = false;
        public object Object { get; set; } = null;
        private bool _IsSelected = false;

        public bool DrawBottomLine { get; set; } = false;

        /// <summary>
        /// The selected line's colour and thickness; DrawLineRect, when set, is where the line is
        /// drawn instead of across the whole width.
        /// </summary>
        public NSColor LineColor { get; set; } = ThemeColor.LightBlueColor;
        public float LineWidth { get; set; } = 3;
        public CoreGraphics.CGRect DrawLineRect { get; set; } = CoreGraphics.CGRect.Empty;

        /// <summary>
        /// 设置是否开启拖拽功能
        /// </summary>
        public bool CanDragItem
        {
            // Write-only: true registers the view for the file-name pasteboard type, and false
            // unregisters every dragged type.
            set
            {
                if (value)
                {
                    this.RegisterForDraggedTypes(new string[] { AppKit.NSPasteboard.NSFilenamesType.ToString() });
                }
                else
                {
                    UnregisterDraggedTypes();
                }
            }
        }

        /// <summary>
        ///  设置选中状态
        /// </summary>
        public bool IsSelected
        {
            set
            {
                _IsSelected = value;
                this.NeedsDisplay = true;//刷新界面，否则不更新
            }
            get
            {
                return _IsSelected;
            }
        }

        NSTrackingArea _trackingArea = null;

        /// <summary>
        /// Built lazily from the bounds and replaced in UpdateTrackingAreas; the enter and exit
        /// messages it produces drive the hand cursor.
        /// </summary>
        private NSTrackingArea TrackingArea
        {
            set
            {
                _trackingArea = value;
            }
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(this.Bounds,
                                   NSTrackingAreaOptions.MouseEnteredAndExited |
                                   NSTrackingAreaOptions.MouseMoved |
                        NSTrackingAreaOptions.ActiveInActiveApp |
                        NSTrackingAreaOptions.ActiveAlways |
                        NSTrackingAreaOptions.InVisibleRect, this, null);
                        
                }
                return _trackingArea;
            }
        }
        #endregion

        #region Methods

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            this.RemoveTrackingArea(this.TrackingArea);
            this.TrackingArea = null;
            this.AddTrackingArea(this.TrackingArea);
        }


        /// <summary>
        /// Read only by DraggingUpdated; true lets folders be dropped.
        /// </summary>
        public bool CanDragDirectory = true;

        #endregion

        #region 拖拽的处理

        /// <summary>
        /// Offers a copy whenever the pasteboard lists the file-name type, otherwise refuses the
        /// drag.
        /// </summary>
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            if(System.Array.IndexOf(sender.DraggingPasteboard.Types, "NSFilenamesPboardType") >= 0)
            {
                return NSDragOperation.Copy;
            }
            else
            {
                return NSDragOperation.None;

            }
        }

        /// <summary>
        /// Reads a string for the helper's pasteboard key from each item and turns every non-empty
        /// one into a URL. Returns true whenever the file-name type is present, even if no item
        /// produced a URL and so DragFiles was not raised.
        /// </summary>
        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            NSPasteboard pboard = sender.DraggingPasteboard;
            if(System.Array.IndexOf(pboard.Types,"NSFilenamesPboardType") >= 0)
            {
                var files = pboard.PasteboardItems;
                List<NSUrl> urls = new List<NSUrl>();
                for (int i = 0; i < files.Length; i++)
                {
                    string path = files[i].GetStringForType(AirHelper.DraggingPasteboardKey);

                    if (path.IsNotEmpty())
                    {
                        var url = new NSUrl(path);
                        urls.Add(url);
                    }
                }
                if(urls.Count>0 && this.DragFiles != null)
                {
                    this.DragFiles(this, urls.ToArray());
                }
                urls.Clear();
                urls = null; 
                return true;
            }

            return false;
        }

        #region 控制文件文件夹不可拖拽上去

        /// <summary>
        /// Checks only the pasteboard-level string for the helper key, converted to a path. If
        /// folders are disallowed and that path exists as a directory, the drag is refused.
        /// Otherwise the file-name type decides between copy and none.
        /// </summary>
        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            var pboard = sender.DraggingPasteboard;

            var hasFileNames = !(Array.IndexOf(pboard.Types, "NSFilenamesPboardType") < 0);
            var dragingPath = pboard.GetStringForType(AirHelper.DraggingPasteboardKey);
            var dragingDir = "";
            if (dragingPath.IsNotEmpty())
            {
                dragingDir = new NSUrl(dragingPath).Path;
            }
            if (!this.CanDragDirectory && dragingDir.IsNotEmpty() && System.IO.Directory.Exists(dragingDir))
            {
                return NSDragOperation.None;
            }
            else
            {
                if (hasFileNames)
                {
                    return NSDragOperation.Copy;
                }
                else
                {
                    return NSDragOperation.None;
                }
            }
        }


        #endregion
        #endregion

        #region Constructors

        public ActionView()
        {
        }

        public ActionView(IntPtr handle) : base(handle)
        {
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Sets the pointing-hand cursor on entry and the arrow on exit only when AddHandCursor is
        /// true. The empty CursorUpdate keeps the base cursor-update handling from running.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            if (this.AddHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }
            base.MouseEntered(theEvent);
        }

        [Export("cursorUpdate:")]
        public override void CursorUpdate(NSEvent theEvent)
        {

        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (this.AddHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            base.MouseExited(theEvent);
        }

        /// <summary>
        /// Nothing is raised unless CanClick is true and a handler is attached.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            if (this.CanClick && this.Activated != null)
            {
                ActionViewEventArgs args = new ActionViewEventArgs();
                // Converts from window coordinates to this view's. With a width of 90, x up to 30
                // is Left, x from 60 up is Right, and anything between is Middle.
                var location = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                if (location.X <= this.Frame.Width / 3)
                {
                    args.Orietation = RotationOrietation.Left;
                }
                else if (location.X >= this.Frame.Width - (this.Frame.Width / 3))
                {
                    args.Orietation = RotationOrietation.Right;
                }
                else
                {
                    args.Orietation = RotationOrietation.Middle;
                }
                this.Activated(this, args);
            }
        }

        /// <summary>
        /// Chooses the edge for the selection bar when DrawLineRect is empty.
        /// </summary>
        public DrawLineBorder_Enum DrawLine = DrawLineBorder_Enum.Top;

        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    var frame = this.Bounds;
                    if (this.Image != null)
                    {
                        // Draws the whole image at its own size, centred: a 40 by 20 image in 100
                        // by 60 bounds goes at (30, 20), and then ToInt is applied to the
                        // rectangle.
                        var size = this.Image.Size;
                        var fromRect = new CoreGraphics.CGRect(0, 0, size.Width, size.Height);
                        var toRect = (new CoreGraphics.CGRect((frame.Width - size.Width) / 2, (frame.Height - size.Height) / 2, size.Width, size.Height)).ToInt();
                        this.Image.Draw(toRect, fromRect, NSCompositingOperation.SourceOver, 1);
                    }
                    // The bar appears only when both IsSelected and DrawBottomLine are true.
                    if(this.IsSelected)
                    {
                        if (this.DrawBottomLine)
                        {
                            var bottomlineheight = this.LineWidth;
                            var ltrtmargin = 1;
                            CoreGraphics.CGRect toDraw = CoreGraphics.CGRect.Empty;
                            this.LineColor.Set();
                            // A non-empty DrawLineRect overrides DrawLine. Otherwise, with bounds
                            // 100 by 40 and LineWidth 3, Top gives (1, 37, 98, 3) and Bottom gives
                            // (1, 3, 98, 3), inset by one point on each side. Any other DrawLine
                            // value leaves an empty rectangle.
                            if (!this.DrawLineRect.IsEmpty)
                            {
                                toDraw = this.DrawLineRect;
                            }
                            else if (this.DrawLine == DrawLineBorder_Enum.Top)
                            {
                                toDraw = new CoreGraphics.CGRect(ltrtmargin, frame.Height - bottomlineheight, frame.Width - ltrtmargin * 2, bottomlineheight);
                            }
                            else if (this.DrawLine == DrawLineBorder_Enum.Bottom)
                            {
                                toDraw = new CoreGraphics.CGRect(ltrtmargin, bottomlineheight, frame.Width - ltrtmargin * 2, bottomlineheight);
                            }
                            NSBezierPath.FillRect(toDraw);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Drawing errors are logged as warnings rather than passed to AppKit.
                Log.Warning(ex.ToString(), new object[] { nameof(ActionView) + "." + nameof(DrawRect) });
            }
        }
        #endregion

        #region Private Methods

        void ReleaseDesignerOutlets()
        {
        }
        #endregion
    }
}
