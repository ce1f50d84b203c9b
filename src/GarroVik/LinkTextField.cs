/*
 * Text field that hit-tests its own text. A lazily built NSTextStorage, NSLayoutManager and
 * NSTextContainer mirror AttributedStringValue at Bounds size, so a mouse point maps to a
 * character index. MouseMoved shows a pointing hand over AttributeItems flagged Cursor. MouseDown
 * raises Activated with the matching AttributeNode, or with the character's attribute dictionary
 * when AttributeItems is null. A tracking area rebuilt in UpdateTrackingAreas delivers move and
 * exit events, and a superview resize discards the text objects so they are rebuilt at the new
 * size.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;

namespace GarroVik
{
    [Register("LinkTextField")]
    public class LinkTextField : NSTextField
    {
        NSTrackingArea _trackingArea;

        NSCursor _cursor;

        NSTextStorage _textStorage;

        NSLayoutManager _layoutManager;

        NSTextContainer _textContainer;

        /// <summary>
        /// Applied only when the text container is created, so changes take effect after Clear.
        /// </summary>
        public nfloat LineFragmentPadding { get; set; } = 2;

        /// <summary>
        /// Nodes are checked in list order; the first whose range from Location up to Location +
        /// Value.Length covers the character wins.
        /// </summary>
        public List<AttributeNode> AttributeItems { get; set; }

        public event EventHandler<tbNSEventArgs> Activated;

        public LinkTextField(IntPtr handle) : base(handle) { }

        public LinkTextField() { }

        public LinkTextField(EventHandler<tbNSEventArgs> activated)
        {
            Activated = activated;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    // With InVisibleRect, AppKit tracks the current visible rect rather than the
                    // Bounds passed here.
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved
                        | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            // The old area is removed and the field is nulled so the getter builds a fresh area,
            // which is then added.
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        NSCursor currCursor
        {
            set
            {
                // Set is called only when the cursor changes, so moves within one region do not
                // reset the cursor on every event.
                if (_cursor != value)
                {
                    _cursor = value;
                    if (value != null)
                    {
                        value.Set();
                    }
                }
            }
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            currCursor = NSCursor.ArrowCursor;
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            var cursor = default(NSCursor);
            try
            {
                var point = ConvertPointFromView(theEvent.LocationInWindow, null);
                // GlyphIndexForPoint returns the nearest glyph even when the point is off the
                // text, so the bounding-rect check confirms the pointer is on it.
                var pointIndex = LayoutManager.GlyphIndexForPoint(point, TextContainer);

                // Convert the glyph index to a character index
                var idx = LayoutManager.CharacterIndexForGlyphAtIndex(pointIndex);

                var glyphRange = new NSRange((nint)pointIndex, 1);
                var glyphRect = LayoutManager.BoundingRectForGlyphRange(glyphRange, TextContainer);
                if (glyphRect.Contains(point))
                {
                    if (AttributeItems != null)
                    {
                        foreach (var info in AttributeItems)
                        {
                            // Example: a node at Location 5 with a 4-character Value covers
                            // indices 5 to 8. A covering node without Cursor ends the search and
                            // leaves the arrow.
                            if ((int)idx >= info.Location && (int)idx < (info.Location + info.Value.Length))
                            {
                                if (!info.Cursor)
                                {
                                    break;
                                }
                                cursor = NSCursor.PointingHandCursor;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "LinkTextField.MouseMoved");
            }

            // The arrow is the fallback for no match, null AttributeItems or an exception.
            if (cursor == null)
            {
                cursor = NSCursor.ArrowCursor;
            }

            currCursor = cursor;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            try
            {
                // Convert the mouse down event location to view coordinates
                var point = ConvertPointFromView(theEvent.LocationInWindow, null);

                // Find the glyph index
                var pointIndex = LayoutManager.GlyphIndexForPoint(point, TextContainer);

                // Convert the glyph index to a character index
                var idx = LayoutManager.CharacterIndexForGlyphAtIndex(pointIndex);

                // Test if the mouse down was on the glyph or just next to it...
                var glyphRange = new NSRange((nint)pointIndex, 1);
                var glyphRect = LayoutManager.BoundingRectForGlyphRange(glyphRange, TextContainer);
                if (glyphRect.Contains(point))
                {
                    if (AttributeItems != null)
                    {
                        foreach (var info in AttributeItems)
                        {
                            // Only the first covering node is sent as the event Value; clicks
                            // outside every node raise nothing.
                            if ((int)idx >= info.Location && (int)idx < info.Location + info.Value.Length)
                            {
                                onActivated(theEvent, EventTypeEnum.MouseClick, info);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without AttributeItems, the whole attribute dictionary at that character
                        // becomes the event Value.
                        var dictionary = TextStorage.GetAttributes((nint)idx, out var range);
                        if (dictionary != null)
                        {
                            onActivated(theEvent, EventTypeEnum.MouseClick, dictionary);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "MouseDown");
            }

            // Base handling runs after Activated, even when hit testing threw.
            base.MouseDown(theEvent);
        }

        /// <summary>
        /// Disposes the text objects so the next access rebuilds them from the current
        /// AttributedStringValue and Bounds; call it after the text changes.
        /// </summary>
        public void Clear()
        {
            _textContainer?.Dispose();
            _textContainer = null;

            _layoutManager?.Dispose();
            _layoutManager = null;

            _textStorage?.Dispose();
            _textStorage = null;
        }

        public NSTextStorage TextStorage
        {
            get
            {
                // _textStorage is assigned before LayoutManager is read, which stops that getter
                // from building a second storage.
                if (_textStorage == null)
                {
                    _textStorage = new NSTextStorage(AttributedStringValue);
                    _textStorage.AddLayoutManager(LayoutManager);
                }

                return _textStorage;
            }
        }

        public NSLayoutManager LayoutManager
        {
            get
            {
                if (_layoutManager == null)
                {
                    _layoutManager = new NSLayoutManager();
                    _layoutManager.AddTextContainer(TextContainer);
                    _layoutManager.TypesetterBehavior = NSTypesetterBehavior.TypesetterLatestBehavior;
                }
                // When LayoutManager is reached first, as in the mouse handlers, it creates and
                // attaches the storage itself. Either entry point therefore yields a linked
                // storage and manager.
                if (_textStorage == null)
                {
                    _textStorage = new NSTextStorage(AttributedStringValue);
                    _textStorage.AddLayoutManager(_layoutManager);
                }
                return _layoutManager;
            }
        }

        public NSTextContainer TextContainer
        {
            get
            {
                if (_textContainer == null)
                {
                    _textContainer = new NSTextContainer(Bounds.Size) { LineFragmentPadding = LineFragmentPadding };
                }
                return _textContainer;
            }
        }

        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            base.ResizeWithOldSuperviewSize(oldSize);
            Console.WriteLine("oldSize={0},Bounds={1}", oldSize, Bounds);
            // Dropping the text objects forces a rebuild at the new Bounds on the next mouse
            // event.
            Clear();
        }

        void onActivated(NSEvent theEvent, EventTypeEnum eventType, object value)
        {
            try
            {
                // Handler exceptions are logged and do not reach the mouse handlers.
                Activated?.Invoke(this, new tbNSEventArgs(theEvent, eventType) { Value = value });
            }
            catch (Exception e)
            {
                Log.Warning(e, "onActivated");
            }
        }
    }
}
