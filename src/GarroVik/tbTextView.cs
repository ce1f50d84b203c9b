using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// Text view that hands its keys, text changes and drops to events, can grow with its text
	/// (AllowsAutoResize, up to MaxRows rows of MinRowHeight) and tells a TBTextViewDelegate which
	/// character the mouse is over or clicks (AllowsCharacterIndexForInsertionAtPoint).
	/// </summary>
	[Register("tbTextView")]
	public class tbTextView : NSTextView
	{
		nfloat _lastHeight = -1;
		NSTrackingArea _trackingArea;

		public bool AllowsDrawInsertionPoint { get; set; } = true;
		public bool AllowsCharacterIndexForInsertionAtPoint { get; set; }
		public bool AllowsAutoResize { get; set; }
		public int MaxRows { get; set; }
		public nfloat MinRowHeight { get; set; }
		/// <summary>
		/// The text before localisation or editing, kept so it can be put back.
		/// </summary>
		public string OriginalValue { get; set; }

		public EventHandler<tbNSEventArgs> KeyDownEvent;
		public KeyEquivalentEventhandler KeyEquivalentEvent;
		public EventHandler<NSEvent> FlagsChangedEventHandler;
		public EventHandler<tbNSEventArgs> DidTextChange;
		/// <summary>
		/// Raised when AllowsAutoResize changes the height; NewHeight is the change.
		/// </summary>
		public EventHandler<tbNSEventArgs> ResizeEvent;
		public event DragOperationEventHandler DraggingOperation;
		public event EventHandler PerformDragEventhandler;

		public tbTextView()
		{
		}

		public tbTextView(CGRect frameRect) : base(frameRect)
		{
		}

		public tbTextView(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public tbTextView(NSCoder coder) : base(coder)
		{
		}

		public void ClearAttributes()
		{
			this.ClearAttributes(null);
		}

		/// <summary>
		/// Gives the image cell whose value is value the pointing-hand cursor.
		/// </summary>
		public void ChangeImageCellCursor(List<AttributeNode> nodes, string value)
		{
			var node = nodes?.Find(aa => aa.Key.Compare(AttributeNode.Image_Cell_Key) && aa.Value == value);
			if (node != null && node.Location < TextStorage.Length)
			{
				TextStorage.AddAttribute(NSStringAttributeKey.Cursor, NSCursor.PointingHandCursor, new NSRange(node.Location, 1));
			}
		}

		/// <summary>
		/// Sets the paragraph style and font for the text to come; with applyToText also for the text
		/// already there.
		/// </summary>
		public void SetParagraphStyle(float line_spacing, NSTextAlignment alignment, NSLineBreakMode? lineBreakMode, float? paragraphSpacing, float fontSize, bool applyToText = false, float paragraphSpacingBefore = 0)
		{
			var style = new NSMutableParagraphStyle
			{
				LineSpacing = line_spacing,
				Alignment = alignment,
				ParagraphSpacingBefore = paragraphSpacingBefore
			};
			if (lineBreakMode.HasValue)
				style.LineBreakMode = lineBreakMode.Value;
			if (paragraphSpacing.HasValue)
				style.ParagraphSpacing = paragraphSpacing.Value;
			if (fontSize > 0)
				Font = ThemeFont.SystemFontOfSize(fontSize);
			DefaultParagraphStyle = style;
			var typing = new NSMutableDictionary();
			typing.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
			typing.SetValueForKey(Font, NSStringAttributeKey.Font);
			if (TextColor != null)
				typing.SetValueForKey(TextColor, NSStringAttributeKey.ForegroundColor);
			TypingAttributes = typing;
			if (applyToText && TextStorage.Length > 0)
			{
				TextStorage.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, TextStorage.Length));
			}
		}

		nfloat textHeight
		{
			get { return LayoutManager.GetUsedRectForTextContainer(TextContainer).Height + TextContainerInset.Height * 2; }
		}

		/// <summary>
		/// Makes the view, and the scroll view around it, as high as its text.
		/// </summary>
		public void FitHeight()
		{
			var height = textHeight;
			SetFrameSize(new CGSize(Frame.Width, height));
			var scrollView = Superview?.Superview as NSScrollView;
			if (scrollView != null)
			{
				scrollView.SetFrameSize(new CGSize(scrollView.Frame.Width, height));
			}
		}

		void autoResize()
		{
			if (!AllowsAutoResize || MinRowHeight <= 0)
				return;
			var scrollView = Superview?.Superview as NSScrollView;
			if (_lastHeight < 0)
				_lastHeight = scrollView != null ? scrollView.Frame.Height : Frame.Height;
			var height = (nfloat)Math.Max((double)MinRowHeight, (double)textHeight);
			if (MaxRows > 0)
				height = (nfloat)Math.Min((double)height, (double)(MinRowHeight * MaxRows));
			if (height == _lastHeight)
				return;
			var change = height - _lastHeight;
			_lastHeight = height;
			ResizeEvent?.Invoke(this, new tbNSEventArgs((float)change));
		}

		public override void DidChangeText()
		{
			base.DidChangeText();
			DidTextChange?.Invoke(this, new tbNSEventArgs(EventTypeEnum.DidChange));
			autoResize();
		}

		public override void DrawInsertionPoint(CGRect rect, NSColor color, bool turnedOn)
		{
			if (AllowsDrawInsertionPoint)
				base.DrawInsertionPoint(rect, color, turnedOn);
		}

		public override void KeyDown(NSEvent theEvent)
		{
			if (KeyDownEvent != null)
			{
				var e = new tbNSEventArgs(theEvent);
				KeyDownEvent(this, e);
				if (e.Cancel)
					return;
			}
			base.KeyDown(theEvent);
		}

		public override bool PerformKeyEquivalent(NSEvent theEvent)
		{
			if (KeyEquivalentEvent != null && KeyEquivalentEvent(theEvent))
				return true;
			return base.PerformKeyEquivalent(theEvent);
		}

		public override void FlagsChanged(NSEvent theEvent)
		{
			FlagsChangedEventHandler?.Invoke(this, theEvent);
			base.FlagsChanged(theEvent);
		}

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			if (_trackingArea != null)
				RemoveTrackingArea(_trackingArea);
			_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
			AddTrackingArea(_trackingArea);
		}

		/// <summary>
		/// Tells the TBTextViewDelegate the character under the mouse; false when there is none to tell.
		/// </summary>
		bool characterIndexAtPoint(NSEvent theEvent, bool isHover)
		{
			var del = Delegate as TBTextViewDelegate;
			if (!AllowsCharacterIndexForInsertionAtPoint || del == null || TextStorage.Length == 0)
				return false;
			var point = ConvertPointFromView(theEvent.LocationInWindow, null);
			var glyph = LayoutManager.GlyphIndexForPoint(point, TextContainer);
			var index = (nint)(long)LayoutManager.CharacterIndexForGlyphAtIndex(glyph);
			return del.CharacterIndexAtPoint(this, index, isHover);
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			characterIndexAtPoint(theEvent, true);
			base.MouseMoved(theEvent);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			if (characterIndexAtPoint(theEvent, false))
				return;
			base.MouseDown(theEvent);
		}

		public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
		{
			if (DraggingOperation != null)
				return DraggingOperation(sender);
			return (PerformDragEventhandler != null) ? NSDragOperation.Copy : base.DraggingUpdated(sender);
		}

		public override bool PerformDragOperation(NSDraggingInfo sender)
		{
			if (PerformDragEventhandler != null)
			{
				PerformDragEventhandler(sender, EventArgs.Empty);
				return true;
			}
			return base.PerformDragOperation(sender);
		}
	}
}
