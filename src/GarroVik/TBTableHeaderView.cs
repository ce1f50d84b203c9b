/*
 * Replaces each column's header cell with a TBTableHeaderCell that paints its own background, sort
 * arrow, title and borders, and turns header clicks into sort toggles that are forwarded to the
 * table's or outline's delegate. MouseDown records the pressed column, MouseExited and
 * MouseEntered suspend and restore the press, and MouseUp completes a click only when the mouse is
 * released over the same column. An optional frame-change observer on another view recomputes
 * CanDrawFrame, which the cells check before drawing anything. The title font and text attributes
 * are built lazily on this view and shared by all its cells.
 */
using System;
using System.Linq;

using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
    [Register("TBTableHeaderView")]
    public class TBTableHeaderView : NSTableHeaderView
    {

        /// <summary>
        /// Column under the last MouseDown that was not a resize, or -1 when the press missed every
        /// column.
        /// </summary>
        nint _currentColumn = -1;
        /// <summary>
        /// True between a press on a column and its matching release; _isMouseExit holds the press
        /// while the pointer is outside the view.
        /// </summary>
        private bool _isMouseDown = false;
        private bool _isMouseExit = false;
        string _viewName = "";
        private NSFont _font;
        private NSMutableDictionary _stringAttributes;
        /// <summary>
        /// Copied into each new header cell in AwakeFromNib, so assigning a different color
        /// afterwards does not reach cells that already exist.
        /// </summary>
        public NSColor HeaderCellBackgroundColor = ThemeColor.White;
        /// <summary>
        /// Set to true in the handle constructor and recomputed in frameDidChanged; while it is
        /// false, TBTableHeaderCell.DrawWithFrame returns before drawing anything.
        /// </summary>
        public bool CanDrawFrame { get; set; }

        public void SetNotificationCenter(NSView sView, string viewName)
        {
            _notificationView = sView;
            _viewName = viewName;
            // Observes frame changes of sView only. A second call adds another registration and
            // overwrites _notificationView, so RemoveNotificationCenter then unregisters only the
            // most recent view.
            NSNotificationCenter.DefaultCenter.AddObserver(this, new Selector("frameDidChange:"),
                new NSString("NSViewFrameDidChangeNotification"), sView);
        }
        
        public void RemoveNotificationCenter()
        {
            if (_notificationView != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(this, new NSString("NSViewFrameDidChangeNotification"), _notificationView);
                _notificationView = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Dropping the cached dictionary means the StringAttributes getter would build a fresh
            // one if it were read again.
            if (_stringAttributes != null)
                _stringAttributes.Dispose();
            
            _stringAttributes = null;
            _notificationView = null;

            base.Dispose(disposing);
        }

        public NSFont Font
        {
            set
            {
                _font = value;
                // Clearing the cached attributes forces the next StringAttributes read to rebuild
                // them with the new font; with no font set, the default is a 12-point system font.
                StringAttributes = null;
            }
            get
            {
                if (_font == null)
                {
                    _font = ThemeFont.SystemFontOfSize(12);
                }
                return _font;
            }
        }
        public NSMutableDictionary StringAttributes
        {
            set
            {
                // Assigning null is allowed: the next read rebuilds the attributes from
                // BlackTextColor and the current Font.
                _stringAttributes = value;
            }
            get
            {
                if (_stringAttributes == null)
                {
                    _stringAttributes = createDictionary(ThemeColor.BlackTextColor, Font);
                }
                return _stringAttributes;
            }
        }
        public TBTableHeaderCell CurrentHeaderCell { get; set; }

        #region Constructors
        public TBTableHeaderView()
            : base()
        {
        }

        // Called when created from unmanaged code
        public TBTableHeaderView(IntPtr handle)
            : base(handle)
        {
            CanDrawFrame = true;
        }

        public string ViewName
        {
            get { return _viewName; }
        }
        #endregion

        NSView _notificationView;

        [Export("frameDidChange:")]
        void frameDidChanged(NSNotification sender)
        {
            if (_notificationView != null)
            {
                Console.WriteLine("frameDidChange:{0} from {1}", _notificationView.Frame, _viewName);

                if (_notificationView.Superview == null)
                {
                    CanDrawFrame = false;
                }
                else
                {
                    // The watched view counts as visible when its horizontal span overlaps the
                    // range from 0 to twice the main screen's MaxWidth. For example, X = -300 and
                    // Width = 200 give a right edge of -100, so drawing stops; X = -100 and Width
                    // = 200 reach 100 and pass.
                    CanDrawFrame = _notificationView.Frame.X + _notificationView.Frame.Width >= 0 && _notificationView.Frame.X < 2f * NSScreen.MainScreen.MaxWidth();

                    if (CanDrawFrame)
                    {
                        // The tracking area is added only when this view does not already own one.
                        if (!TrackingAreas().Any(a => a.Owner == this))
                            AddTrackingArea(this);
                        // Forces the cells to repaint now that drawing is allowed again.
                        this.NeedsDisplay = true;
                    }
                }
            }
        }

        public override void AwakeFromNib()
        {
            try
            {
                // Fixes the header height at 28 points and adds the tracking area that delivers
                // the enter and exit events the click logic relies on. Any exception is logged as
                // a warning, and the remaining columns are left with their original cells.
                this.SetFrameSize(new CGSize(this.Frame.Width, 28.0f));

                AddTrackingArea(this);

                for (int i = 0; i < TableView.TableColumns().Length; i++)
                {
                    NSTableColumn col = TableView.TableColumns()[i];
                    // The new cell keeps the column's title and alignment, so only the appearance
                    // changes.
                    TBTableHeaderCell headerCell = new TBTableHeaderCell
                    {
                        StringValue = col.HeaderCell.StringValue,
                        Bordered = true,
                        Alignment = col.HeaderCell.Alignment,
                        HeaderCellBackgroundColor = HeaderCellBackgroundColor
                    };
                    col.HeaderCell = headerCell;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBTableHeaderView.AwakeFromNib");
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // A resize cursor means the pointer is on a column divider, so base handles the drag
            // and no column press is recorded.
            if (NSCursor.CurrentCursor.Equals(NSCursor.ResizeLeftRightCursor) ||
                NSCursor.CurrentCursor.Equals(NSCursor.ResizeLeftCursor) ||
                NSCursor.CurrentCursor.Equals(NSCursor.ResizeRightCursor))
            {
                base.MouseDown(theEvent);
                return;
            }

            nint column = TableView.GetColumn(this.ConvertPointFromView(theEvent.LocationInWindow, null));
            _currentColumn = column;
            // A press on a column is held for MouseUp and never reaches base. A press outside
            // every column goes to the default handling.
            if (column != -1)
            {
                _isMouseDown = true;
            }
            else
            {
                base.MouseDown(theEvent);
            }
        }


        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);

            try
            {
                CGPoint p = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                nint clickColumn = TableView.GetColumn(p);
                // A click counts only if the press is still active and the release lands on the
                // same column. Pressing on column 2 and releasing on column 3 sorts nothing and
                // only triggers the redisplay below.
                if (_isMouseDown && clickColumn == _currentColumn)
                {
                    _isMouseDown = false;

                    NSTableColumn col = TableView.TableColumns()[_currentColumn];
                    TBTableHeaderCell headerCell = null;
                    // only recognize single clicked column
                    if (_currentColumn != -1)
                    {
                        headerCell = TableView.TableColumns()[_currentColumn].HeaderCell as TBTableHeaderCell;
                    }

                    //set reset to current clicked header cell
                    if (CurrentHeaderCell != null && CurrentHeaderCell != headerCell)
                    {
                        CurrentHeaderCell.IsBeginSort = false;
                        headerCell.IsBeginSort = true;
                    }
                    else if (CurrentHeaderCell == null)
                    {
                        headerCell.IsBeginSort = true;
                    }
                    else
                    {
                        headerCell.SortAscending = !headerCell.SortAscending;
                    }

                    CurrentHeaderCell = headerCell;

                    INSTableViewDelegate td = TableView.Delegate;
                    // For outline views the delegate is told whenever the column has an
                    // identifier, and the arrow is always allowed. Plain tables sort only when the
                    // delegate is a tbTableViewDelegate whose AllowsColumnSort is true.
                    if (TableView.IsEqualOrSubclassOf<NSOutlineView>())
                    {
                        NSOutlineView outlineView = TableView.ToObject<NSOutlineView>();
                        INSOutlineViewDelegate outlineViewDelegate = outlineView.Delegate;
                        if (outlineViewDelegate != null && col.Identifier != null)
                        {
                            headerCell.AllowColumnSort = true;

                            outlineViewDelegate.DidClickTableColumn(outlineView, col);
                        }
                    }
                    else if (td != null && col.Identifier != null)
                    {
                        headerCell.AllowColumnSort = td.IsEqualOrSubclassOf<tbTableViewDelegate>() && td.ToObject<tbTableViewDelegate>().AllowsColumnSort;
                        if (headerCell.AllowColumnSort)
                        {
                            td.DidClickTableColumn(TableView, col);  
                        }
                    }
                }
                // Redraws after every mouse-up, including releases that were not counted as
                // clicks.
                this.NeedsDisplay = true;
                

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBTableHeaderView.MouseUp");
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            // Dragging out while pressed suspends the click, and MouseEntered restores it, so a
            // drag that leaves and returns over the same column still sorts on release.
            if (_isMouseDown)
            {
                _isMouseDown = false;
                _isMouseExit = true;
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            if (_isMouseExit)
            {
                _isMouseExit = false;
                _isMouseDown = true;
            }
        }

        private NSMutableDictionary createDictionary(NSColor color, NSFont font)
        {
            NSMutableDictionary stringAttributes = new NSMutableDictionary();
            // The centered paragraph style is stored, but DrawWithFrame still computes the title's
            // x position itself for each alignment.
            NSMutableParagraphStyle centerAlignment = new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center };
            stringAttributes.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
            stringAttributes.SetValueForKey(centerAlignment, NSStringAttributeKey.ParagraphStyle);
            stringAttributes.SetValueForKey(font, NSStringAttributeKey.Font);
            return stringAttributes;
        }

        public void AddTrackingArea(NSView sender)
        {
            // With InVisibleRect, AppKit tracks the view's visible rectangle and ignores the
            // bounds passed here, so the area follows later size changes. The options request
            // enter/exit and mouse-moved events whether or not the app is active.
            var tkArea = new NSTrackingArea(sender.Bounds, NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.InVisibleRect, sender, null);
            
            sender.AddTrackingArea(tkArea);
        }
    }

    public class TBTableHeaderCell : NSTableHeaderCell
    {
        /// <summary>
        /// The sort arrow is drawn only when both IsBeginSort and AllowColumnSort are true.
        /// </summary>
        public bool IsBeginSort { get; set; }
        public bool SortAscending { get; set; }
        public bool AllowColumnSort { get; set; }

        NSColor _HeaderCellBackgroundColor = null;
        public NSColor HeaderCellBackgroundColor
        {
            set
            {
                _HeaderCellBackgroundColor = value;
            }
            get
            {
                // A null color falls back to white, so drawing always has a fill color.
                if (_HeaderCellBackgroundColor == null) return ThemeColor.White;
                return _HeaderCellBackgroundColor;
            }
        }

        public TBTableHeaderCell()
            : base()
        {
            HeaderCellBackgroundColor = ThemeColor.White;
        }

        // Called when created from unmanaged code
        public TBTableHeaderCell(IntPtr handle)
            : base(handle)
        {
        }

        protected override void Dispose(bool disposing)
        {
           //NO OP
        }

        public override void DrawWithFrame(CGRect cellFrame, NSView inView)
        {
            // Expects inView to be a TBTableHeaderView, because it reads that view's CanDrawFrame
            // and shared StringAttributes. Drawing proceeds in this order: background, sort arrow,
            // title, top and bottom borders, then the right-hand separator.
            using (var pool = new NSAutoreleasePool())
            {
                TBTableHeaderView headerView = inView as TBTableHeaderView;
                if (!headerView.CanDrawFrame) return;
                Console.WriteLine("TBTableHeaderCell.CanDrawFrame={0},StringValue={2},ViewName={1}", headerView.CanDrawFrame, headerView.ViewName, this.StringValue);
                CGRect imageRect = CGRect.Empty;
                CGRect fromRect = CGRect.Empty;

                // background
                HeaderCellBackgroundColor.Set();
                NSBezierPath.FillRect(cellFrame);

                if (IsBeginSort && AllowColumnSort)
                {
                    using (NSImage image = NSImage.ImageNamed(SortAscending ? "NSAscendingSortIndicator" : "NSDescendingSortIndicator"))
                    {
                        // Places the arrow 4 points inside the right edge and centers it
                        // vertically. For a cell with MaxX 100 and height 28, a 9×8 image lands at
                        // x 87, y 10.
                        imageRect = new CGRect(cellFrame.MaxX() - image.Size.Width - 4, (cellFrame.Height - image.Size.Height) / 2, image.Size.Width, image.Size.Height);
                        fromRect = new CGRect(0, 0, image.Size.Width, image.Size.Height);
                        image.DrawInRect(imageRect.ToInt(), fromRect, NSCompositingOperation.SourceOver, 1.0f);
                    }
                }

                //title
                if (StringValue.IsNotEmpty())
                {
                    using (NSString str = new NSString(StringValue))
                    {
                        nfloat x = cellFrame.MinX();
                        // Centers the title vertically and then raises it 2 points: height 28 with
                        // 15-point-high text gives y = 4.5.
                        nfloat y = (cellFrame.Height - AttributedStringValue.Size.Height) / 2 - 2;

                        if (Alignment == NSTextAlignment.Center)
                        {
                            // Centered: width 100 and text width 40 add 30. Right-aligned text
                            // leaves 14 points free for the arrow (100 − 14 − 40 = 46). Any other
                            // alignment gets a 4-point left inset.
                            x += (cellFrame.Width - str.StringSize(headerView.StringAttributes).Width) / 2;
                        }
                        else if (Alignment == NSTextAlignment.Right)
                        {
                            x += (cellFrame.Width - 14 - str.StringSize(headerView.StringAttributes).Width);
                        }
                        else
                        {
                            x += 4;
                        }

                        str.DrawString(new CGPoint(x, y).ToInt(), headerView.StringAttributes);
                    }
                }

                // border
                ThemeColor.LightGray.Set();

                // Strokes light-gray lines along the bottom and top edges of the cell frame.
                CGPoint point = CGPoint.Empty;
                CGPoint point2 = CGPoint.Empty;
                point.X = cellFrame.X;
                point.Y = cellFrame.Y + cellFrame.Height;
                point2.X = cellFrame.X + cellFrame.Width;
                point2.Y = cellFrame.Y + cellFrame.Height;
                NSBezierPath.StrokeLine(point, point2);

                point.X = cellFrame.X;
                point.Y = cellFrame.Y;
                point2.X = cellFrame.X + cellFrame.Width;
                point2.Y = cellFrame.Y;
                NSBezierPath.StrokeLine(point, point2);

                if (StringValue.IsNotEmpty())
                {
                    NSColor.LightGray.ColorWithAlphaComponent(0.7f).Set();
                    // Draws a 1-point separator just past the right edge, inset 8 points top and
                    // bottom, and only for titled cells; a 28-point cell gets a 12-point line.
                    NSBezierPath.FillRect(new CGRect(cellFrame.X + cellFrame.Width, cellFrame.Y + 8, 1, cellFrame.Height - 16));
                }
            }
        }

    }
}
