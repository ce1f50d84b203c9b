/*
 * An annotatable screenshot view for macOS. It shows a captured image and lets the user draw
 * arrows, rectangles, ellipses, freehand strokes and text over a frozen copy of that image. It
 * also forwards mouse, right-mouse, trackpad and gesture input to listeners through MouseEvent and
 * MouseGesturesEvent. A left press hit-tests the draw items, then doMouseDown runs a blocking
 * event loop that drags the selected item, grows a new item from the current tool settings, or
 * reports moves, until the release finalizes the item and closes its history entry. Creations,
 * property changes and drags push DrawItemHitHistory snapshots into currHistorys, and Redo pops
 * the newest one to roll its item back. Drawing scales each item's stored coordinates by the ratio
 * of the current frame to the item's ScaleSize.
 */
using System;
using System.Linq;
using System.Timers;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using SeldeVia;
using AppKit;
using CoreAnimation;

namespace GarroVik
{
    /// <summary>
    /// Registered with the Objective-C runtime under this name so nib loading through
    /// initWithCoder: can create it. It overrides the base view's drawing, input, resize and
    /// editing members to add annotation and gesture handling.
    /// </summary>
    [Register("tbScreenshotImageViewEx")]
    public class tbScreenshotImageViewEx : tbScreenshotImageView
    {
        /// <summary>
        /// Window location used as the base point for two-finger trackpad tracking. It is set when
        /// two touches begin, replaced after each moved event, and reset to empty when touches end.
        /// </summary>
        CGPoint _initialPoint = CGPoint.Empty;

        /// <summary>
        /// Largest X and Y travel, in points, between press and release for onMouseUpGestures to
        /// report a Click instead of a scroll gesture.
        /// </summary>
        const int _minDistance = 20;
        /// <summary>
        /// Backing list for the draw items. It stays null until currDrawItems first reads it, so
        /// the public DrawItems can return null before any item exists.
        /// </summary>
        private List<ScreenshotImageDrawItem> _drawItems = null;
        /// <summary>
        /// Text field laid over the view while the Text tool is typing a new item or re-editing an
        /// existing one. It is created once, then added and removed as needed.
        /// </summary>
        AutosizingTextField _textInput = null;
        /// <summary>
        /// Item being grown by the current left-button drag. It is created on the first drag event
        /// with a shape tool and cleared on release once its shape is finalized.
        /// </summary>
        ScreenshotImageDrawItem _currDrawItem = null;

        /// <summary>
        /// Touches captured when a two-finger gesture begins. Slot 0 is the reference finger whose
        /// Identity is matched in later moved events, and a null slot 0 means no gesture is active.
        /// </summary>
        NSTouch[] _initialTouches = new NSTouch[2];
        /// <summary>
        /// Latest moved touches, sorted into the same slots as _initialTouches by matching the
        /// reference finger's Identity.
        /// </summary>
        NSTouch[] _currentTouches = new NSTouch[2];
        /// <summary>
        /// Window location of the last left press while gestures are on. Gesture direction and
        /// long-press travel are both measured from this point.
        /// </summary>
        private CGPoint _lastLocation = CGPoint.Empty;
        /// <summary>
        /// Time of that press. The elapsed milliseconds become the gesture duration and decide
        /// whether a release counts as a long press.
        /// </summary>
        private DateTime _dtMouseDown = DateTime.UtcNow;
        /// <summary>
        /// Undo stack of draw-item snapshots, created on first access. Entries are appended in
        /// order and Redo consumes them from the end.
        /// </summary>
        private List<DrawItemHitHistory> currHistorys
        {
            get
            {
                if (_lstHistorys == null)
                {
                    _lstHistorys = new List<DrawItemHitHistory>();
                }
                return _lstHistorys;
            }
        }
        private List<DrawItemHitHistory> _lstHistorys = null;
        /// <summary>
        /// Backing value for AllowsDrawGraphics. Clear resets it directly, which skips the setter's
        /// image copying and cursor changes.
        /// </summary>
        private bool _canDrawGraphics = false;

        /// <summary>
        /// Last window position forwarded by MouseMoved. It is empty only before the first
        /// forwarded move.
        /// </summary>
        CGPoint _lastMouseMove = CGPoint.Empty;
        /// <summary>
        /// Time the last hover move was forwarded. MouseMoved uses it to throttle forwarding to one
        /// event per 10 ms.
        /// </summary>
        private DateTime _dtSendMouseMove = DateTime.UtcNow;
        /// <summary>
        /// Copy of ImageObject taken when drawing is enabled. While it exists, DrawRect and
        /// SaveImage paint it instead of the live image, so replacing ImageObject does not change
        /// the picture being annotated.
        /// </summary>
        private NSImage _imgScreenshot = null;
        /// <summary>
        /// Current tool settings. New items copy them in createNewDrawItem, and the setters also
        /// push changes into the selected item.
        /// </summary>
        private ScreenshotImageDrawItemTypeEnum _DrawItemType = ScreenshotImageDrawItemTypeEnum.None;
        private NSImage _ImageObject = null;
        private NSColor _DrawColor = ThemeColor.Red;
        private int _DrawFontSize = 13;
        private DrawPenWidthEnum _PenLineWidth = DrawPenWidthEnum.Mini;

        #region 鼠标图标
        /// <summary>
        /// Custom cursors loaded in Initialize and chosen by updateCursor from the hit zone. _0 is
        /// used for the left and right edges, _90 for the top and bottom edges, and _45 and _135
        /// for the two diagonal corner pairs.
        /// </summary>
        NSCursor _move_Cursor = null;
        NSCursor _resize_Cursor_0 = null;
        NSCursor _resize_Cursor_45 = null;
        NSCursor _resize_Cursor_90 = null;
        NSCursor _resize_Cursor_135 = null;

        /// <summary>
        /// True only between a forwarded MouseDown and the next forwarded event of any other type,
        /// including drag moves. MouseMoved forwards hover moves only while it is false.
        /// </summary>
        private bool _isMouseDown = false;

        /// <summary>
        /// Write-only cursor setter that calls Set only when the cursor differs from the last one,
        /// so repeated mouse moves over the same zone do not reset it. A null value is stored
        /// without changing the visible cursor.
        /// </summary>
        private NSCursor screenCursor
        {
            set
            {
                if (value != _currCursor)
                {
                    if (value != null) value.Set();
                    _currCursor = value;
                }
            }
        }
        private NSCursor _currCursor = null;

        #endregion


