/*
 * Shows a screenshot and forwards mouse, two-finger trackpad and scroll-wheel input as MouseEvent
 * and MousePressEvent notifications. When CanDrawGraphics is on, it instead lets the user draw
 * arrows, rectangles, ovals, pen strokes and text over a frozen copy of the image. MouseDown runs
 * its own event loop that either reports drags or hit-tests, moves, resizes and creates
 * ScreenshotImageDrawItem objects. Item creation, property changes and drags go into a history
 * list that ReDo reverts one entry at a time. Start schedules a timer that replays counted wheel
 * clicks as synthetic drags, and SaveImage renders the snapshot and its items into a cropped
 * image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Threading;
using ObjCRuntime;

namespace GarroVik
{
    [Register("tbScreenshotImageView")]
    public partial class tbScreenshotImageView : NSImageView
    {
        /// <summary>
        /// The single tracking area. It is created on the first UpdateTrackingAreas call, then
        /// removed and re-added on every later call.
        /// </summary>
        NSTrackingArea _trackingArea = null;

        /// <summary>
        /// Two-finger touch state: the touches seen when exactly two fingers begin, and their
        /// counterparts in the latest move, with slot 0 following the identity of the first initial
        /// touch. TouchesEndedWithEvent nulls the initial slots, so TouchesMovedWithEvent ignores
        /// moves until the next two-finger start.
        /// </summary>
        private NSTouch[] _initialTouches = new NSTouch[2];
        private NSTouch[] _currentTouches = new NSTouch[2];
        /// <summary>
        /// Window location of the two-finger start; touch moves and the end are reported as offsets
        /// from it.
        /// </summary>
        private CGPoint _initialPoint;
        /// <summary>
        /// Shared by ScrollWheel and timerFired. For phased scrolling it holds the running
        /// synthetic pointer position. For unphased wheel clicks it holds the last wheel location,
        /// which timerFired starts its replay from.
        /// </summary>
        private CGPoint _scrollWheelPoint;
        /// <summary>
        /// Unphased wheel clicks counted since the last timer tick; timerFired reads it, resets it
        /// to zero and scales the replayed drag by it.
        /// </summary>
        private int _scrollCount;
        /// <summary>
        /// Largest distance in points, on each axis, between press and release that is still
        /// reported as a click rather than as a scroll gesture.
        /// </summary>
        const int _minDistance = 20;
        /// <summary>
        /// Window location of the last gesture-mode left press. CGPoint.Empty means no press is
        /// pending. It becomes empty after a long press has been reported, and that suppresses the
        /// click or scroll gesture on release.
        /// </summary>
        private CGPoint _lastLocation = CGPoint.Empty;
        /// <summary>
        /// Repeating replay timer created by Start; set to null by Stop.
        /// </summary>
        private NSTimer _fireMouseTimer;
        /// <summary>
        /// Time of the last gesture-mode press, used for the durations reported with long presses
        /// and scroll gestures.
        /// </summary>
        private DateTime _dtStart = DateTime.UtcNow;
        /// <summary>
        /// Set by Start; only AirMirror mode gets the wheel replay timer.
        /// </summary>
        private AirFeatureTypeEnum _mode = AirFeatureTypeEnum.AirMirror;
        /// <summary>
        /// Direction chosen by the last unphased wheel event; timerFired maps it to the axis and
        /// sign of the replayed drag.
        /// </summary>
        private ScreenRotationEnum _rotation;

        /// <summary>
        /// Annotations in drawing order, so later items paint over earlier ones. Internal code goes
        /// through currDrawItems, which creates the list on first use.
        /// </summary>
        private List<ScreenshotImageDrawItem> _drawItems;

        public event EventHandler<AirMouseEventArgs> MouseEvent;
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Created on the first text entry and reused afterwards. It counts as shown only while
        /// attached to a superview.
        /// </summary>
        private AutosizingTextField _textInput;
        /// <summary>
        /// Shape being created by the current left drag. It is set on the first drag event and
        /// cleared at mouse-up.
        /// </summary>
        private ScreenshotImageDrawItem _currDrawItem;
        /// <summary>
        /// One-shot long-press timer started by a gesture-mode left press; every drag or release
        /// invalidates it first.
        /// </summary>
        private NSTimer _tmrMousePress = null;
        /// <summary>
        /// Undo history, oldest first; ReDo always reverts the last entry.
        /// </summary>
        private List<DrawItemHitHistory> _lstHistorys;
        /// <summary>
        /// Creates the history list on first access, so internal callers never see null.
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
        /// When true, DrawRect strokes a light-grey border around the bounds.
        /// </summary>
        public bool CanDrawRect { get; set; }


        NSColor _DrawColor = ThemeColor.Red;
        /// <summary>
        /// A new colour always goes to the open text field and becomes the default for new items. A
        /// selected item is changed only when its colour differs, and its pre-change state is
        /// pushed to history first so ReDo can restore it.
        /// </summary>
        public NSColor DrawColor
        {
            get { return _DrawColor; }
            set
            {
               
                if (_textInput != null)
                {
                    _textInput.TextColor = value;
                }
                _DrawColor = value;

                if (currSelectionItem != null)
                {
                    if (currSelectionItem.Color != value)
                    {
                        // The clone must be taken before the assignment below, otherwise the
                        // history entry would hold the new colour and undo would restore nothing.
                        onPropertyChanged(currSelectionItem);
						currSelectionItem.Color = value;
						this.NeedsDisplay = true;
					}
                }
            }
        }

        /// <summary>
        /// Records a complete Property entry holding a clone of the item's current state. Every
        /// caller invokes it just before mutating the item, so the clone is the state ReDo copies
        /// back.
        /// </summary>
        private void onPropertyChanged(ScreenshotImageDrawItem item)
        {
			currHistorys.Add(new DrawItemHitHistory
			{
				Identify = item.Identify,
				Type = DrawItemHistoryType.Property,
				Object = ScreenshotImageDrawItemLocalization.Clone(item),
				IsComplete = true,
			});
		}

		int _DrawFontSize = 13;
        /// <summary>
        /// The size applies to the open text field, which is resized to fit the new font, and to
        /// new text. A selected item changes only if it is a text item with a different size, with
        /// history recorded first.
        /// </summary>
        public int DrawFontSize
        {
            get { return _DrawFontSize; }
            set
            {
                _DrawFontSize = value;

                if (isShowInputText)
                {
                    _textInput.Font = ThemeFont.SystemFontOfSize(value);
                    _textInput.Resize();
                }

                if (currSelectionItem != null && currSelectionItem.DrawType == ScreenshotImageDrawItemTypeEnum.Text)
                {
                    if (currSelectionItem.FontSize != value)
                    {
                        onPropertyChanged(currSelectionItem);
						currSelectionItem.FontSize = value;
						this.NeedsDisplay = true;
					}
                }
            }
        }

        ScreenshotImageDrawItemTypeEnum _DrawItemType = ScreenshotImageDrawItemTypeEnum.None;

        /// <summary>
        /// Changing the tool first commits any open text field through createDrawTextItem, which
        /// still sees the previous tool. Switching away from Text therefore turns pending typed
        /// text into a text item. Assigning the current value does nothing.
        /// </summary>
        public ScreenshotImageDrawItemTypeEnum DrawGraphicsType
        {
            get
            {
                return _DrawItemType;
            }
            set
            {
                if (_DrawItemType != value)
                {
                    createDrawTextItem();
                    _DrawItemType = value;
                }
            }
        }

        DrawPenWidthEnum _PenLineWidth = DrawPenWidthEnum.Mini;
        /// <summary>
        /// Pen width for new items. With history recorded first, it also applies to a selected item
        /// whose width differs.
        /// </summary>
        public DrawPenWidthEnum PenLineWidth
        {
            get { return _PenLineWidth; }
            set
            {
                _PenLineWidth = value;

                if (currSelectionItem != null)
                {
                    if (currSelectionItem.PenLineWidth != value)
                    {
                        onPropertyChanged(currSelectionItem);
						currSelectionItem.PenLineWidth = value;
						this.NeedsDisplay = true;
					}
                }
            }
        }

        /// <summary>
        /// When true and the view is not in drawing mode, left presses start the long-press timer.
        /// Mouse-ups are then classified as click or scroll gestures.
        /// </summary>
        public bool CanGestures { get; set; }

        bool _canDrawGraphics = false;
        /// <summary>
        /// 绘图模式
        /// </summary>
        public bool CanDrawGraphics
        {
            get { return _canDrawGraphics; }
            // Turning drawing on copies ImageObject into _imgScreenshot, so annotations sit on a
            // frozen snapshot while ImageObject may keep being replaced; DrawRect prefers the
            // snapshot. Turning drawing off drops the snapshot and redraws from ImageObject. The
            // setter runs fully even when the value is unchanged. The cursor is an arrow while
            // drawing and otherwise follows CanDragMove.
            set
            {
                _canDrawGraphics = value;
                if (value)
                {
                    _imgScreenshot = ImageObject?.Copy() as NSImage;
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
                    if (CanDragMove)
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

        private bool _AllowDragMove = false;
        /// <summary>
        /// Only an actual change updates the cursor: an open hand when drag-move is enabled, an
        /// arrow otherwise.
        /// </summary>
        public bool CanDragMove
        {
            get
            {
                return _AllowDragMove;
            }
            set
            {
                if (value != _AllowDragMove)
                {
                    _AllowDragMove = value;
                    if (value)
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
        /// Frozen copy of ImageObject taken when drawing mode starts, and null outside drawing
        /// mode. SaveImage returns null while it is null.
        /// </summary>
        NSImage _imgScreenshot = null;
        NSImage _ImageObject = null;
        public NSImage ImageObject
        {
            get
            {
                return _ImageObject;
            }
            // A redraw is requested only outside drawing mode, because drawing mode paints the
            // snapshot and a new live image would not change the view.
            set
            {
                _ImageObject.DisposeEx();
                _ImageObject = value;
                if (!CanDrawGraphics)
                {
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Returns the backing field directly. Unlike the internal currDrawItems, it is null until
        /// the first item is created.
        /// </summary>
        public List<ScreenshotImageDrawItem> DrawItems
        {
            get
            {
                return _drawItems;
            }
        }

        /// <summary>
        /// Re-entrancy guard that makes timerFired skip a tick while a replay is still running.
        /// </summary>
        private bool _isFired;

        public tbScreenshotImageView()
        {
            Initialize();
        }

		public tbScreenshotImageView(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export ("initWithCoder:")]
        public tbScreenshotImageView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// All three constructors run this. State is set through the property setters, so the
        /// cursor is set as for a non-drawing view. DrawGraphicsType already holds None, so that
        /// assignment does nothing.
        /// </summary>
        void Initialize()
        {
            CanDrawGraphics = false;
            DrawColor = ThemeColor.Red;
            DrawGraphicsType = ScreenshotImageDrawItemTypeEnum.None;
            PenLineWidth = DrawPenWidthEnum.Mini;
        }

        /// <summary>
        /// Invalidates any running replay timer. Only AirMirror mode gets a new one, which repeats
        /// every 0.2 seconds on the current run loop; other modes only stop the old timer.
        /// </summary>
        public void Start(AirFeatureTypeEnum mode)
        {
            _mode = mode;
            if (_fireMouseTimer != null)
            {
                _fireMouseTimer.Invalidate();
            }
            if (_mode != AirFeatureTypeEnum.AirMirror)
            {
                return;
            }
            _fireMouseTimer = NSTimer.CreateScheduledTimer(0.2d, this, new Selector("timerFired"), null, true);
        }

        /// <summary>
        /// Drops both images and leaves drawing and gesture modes. It writes the field directly, so
        /// the CanDrawGraphics setter and its cursor update do not run. Annotations and history are
        /// kept.
        /// </summary>
        public void Clear()
        {
            using (var pool = new NSAutoreleasePool())
            {
                _ImageObject?.Dispose();
                _ImageObject = null;
                _imgScreenshot?.Dispose();
                _imgScreenshot = null;
                _canDrawGraphics = false;
                CanGestures = false;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Stops the wheel replay and restores the arrow cursor; Start can resume the replay.
        /// </summary>
        public void Stop()
        {
            if (_fireMouseTimer != null)
            {
                _fireMouseTimer.Invalidate();
            }
            _fireMouseTimer = null;
            NSCursor.ArrowCursor.Set();
        }

        [Export("timerFired")]
        private void timerFired()
        {
            if (_isFired)
            {
                Console.WriteLine("timerFired->{0}", _isFired);
                return;
            }
            //push大量触碰事件
            var currLocation = _scrollWheelPoint;
            var currRikishi = _rotation;
            var count = _scrollCount;

            nfloat w = Bounds.Width * 0.01f;
            nfloat h = Bounds.Height * 0.01f;

            // The shared values are copied into locals before the count is reset, so the replay
            // works from a fixed count and position.
            _isFired = true;
            _scrollCount = 0;

            if (count > 0)
            {
                Log.Debug("Scroll Wheel -> scrollCount: {0}, origin: {1}, rotation: {2}", count, currLocation, currRikishi);

                var locationPoint = currLocation;

                onMouseEvent(locationPoint, MouseEventTypeEnum.MouseDown);
                for (int i = 1; i < 10; i++)
                {
                    // The condition is never true, so each call waits its full 10 ms timeout. The
                    // nine steps therefore span roughly 90 ms on the calling thread.
                    SpinWait.SpinUntil(() => !true, 10);
                    switch (currRikishi)
                    {
                        case ScreenRotationEnum.Normal:
                            locationPoint.Y -= h * count;
                            break;
                        case ScreenRotationEnum.Bottom:
                            locationPoint.Y += h * count;
                            break;
                        case ScreenRotationEnum.Left:
                            locationPoint.X -= w * count;
                            break;
                        case ScreenRotationEnum.Right:
                            locationPoint.X += w * count;
                            break;
                        default:
                            break;
                    }

                    if (i % 3 == 0)
                    {
                        onMouseEvent(locationPoint, i == 9 ? MouseEventTypeEnum.MouseUp : MouseEventTypeEnum.MouseMove);
                    }
                }
            }
            _isFired = false;
        }

        /// <summary>
        /// The area is created once. InVisibleRect makes AppKit track the visible rectangle
        /// regardless of the rect passed in, and ActiveAlways keeps mouse-moved events coming while
        /// the app is inactive.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            if (_trackingArea != null)
            {
                RemoveTrackingArea(_trackingArea);
            }

            if (_trackingArea == null)
            {
                _trackingArea = new NSTrackingArea(Bounds,
                 NSTrackingAreaOptions.MouseEnteredAndExited
                 | NSTrackingAreaOptions.MouseMoved
                 | NSTrackingAreaOptions.ActiveInActiveApp
                 | NSTrackingAreaOptions.ActiveAlways
                 | NSTrackingAreaOptions.InVisibleRect, this, null);
            }
            AddTrackingArea(_trackingArea);
        }

        public override void KeyDown(NSEvent theEvent)
        {
            base.KeyDown(theEvent);
            Console.WriteLine("theEvent->{0}", theEvent);
        }

        /// <summary>
        /// Central dispatch for all pointer input. A MouseUp allowed to gesture, both by
        /// CanGestures and by the caller, is first classified by onMouseUpGestures using the point
        /// converted from window to view coordinates. MouseEvent is then raised with the original
        /// window point.
        /// </summary>
        private void onMouseEvent(CGPoint locationPoint, MouseEventTypeEnum eventType, bool hasOtherPoint = false, bool canDoGestures = true, MouseTypeEnum mouseType = MouseTypeEnum.LeftMouse)
        {
            if (eventType == MouseEventTypeEnum.MouseUp && CanGestures && canDoGestures)
            {
                CGPoint originPoint = this.ConvertPointFromView(locationPoint, null);
                onMouseUpGestures(originPoint, locationPoint);
            }
            MouseEvent?.Invoke(this, new AirMouseEventArgs(locationPoint, eventType)
            {
                HasOtherPoint = hasOtherPoint,
                MouseType = mouseType,
            });
        }

        /// <summary>
        /// The text field is created once and reused for every text entry. Each call resets its
        /// content, font and colour from editItem or the current defaults, re-adds it as a subview
        /// and focuses it. New text starts at the mouse with the field's cell size; editing reuses
        /// the item's bounds and marks the item IsEdit, which makes DrawRect skip its selection
        /// chrome.
        /// </summary>
        private void createInputTextField(CGPoint ptMouse, ScreenshotImageDrawItem editItem)
        {
            if (_textInput == null)
            {
                _textInput = new AutosizingTextField
                {
                    Bordered = true,
                    FocusRingType = NSFocusRingType.None,
                };

                _textInput.Cell.LineBreakMode = NSLineBreakMode.Clipping;

                _textInput.WantsLayer = true;
                _textInput.Layer.BorderColor = ThemeColor.LightBlueColor.CGColor;
                _textInput.Layer.BorderWidth = 2f;
                _textInput.Layer.CornerRadius = 2;
                _textInput.BackgroundColor = NSColor.Clear;
                // Returning true tells the field the command was handled. Enter becomes a literal
                // newline and the field is resized, so text can span lines instead of ending
                // editing. Esc, Tab and every other command return false and get default handling.
                _textInput.DoCommandBySelector = delegate (NSControl control, NSTextView textView, Selector commandSelector)
                {
                    bool ret = false;
                    try
                    {
                        string selectorString = commandSelector.Name;
                        switch (selectorString)
                        {
                            case "cancelOperation:": //esc
                                ret = false;
                                break;
                            case "insertTab:":
                                ret = false;
                                break;
                            case "insertNewline:":
                                _textInput.StringValue += "\n";
                                _textInput.Resize();
                                ret = true;
                                break;

                            default:
                                ret = false;
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "_textInput.DoCommandBySelector");
                    }
                    return ret;
                };
            }

            if (editItem != null)
            {
                editItem.IsEdit = true;
                _textInput.ObjectItem = editItem;
            }

            _textInput.StringValue = editItem == null ? "" : editItem.Text;
            _textInput.Font = ThemeFont.SystemFontOfSize(editItem == null ? DrawFontSize : editItem.FontSize);
            _textInput.TextColor = editItem == null ? DrawColor : editItem.Color;
            // The view frame is recorded so ResizeSubviewsWithOldSize can scale the field's origin
            // when the view resizes.
            _textInput.SuperviewFrame = this.Frame;

            this.AddSubview(_textInput);
            _textInput.Frame = editItem == null ? new CGRect(ptMouse, _textInput.CellSize).ToInt() : editItem.Bounds;

            _textInput.BecomeFirstResponder();
        }


        /// <summary>
        /// Selection is not stored here. The getter returns the first item whose IsSelected is
        /// true. The setter stores nothing: given null it clears HitOn on the selected item, it
        /// raises SelectionChanged with the value as sender when drawing with a tool chosen, and it
        /// always requests a redraw.
        /// </summary>
        private ScreenshotImageDrawItem currSelectionItem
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

                if (CanDrawGraphics && DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.None)
                {
                    SelectionChanged?.Invoke(value, EventArgs.Empty);
                }

                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Runs a modal tracking loop until the left button is released, and MouseDown is raised
        /// first, even without a window. In drawing mode the press selects: the current selection's
        /// handles are tested first, then draggable items in list order, with the first hit
        /// winning. In Text mode the press also commits, opens or closes the text field. In gesture
        /// mode it starts the long-press timer.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            onMouseEvent(theEvent.LocationInWindow, MouseEventTypeEnum.MouseDown);
            if (Window == null)
            {
                return;
            }

            CGPoint ptMouse = this.ConvertPointFromView(theEvent.LocationInWindow, null);
            bool isLeftMouse = theEvent.Type == NSEventType.LeftMouseDown;

            if (CanDrawGraphics && isLeftMouse)
            {
                bool isSelected = false;
                // Testing the existing selection first lets its handles win over other items that
                // overlap it.
                var fitItem = currSelectionItem;
                if (fitItem != null)
                {
                    fitItem.HitOn = ScreenshotImageDrawItemLocalization.HitTest(fitItem, ptMouse);
                    isSelected = fitItem.HitOn != ScreenshotImageAlignEnum.None;
                    if (isSelected)
                    {
                        currSelectionItem = fitItem;
                    }
                }

                if (!isSelected)
                {
                    // Every HitOn is cleared before re-testing, so only the newly hit item carries
                    // a hit region.
                    currSelectionItem = null;
                    currDrawItems.ForEach(aitem =>
                    {
                        aitem.HitOn = ScreenshotImageAlignEnum.None;
                    });

                    foreach (var item in currDrawItems)
                    {
                        if (item.CanDragMove)
                        {
                            item.HitOn = ScreenshotImageDrawItemLocalization.HitTest(item, ptMouse);
                            if (item.HitOn != ScreenshotImageAlignEnum.None)
                            {
                                currSelectionItem = item;
                                break;
                            }
                        }
                    }

                    //文字
                    if (DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text)
                    {
                        // In Text mode, a press with non-empty text open commits it. Otherwise a
                        // press on empty space opens a field there, and a press on an item closes
                        // the field.
                        if (isShowInputText && _textInput.StringValue.Length > 0)
                        {
                            createDrawTextItem();
                        }
                        else if (currSelectionItem == null)
                        {
                            createInputTextField(ptMouse, null);
                        }
                        else
                        {
                            hideInputText();
                        }
                    }
                }
            }
            else if (CanGestures && isLeftMouse)
            {
                invalidatetmrMousePress();

                // A non-positive MousePressTimer is replaced by 3 seconds; the field defaults to 1
                // second.
                if (MousePressTimer <= 0)
                {
                    MousePressTimer = 3;
                }
                _lastLocation = theEvent.LocationInWindow;
                _dtStart = DateTime.UtcNow;
                // The timer is scheduled in the default mode and also added to event-tracking
                // mode. NextEventMatchingMask below waits in that mode, and the long press must be
                // able to fire while the loop holds the button.
                _tmrMousePress = NSTimer.CreateScheduledTimer(MousePressTimer, this, new Selector("mousePress"), null, true);
                NSRunLoop.Main.AddTimer(_tmrMousePress, NSRunLoopMode.EventTracking);
            }

            bool b = true;
            while (b)
            {
                if (Window == null)
                    break;

                // The point is read before the next event is fetched. Each dequeued move or
                // release therefore uses the location of the event before it (the press, for the
                // first one), and isMouseInRect tests that same point.
                var point = theEvent.LocationInWindow;
                theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);

                ptMouse = this.ConvertPointFromView(point, null);
                bool isMouseInRect = this.IsMouseInRect(ptMouse, this.Bounds);


                switch (theEvent.Type)
                {
                    case NSEventType.LeftMouseUp:
                        {
                            invalidatetmrMousePress();

                            // No gesture is classified at release when a long press has already
                            // emptied _lastLocation, or while drawing.
                            onMouseEvent(point, MouseEventTypeEnum.MouseUp, canDoGestures: _lastLocation.IsEmpty ? false : CanDrawGraphics ? false : true);
                            b = false;


                            if (CanDrawGraphics)
                            {
                                // The identity is read before _currDrawItem is cleared, so the
                                // open HitOn entry of whatever was being dragged can be closed
                                // below.
                                string identify = currSelectionItem != null ? currSelectionItem.Identify : _currDrawItem != null ? _currDrawItem.Identify : "";
                                if (currSelectionItem != null)
                                {
                                    ScreenshotImageDrawItemLocalization.Reset(currSelectionItem, Bounds.Size);
                                }
                                else if (DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.None && _currDrawItem != null)
                                {
                                    // The final point completes the new shape. Pen strokes also
                                    // get it as their last point, even when it is within one point
                                    // of the previous one.
                                    _currDrawItem.EndPoint = ptMouse;

                                    if (_currDrawItem.DrawType == ScreenshotImageDrawItemTypeEnum.Pen)
                                    {
                                        _currDrawItem.Points.Add(ptMouse);
                                    }
                                    _currDrawItem = null;
                                    NeedsDisplay = true;
                                }


                                if (identify.IsNotEmpty())
                                {
                                    // Marks the drag's HitOn entry complete, so the next drag of
                                    // the same item opens a new entry instead of reusing this one.
                                    var find = currHistorys.Find(aa => aa.Identify.Compare(identify) && !aa.IsComplete && aa.Type == DrawItemHistoryType.HitOn);
                                    if (find != null)
                                    {
                                        find.IsComplete = true;
                                    }
                                }
                            }
                        }
                        break;
                    case NSEventType.LeftMouseDragged:
                        {
                            invalidatetmrMousePress();

                            if (isMouseInRect)
                            {
                                onMouseEvent(point, MouseEventTypeEnum.MouseMove);
                            }
                            else
                            {
                                // Leaving the view sends a MouseUp. Here drawing mode does not
                                // suppress gestures. In drawing or drag-move mode the loop keeps
                                // running, so the drag can come back in.
                                onMouseEvent(point, MouseEventTypeEnum.MouseUp, canDoGestures: _lastLocation.IsEmpty ? false : true);

                                if (!CanDrawGraphics && !CanDragMove)
                                {
                                    b = false;
                                }
                            }

                            if (CanDrawGraphics)
                            {
                                ScreenshotImageDrawItem find = null;

                                // The selection is captured once into find, because the getter
                                // searches the whole list on every call.
                                if (currSelectionItem != null && (find = currSelectionItem) != null)
                                {

                                    // Only the first drag event of a move stores a clone of the
                                    // pre-drag state. Later events find the open entry and skip
                                    // adding another.
                                    if (!currHistorys.Exists(aa => aa.Identify.Compare(find.Identify) && !aa.IsComplete && aa.Type == DrawItemHistoryType.HitOn))
                                    {
                                        currHistorys.Add(new DrawItemHitHistory
                                        {
                                            Identify = find.Identify,
                                            Object = ScreenshotImageDrawItemLocalization.Clone(find),
                                            Type = DrawItemHistoryType.HitOn,
                                        });
                                    }

                                    // The offset is measured from the previous drag event, since
                                    // HitPoint is updated after each step, so the transforms
                                    // receive increments. Example: HitPoint (100, 50) and mouse
                                    // (104, 47) give x = 4 and y = -3.
                                    float x = (float)(ptMouse.X - find.HitPoint.X);
                                    float y = (float)(ptMouse.Y - find.HitPoint.Y);
                                    // Middle handles pass 0 for the axis they must not change,
                                    // corners pass both offsets, and Inside moves the whole item.
                                    switch (find.HitOn)
                                    {
                                        case ScreenshotImageAlignEnum.RightMiddle:
                                            ScreenshotImageDrawItemLocalization.SetTopRight(find, x, 0);
                                            break;
                                        case ScreenshotImageAlignEnum.TopRight:
                                            ScreenshotImageDrawItemLocalization.SetTopRight(find, x, y);
                                            break;
                                        case ScreenshotImageAlignEnum.TopMiddle:
                                            ScreenshotImageDrawItemLocalization.SetTopRight(find, 0, y);
                                            break;
                                        case ScreenshotImageAlignEnum.Inside:
                                            ScreenshotImageDrawItemLocalization.MoveTo(find, x, y);
                                            break;
                                        case ScreenshotImageAlignEnum.LeftBottom:
                                            ScreenshotImageDrawItemLocalization.SetLeftBottom(find, x, y);
                                            break;
                                        case ScreenshotImageAlignEnum.LeftMiddle:
                                            ScreenshotImageDrawItemLocalization.SetLeftBottom(find, x, 0);
                                            break;
                                        case ScreenshotImageAlignEnum.BottomMiddle:
                                            ScreenshotImageDrawItemLocalization.SetLeftBottom(find, 0, y);
                                            break;
                                        case ScreenshotImageAlignEnum.RightBottom:
                                            ScreenshotImageDrawItemLocalization.SetRightBottom(find, x, y);
                                            break;
                                        case ScreenshotImageAlignEnum.TopLeft:
                                            ScreenshotImageDrawItemLocalization.SetTopLeft(find, x, y);
                                            break;
                                        default:
                                            break;
                                    }

                                    find.HitPoint = ptMouse;
                                    NeedsDisplay = true;
                                }
                                else if (DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.None && DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.Text)
                                {
                                    // A new shape starts on the first drag, not on the press, so a
                                    // plain click creates nothing. Text is excluded because text
                                    // items come only from the text field.
                                    if (_currDrawItem == null)
                                    {
                                        _currDrawItem = createNewDrawItem(new CGRect(ptMouse, CGSize.Empty));
                                    }
                                    if (_currDrawItem != null)
                                    {
                                        if (DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Pen)
                                        {
                                            if (_currDrawItem.Points.Count > 0)
                                            {
                                                CGPoint chk = _currDrawItem.Points.Last();
                                                // A pen point closer than one point to the last one
                                                // on both axes is skipped, keeping the point list
                                                // short.
                                                if (Math.Abs(chk.X - ptMouse.X) >= 1 || Math.Abs(chk.Y - ptMouse.Y) >= 1)
                                                {
                                                    _currDrawItem.Points.Add(ptMouse);
                                                }
                                            }
                                            else
                                            {
                                                _currDrawItem.Points.Add(ptMouse);
                                            }
                                        }
                                        else
                                        {
                                            _currDrawItem.EndPoint = ptMouse;
                                        }
                                        NeedsDisplay = true;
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
        /// Adds a new item using the current tool, colour, width and font size, sized against the
        /// current frame. It records a Create history entry with no snapshot, which ReDo undoes by
        /// removing the item.
        /// </summary>
        ScreenshotImageDrawItem createNewDrawItem(CGRect bounds, string text = "")
        {
            ScreenshotImageDrawItem _item = new ScreenshotImageDrawItem(Frame.Size)
            {
                DrawType = DrawGraphicsType,
                PenLineWidth = PenLineWidth,
                Color = DrawColor,
                StartPoint = bounds.Location,
                EndPoint = bounds.Location,
                Text = text,
                FontSize = DrawFontSize,
                Bounds = bounds,
            };
            currDrawItems.Add(_item);
            currHistorys.Add(new DrawItemHitHistory
            {
                Identify = _item.Identify,
                Type = DrawItemHistoryType.Create,
            });

            return _item;
        }

        /// <summary>
        /// Commits the open text field, but only in Text mode. An item being edited takes the
        /// field's text and frame plus the current colour and font size. Otherwise non-empty text
        /// becomes a new item, and empty text is dropped. Either way the field is closed.
        /// </summary>
        void createDrawTextItem()
        {
            if (DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text)
            {
                if (isShowInputText)
                {
                    if (_textInput.ObjectItem != null)
                    {
                        var rObj = _textInput.ObjectItem.ToObject<ScreenshotImageDrawItem>();
                        rObj.Text = _textInput.StringValue;
                        rObj.Bounds = _textInput.Frame;
                        rObj.Color = DrawColor;
                        rObj.FontSize = DrawFontSize;

                        rObj.IsEdit = false;
                        _textInput.ObjectItem = null;
                    }
                    else if (_textInput.StringValue.IsNotEmpty())
                    {
                        createNewDrawItem(_textInput.Frame, _textInput.StringValue);
                    }

                    NeedsDisplay = true;
                    hideInputText();
                }
            }
        }

        /// <summary>
        /// The field is emptied and unlinked from its item before being detached. isShowInputText
        /// then turns false, and the next opening starts empty.
        /// </summary>
        void hideInputText()
        {
            if (_textInput != null)
            {
                _textInput.StringValue = "";
                _textInput.ObjectItem = null;
                _textInput.RemoveFromSuperview();
            }
        }


        public override void KeyUp(NSEvent theEvent)
        {
            base.KeyUp(theEvent);
            // Key code 53 closes the text field without committing its text.
            if (theEvent.KeyCode == 53)
            {
                hideInputText();
            }
        }

        /// <summary>
        /// Uses the same modal pattern as MouseDown for the right button, flagging every event as
        /// HasOtherPoint and typing it RightMouse. Each event reports its own location. The release
        /// passes canDoGestures false, but a drag out of the view sends a MouseUp that still allows
        /// gesture classification and ends tracking.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            onMouseEvent(theEvent.LocationInWindow, MouseEventTypeEnum.MouseDown, true, mouseType: MouseTypeEnum.RightMouse);

            bool b = true;
            while (b)
            {
                if (Window == null)
                    break;

                theEvent = Window.NextEventMatchingMask(NSEventMask.RightMouseUp | NSEventMask.RightMouseDragged);
                CGPoint ptMouse = this.ConvertPointFromView(theEvent.LocationInWindow, null);
                bool isMouseInRect = this.IsMouseInRect(ptMouse, this.Bounds);

                switch (theEvent.Type)
                {
                    case NSEventType.RightMouseUp:
                        // In drag-move mode outside drawing, the open-hand cursor is registered
                        // again for the visible rect on release.
                        if (CanDragMove && !CanDrawGraphics)
                        {
                            this.AddCursorRect(this.VisibleRect(), NSCursor.OpenHandCursor);
                        }
                        onMouseEvent(theEvent.LocationInWindow, MouseEventTypeEnum.MouseUp, true, canDoGestures: false, mouseType: MouseTypeEnum.RightMouse);
                        b = false;
                        break;
                    case NSEventType.RightMouseDragged:
                        if (isMouseInRect)
                        {
                            onMouseEvent(theEvent.LocationInWindow, MouseEventTypeEnum.MouseMove, true, mouseType: MouseTypeEnum.RightMouse);
                        }
                        else
                        {
                            onMouseEvent(theEvent.LocationInWindow, MouseEventTypeEnum.MouseUp, true, mouseType: MouseTypeEnum.RightMouse);
                            b = false;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Only a start with exactly two touching fingers is tracked. It stores the window location
        /// and both touches, then raises MouseDown; other finger counts are ignored.
        /// </summary>
        public override void TouchesBeganWithEvent(NSEvent theEvent)
        {
            try
            {
                NSSet set = theEvent.TouchesMatchingPhase(NSTouchPhase.Touching, this);
                if ((int)set.Count == 2)
                {
                    _initialPoint = theEvent.LocationInWindow;

                    NSTouch[] touches = set.ToArray<NSTouch>();

                    _initialTouches[0] = touches[0];
                    _initialTouches[1] = touches[1];

                    _currentTouches[0] = _initialTouches[0];
                    _currentTouches[1] = _initialTouches[1];

                    onMouseEvent(_initialPoint, MouseEventTypeEnum.MouseDown);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TouchesBeganWithEvent");
            }
        }

        /// <summary>
        /// 当视图size变化时调用
        /// </summary>
        /// <param name="oldSize"></param>
        public override void ResizeSubviewsWithOldSize(CoreGraphics.CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);

            // In drawing mode, draggable items are rescaled to the new frame. An open text field
            // keeps its relative place: its origin is scaled by the ratio of the new frame to
            // SuperviewFrame. Example: a field at x 50 in a 400-wide view moves to x 100 when the
            // view becomes 800 wide.
            if (CanDrawGraphics)
            {
                foreach (var mm in currDrawItems)
                {
                    if (mm.CanDragMove)
                    {
                        ScreenshotImageDrawItemLocalization.Resize(mm, Frame.Size);
                    }
                }

                if (isShowInputText)
                {
                    CGRect txtRect = _textInput.Frame;

                    float x, y;
                    getScale(_textInput.SuperviewFrame.Size, out x, out y);

                    _textInput.SetFrameOrigin(new CGPoint(txtRect.X * (nfloat)x, txtRect.Y * (nfloat)y));

                    _textInput.SuperviewFrame = this.Frame;
                }

                NeedsDisplay = true;
            }
        }

        bool isShowInputText
        {
            get
            {
                return _textInput != null && _textInput.Superview != null;
            }
        }

        /// <summary>
        /// Paints the snapshot if drawing mode holds one, otherwise the live image, stretched to
        /// the frame. It then draws the optional light-grey border, then the annotations with the
        /// selection last. The selection's outline and handles are drawn unless it is being edited
        /// as text. Exceptions are logged so one bad item cannot stop the view from painting.
        /// </summary>
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            try
            {
                if (_imgScreenshot != null)
                {
                    _imgScreenshot.Draw(new CGRect(0, 0, this.Frame.Width, this.Frame.Height));
                }
                else if (ImageObject != null)
                {
                    ImageObject.Draw(new CGRect(0, 0, this.Frame.Width, this.Frame.Height));
                }

                if (CanDrawRect)
                {
                    ThemeColor.LightGray.Set();
                    NSBezierPath.StrokeRect(this.Bounds);
                }

                if (CanDrawGraphics)
                {
                    try
                    {
                        if (currDrawItems.Count > 0)
                        {
                            foreach (var item in currDrawItems)
                            {
                                if (!item.IsSelected)
                                {
                                    drawItem(item);
                                }
                            }

                            //选中框的绘制->永远在最上层
                            var currItem = currSelectionItem;
                            if (currItem != null)
                            {
                                drawItem(currItem);

                                if (!currItem.IsEdit)
                                {
                                    if (currItem.CanDrawRect)
                                    {
                                        // The outline is a rectangle and the handles are
                                        // white-filled ovals. Both are stroked in the item's
                                        // colour at 60% opacity.
                                        drawsRect(currItem.Bounds, 2, currItem.Color, null, true);
                                    }
                                    if (currItem.CanDrawSelectionRects)
                                    {
                                        foreach (var rect in currItem.SelectionRects)
                                        {
                                            drawsRect(rect, 2, currItem.Color, ThemeColor.White, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbScreenshotImageView.DrawRect");
            }
        }

        /// <summary>
        /// Dispatches on the item's type. isSaveImage turns off the pen's selection overlay, so
        /// saved images contain only the strokes.
        /// </summary>
        private void drawItem(ScreenshotImageDrawItem item, bool isSaveImage = false)
        {
            switch (item.DrawType)
            {
                case ScreenshotImageDrawItemTypeEnum.Arrow:
                    drawArrow(item);
                    break;
                case ScreenshotImageDrawItemTypeEnum.Square:
                    drawRect(item);
                    break;
                case ScreenshotImageDrawItemTypeEnum.Circular:
                    drawRound(item);
                    break;
                case ScreenshotImageDrawItemTypeEnum.Pen:
                    drawPen(item, !isSaveImage);
                    break;
                case ScreenshotImageDrawItemTypeEnum.Text:
                    drawText(item);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Text bounds are kept at creation size. Only the origin is scaled to the current frame,
        /// shifted by +3 in X and -1 in Y, while width and height stay unscaled. Attributes are
        /// built on the first draw and then reused from the item.
        /// </summary>
        void drawText(ScreenshotImageDrawItem item)
        {
            if (item.Text.IsNotEmpty())
            {
                var text = new NSString(item.Text);
                var textRect = item.Bounds;


                float x, y;
                getScale(item, out x, out y);

                textRect = new CGRect(textRect.X * (nfloat)x + 3, textRect.Y * (nfloat)y - 1, textRect.Width, textRect.Height);

                if (item.DrawTextAttrible == null)
                {
                    item.DrawTextAttrible = getTextAttrible(item);
                }

                NSStringDrawing_NSString.DrawInRect(text, textRect, item.DrawTextAttrible);
            }
            else
            {
                Console.WriteLine("item text is null");
            }
        }

        /// <summary>
        /// Combines the item's colour and font size with the view's own alignment and line-break
        /// mode. If building fails, the entries set so far are returned.
        /// </summary>
        private NSMutableDictionary getTextAttrible(ScreenshotImageDrawItem item)
        {
            NSMutableDictionary res = new NSMutableDictionary();

            try
            {
                NSMutableParagraphStyle _style = new NSMutableParagraphStyle
                {
                    Alignment = this.Alignment,
                    LineBreakMode = this.Cell.LineBreakMode,
                };

                res.SetValueForKey(item.Color, NSStringAttributeKey.ForegroundColor);
                res.SetValueForKey(_style, NSStringAttributeKey.ParagraphStyle);
                res.SetValueForKey(ThemeFont.SystemFontOfSize(item.FontSize), NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ActionTextField.getTextAttrible");
            }


            return res;
        }

        /// <summary>
        /// Strokes the scaled points as one round-capped path and keeps it on the item as DrawPath,
        /// disposing the previous one. A selected stroke on screen also gets a 1-point overlay in
        /// OppositeColor. An item with no points draws nothing and leaves DrawPath unchanged.
        /// </summary>
        void drawPen(ScreenshotImageDrawItem item, bool drawMinLine = true)
        {
            var color = item.Color;
            var width = (int)item.PenLineWidth;

            if (item.Points.Count == 0)
            {
                return;
            }

            color.Set();

            float x, y;
            getScale(item, out x, out y);

            var ptsPoint = item.Points.ToArray();
            for (int i = 0; i < ptsPoint.Length; i++)
            {
                ptsPoint[i] = new CGPoint(ptsPoint[i].X * (nfloat)x, ptsPoint[i].Y * (nfloat)y);
            }

            var aPath = new NSBezierPath
            {
                LineCapStyle = NSLineCapStyle.Round,
                LineJoinStyle = NSLineJoinStyle.Round,
                LineWidth = width,
            };
            aPath.Append(ptsPoint);
            aPath.Stroke();


            if (item.DrawPath != null)
            {
                item.DrawPath.Dispose();
            }
            item.DrawPath = aPath;

            if (item.IsSelected && drawMinLine)
            {
                item.OppositeColor.Set();
                var drawPath = new NSBezierPath
                {
                    LineWidth = 1
                };
                drawPath.Append(ptsPoint);
                drawPath.Stroke();
                drawPath.Dispose();
            }
        }

        /// <summary>
        /// Origin and size are both scaled by the frame ratio and rounded with ToInt. The oval is
        /// stroked in the item's colour at the pen width.
        /// </summary>
        void drawRound(ScreenshotImageDrawItem item)
        {
            var color = item.Color;
            var width = (int)item.PenLineWidth;

            var rect = item.Bounds;

            float x, y;
            getScale(item, out x, out y);
            rect = new CGRect(rect.X * (nfloat)x, rect.Y * (nfloat)y, rect.Width * (nfloat)x, rect.Height * (nfloat)y).ToInt();

            var aPath = new NSBezierPath();
            color.Set();
            aPath.AppendPathWithOvalInRect(rect);
            aPath.LineWidth = width;
            aPath.Stroke();
            aPath.Dispose();
        }

        /// <summary>
        /// 绘制矩形
        /// </summary>
        /// <param name="rect"></param>
        void drawsRect(CGRect rect, float lineWidth, NSColor lineColor, NSColor fillColor = null, bool isRect = false)
        {
            var aPath = new NSBezierPath
            {
                LineWidth = lineWidth
            };
            // isRect picks a rectangle, otherwise an oval inscribed in rect. The optional fill is
            // painted before the stroke.
            if (isRect)
            {
                aPath.AppendPathWithRect(rect);
            }
            else
            {
                aPath.AppendPathWithOvalInRect(rect);
            }

            if (fillColor != null)
            {
                fillColor.Set();
                aPath.Fill();
            }

            // The stroke colour keeps the RGB of lineColor but uses 0.6 alpha.
            nfloat fr, fg, fb;
            lineColor.GetRgb(out fr, out fg, out fb);

            var r = NSColor.FromDeviceRgba(fr, fg, fb, 0.6f);
            r.Set();

            aPath.Stroke();
            aPath.Dispose();
        }

        /// <summary>
        /// Scales origin and size by the frame ratio and strokes a rectangle in the item's colour
        /// at the pen width.
        /// </summary>
        void drawRect(ScreenshotImageDrawItem item)
        {
            var rect = item.Bounds;

            var color = item.Color;
            var width = (int)item.PenLineWidth;

            float x, y;
            getScale(item, out x, out y);

            rect = new CGRect(rect.X * (nfloat)x, rect.Y * (nfloat)y, rect.Width * (nfloat)x, rect.Height * (nfloat)y);

            color.Set();

            var aPath = new NSBezierPath
            {
                LineCapStyle = NSLineCapStyle.Round,
                LineJoinStyle = NSLineJoinStyle.Round,
            };
            aPath.AppendPathWithRect(rect);
            aPath.LineWidth = width;
            aPath.Stroke();
            aPath.Dispose();
        }

        /// <summary>
        /// Gives the ratio of the current frame to the view size an item was recorded at. Example:
        /// ScaleSize 400×300 in an 800×600 frame gives x = 2 and y = 2, so a stored point (10, 20)
        /// is drawn at (20, 40).
        /// </summary>
        void getScale(ScreenshotImageDrawItem item, out float x, out float y)
        {
            getScale(item.ScaleSize, out x, out y);
        }

        void getScale(CGSize size, out float x, out float y)
        {
            x = (float)(this.Frame.Width / size.Width);
            y = (float)(this.Frame.Height / size.Height);
        }

        /// <summary>
        /// 画箭头
        /// </summary>
        /// <param name="item"></param>
        private void drawArrow(ScreenshotImageDrawItem item)
        {
            try
            {
                var start = item.StartPoint;
                var end = item.EndPoint;
                var color = item.Color;
                var width = (int)item.PenLineWidth;

                color.Set();

                float x, y;
                getScale(item, out x, out y);

                start = new CGPoint(start.X * (nfloat)x, start.Y * (nfloat)y);
                end = new CGPoint(end.X * (nfloat)x, end.Y * (nfloat)y);

                // Geometry is computed after scaling, so the head size depends on the on-screen
                // length.
                float dx = (float)(end.X - start.X);
                float dy = (float)(end.Y - start.Y);

                var length = Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
                // A zero-length arrow draws nothing; it only disposes the stored path.
                if (length == 0)
                {
                    if (item.DrawPath != null)
                    {
                        item.DrawPath.Dispose();
                    }
                    return;
                }

                var aPath = new NSBezierPath();
                aPath.LineCapStyle = NSLineCapStyle.Round;
                // Below 5 points only a line is drawn, and from 5 to 10 the head uses fixed small
                // sizes. Above 10, the back-off starts at 6 and grows by one per 20 points of
                // length, with the other sizes in ratio 16:20:7 to 24. At 360 or more it reaches
                // the full 24/16/20/7 head. Example: length 100 gives 6 + 5 = 11, then 7, 9 and 3
                // after truncation.
                if (length >= 5)
                {
                    int endBackIndet = 24;
                    int abHalfW = 16;
                    int abiDistence = 20;
                    int abiHalfW = 7;

                    if (length <= 10)
                    {
                        endBackIndet = 4;
                        abHalfW = 3;
                        abiDistence = 4;
                        abiHalfW = 1;
                    }
                    else
                    {
                        endBackIndet = 6;
                        int s = (int)(length / 20);
                        endBackIndet = endBackIndet + s;

                        abHalfW = (int)(endBackIndet * (16.0f / 24.0f));
                        abiDistence = (int)(endBackIndet * (20.0f / 24.0f));
                        abiHalfW = (int)(abHalfW * (7.0f / 16.0f));

                        if (endBackIndet >= 24)
                        {
                            endBackIndet = 24;
                            abHalfW = 16;
                            abiDistence = 20;
                            abiHalfW = 7;
                        }
                    }

                    // A and B are the outer barb points, at distance length minus endBackIndet
                    // from start, turned either side by the angle whose tangent is abHalfW over
                    // that distance. aa3 and aa4 are the inner points where shaft meets head,
                    // using abiDistence and abiHalfW.
                    double lengthAB = length - endBackIndet;
                    double angelL = Math.Atan2(dy, dx);
                    double angAB = Math.Atan2(abHalfW, lengthAB);
                    CGPoint A = new CGPoint((double)start.X + lengthAB * Math.Cos(angelL - angAB), (double)start.Y + lengthAB * Math.Sin(angelL - angAB));
                    CGPoint B = new CGPoint((double)start.X + lengthAB * Math.Cos(angelL + angAB), (double)start.Y + lengthAB * Math.Sin(angelL + angAB));

                    lengthAB = length - abiDistence;
                    angAB = Math.Atan2(abiHalfW, lengthAB);
                    CGPoint aa3 = new CGPoint((double)start.X + lengthAB * Math.Cos(angelL - angAB), (double)start.Y + lengthAB * Math.Sin(angelL - angAB));
                    CGPoint aa4 = new CGPoint((double)start.X + lengthAB * Math.Cos(angelL + angAB), (double)start.Y + lengthAB * Math.Sin(angelL + angAB));

                    // The closed outline runs from start along one shaft edge to one barb, the
                    // tip, the other barb and back down the other edge. Stroking and filling it
                    // gives a solid tapered arrow.
                    aPath.MoveTo(start);
                    aPath.LineTo(aa4);
                    aPath.LineTo(B);
                    aPath.LineTo(end);
                    aPath.LineTo(A);
                    aPath.LineTo(aa3);
                    aPath.LineTo(start);
                }
                else
                {
                    aPath.MoveTo(start);
                    aPath.LineTo(end);
                }

                aPath.LineWidth = width;
                aPath.Stroke();
                aPath.Fill();

                if (item.DrawPath != null)
                {
                    item.DrawPath.Dispose();
                }
                item.DrawPath = aPath;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "drawArrow");
            }
        }

        /// <summary>
        /// Disposes and removes all items, drops any shape being dragged and closes the text field
        /// without committing it. History is kept, so later ReDo calls only discard entries whose
        /// items are gone.
        /// </summary>
        public void ClearDraw()
        {
            if (_drawItems != null)
            {
                _drawItems.ForEach(aitem =>
                {
                    aitem.Dispose();
                });

                _drawItems.Clear();
            }
            _currDrawItem = null;
            hideInputText();
            NeedsDisplay = true;
        }

        /// <summary>
        /// Undoes one step. With the text field open, it only closes the field. Otherwise it takes
        /// the last history entry: a Create entry removes its item, and any other entry copies the
        /// saved clone back and rescales it to the current frame. Every entry sharing that entry's
        /// Pid is then dropped.
        /// </summary>
        public void ReDo()
        {
            if (isShowInputText)
            {
                hideInputText();
            }
            else
            {
                if (currHistorys.Count > 0)
                {
                    var findHistory = currHistorys.Last();
                    if (findHistory != null)
                    {
                        if (findHistory.Type == DrawItemHistoryType.Create)
                        {
                            currDrawItems.Removes(aa => aa.Identify.Compare(findHistory.Identify));
                        }
                        else
                        {
                            var findObj = currDrawItems.Find(aa => aa.Identify.Compare(findHistory.Identify));
                            if (findObj != null)
                            {
                                ScreenshotImageDrawItemLocalization.Copy(findObj, findHistory.Object);
                                ScreenshotImageDrawItemLocalization.Resize(findObj, Frame.Size);
                            }
                        }

                        currHistorys.Removes(aa => aa.Pid == findHistory.Pid);
                        findHistory.Dispose();
                        NeedsDisplay = true;
                    }
                }
            }
        }

        /// <summary>
        /// Works only in drawing mode and returns null without a valid snapshot. Pending typed text
        /// is committed first. The snapshot is drawn scaled to the bounds with every item on top,
        /// without selection chrome, into an intermediate image. That image is then cropped to
        /// VisibleRect into the result. Exceptions are logged and give null.
        /// </summary>
        public NSImage SaveImage()
        {
            NSImage res = null;

            try
            {
                NSImage colorImage = null;
                if (_imgScreenshot == null || !_imgScreenshot.IsValid)
                    return colorImage;

                if (DrawGraphicsType == ScreenshotImageDrawItemTypeEnum.Text)
                {
                    if (isShowInputText && _textInput.StringValue.Length > 0)
                    {
                        createDrawTextItem();
                    }
                }

                CGRect frame = this.Bounds;

                colorImage = new NSImage(frame.Size);
                if (!colorImage.Size.IsEmpty)
                {
                    colorImage.LockFocus();

                    _imgScreenshot.DrawInRect(new CGRect(CGPoint.Empty, frame.Size), new CGRect(CGPoint.Empty, _imgScreenshot.Size), NSCompositingOperation.SourceOver, 1);
                    if (currDrawItems.Count > 0)
                    {
                        foreach (var item in currDrawItems)
                        {
                            drawItem(item, true);
                        }
                    }

                    colorImage.UnlockFocus();
                }

                var vis = VisibleRect();
                res = new NSImage(vis.Size);
                res.LockFocus();
                colorImage.DrawInRect(new CGRect(CGPoint.Empty, vis.Size), vis, NSCompositingOperation.SourceOver, 1);
                res.UnlockFocus();

                colorImage.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "SaveImage");
            }
            return res;
        }


        #region Touches
        /// <summary>
        /// While two fingers touch after a two-finger start, each touch is matched to its slot by
        /// identity. The first finger's normalized movement times the device size is added to the
        /// start location and reported as MouseMove. Example: normalized X going from 0.40 to 0.45
        /// on a device 100 wide adds 5 to X.
        /// </summary>
        public override void TouchesMovedWithEvent(NSEvent theEvent)
        {
            try
            {
                NSSet set = theEvent.TouchesMatchingPhase(NSTouchPhase.Touching, this);
                if ((int)set.Count == 2 && _initialTouches[0] != null)
                {
                    NSTouch[] touches = set.ToArray<NSTouch>();
                    _currentTouches[0] = null;
                    _currentTouches[1] = null;

                    NSTouch currTouch = touches[0];
                    if (currTouch.Identity.Equals(_initialTouches[0].Identity))
                    {
                        _currentTouches[0] = currTouch;
                    }
                    else
                    {
                        _currentTouches[1] = currTouch;
                    }
                    currTouch = touches[1];
                    if (currTouch.Identity.Equals(_initialTouches[0].Identity))
                    {
                        _currentTouches[0] = currTouch;
                    }
                    else
                    {
                        _currentTouches[1] = currTouch;
                    }

                    CGPoint locationPoint = CGPoint.Empty;

                    locationPoint.X = (_currentTouches[0].NormalizedPosition.X - _initialTouches[0].NormalizedPosition.X) * _currentTouches[0].DeviceSize.Width;
                    locationPoint.Y = (_currentTouches[0].NormalizedPosition.Y - _initialTouches[0].NormalizedPosition.Y) * _currentTouches[0].DeviceSize.Height;

                    var val = (_initialPoint);
                    val.X += locationPoint.X;
                    val.Y += locationPoint.Y;

                    onMouseEvent(val, MouseEventTypeEnum.MouseMove);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TouchesMovedWithEvent");
            }
        }

        /// <summary>
        /// Reports a MouseUp at the start location offset by the first ended touch's movement
        /// relative to the first initial touch. It then clears the initial touches, so moves are
        /// ignored until the next two-finger start. Without a tracked start it returns with no
        /// event.
        /// </summary>
        public override void TouchesEndedWithEvent(NSEvent theEvent)
        {
            try
            {
                NSSet set = theEvent.TouchesMatchingPhase(NSTouchPhase.Ended, this);

                NSTouch[] touches = set.ToArray<NSTouch>();

                NSTouch currentTouch = touches[0];
                CGPoint locationPoint = CGPoint.Empty;
                if (_initialTouches.Length == 0 || _initialTouches[0] == null)
                {
                    return;
                }

                locationPoint.X = (currentTouch.NormalizedPosition.X - _initialTouches[0].NormalizedPosition.X) * currentTouch.DeviceSize.Width;
                locationPoint.Y = (currentTouch.NormalizedPosition.Y - _initialTouches[0].NormalizedPosition.Y) * currentTouch.DeviceSize.Height;

                var val = (_initialPoint);
                val.X += locationPoint.X;
                val.Y += locationPoint.Y;

                onMouseEvent(val, MouseEventTypeEnum.MouseUp);
                _initialTouches[0] = null;
                _initialTouches[1] = null;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TouchesEndedWithEvent");
            }
        }
        #endregion

        /// <summary>
        /// Phased scrolling outside momentum becomes a drag directly. Began raises MouseDown,
        /// Changed raises MouseMove and Ended raises MouseUp, each time moving the synthetic point
        /// by the deltas with Y inverted. Momentum events are ignored. Unphased wheel clicks are
        /// only counted, with a direction, and timerFired replays them later.
        /// </summary>
        public override void ScrollWheel(NSEvent theEvent)
        {
            var scrollingDeltaX = theEvent.ScrollingDeltaX;
            var scrollingDeltaY = theEvent.ScrollingDeltaY;
            var phase = theEvent.Phase;
            var momentumPhase = theEvent.MomentumPhase;
            // Began restarts from the event's window location; later phases continue from the
            // stored point. Example: Began at (200, 300) with deltas (0, 10) reports MouseDown at
            // (200, 290).
            CGPoint location = phase == NSEventPhase.Began ? theEvent.LocationInWindow : _scrollWheelPoint;

            if (phase != NSEventPhase.None && momentumPhase == NSEventPhase.None)
            {
                location.X += scrollingDeltaX;
                location.Y -= scrollingDeltaY;
                _scrollWheelPoint = location;

                if (phase == NSEventPhase.Began)
                {
                    onMouseEvent(location, MouseEventTypeEnum.MouseDown);
                }
                else if (phase == NSEventPhase.Changed)
                {
                    onMouseEvent(location, MouseEventTypeEnum.MouseMove);
                }
                else if (phase == NSEventPhase.Ended)
                {
                    onMouseEvent(location, MouseEventTypeEnum.MouseUp);
                }
            }
            if (phase == NSEventPhase.None && momentumPhase == NSEventPhase.None)
            {
                // A vertical delta takes priority over a horizontal one. A click with both deltas
                // zero keeps the previous direction but is still counted.
                if (scrollingDeltaY < 0)
                {
                    _rotation = ScreenRotationEnum.Bottom;
                }
                else if (scrollingDeltaY > 0)
                {
                    _rotation = ScreenRotationEnum.Normal;
                }
                else if (scrollingDeltaX < 0)
                {
                    _rotation = ScreenRotationEnum.Right;
                }
                else if (scrollingDeltaX > 0)
                {
                    _rotation = ScreenRotationEnum.Left;
                }

                _scrollCount++;

                _scrollWheelPoint = theEvent.LocationInWindow;

                Log.Debug("{0} scrollingDeltaX={1} scrollingDeltaY={2}", theEvent.ToString(), scrollingDeltaX, scrollingDeltaY);
            }
        }

        
        /// <summary>
        /// Long-press delay in seconds, read at each gesture-mode left press.
        /// </summary>
        public int MousePressTimer = 1;
        /// <summary>
        /// Long-press callback. It fires once and reports LongClick with the press location and the
        /// elapsed milliseconds. It then empties _lastLocation, so the following release is not
        /// also classified as a click or scroll.
        /// </summary>
        [Export("mousePress")]
        private void onMousePress()
        {
	        _tmrMousePress?.Invalidate();
	        _tmrMousePress = null;

	        if (_lastLocation.IsEmpty)
            {
                return;
            }

            double xp = (DateTime.UtcNow - _dtStart).TotalMilliseconds;
            onMousePressEvent(GestureTypeEnum.LongClick, _lastLocation, _lastLocation, (int)xp);

            _lastLocation = CGPoint.Empty;
        }

        public event EventHandler<GestureEventArgs> MousePressEvent;
        private void onMousePressEvent(GestureTypeEnum gestureType, CGPoint locationPoint, CGPoint endPoint, int duration = 0)
        {
            MousePressEvent?.Invoke(this, new GestureEventArgs
            {
                GestureType = gestureType,
                StartPoint = locationPoint,
                EndPoint = endPoint,
                Duration = duration,
            });
        }

        /// <summary>
        /// Called before every new press timer and on every drag or release, so at most one
        /// long-press timer exists.
        /// </summary>
        void invalidatetmrMousePress()
        {
            if (_tmrMousePress != null)
            {
                _tmrMousePress.Invalidate();
                _tmrMousePress = null;
            }
        }

        /// <summary>
        /// Compares the view-space release point with the press location converted from window
        /// coordinates. Within _minDistance on both axes it is a Click, with no duration. Otherwise
        /// the larger axis picks horizontal or vertical (ties go vertical), and the sign picks the
        /// direction. Example: press (100, 100) and release (130, 110) give 30 and 10, so
        /// RightScroll; release (105, 112) is a Click.
        /// </summary>
        void onMouseUpGestures(CGPoint ptMouse, CGPoint currLocation)
        {
#pragma warning disable
            double xp = (DateTime.UtcNow - _dtStart).TotalMilliseconds;
            CGPoint p = this.ConvertPointFromView(_lastLocation, null);
            int v = (int)(ptMouse.X - p.X);
            int v2 = (int)(ptMouse.Y - p.Y);
            int v3 = (int)Math.Abs((double)(ptMouse.X - p.X));
            int v4 = (int)Math.Abs((double)(ptMouse.Y - p.Y));
            if (v3 <= _minDistance && v4 <= _minDistance)
            {
                onMousePressEvent(GestureTypeEnum.Click, _lastLocation, _lastLocation);
            }
            else if (v3 > v4)
            {
                if (v < 0)
                {
                    onMousePressEvent(GestureTypeEnum.LeftScroll, _lastLocation, currLocation, (int)xp);
                }
                else
                {
                    onMousePressEvent(GestureTypeEnum.RightScroll, _lastLocation, currLocation, (int)xp);
                }
            }
            else
            {
                if (v2 < 0)
                {
                    onMousePressEvent(GestureTypeEnum.DownScroll, _lastLocation, currLocation, (int)xp);
                }
                else
                {
                    onMousePressEvent(GestureTypeEnum.UpScroll, _lastLocation, currLocation, (int)xp);
                }
            }

#pragma warning restore
        }


        void ReleaseDesignerOutlets()
        {

        }
    }
}
