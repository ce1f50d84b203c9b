using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using CoreGraphics;
using ObjCRuntime;

namespace GarroVik
{
	/// <summary>
	/// Text view delegate for texts built with CreateAttributes: clicks on links and image cells
	/// raise CustomLinkAction with the span (AttributeNodes) under them, the span under the mouse of
	/// a tbTextView raises CharacterIndexAtPointAction, Return can be taken over (InsertNewLine,
	/// AllowsNotReturn) and the length limited (MaximumLength).
	/// </summary>
	public class TBTextViewDelegate : NSTextViewDelegate
	{
		readonly EventHandler _textChange;
		AttributeNode _hoverNode;
		bool _hasHover;
		NSTimer _tmrHover;

		public event EventHandler<CustomLinkActionEventArgs> CustomLinkAction;
		public event EventHandler<CustomLinkActionEventArgs> CharacterIndexAtPointAction;
		public event EventHandler InsertNewLine;
		public event GetCustomeMenusHandler GetCustomeMenus;

		/// <summary>
		/// Seconds the mouse has to rest on a span before CharacterIndexAtPointAction reports it.
		/// </summary>
		public double CharacterIndexAtPointActionTimer { get; set; }
		public List<AttributeNode> AttributeNodes { get; set; }
		public List<LinkNode> LinkNodes { get; set; }
		/// <summary>
		/// Return inserts no new line.
		/// </summary>
		public bool AllowsNotReturn { get; set; }
		/// <summary>
		/// Longest text typing may make; 0 for no limit.
		/// </summary>
		public int MaximumLength { get; set; }
		/// <summary>
		/// Set when the owner goes away; from then on nothing is reported.
		/// </summary>
		public bool IsDisposed { get; set; }

		public TBTextViewDelegate()
		{
		}

		/// <summary>
		/// Becomes the delegate of textView.
		/// </summary>
		public TBTextViewDelegate(NSTextView textView)
		{
			textView.Delegate = this;
		}

		public TBTextViewDelegate(EventHandler textChange)
		{
			_textChange = textChange;
		}

		AttributeNode findNode(nint index)
		{
			return AttributeNodes?.Find(aa => aa.Key.IsNotEmpty() && index >= aa.Location &&
				index < aa.Location + (aa.Key.Compare(AttributeNode.Image_Cell_Key) ? 1 : aa.Value.Length));
		}

		CustomLinkActionEventArgs createArgs(NSTextView textView, nint index, bool isHover)
		{
			var node = findNode(index);
			var args = new CustomLinkActionEventArgs { TextView = textView, CellNode = node, CellNodes = AttributeNodes, IsHover = isHover };
			if (node != null)
			{
				var length = node.Key.Compare(AttributeNode.Image_Cell_Key) ? 1 : node.Value.Length;
				args.CellFrame = textView.LayoutManager.BoundingRectForGlyphRange(new NSRange(node.Location, length), textView.TextContainer);
			}
			return args;
		}

		/// <summary>
		/// Called by a tbTextView for the character under the mouse. A resting mouse is reported
		/// once per span, after CharacterIndexAtPointActionTimer; a click at once. Returns true when
		/// the click was on a span.
		/// </summary>
		public bool CharacterIndexAtPoint(NSTextView textView, nint index, bool isHover)
		{
			if (IsDisposed || CharacterIndexAtPointAction == null)
				return false;
			var args = createArgs(textView, index, isHover);
			if (!isHover)
			{
				CharacterIndexAtPointAction(this, args);
				return args.CellNode != null;
			}
			if (_hasHover && args.CellNode == _hoverNode)
				return false;
			_hasHover = true;
			_hoverNode = args.CellNode;
			_tmrHover?.Invalidate();
			_tmrHover = NSTimer.CreateScheduledTimer(CharacterIndexAtPointActionTimer, (obj) =>
			{
				if (!IsDisposed && _hoverNode == args.CellNode)
					CharacterIndexAtPointAction?.Invoke(this, args);
			});
			return false;
		}

		public override void TextDidChange(NSNotification notification)
		{
			if (!IsDisposed)
				_textChange?.Invoke(notification.Object, EventArgs.Empty);
		}

		public override bool ShouldChangeTextInRange(NSTextView textView, NSRange affectedCharRange, string replacementString)
		{
			if (MaximumLength > 0 && replacementString != null &&
				textView.Value.Length - affectedCharRange.Length + replacementString.Length > MaximumLength)
			{
				return false;
			}
			return true;
		}

		public override bool DoCommandBySelector(NSTextView textView, Selector commandSelector)
		{
			if (IsDisposed || commandSelector.Name != "insertNewline:")
				return false;
			if (InsertNewLine != null)
			{
				InsertNewLine(textView, EventArgs.Empty);
				return true;
			}
			return AllowsNotReturn;
		}

		public override bool LinkClicked(NSTextView textView, NSObject link, nuint charIndex)
		{
			if (IsDisposed || CustomLinkAction == null)
				return false;
			CustomLinkAction(link, createArgs(textView, (nint)(long)charIndex, false));
			return true;
		}

		public override void CellClicked(NSTextView textView, NSTextAttachmentCell cell, CGRect cellFrame, nuint charIndex)
		{
			if (IsDisposed || CustomLinkAction == null)
				return;
			var args = createArgs(textView, (nint)(long)charIndex, false);
			args.CellFrame = cellFrame;
			CustomLinkAction(cell, args);
		}

		public override NSMenu MenuForEvent(NSTextView view, NSMenu menu, NSEvent theEvent, nuint charIndex)
		{
			if (GetCustomeMenus != null)
				return GetCustomeMenus(menu);
			return menu;
		}
	}
}