        #region public Properties
        /// <summary>
        /// Turning drawing on snapshots ImageObject into _imgScreenshot, so annotations sit on a
        /// fixed picture. Turning it off disposes that snapshot and redraws with the live image.
        /// The cursor becomes the arrow in drawing mode, and otherwise the open hand when the view
        /// can be dragged.
        /// </summary>
        public override bool AllowsDrawGraphics
        {
            get
            {
                return _canDrawGraphics;
            }

            set
            {
                _canDrawGraphics = value;
                if (value)
                {
                    _imgScreenshot = _ImageObject == null ? null : _ImageObject.Copy() as NSImage;
                }
                else
                {
                    _imgScreenshot.DisposeEx();
                    _imgScreenshot = null;
                    NeedsDisplay = true;
                }

                if (value)
                {
                    NSCursor.ArrowCursor.Set();
                }
                else
                {
                    if (this.AllowDragMoveView)
                    {
                        NSCursor.OpenHandCursor.Set();
                    }
                    else
                    {
                        NSCursor.ArrowCursor.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the color for new items and for the text being typed. If a selected item has a
        /// different color, a Property snapshot of its old state is recorded first so Redo can
        /// restore it.
        /// </summary>
        public override NSColor DrawColor
        {
            get
            {
                return _DrawColor;
            }

            set
            {
                if (_textInput != null)
                {
                    _textInput.TextColor = value;
                }
                _DrawColor = value;
                if (currSelectedItem != null)
                {
                    if (currSelectedItem.Color != value)
                    {
                        // The snapshot must come before the assignment. Recorded afterwards, it
                        // would hold the new color and Redo would restore nothing.
                        onPropertyChanged(currSelectedItem);
                        currSelectedItem.Color = value;
                        this.NeedsDisplay = true;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes a completed Property history entry holding a clone of the item as it is now,
        /// which is before the caller applies its change.
        /// </summary>
        private void onPropertyChanged(ScreenshotImageDrawItem item)
        {
            this.currHistorys.Add(new DrawItemHitHistory
            {
                Identify = item.Identify,
                Type = DrawItemHistoryType.Property,
                Object = ScreenshotImageDrawItemLocalization.Clone(item),
                IsComplete = true
            });
        }

        /// <summary>
        /// Applies immediately to the open text field, resizing it to fit, and to a selected Text
        /// item. Other item types keep their font size.
        /// </summary>
        public override int DrawFontSize
        {
            get
            {
                return _DrawFontSize;
            }

            set
            {
                _DrawFontSize = value;
                if (this.isShowInputText)
                {
                    _textInput.Font = ThemeFont.SystemFontOfSize(value);
                    _textInput.Resize();
                }

                if (currSelectedItem != null && currSelectedItem.DrawType == ScreenshotImageDrawItemTypeEnum.Text)
                {
                    if (currSelectedItem.FontSize != value)
                    {
                        onPropertyChanged(currSelectedItem);
                        currSelectedItem.FontSize = value;
                        this.NeedsDisplay = true;
                    }
                }
            }
        }

        /// <summary>
        /// Switching tool first commits any text being typed. That call runs while the old tool is
        /// still Text, so createDrawTextItem's check passes. Setting the same tool again does
        /// nothing.
        /// </summary>
        public override ScreenshotImageDrawItemTypeEnum DrawGraphicsType
        {
            get
            {
                return this._DrawItemType;
            }

            set
            {
                if (this._DrawItemType != value)
                {
                    createDrawTextItem();
                    this._DrawItemType = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as DrawColor: store the default, and if the selected item differs, snapshot
        /// it and then apply. When drawing, the enum value is cast to int and used as the stroke
        /// width in points.
        /// </summary>
        public override  DrawPenWidthEnum PenLineWidth
        {
            get
            {
                return _PenLineWidth;
            }

            set
            {
                _PenLineWidth = value;
                if (currSelectedItem != null)
                {
                    if (currSelectedItem.PenLineWidth != value)
                    {
                        onPropertyChanged(currSelectedItem);
                        currSelectedItem.PenLineWidth = value;
                        this.NeedsDisplay = true;
                    }
                }
            }
        }

        /// <summary>
        /// In window mode the base view's Image is replaced directly. Otherwise the stored image is
        /// replaced and the view redraws, unless drawing mode is showing its frozen copy. The
        /// previous image is disposed in both branches, so callers must not keep using it.
        /// </summary>
        public override NSImage ImageObject
        {
            get
            {
                return this._ImageObject;
            }

            set
            {
                if (this.IsWindowMode)
                {
                    this.Image.DisposeEx();
                    this.Image = value;
                }
                else
                {
                    this._ImageObject.DisposeEx();
                    this._ImageObject = value;
                    if (!this.AllowsDrawGraphics)
                    {
                        this.NeedsDisplay = true;
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the live list, not a copy. It is null until the first item is created or the
        /// list is read internally.
        /// </summary>
        public List<ScreenshotImageDrawItem> DrawItems
        {
            get
            {
                return this._drawItems;
            }
        }
        #endregion


        #region private Properties

        /// <summary>
        /// Lazily created list used by every internal path, so internal code never sees null.
        /// </summary>
        private List<ScreenshotImageDrawItem> currDrawItems
        {
            get
            {
                if (_drawItems == null)
                {
                    _drawItems = new List<ScreenshotImageDrawItem>();
                }
                return _drawItems;
            }
        }

        /// <summary>
        /// The getter finds the first item whose IsSelected is true. The setter does not store its
        /// value: with null it clears HitOn on the currently selected item. It raises
        /// SelectionChanged only while drawing is on with a tool chosen, and always requests a
        /// redraw.
        /// </summary>
        private ScreenshotImageDrawItem currSelectedItem
        {
            get
            {
                return currDrawItems.Find(aa => aa.IsSelected);
            }
            set
            {
                if (value == null)
                {
                    var find = currDrawItems.Find(aa => aa.IsSelected);
                    if (find != null)
                    {
                        find.HitOn = ScreenshotImageAlignEnum.None;
                    }
                }
                if (this.AllowsDrawGraphics && this.DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.None)
                {
                    this.SelectionChanged?.Invoke(value, EventArgs.Empty);
                }
                this.NeedsDisplay = true;
            }
        }


        #endregion



        /// <summary>
        /// All three construction paths run Initialize, so defaults and cursors are set however the
        /// view is created.
        /// </summary>
        public tbScreenshotImageViewEx()
        {
            Initialize();
        }

        public tbScreenshotImageViewEx(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public tbScreenshotImageViewEx(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Sets the defaults through the property setters, so their side effects run, then loads
        /// the custom cursors. If an image load throws, the exception is logged and the remaining
        /// cursors stay null.
        /// </summary>
        void Initialize()
        {
            this.AllowsDrawGraphics = false;
            this.DrawColor = ThemeColor.Red;
            this.DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.None;
            this.PenLineWidth = DrawPenWidthEnum.Mini;
            #region 鼠标图片
            try
            {
                //AutoHotSpot的移动为左右移动
                var hotspot = NSCursor.ResizeLeftRightCursor.HotSpot;
                this._move_Cursor = new NSCursor(NSImageExtension.LocalImage("move_cursor.tiff"), hotspot);

                this._resize_Cursor_0 = new NSCursor(NSImageExtension.LocalImage("resize_cursor_0.tiff"), hotspot);
                this._resize_Cursor_45 = new NSCursor(NSImageExtension.LocalImage("resize_cursor_45.tiff"), hotspot);
                this._resize_Cursor_90 = new NSCursor(NSImageExtension.LocalImage("resize_cursor_90.tiff"), hotspot);
                this._resize_Cursor_135 = new NSCursor(NSImageExtension.LocalImage("resize_cursor_135.tiff"), hotspot);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbScreenshotImageViewEx.Initialize");
            }
            #endregion

        }

        /// <summary>
        /// Releases both images and turns off drawing and gestures. The autorelease pool drains
        /// native objects released during disposal before the redraw is requested.
        /// </summary>
        public override void Clear()
        {
            using (new NSAutoreleasePool())
            {
                if (this._ImageObject != null)
                {
                    this._ImageObject.Dispose();
                }
                this._ImageObject = null;
                this.Image = null;
                if (this._imgScreenshot != null)
                {
                    this._imgScreenshot.Dispose();
                }
                this._imgScreenshot = null;
                _canDrawGraphics = false;
                this.AllowsGestures = false;
                this.NeedsDisplay = true;
            }
        }



        /// <summary>
        /// Central forwarder for all pointer input. On a release, gesture detection runs first when
        /// gestures are on and the caller allows it, with the window point converted to view
        /// coordinates. Then _isMouseDown is updated and MouseEvent is raised with the original
        /// window point and the flags.
        /// </summary>
        void onMouseEvent(CGPoint locationPoint, MouseEventTypeEnum eventType, bool hasOtherPoint = false, bool canDoGestures = true, MouseTypeEnum mouseType = MouseTypeEnum.LeftMouse, bool isMouseDragged = false)
        {
            if (eventType == MouseEventTypeEnum.MouseUp && AllowsGestures && canDoGestures)
            {
                var pt = this.ConvertPointFromView(locationPoint, null);
                this.onMouseUpGestures(pt, locationPoint);
            }
            _isMouseDown = eventType == MouseEventTypeEnum.MouseDown;
            MouseEvent?.Invoke(this, new AirMouseEventArgs(locationPoint, eventType)
            {
                HasOtherPoint = hasOtherPoint,
                MouseType = mouseType,
                IsMouseDragged = isMouseDragged
            });
        }

        /// <summary>
        /// Opens the typing field, either empty at the click point or over an existing Text item
        /// being re-edited. The field is built and styled only on first use and reused after that.
        /// </summary>
        private void createInputTextField(CGPoint ptMouse, ScreenshotImageDrawItem editItem)
        {
            if (_textInput == null)
            {
                _textInput = new AutosizingTextField { Bordered = true, FocusRingType = NSFocusRingType.None };
                _textInput.Cell.LineBreakMode = NSLineBreakMode.Clipping;
                _textInput.WantsLayer = true;
                _textInput.Layer.BorderColor = ThemeColor.LightBlueColor.CGColor;
                _textInput.Layer.BorderWidth = 2;
                _textInput.Layer.CornerRadius = 2;
                _textInput.BackgroundColor = NSColor.Clear;

                // Return appends a newline and regrows the field instead of ending editing;
                // returning true marks the command handled. Cancel and Tab fall through to false
                // and keep their default handling, while KeyUp hides the field on Escape.
                _textInput.DoCommandBySelector = (control, textView, commandSelector) =>
                {
                    try
                    {
                        var name = commandSelector.Name;
                        if (name == "cancelOperation:" || name == "insertTab:")
                        {

                        }
                        else if (name == "insertNewline:")
                        {
                            _textInput.StringValue += "\n";
                            _textInput.Resize();
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "_textInput.DoCommandBySelector");
                    }
                    return false;
                };
            }
            // When re-editing, the item is flagged IsEdit so DrawRect leaves out its selection
            // outline. It is also kept in ObjectItem so createDrawTextItem writes the text back to
            // it instead of creating a new item.
            if (editItem != null)
            {
                editItem.IsEdit = true;
                _textInput.ObjectItem = editItem;
            }
            _textInput.StringValue = editItem == null ? "" : editItem.Text;
            _textInput.Font = ThemeFont.SystemFontOfSize(editItem == null ? this.DrawFontSize : editItem.FontSize);
            _textInput.TextColor = editItem == null ? this.DrawColor : editItem.Color;
            // Records the frame the field was placed against; Resize scales the field's origin by
            // the change from this frame.
            _textInput.SuperviewFrame = this.Frame;
            this.AddSubview(_textInput);
            // A new field starts at the click with its cell's natural size, rounded by ToInt. An
            // edited one takes the item's bounds.
            _textInput.Frame = editItem == null ? new CGRect(ptMouse, _textInput.CellSize).ToInt() : editItem.Bounds;
            _textInput.BecomeFirstResponder();
        }

        /// <summary>
        /// Classifies a left release by comparing its view position with the press point. Travel of
        /// 20 or less on both axes is a Click reported at the press point; otherwise the larger
        /// axis decides. For example, a press at (100,100) and a release at (140,110) give cx 40
        /// and cy 10, and the positive xDist gives RightScroll. Equal travel goes to the vertical
        /// branch.
        /// </summary>
        private void onMouseUpGestures(CGPoint ptMouse, CGPoint currLocation)
        {
            var startTicks = (DateTime.UtcNow - _dtMouseDown).TotalMilliseconds;
            var lastPoint = this.ConvertPointFromView(_lastLocation, null);
            int xDist = (int)(ptMouse.X - lastPoint.X), yDist = (int)(ptMouse.Y - lastPoint.Y);
            int cx = (int)Math.Abs(ptMouse.X - lastPoint.X), cy = (int)Math.Abs(ptMouse.Y - lastPoint.Y);
            //左键点击手势
            if (cx <= _minDistance && cy <= _minDistance)
            {
                this.onMouseGesturesEvent(GestureTypeEnum.Click, _lastLocation, _lastLocation, (int)startTicks);
                return;
            }

            //手势
            if (cx > cy)
            {
                //左右滑动
                if (xDist < 0)
                {
                    this.onMouseGesturesEvent(GestureTypeEnum.LeftScroll, _lastLocation, currLocation, (int)startTicks);
                }
                else
                {
                    this.onMouseGesturesEvent(GestureTypeEnum.RightScroll, _lastLocation, currLocation, (int)startTicks);
                }
            }
            else
            {
                //上下滑动
                if (yDist < 0)
                {
                    this.onMouseGesturesEvent(GestureTypeEnum.DownScroll, _lastLocation, currLocation, (int)startTicks);
                }
                else
                {
                    this.onMouseGesturesEvent(GestureTypeEnum.UpScroll, _lastLocation, currLocation, (int)startTicks);
                }
            }
        }



        /// <summary>
        /// Chooses the cursor from the hovered item's type and the zone HitTest reported. When
        /// nothing is hovered, or for any other item type, it falls back to the arrow.
        /// </summary>
        private void updateCursor(ScreenshotImageDrawItem hitItem, ScreenshotImageAlignEnum hitTest)
        {
            if (hitItem != null)
            {
                switch (hitItem.DrawType)
                {
                    case ScreenshotImageDrawItemTypeEnum.Pen:
                        this.screenCursor = this._move_Cursor;
                        break;
                    // Arrow items expose only their two endpoints and body. Other zones leave the
                    // cursor as it was.
                    case ScreenshotImageDrawItemTypeEnum.Arrow:
                        switch (hitTest)
                        {
                            case ScreenshotImageAlignEnum.LeftBottom:
                            case ScreenshotImageAlignEnum.TopRight:
                                this.screenCursor = NSCursor.CrosshairCursor;
                                break;
                            case ScreenshotImageAlignEnum.Inside:
                                this.screenCursor = this._move_Cursor;
                                break;
                        }
                        break;
                    // Box-like items use edge midpoints for straight resize cursors and corners
                    // for diagonal ones. Unlisted zones keep the current cursor.
                    case ScreenshotImageDrawItemTypeEnum.Square:
                    case ScreenshotImageDrawItemTypeEnum.Circular:
                    case ScreenshotImageDrawItemTypeEnum.Text://文本--带触发效果，触发后显示输入框
                        switch (hitTest)
                        {
                            case ScreenshotImageAlignEnum.BottomMiddle:
                            case ScreenshotImageAlignEnum.TopMiddle:
                                this.screenCursor = this._resize_Cursor_90;
                                break;
                            case ScreenshotImageAlignEnum.LeftBottom:
                            case ScreenshotImageAlignEnum.TopRight:
                                this.screenCursor = this._resize_Cursor_45;
                                break;
                            case ScreenshotImageAlignEnum.RightBottom:
                            case ScreenshotImageAlignEnum.TopLeft:
                                this.screenCursor = this._resize_Cursor_135;
                                break;
                            case ScreenshotImageAlignEnum.RightMiddle:
                            case ScreenshotImageAlignEnum.LeftMiddle:
                                this.screenCursor = this._resize_Cursor_0;
                                break;
                            case ScreenshotImageAlignEnum.Inside:
                                this.screenCursor = this._move_Cursor;
                                break;
                        }
                        break;
                    default:
                        this.screenCursor = NSCursor.ArrowCursor;
                        break;
                }
            }
            else
            {
                this.screenCursor = NSCursor.ArrowCursor;
            }
        }

        /// <summary>
        /// 获取视图上的鼠标移动位置
        /// </summary>
        /// <param name="theEvent"></param>
        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            if (!this.allowsMouseDown(false)) return;

            if (!this.IsWindowMode)//窗口模式下不用
            {
                //切换鼠标图片
                ScreenshotImageDrawItem hitItem = null;
                CGPoint locationInView = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                ScreenshotImageAlignEnum hitTest = ScreenshotImageAlignEnum.None;
                // Hit-tests only draggable items, in list order, and the first one hit sets the
                // cursor. HitTest receives false here, while mouse-down passes true.
                foreach (var item in this.currDrawItems)
                {
                    if (item.CanDragMove)
                    {
                        hitTest = ScreenshotImageDrawItemLocalization.HitTest(item, locationInView, false);
                        if (hitTest != ScreenshotImageAlignEnum.None)
                        {
                            hitItem = item;
                            break;
                        }
                    }
                }
                updateCursor(hitItem, hitTest);
            }

            // Hover moves are forwarded only when touch-style moves are allowed and no press is
            // pending. The first is sent at once; later ones are dropped unless at least 10 ms
            // have passed since the last one sent.
            if(this.AllowTouchMouseMove && this._isMouseDown == false)
            {
                var mpt = theEvent.LocationInWindow;
                if(this._lastMouseMove.IsEmpty)
                {
                    this._lastMouseMove = mpt;
                    this._dtSendMouseMove = DateTime.UtcNow;
                    this.onMouseEvent(mpt, MouseEventTypeEnum.MouseMove, false, true, MouseTypeEnum.LeftMouse, false);
                }else
                {
                    if((DateTime.UtcNow - this._dtSendMouseMove).TotalMilliseconds >= 10)
                    {
                        this._lastMouseMove = mpt;
                        this._dtSendMouseMove = DateTime.UtcNow;
                        this.onMouseEvent(mpt, MouseEventTypeEnum.MouseMove, false, true, MouseTypeEnum.LeftMouse, false);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Order matters here. Listeners get MouseDown first, then drawing mode hit-tests items or
        /// gesture mode records the start point. Finally doMouseDown blocks, tracking the drag
        /// until release.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            if (this.Window == null) return;
            if (!this.allowsMouseDown(true)) return;
            var ptWindow = theEvent.LocationInWindow;

            this.onMouseEvent(ptWindow, MouseEventTypeEnum.MouseDown);

            if (AllowsDrawGraphics)
            {
                var ptMouse = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                bool canMove = false;
                // The item that is already selected is tested first, so it keeps the press even
                // where another item overlaps the point.
                var currItem = this.currSelectedItem;
                if (currItem != null)
                {
                    currItem.HitOn = ScreenshotImageDrawItemLocalization.HitTest(currItem, ptMouse, true);
                    canMove = currItem.HitOn != ScreenshotImageAlignEnum.None;
                    if (canMove)
                    {
                        this.currSelectedItem = currItem;
                    }
                }
                // If the selection was not hit, HitOn is cleared on every item and the first
                // draggable item under the pointer, in list order, becomes the hit one.
                if (!canMove)
                {
                    //取消所有选择
                    this.currSelectedItem = null;
                    this.currDrawItems.ForEach(aitem => aitem.HitOn = ScreenshotImageAlignEnum.None);

                    //选择出新的item
                    foreach (var item in this.currDrawItems)
                    {
                        if (item.CanDragMove)
                        {
                            item.HitOn = ScreenshotImageDrawItemLocalization.HitTest(item, ptMouse, true);
                            if (item.HitOn != ScreenshotImageAlignEnum.None)
                            {
                                this.currSelectedItem = item;
                                break;
                            }
                        }
                    }
                    // For the Text tool, a press with text typed commits that text, and a press
                    // with an empty field just closes it. With no field open, a press on empty
                    // space opens a new field there.
                    if (this.DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text)
                    {
                        if (this.isShowInputText && _textInput.StringValue.Length > 0)
                        {
                            createDrawTextItem();
                        }
                        else if (this.isShowInputText && _textInput.StringValue.Length == 0)
                        {
                            hideInputText();
                        }
                        else
                        {
                            if (currSelectedItem == null)
                            {
                                this.createInputTextField(ptMouse, null);
                            }
                            else
                            {
                                hideInputText();
                            }
                        }
                    }
                }
            }
            else if (this.AllowsGestures)//必须是开启手势状态
            {
                //开始手势判定
                if (this.MousePressTimer <= 0)
                {
                    this.MousePressTimer = 3;
                }
                // Stored in window coordinates, like the positions compared against it on release.
                _lastLocation = theEvent.LocationInWindow;
                _dtMouseDown = DateTime.UtcNow;
            }

            this.doMouseDown(theEvent);
        }

        /// <summary>
        /// 处理鼠标拖动
        /// </summary>
        private void doMouseDown(NSEvent theEvent)
        {
            var ptMouse = theEvent.LocationInWindow;
            var isExit = true;
            while (isExit)
            {
                if (this.Window == null) break;
                // mpt is read from the event handled in the previous pass, before the next one is
                // fetched. Each case therefore acts on the position of the preceding press or
                // drag, not on the event just received.
                var mpt = theEvent.LocationInWindow;
                theEvent = this.Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);
                ptMouse = this.ConvertPointFromView(mpt, null);
                bool isInRect = this.IsMouseInRect(ptMouse, this.Bounds);
                switch (theEvent.Type)
                {
                    case NSEventType.LeftMouseUp:
                        {
                            isExit = false;
                            if (AllowsGestures)
                            {
                                //检测是否处理手势判定
                                double xDist = Math.Abs(mpt.X - _lastLocation.X), yDist = Math.Abs(mpt.Y - _lastLocation.Y);
                                var endTicks = (DateTime.UtcNow - _dtMouseDown).TotalMilliseconds;
                                // A long press needs the pointer within 3 points of the press
                                // position and a hold of at least MousePressTimer seconds. For
                                // example, with the timer at 3, a release after 3200 ms with 2
                                // points of travel gives LongClick. Anything else becomes a normal
                                // release, which may still produce a gesture.
                                if (xDist <= 3 && yDist <= 3 && endTicks >= this.MousePressTimer * 1000)
                                {
                                    this.onMouseGesturesEvent(GestureTypeEnum.LongClick, _lastLocation, _lastLocation, (int)endTicks);
                                }
                                else
                                {
                                    // Gestures are allowed on release only if a press point was
                                    // recorded and drawing mode is off.
                                    this.onMouseEvent(mpt, MouseEventTypeEnum.MouseUp, false, !_lastLocation.IsEmpty && !AllowsDrawGraphics, MouseTypeEnum.LeftMouse, true);
                                }
                            }
                            else
                            {
                                this.onMouseEvent(mpt, MouseEventTypeEnum.MouseUp, false, !_lastLocation.IsEmpty && !AllowsDrawGraphics, MouseTypeEnum.LeftMouse, true);
                            }

                            if (AllowsDrawGraphics)
                            {
                                #region 历史记录
                                // The identity is read before _currDrawItem is cleared below, so
                                // the history lookup still finds the entry of a newly drawn item.
                                string identify = this.currSelectedItem == null ? (this._currDrawItem == null ? "" : this._currDrawItem.Identify) : this.currSelectedItem.Identify;
                                if (this.currSelectedItem != null)
                                {
                                    // A dragged selection is passed to Reset with the current view
                                    // size once the drag ends.
                                    ScreenshotImageDrawItemLocalization.Reset(this.currSelectedItem, this.Bounds.Size);
                                }
                                else if (this.DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.None && this._currDrawItem != null)
                                {
                                    this._currDrawItem.EndPoint = ptMouse;
                                    this._currDrawItem.IsNew = false;
                                    // A pen stroke gets a final segment to the release point, and
                                    // a stroke that gathered no points is removed together with
                                    // its history. Rectangles and ellipses are converted to point
                                    // form. Clearing IsNew stops the ellipse guide box from being
                                    // drawn.
                                    if (this._currDrawItem.DrawType == ScreenshotImageDrawItemTypeEnum.Pen)
                                    {
                                        if (this._currDrawItem.Points.Count > 0)
                                        {
                                            ScreenshotImageDrawItemLocalization.AddPoints(this._currDrawItem, this._currDrawItem.Points.Last(), ptMouse, true);
                                        }
                                        else
                                        {
                                            this.removeDrawItem(this._currDrawItem);
                                        }
                                    }
                                    else if (this._currDrawItem.DrawType == ScreenshotImageDrawItemTypeEnum.Square)
                                    {
                                        ScreenshotImageDrawItemLocalization.ConvertBoundsToPoints(this._currDrawItem);
                                    }
                                    else if (this._currDrawItem.DrawType == ScreenshotImageDrawItemTypeEnum.Circular)
                                    {
                                        ScreenshotImageDrawItemLocalization.ConvertCircularToPoints(this._currDrawItem);
                                    }
                                    this._currDrawItem = null;
                                    this.NeedsDisplay = true;
                                }
                                // Closes the open HitOn snapshot started by the first drag, so the
                                // next drag of the same item records a fresh one.
                                if (identify.IsNotEmpty())
                                {
                                    var find = this.currHistorys.Find(aa => aa.Identify.Compare(identify) && !aa.IsComplete && aa.Type == DrawItemHistoryType.HitOn);
                                    if (find != null)
                                    {
                                        find.IsComplete = true;
                                    }
                                }
                                #endregion
                            }
                        }
                        break;
                    case NSEventType.LeftMouseDragged:
                        // Inside the bounds a drag is forwarded as a move. Leaving them is
                        // reported as a release, and ends tracking unless drawing or view dragging
                        // needs the loop to keep running.
                        if (isInRect)
                        {
                            this.onMouseEvent(mpt, MouseEventTypeEnum.MouseMove, false, true, MouseTypeEnum.LeftMouse, true);
                        }
                        else
                        {
                            this.onMouseEvent(mpt, MouseEventTypeEnum.MouseUp, false, !_lastLocation.IsEmpty, MouseTypeEnum.LeftMouse, true); //必须是有左键按下过才算
                            //缩放窗口时不用，有些应用直接拉左下或右下角之前就按下了，导致不能缩放
                            if (!AllowsDrawGraphics && !AllowDragMoveView)
                            {
                                isExit = false;
                            }
                        }
                        if (AllowsDrawGraphics)
                        {
                            //计算编辑的大小和属性
                            if (this.currSelectedItem != null)
                            {
                                var find = this.currSelectedItem;
                                if (find != null)
                                {
                                    // Only one open HitOn snapshot is kept per item per drag. The
                                    // first drag event clones the item before SetHitPoint changes
                                    // it, and later events reuse that snapshot.
                                    if (!this.currHistorys.Exists(aa => aa.Identify.Compare(find.Identify) && !aa.IsComplete && aa.Type == DrawItemHistoryType.HitOn))
                                    {
                                        this.currHistorys.Add(new DrawItemHitHistory
                                        {
                                            Identify = find.Identify,
                                            Object = ScreenshotImageDrawItemLocalization.Clone(find),
                                            Type = DrawItemHistoryType.HitOn,
                                        });
                                    }
                                    ScreenshotImageDrawItemLocalization.SetHitPoint(find, ptMouse);
                                    this.NeedsDisplay = true;
                                }
                            }
                            else
                            {
                                // With a shape tool and nothing selected, the first drag creates a
                                // zero-size item at the pointer. Pen items then accumulate points,
                                // and the other shapes move their end point.
                                if (this.DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.None && this.DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.Text)
                                {
                                    if (this._currDrawItem == null)
                                    {
                                        this._currDrawItem = this.createNewDrawItem(new CGRect(ptMouse, CGSize.Empty));
                                    }
                                    if (this._currDrawItem != null)
                                    {
                                        if (this.DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Pen)
                                        {
                                            if (this._currDrawItem.Points.Count > 0)
                                            {
                                                ScreenshotImageDrawItemLocalization.AddPoints(this._currDrawItem, this._currDrawItem.Points.Last(), ptMouse, true);
                                            }
                                            else
                                            {
                                                this._currDrawItem.Points.Add(ptMouse);
                                            }
                                        }
                                        else
                                        {
                                            this._currDrawItem.EndPoint = ptMouse;
                                        }
                                        this.NeedsDisplay = true;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds an item from the current tool, width, color and font size, using the given bounds
        /// with start and end both at its origin. It appends the item to the list and pushes a
        /// Create history entry so Redo can delete it.
        /// </summary>
        private ScreenshotImageDrawItem createNewDrawItem(CGRect bounds, string text = "")
        {
            var item = new ScreenshotImageDrawItem(this.Frame.Size)
            {
                DrawType = this.DrawGraphicsType,
                PenLineWidth = this.PenLineWidth,
                Color = this.DrawColor,
                StartPoint = bounds.Location,
                EndPoint = bounds.Location,
                Text = text,
                FontSize = this.DrawFontSize,
                Bounds = bounds
            };
            this.currDrawItems.Add(item);
            this.currHistorys.Add(new DrawItemHitHistory
            {
                Identify = item.Identify,
                Type = DrawItemHistoryType.Create
            });
            return item;
        }

        /// <summary>
        /// Removes every item and every history entry whose Identify matches, so no undo step
        /// refers to the removed item.
        /// </summary>
        private void removeDrawItem(ScreenshotImageDrawItem item)
        {
            this.currDrawItems.RemoveAll(aa => aa != null && aa.Identify.Compare(item.Identify));
            this.currHistorys.RemoveAll(aa => aa != null && aa.Identify.Compare(item.Identify));
        }

        /// <summary>
        /// Commits the open text field, but only while the Text tool is active and the field is
        /// shown. A re-edited item gets the field's text and frame plus the current color and font
        /// size. A new item is created only for non-empty text. The field is hidden in both cases.
        /// </summary>
        private void createDrawTextItem()
        {
            if (this.DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text && _textInput != null && _textInput.Superview != null)
            {
                if (_textInput.ObjectItem != null)//正在编辑中
                {
                    var item = _textInput.ObjectItem.ToObject<ScreenshotImageDrawItem>();
                    item.Text = _textInput.StringValue;
                    item.Bounds = _textInput.Frame;
                    item.Color = DrawColor;
                    item.FontSize = DrawFontSize;
                    item.IsEdit = false;
                    _textInput.ObjectItem = null;
                }
                else
                {
                    if (_textInput.StringValue.IsNotEmpty())
                    {
                        this.createNewDrawItem(_textInput.Frame, _textInput.StringValue);
                    }
                }
                this.NeedsDisplay = true;
                this.hideInputText();
            }
        }

        /// <summary>
        /// Empties and detaches the field without committing anything. isShowInputText becomes
        /// false because the field has no superview.
        /// </summary>
        private void hideInputText()
        {
            if (_textInput != null)
            {
                _textInput.StringValue = "";
                _textInput.ObjectItem = null;
                _textInput.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// Escape discards the typed text; other keys only reach the base handler.
        /// </summary>
        public override void KeyUp(NSEvent theEvent)
        {
            base.KeyUp(theEvent);
            if (theEvent.KeyCode == 53)//esc
            {
                this.hideInputText();
                return;
            }
        }

        /// <summary>
        /// Tracks a right-button press in its own blocking loop, forwarding moves while inside the
        /// bounds and a release when the button comes up. Leaving the bounds is reported as a
        /// release and ends tracking. Every event is flagged as right-mouse with HasOtherPoint set.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            if (!this.allowsMouseDown(true)) return;

            this.onMouseEvent(theEvent.LocationInWindow, MouseEventTypeEnum.MouseDown, true, true, MouseTypeEnum.RightMouse);

            var isExit = true;
            while (isExit)
            {
                if (this.Window == null) break;
                theEvent = this.Window.NextEventMatchingMask(NSEventMask.RightMouseUp | NSEventMask.RightMouseDragged);
                var point = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                bool isInRect = this.IsMouseInRect(point, this.Bounds);
                switch (theEvent.Type)
                {
                    case NSEventType.RightMouseUp:
                        // After a right click, the open-hand cursor rectangle is restored over the
                        // visible area when the view can be dragged.
                        if (this.AllowDragMoveView && !this.AllowsDrawGraphics)
                        {
                            this.AddCursorRect(this.VisibleRect(), NSCursor.OpenHandCursor);
                        }
                        // canDoGestures is false, so right-button releases never run gesture
                        // detection.
                        this.onMouseEvent(theEvent.LocationInWindow, MouseEventTypeEnum.MouseUp, true, false, MouseTypeEnum.RightMouse, true);
                        isExit = false;
                        break;
                    case NSEventType.RightMouseDragged:
                        if (isInRect)
                        {
                            this.onMouseEvent(theEvent.LocationInWindow, MouseEventTypeEnum.MouseMove, true, true, MouseTypeEnum.RightMouse, true);
                        }
                        else
                        {
                            this.onMouseEvent(theEvent.LocationInWindow, MouseEventTypeEnum.MouseUp, true, true, MouseTypeEnum.RightMouse, true);
                            isExit = false;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        #region 多点触控

        /// <summary>
        /// Starts two-finger tracking only when exactly two touches are down. It records the window
        /// location and both touches as the reference, and sends a MouseDown unless the gesture is
        /// being used for scrolling.
        /// </summary>
        public override void TouchesBeganWithEvent(NSEvent theEvent)
        {
            try
            {
                var tinfo = theEvent.TouchesMatchingPhase(NSTouchPhase.Touching, this);
                if (tinfo.Count == 2)
                {
                    _initialPoint = theEvent.LocationInWindow;
                    var touches = tinfo.ToArray<NSTouch>();
                    _initialTouches[0] = touches[0];
                    _initialTouches[1] = touches[1];

                    _currentTouches[0] = _initialTouches[0];
                    _currentTouches[1] = _initialTouches[1];

                    if (!AllowScrollWheel)
                    {
                        this.onMouseEvent(_initialPoint, MouseEventTypeEnum.MouseDown);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TouchesBeganWithEvent");
            }
        }

        /// <summary>
        /// In window mode the base class draws. Otherwise the background image is drawn, then an
        /// optional border, then the annotations when drawing is on. Errors are logged, and
        /// OnDrawCompleted is still called after every pass.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                if (this.IsWindowMode)
                {
                    base.DrawRect(dirtyRect);
                }
                else
                {
                    // The frozen copy takes priority over the live image, so annotation happens on
                    // a fixed picture. Either image is stretched to the whole frame.
                    if (this._imgScreenshot != null && this._imgScreenshot.IsValid)
                    {
                        _imgScreenshot.Draw(new CGRect(0, 0, this.Frame.Width, this.Frame.Height));
                    }
                    else if (this.ImageObject != null && this.ImageObject.IsValid)
                    {
                        this.ImageObject.Draw(new CGRect(0, 0, this.Frame.Width, this.Frame.Height));
                    }

                    if (this.CanDrawRect)
                    {
                        ThemeColor.LightGray.Set();
                        NSBezierPath.StrokeRect(this.Bounds);
                    }

                    if (AllowsDrawGraphics)
                    {
                        try
                        {
                            if (this.currDrawItems.Count > 0)
                            {
                                // Unselected items are drawn first and the selection last, so it
                                // appears above any overlapping items.
                                foreach (var item in this.currDrawItems)
                                {
                                    if (!item.IsSelected)
                                    {
                                        drawItem(item);
                                    }
                                }
                                //最后绘制选中的
                                var currSelected = this.currSelectedItem;
                                if (currSelected != null)
                                {
                                    drawItem(currSelected);
                                    // While an item is being re-edited in the text field, its
                                    // outline and handles are left out.
                                    if (!currSelected.IsEdit)
                                    {
                                        if (currSelected.CanDrawRect)
                                        {
                                            drawRect(currSelected.Bounds, 2, currSelected.Color, null, true);
                                        }
                                        if (currSelected.CanDrawSelectionRects)
                                        {
                                            foreach (var rect in currSelected.SelectionRects)
                                            {
                                                drawRect(rect, 2, currSelected.Color, ThemeColor.White);
                                            }
                                        }
                                    }
                                }


                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "DrawRect");
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbScreenshotImageView.DrawRect");
            }
            this.OnDrawCompleted();
        }

        /// <summary>
        /// Dispatches on item type. isSaveImage is inverted into drawMinLine, so saved output
        /// leaves out the helper overlay. A failure in one item is logged without stopping the
        /// others.
        /// </summary>
        private void drawItem(ScreenshotImageDrawItem item, bool isSaveImage = false)
        {
            try
            {
                switch (item.DrawType)
                {
                    case ScreenshotImageDrawItemTypeEnum.Arrow:
                        drawArrow(item);
                        break;
                    case ScreenshotImageDrawItemTypeEnum.Square:
                        drawSquare(item, !isSaveImage);
                        break;
                    case ScreenshotImageDrawItemTypeEnum.Circular:
                        // While a new ellipse is still being dragged, its bounding box is outlined
                        // as a guide.
                        if (item.IsNew)
                        {
                            drawRect(item.Bounds, 2, item.Color, null, true);
                        }
                        drawCircular(item, !isSaveImage);
                        break;
                    case ScreenshotImageDrawItemTypeEnum.Pen:
                        drawPen(item, !isSaveImage);
                        break;
                    case ScreenshotImageDrawItemTypeEnum.Text:
                        drawText(item);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "drawItem");
            }
        }

        /// <summary>
        /// Draws the text inside the item's bounds after scaling the origin. A negative width or
        /// height is flipped by moving the origin back by that amount. For example, X 50 and Width
        /// -20 at scale 1 give x = -20 + 50 + 3 = 33 and width 20. The +3 and -1 offsets shift the
        /// text relative to the field's frame.
        /// </summary>
        private void drawText(ScreenshotImageDrawItem item)
        {
            if (item.Text.IsNotEmpty())
            {
                NSString str = new NSString(item.Text);
                var bounds = item.Bounds;
                float cx = 0, cy = 0;
                getScale(item, out cx, out cy);
                bounds = new CGRect(
                    (bounds.Width < 0 ? bounds.Width : 0) + bounds.X * cx + 3,
                    (bounds.Height < 0 ? bounds.Height : 0) + bounds.Y * cy - 1
                    , bounds.Width < 0 ? -bounds.Width : bounds.Width
                    , bounds.Height < 0 ? -bounds.Height : bounds.Height);
                // Attributes are built on the first draw and cached on the item.
                if (item.DrawTextAttrible == null)
                {
                    item.DrawTextAttrible = getTextAttribute(item);
                }
                str.DrawInRect(bounds, item.DrawTextAttrible);
                str.DisposeEx();
            }
            else
            {
                Console.WriteLine("item text is null");
            }
        }

        /// <summary>
        /// Builds the attribute dictionary from the item's color and font size and from this view's
        /// alignment and line-break mode. If building throws, the partly filled dictionary is still
        /// returned.
        /// </summary>
        private NSMutableDictionary getTextAttribute(ScreenshotImageDrawItem item)
        {
            var dic = new NSMutableDictionary();
            try
            {
                var parag = new NSMutableParagraphStyle
                {
                    Alignment = this.Alignment,
                    LineBreakMode = this.Cell.LineBreakMode
                };
                dic.SetValueForKey(item.Color, NSStringAttributeKey.ForegroundColor);
                dic.SetValueForKey(parag, NSStringAttributeKey.ParagraphStyle);
                dic.SetValueForKey(ThemeFont.SystemFontOfSize(item.FontSize), NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ActionTextField.getTextAttrible");
            }

            return dic;
        }

        /// <summary>
        /// Strokes the item's points, scaled to the current frame, with round caps and joins at the
        /// pen width. The resulting path is kept in DrawPath, and the previous path is disposed
        /// first.
        /// </summary>
        private void drawPen(ScreenshotImageDrawItem item, bool drawMinLine = true)
        {
            var color = item.Color;
            int lineWidth = (int)item.PenLineWidth;
            if (item.Points.Count > 0)
            {
                {
                    color.Set();
                    float cx = 0, cy = 0;
                    getScale(item, out cx, out cy);
                    var points = item.Points.ToArray();
                    //调整坐标
                    for (int i = 0; i < points.Length; i++)
                    {
                        points[i] = new CGPoint(points[i].X * cx, points[i].Y * cy);
                    }
                    NSBezierPath path = new NSBezierPath
                    {
                        LineCapStyle = NSLineCapStyle.Round,
                        LineJoinStyle = NSLineJoinStyle.Round,
                        LineWidth = lineWidth,
                    };
                    path.Append(points);
                    path.Stroke();
                    if (item.DrawPath != null)
                    {
                        item.DrawPath.Dispose();
                    }
                    item.DrawPath = path;
                    // A selected stroke also gets a 1-point centre line in the item's
                    // OppositeColor, unless drawMinLine is false.
                    if (item.IsSelected && drawMinLine)
                    {
                        item.OppositeColor.Set();

                        path = new NSBezierPath
                        {
                            LineWidth = 1,
                        };
                        path.Append(points);
                        path.Stroke();
                        path.Dispose();
                    }
                    Array.Clear(points, 0, points.Length);
                }
            }
        }

        /// <summary>
        /// Outlines a small rectangle around each point using ToRect with the given offset,
        /// alternating blue for even indices and red for odd ones.
        /// </summary>
        private void drawPoints(CGPoint[] arrPoints, float offset)
        {
            if (arrPoints.Length == 0) return;
            var startPoint = arrPoints[0];
            var index = 0;
            foreach (var p in arrPoints)
            {
                if (index % 2 == 0)
                {
                    ThemeColor.Blue.Set();
                }
                else
                {
                    ThemeColor.Red.Set();
                }
                NSBezierPath.StrokeRect(p.ToRect(offset));
                index++;
            }
        }

        /// <summary>
        /// In drawing mode, rescales every draggable item to the new frame size. It also moves the
        /// text field by the change since its last placement; for example, a width going from 400
        /// to 800 gives a factor of 2, so an origin X of 100 becomes 200. The field's
        /// SuperviewFrame is then updated so the next resize scales from here.
        /// </summary>
        public override void Resize()
        {
            if (this.AllowsDrawGraphics)
            {
                foreach (var item in this.currDrawItems)
                {
                    if (item.CanDragMove)
                    {
                        ScreenshotImageDrawItemLocalization.Resize(item, this.Frame.Size);
                    }
                }
                //调整输入框
                if (this.isShowInputText)
                {
                    var rect = _textInput.Frame;
                    float cx = 0, cy = 0;
                    this.getScale(_textInput.SuperviewFrame.Size, out cx, out cy);
                    _textInput.SetFrameOrigin(new CGPoint(rect.X * cx, rect.Y * cy));
                    _textInput.SuperviewFrame = this.Frame;
                }
                this.NeedsDisplay = true;
            }
        }

        /// <summary>
        /// True while the text field exists and is attached to a view.
        /// </summary>
        private bool isShowInputText
        {
            get
            {
                return _textInput != null && _textInput.Superview != null;
            }
        }

        /// <summary>
        /// Strokes an ellipse inscribed in the item's bounds, scaled to the current frame and
        /// rounded by ToInt, at the pen width.
        /// </summary>
        private void drawCircular(ScreenshotImageDrawItem item, bool drawMinLine = true)
        {
            var color = item.Color;
            int lineWidth = (int)item.PenLineWidth;
            var rect = item.Bounds;
            float cx = 0, cy = 0;
            getScale(item, out cx, out cy);
            rect = new CGRect(rect.X * cx, rect.Y * cy, rect.Width * cx, rect.Height * cy).ToInt();
            NSBezierPath path;
            color.Set();
            path = new NSBezierPath
            {
                LineWidth = lineWidth
            };
            path.AppendPathWithOvalInRect(rect);
            path.Stroke();
            path.Dispose();
        }
        /// <summary>
        /// Draws an outline, either a rectangle when isRect is true or an ellipse otherwise. It
        /// fills first when a fill color is given, then strokes.
        /// </summary>
        private void drawRect(CGRect rect, float lineWidth, NSColor lineColor, NSColor fillColor = null, bool isRect = false)
        {
            var path = new NSBezierPath
            {
                LineWidth = lineWidth,
            };
            if (isRect)
            {
                path.AppendPathWithRect(rect);
            }
            else
            {
                path.AppendPathWithOvalInRect(rect);
            }
            if (fillColor != null)
            {
                fillColor.Set();
                path.Fill();
            }
            // The outline takes the line color's RGB with alpha fixed at 0.6, so outlines and
            // handles let the picture show through.
            nfloat r = 0, g = 0, b = 0;
            lineColor.GetRgb(out r, out g, out b);
            NSColor.FromDeviceRgba(r, g, b, 0.6f).Set();
            path.Stroke();
            path.Dispose();
        }

        /// <summary>
        /// Strokes the item's bounds as a rectangle, scaled to the current frame, at the pen width.
        /// </summary>
        private void drawSquare(ScreenshotImageDrawItem item, bool drawMinLine = true)
        {
            var bounds = item.Bounds;
            var color = item.Color;
            int lineWidth = (int)item.PenLineWidth;
            float cx = 0, cy = 0;
            getScale(item, out cx, out cy);
            bounds = new CGRect(bounds.X * cx, bounds.Y * cy, bounds.Width * cx, bounds.Height * cy);
            color.Set();
            NSBezierPath path = new NSBezierPath
            {
                LineCapStyle = NSLineCapStyle.Round,
                LineJoinStyle = NSLineJoinStyle.Round,
            };
            path.AppendPathWithRect(bounds);
            path.LineWidth = lineWidth;
            path.Stroke();
            path.Dispose();
        }

        /// <summary>
        /// Scale factors from the size an item was recorded at to the current frame.
        /// </summary>
        private void getScale(ScreenshotImageDrawItem item, out float x, out float y)
        {
            getScale(item.ScaleSize, out x, out y);
        }

        /// <summary>
        /// Each factor is the current frame size divided by the reference size; for example, a
        /// 400x300 reference and an 800x600 frame give 2 and 2. A zero reference dimension gives an
        /// infinite factor under floating-point division.
        /// </summary>
        private void getScale(CGSize size, out float x, out float y)
        {
            x = (float)(this.Frame.Width / size.Width);
            y = (float)(this.Frame.Height / size.Height);
        }

        /// <summary>
        /// Draws an arrow from StartPoint to EndPoint, scaled to the current frame, as one closed
        /// outline that is both stroked and filled. The path is kept in DrawPath. A zero-length
        /// arrow draws nothing and disposes the old path.
        /// </summary>
        private void drawArrow(ScreenshotImageDrawItem item)
        {
            try
            {
                var startPoint = item.StartPoint;
                var endPoint = item.EndPoint;
                var color = item.Color;
                int lineWidth = (int)item.PenLineWidth;
                {
                    color.Set();
                    float cx = 0, cy = 0;
                    getScale(item, out cx, out cy);
                    startPoint = new CGPoint(startPoint.X * cx, startPoint.Y * cy);
                    endPoint = new CGPoint(endPoint.X * cx, endPoint.Y * cy);
                    var dx = (float)(endPoint.X - startPoint.X);
                    var dy = (float)(endPoint.Y - startPoint.Y);
                    double length = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                    if (length == 0)
                    {
                        if (item.DrawPath != null)
                        {
                            item.DrawPath.Dispose();
                        }
                        return;
                    }

                    NSBezierPath path = new NSBezierPath
                    {
                        LineCapStyle = NSLineCapStyle.Round
                    };
                    // Head size grows with length. From 5 to 10 points the size is fixed at 4, 3,
                    // 4, 1. Above 10, width starts at 6 and gains 1 for each whole 20 points of
                    // length, height is two thirds of width, distance five sixths of width, and
                    // top 0.4375 of height, each truncated. For example, length 100 gives width
                    // 11, height 7, distance 9 and top 3. At width 24 or more, all four are
                    // clamped to 24, 16, 16 and 7. Under 5 points only a straight line is drawn.
                    if (length >= 5)
                    {
                        double width = 24, height = 16, distance = 16, top = 7;
                        if (length <= 10)
                        {
                            width = 4;
                            height = 3;
                            distance = 4;
                            top = 1;
                        }
                        else
                        {
                            width = 6;
                            //距离为20的倍数，则width增加1*倍数
                            int m = (int)(length / 20f);
                            width += m;
                            height = (int)(width * 0.6666667f);
                            distance = (int)(width * 0.8333333f);
                            top = (int)(height * 0.4375f);
                            if (width >= 24)
                            {
                                width = 24;
                                height = 16;
                                distance = 16;
                                top = 7;
                            }
                        }
                        //三角箭头
                        {
                            // Each point lies at a distance x from the start, rotated off the
                            // shaft angle by atan2(offset, x), which puts it about the offset
                            // sideways from the shaft. The wing tips use width and height, and the
                            // shaft shoulders use distance and top.
                            double x = length - width;
                            double angle = Math.Atan2(dy, dx);
                            var aa = Math.Atan2(height, x);
                            var startX = (nfloat)(startPoint.X + x * Math.Cos((angle - aa)));
                            var startY = (nfloat)(startPoint.Y + x * Math.Sin((angle - aa)));
                            var leftTop = new CGPoint(startX, startY);
                            var rightTop = new CGPoint((nfloat)(startPoint.X + x * Math.Cos((angle + aa))), (nfloat)(startPoint.Y + x * Math.Sin((angle + aa))));
                            x = length - distance;
                            aa = Math.Atan2(top, x);

                            var leftBottom = new CGPoint((nfloat)(startPoint.X + x * Math.Cos((angle - aa))), (nfloat)(startPoint.Y + x * Math.Sin((angle - aa))));
                            var rightBottom = new CGPoint((nfloat)(startPoint.X + x * Math.Cos((angle + aa))), (nfloat)(startPoint.Y + x * Math.Sin((angle + aa))));

                            // The outline runs from the start to one shoulder, out to that wing,
                            // to the tip, back to the other wing and shoulder, and then returns to
                            // the start. This gives a tapered shaft with a triangular head.
                            path.MoveTo(startPoint);
                            path.LineTo(rightBottom);
                            path.LineTo(rightTop);
                            path.LineTo(endPoint);
                            path.LineTo(leftTop);
                            path.LineTo(leftBottom);
                            path.LineTo(startPoint);
                        }
                    }
                    else
                    {
                        path.MoveTo(startPoint);
                        path.LineTo(endPoint);
                    }


                    path.LineWidth = lineWidth;
                    path.Stroke();
                    path.Fill();
                    if (item.DrawPath != null)
                    {
                        item.DrawPath.Dispose();
                    }
                    item.DrawPath = path;
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "drawArrow");
            }
        }

        /// <summary>
        /// Disposes and removes all draw items, drops any item in progress and closes the text
        /// field.
        /// </summary>
        public override void ClearDraw()
        {
            if (_drawItems != null)
            {
                _drawItems.ForEach(aitem => aitem.Dispose());
                _drawItems.Clear();
            }
            _currDrawItem = null;
            this.hideInputText();
            this.NeedsDisplay = true;
        }

        /// <summary>
        /// Reverts the newest history entry, or only closes the text field if it is open. A Create
        /// entry deletes its item. Any other entry copies the stored snapshot back into the item
        /// and rescales it to the current frame. All entries sharing that entry's Pid are then
        /// removed and the entry is disposed.
        /// </summary>
        public override void Redo()
        {
            if (this.isShowInputText)
            {
                hideInputText();
            }
            else if (this.currHistorys.Count > 0)
            {
                var findHistory = this.currHistorys.Last();
                if (findHistory != null)
                {
                    if (findHistory.Type == DrawItemHistoryType.Create)
                    {
                        this.currDrawItems.Removes(aa => aa.Identify.Compare(findHistory.Identify));
                    }
                    else
                    {
                        var findItem = currDrawItems.Find(aa => aa.Identify.Compare(findHistory.Identify));
                        if (findItem != null)
                        {
                            ScreenshotImageDrawItemLocalization.Copy(findItem, findHistory.Object);
                            ScreenshotImageDrawItemLocalization.Resize(findItem, this.Frame.Size);
                        }
                    }
                    this.currHistorys.Removes(aa => aa.Pid == findHistory.Pid);
                    findHistory.Dispose();
                    this.NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Returns a flattened image only when a frozen copy exists, which means drawing has been
        /// enabled; otherwise it returns null. The copy and every item are rendered at bounds size
        /// without selection overlays, then that rendering is cropped to the visible rect.
        /// Exceptions are logged, and the method returns whatever was built.
        /// </summary>
        public override NSImage SaveImage()
        {
            NSImage imgNew = null;
            try
            {
                NSImage imgDraw = null;
                if (_imgScreenshot != null && _imgScreenshot.IsValid)
                {
                    // Text still being typed is committed first so it appears in the saved image.
                    if (this.DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text && this.isShowInputText)
                    {
                        if (_textInput.StringValue.Length > 0)//还在输入中，没输入完成，截屏
                        {
                            createDrawTextItem();
                        }
                    }
                    var rect = this.Bounds;
                    imgDraw = new NSImage(rect.Size);
                    if (!imgDraw.Size.IsEmpty)
                    {
                        imgDraw.LockFocus();
                        _imgScreenshot.DrawInRect(new CGRect(CGPoint.Empty, rect.Size),
                           new CGRect(CGPoint.Empty, _imgScreenshot.Size), NSCompositingOperation.SourceOver, 1.0f);
                        //draw
                        if (currDrawItems.Count > 0)
                        {
                            foreach (var item in currDrawItems)
                            {
                                {
                                    drawItem(item, true);
                                }
                            }
                        }
                        imgDraw.UnlockFocus();
                    }

                    //截屏当前可见区域，如果有drawImage就只截屏绘制的部分，没有就保存原区域
                    var rectVisible = this.VisibleRect();
                    // The crop draws the full-bounds rendering with the visible rect as the source
                    // region into an image of the visible size.
                    imgNew = new NSImage(rectVisible.Size);
                    if (imgNew != null)
                    {
                        imgNew.LockFocus();
                    }
                    if (imgDraw != null)
                    {
                        imgDraw.DrawInRect(new CGRect(CGPoint.Empty, rectVisible.Size),
                            rectVisible, NSCompositingOperation.SourceOver, 1.0f);
                    }
                    if (imgNew != null)
                    {
                        imgNew.UnlockFocus();
                    }
                    imgDraw?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "SaveImage");
            }
            return imgNew;
        }

        /// <summary>
        /// Toucheses the moved with event.
        /// </summary>
        /// <param name="theEvent">The event.</param>
        public override void TouchesMovedWithEvent(NSEvent theEvent)
        {
            try
            {
                var tinfo = theEvent.TouchesMatchingPhase(NSTouchPhase.Moved, this);
                // Runs only while a gesture started by TouchesBeganWithEvent is active and exactly
                // two fingers moved.
                if (tinfo.Count == 2 && _initialTouches[0] != null)
                {
                    var touches = tinfo.ToArray<NSTouch>();
                    _currentTouches[0] = null;
                    _currentTouches[1] = null;
                    // Each moved touch is sorted by Identity: the one matching the reference
                    // finger goes to slot 0, and the other to slot 1.
                    var touch = touches[0];
                    if (touch.Identity.Equals(_initialTouches[0].Identity))
                    {
                        _currentTouches[0] = touch;
                    }
                    else
                    {
                        _currentTouches[1] = touch;
                    }
                    touch = touches[1];
                    if (touch.Identity.Equals(_initialTouches[0].Identity))
                    {
                        _currentTouches[0] = touch;
                    }
                    else
                    {
                        _currentTouches[1] = touch;
                    }
                    // Displacement of the reference finger from where it began, in normalized
                    // trackpad units times the device size. For example, normalized X going from
                    // 0.40 to 0.45 on a device width of 100 gives 5.
                    var ptDist = CGPoint.Empty;
                    ptDist.X = (_currentTouches[0].NormalizedPosition.X - _initialTouches[0].NormalizedPosition.X) * _currentTouches[0].DeviceSize.Width;
                    ptDist.Y = (_currentTouches[0].NormalizedPosition.Y - _initialTouches[0].NormalizedPosition.Y) * _currentTouches[0].DeviceSize.Height;
                    var ptMouse = _initialPoint;
                    ptMouse.X += ptDist.X;
                    ptMouse.Y += ptDist.Y;
                    // The base point then becomes this event's window location, while the
                    // displacement is still measured from the finger's starting touch.
                    _initialPoint = theEvent.LocationInWindow;
                    //滚动
                    if (AllowScrollWheel)
                    {
                        int sign = 0, xSign = 0;
                        // In scroll mode the step becomes one wheel notch of ±120 on a single
                        // axis, chosen by comparing the sizes of the X and Y displacement.
                        if (ptDist.Y > 0)
                        {
                            sign = 120;
                        }
                        else
                        {
                            sign = -120;
                        }
                        if (ptDist.X > 0)
                        {
                            xSign = 120;
                        }
                        else
                        {
                            xSign = -120;
                        }
                        // For example, a displacement of (5, -12) has the larger magnitude on Y
                        // and is negative, so (0, -120) is sent. Ties go to the vertical axis, and
                        // a zero displacement sends (0, -120).
                        if (Math.Abs(ptDist.X) > Math.Abs(ptDist.Y))
                        {
                            ptMouse = new CGPoint(xSign, 0);
                        }
                        else
                        {
                            ptMouse = new CGPoint(0, sign);
                        }
                        this.onMouseEvent(ptMouse, MouseEventTypeEnum.ScrollWheel, false, true, MouseTypeEnum.ScrollWheel);
                    }
                    else
                    {
                        this.onMouseEvent(ptMouse, MouseEventTypeEnum.MouseMove);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TouchesMovedWithEvent");
            }
        }

        /// <summary>
        /// Ends two-finger tracking. The finishing point is computed as in TouchesMovedWithEvent,
        /// and a release is sent unless the gesture was scrolling.
        /// </summary>
        public override void TouchesEndedWithEvent(NSEvent theEvent)
        {
            try
            {
                // Only the first ended touch is used, and its displacement is measured against the
                // reference finger's starting touch.
                var touch = theEvent.TouchesMatchingPhase(NSTouchPhase.Ended, this).ToArray<NSTouch>()[0];
                CGPoint ptDist = CGPoint.Empty;
                // Without a prior two-finger begin there is no start touch, so no mouse-up is
                // sent. The finally block still resets _initialPoint and the start touches.
                if (_initialTouches.Length == 0 || _initialTouches[0] == null) return;
                var start = _initialTouches[0].NormalizedPosition;
                ptDist.X = (touch.NormalizedPosition.X - _initialTouches[0].NormalizedPosition.X) * touch.DeviceSize.Width;
                ptDist.Y = (touch.NormalizedPosition.Y - _initialTouches[0].NormalizedPosition.Y) * touch.DeviceSize.Height;

                var ptMouse = _initialPoint;
                ptMouse.X += ptDist.X;
                ptMouse.Y += ptDist.Y;

                //释放鼠标
                if (!AllowScrollWheel)
                {
                    this.onMouseEvent(ptMouse, MouseEventTypeEnum.MouseUp);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TouchesEndedWithEvent");
            }
            finally
            {
                _initialPoint = CGPoint.Empty;
                _initialTouches[0] = null;
                _initialTouches[1] = null;
            }
        }


        #endregion

        /// <summary>
        /// Raises MouseGesturesEvent with the gesture type, start and end points, and the duration
        /// in milliseconds.
        /// </summary>
        private void onMouseGesturesEvent(GestureTypeEnum gestureType, CGPoint locationPoint, CGPoint endPoint, int duration = 0)
        {
            this.MouseGesturesEvent?.Invoke(this, new GestureEventArgs
            {
                GestureType = gestureType,
                StartPoint = locationPoint,
                EndPoint = endPoint,
                Duration = duration
            });
        }
    }
}
