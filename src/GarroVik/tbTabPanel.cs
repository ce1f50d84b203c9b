/*
 * Draws a row of overlapping tabs across the top strip of the view and shows the focused tab's
 * content view beneath it. Callers add, rename, select and remove tabs by key. Each change reruns
 * calculateTabItemsRect, which stores title, close-button, full and visible rectangles on each
 * tbTabPanelItem, and then invalidates the header strip so DrawRect paints from those stored
 * rectangles. The mouse handlers read the same rectangles for hover, tooltips and a
 * press-and-release loop that either closes or selects a tab. When space runs short, the focused
 * tab keeps its natural width while the others are squeezed into what is left.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Foundation;
using AppKit;
using CoreGraphics;
using Newtonsoft.Json;
using System.Linq;

namespace GarroVik
{
	[Register("tbTabPanel")]
	public class tbTabPanel : NSView
	{
		public event EventHandler SelectItemClick;
		public event EventHandler CloseTabItem;
		public event EventHandler ViewDidResize;
		/// <summary>
		/// Holds the tabs in left-to-right order. Layout, hit testing and drawing all walk this
		/// list, so every public method assumes it is non-null after AwakeFromNib.
		/// </summary>
		List<tbTabPanelItem> _tabItems;
		/// <summary>
		/// Holds the view shown below the header. It is replaced only through CurrentSubView, so
		/// the old view is detached first.
		/// </summary>
		NSView _currentSubView;
		NSImage _imgClosed, _imgClosedHover;
		NSImage _imgCloseDown;
		NSImage _imgNormal = null;
		NSImage _imgSelected = null;
		private const float _textSplitWidht = 10;
		/// <summary>
		/// Width of the source-image slice used for the one-pixel baseline. It is also added to
		/// each tab's measured text width.
		/// </summary>
		private const float _lineWidth = 20;
		/// <summary>
		/// Width of the left and right rounded ends, which are copied unstretched from the tab
		/// images.
		/// </summary>
		private const float _cornerWidth = 15;
		/// <summary>
		/// Width of the middle source slice that is stretched to fill a tab between its two
		/// corners.
		/// </summary>
		private const float _topWidth = 65;
		/// <summary>
		/// Minimum tab width applied after measuring the text.
		/// </summary>
		private const float _tabItemWidth = 95;
		private const float _tabItemHeight = 26;
		/// <summary>
		/// Neighbouring tabs overlap by this amount, and tabs with a close button grow by it.
		/// </summary>
		private const float _itemSplitWidth = 10;
		private const float _closeButtonWidth = 14;
		private const float _closeButtonHeight = 14;

		NSTrackingArea _trackingArea;

		public List<tbTabPanelItem> TabItems
		{
			get
			{
				return _tabItems;
			}
			set
			{
				// Detaching the current view first keeps the old list's content from staying on
				// screen. An empty or null list skips layout and redraw.
				CurrentSubView = null;
				_tabItems = value;
				if (value != null && value.Count > 0)
				{
					this.calculateTabItemsRect();
					this.needsDisplay();
				}
			}
		}
		public NSView CurrentSubView
		{
			get
			{
				return _currentSubView;
			}
			set
			{
				if (_currentSubView != value)
				{
					if (_currentSubView != null)
					{
						_currentSubView.RemoveFromSuperview();
					}
					if (value != null)
					{
						this.AddSubview(value);
						// Fills the area under the header. The extra 1 matches the header strip
						// height that needsDisplay and the tracking area use.
						value.SetFrameSize(new CGSize(this.Frame.Width, this.Frame.Height - HeaderHeight - 1));
						value.SetFrameOrigin(new CGPoint(0, 0));
					}
					_currentSubView = value;
				}
			}
		}
		public tbTabPanelItem SelectedItem
		{
			get
			{
				// Returns the first focused tab, or null when none is focused.
				return this.TabItems.Find(aa => { return aa.IsFocus; });
			}
		}
		public NSColor TextColor { get; set; }
		public NSFont TextFont { get; set; }
		public float HeaderHeight { get; set; }

		/// <summary>
		/// Horizontal offset where the first tab starts, leaving room on the left of the header.
		/// </summary>
		private float _titleWidth = 180;

		public tbTabPanel(IntPtr handle) : base(handle)
		{
		}

		public tbTabPanel()
		{

		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			HeaderHeight = _tabItemHeight;
			// This equals the initial _titleWidth, so the setter sees no change and does not lay
			// out yet.
			TitleWidth = 180;
			TextColor = ThemeColor.TabItemTextColor;
			TextFont = ThemeFont.SystemFontRegular;

			// Goes through the TabItems setter, so any current subview is detached. Layout is
			// skipped because the list is empty.
			this.TabItems = new List<tbTabPanelItem>();
			_imgClosed = ResourcesHelper.GetImage("TabItem_Close.png");

			_imgNormal = ResourcesHelper.GetImage("tab_normal.png");
			_imgSelected = ResourcesHelper.GetImage("tab_select.png");
			_imgClosedHover = ResourcesHelper.GetImage("tabitem_close_hover.png");
			_imgCloseDown = ResourcesHelper.GetImage("tabitem_close_down.png");
		}
		NSTrackingArea TrackingArea
		{
			get
			{
				// Built lazily from the current frame, so setting it to null forces a rebuild with
				// the new size on the next read.
				if (_trackingArea == null)
				{
					CGRect rect = new CGRect(0, this.Frame.Height - HeaderHeight - 1, this.Frame.Width, HeaderHeight + 1);
					if (_trackingArea == null)
					{
						_trackingArea = new NSTrackingArea(rect, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
					}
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
			// Removes the old area, nulls it so the getter builds one for the current header
			// strip, then registers the new one.
			RemoveTrackingArea(TrackingArea);
			TrackingArea = null;
			AddTrackingArea(TrackingArea);
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			base.MouseMoved(theEvent);
			// Passing null converts from window coordinates into this view's coordinates, matching
			// the stored tab rectangles.
			CGPoint locationInWindow = ConvertPointFromView(theEvent.LocationInWindow, null);
			foreach (var item in this.TabItems)
			{
				// Uses VisibleRect rather than TabRect, so a tab that was squeezed by overflow
				// reacts only over the part still shown.
				if (IsMouseInRect(locationInWindow, item.VisibleRect))
				{
					item.MouseEnter = true;
					if (!item.CloseRect.IsEmpty && IsMouseInRect(locationInWindow, item.CloseRect))
					{
						item.MouseInCloseButton = true;
					}
					else
					{
						item.MouseInCloseButton = false;
					}
					RemoveAllToolTips();
					// A squeezed tab shows its full text as a tooltip, because the drawn title is
					// truncated.
					if (item.VisibleRect.Width < item.TabRect.Width)
					{
						ToolTip = item.Text;
					}
				}
				else
				{
					item.MouseExited();
				}
			}
		}
		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			foreach (var item in this.TabItems)
			{
				item.MouseExited();
			}
			ToolTip = "";
		}

		public override void MouseDown(NSEvent theEvent)
		{
			// Only primary-button presses start the tracking loop below.
			if (theEvent.Type != NSEventType.LeftMouseDown)
			{
				return;
			}
			var pointInWindow = ConvertPointFromView(theEvent.LocationInWindow, null);

			foreach (var item in this.TabItems)
			{
				// Marks which tab was pressed and whether the press began on its close button.
				// Release must land on the same target to count.
				if (IsMouseInRect(pointInWindow, item.VisibleRect))
				{
					item.MouseDown = true;
					item.MouseDownCloseButton = (!item.CloseRect.IsEmpty && IsMouseInRect(pointInWindow, item.CloseRect));
				}
				else
				{
					item.MouseDown = false;
				}
			}

			bool dragging = true;

			// Pulls events straight from the window until the button is released. Moves during the
			// loop are not passed to MouseMoved, so MouseEnter keeps its state from before the
			// press.
			while (dragging)
			{
				if (Window == null)
				{
					break;
				}
				theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.MouseMoved | NSEventMask.LeftMouseDragged);
				pointInWindow = ConvertPointFromView(theEvent.LocationInWindow, null);

				switch (theEvent.Type)
				{
					case NSEventType.LeftMouseUp:
						{
							dragging = false;
							foreach (var item in this.TabItems)
							{
								// Only a tab that was already hovered and was pressed here reacts
								// to the release. At most one tab acts, because each action
								// returns.
								if (item.MouseEnter && item.MouseDown)
								{
									item.MouseDown = false;
									// Closing requires both the press and the release on the close
									// button. CloseTabItem is raised before removal, so handlers
									// still see the tab in the list.
									if (!item.CloseRect.IsEmpty && IsMouseInRect(pointInWindow, item.CloseRect) && item.MouseDownCloseButton)
									{
										if (CloseTabItem != null)
										{
											CloseTabItem(item, EventArgs.Empty);
										}
										RemoveTabItem(item.Key);
										return;
									}
									else
									{
										item.MouseInCloseButton = false;
										item.MouseDownCloseButton = false;
									}

									// A release elsewhere inside the tab selects it. A release
									// outside it cancels the click and clears the hover flag.
									if (IsMouseInRect(pointInWindow, item.VisibleRect))
									{
										this.SelectTabItem(item);
										return;
									}
									else
									{
										item.MouseEnter = false;
									}
								}
							}
							break;
						}
				}
			}

		}
		public override void DrawRect(CGRect dirtyRect)
		{
			// Unfocused tabs are painted right to left and the focused one last. Overlapping edges
			// therefore show the left tab on top, and the focused tab covers both neighbours.
			foreach (var item in TabItems.Where(a => !a.IsFocus).Reverse())
			{
				this.drawTabItem(item);
			}
			foreach (var item in TabItems.Where(a => a.IsFocus))
			{
				this.drawTabItem(item);
			}
		}
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Assigning null to TabItems runs its setter, which also detaches the current subview.
			if (TextFont != null)
			{
				TextFont.Dispose();
				TextFont = null;
			}
			if (_imgClosed != null)
			{
				_imgClosed.Dispose();
				_imgClosed = null;
			}
			if (TabItems != null)
			{
				TabItems.Clear();
				TabItems = null;
			}
		}

		/// <summary>设置或获取 TabItem 宽度</summary>
		/// <value>TabItem 宽度</value>
		public float TitleWidth
		{
			get { return _titleWidth; }
			set
			{
				// Tab positions start at this offset, so any change reruns the layout.
				if (_titleWidth != value)
				{
					_titleWidth = value;
					this.calculateTabItemsRect();
					this.needsDisplay();
				}
			}
		}
		/// <summary>更新TabItem标题</summary>
		/// <param name="key">要更改标题的 TabItem 的Key.</param>
		/// <param name="newText">新标题文字.</param>
		public void UpdateTabItemText(string key, string newText)
		{
			var tabItem = this.TabItems.Find(aa => aa.Key.Compare(key));
			if (tabItem != null)
			{
				tabItem.Text = newText;
				// Text width drives tab width, so the layout must be recalculated after renaming.
				this.calculateTabItemsRect();
				this.needsDisplay();
			}
		}

		public tbTabPanelItem GetTabItem(string key)
		{
			return TabItems.Find(aa => aa.Key.Compare(key));
		}
		public void AddTabItem(String headerText, String key, bool allowClose, NSView subView, bool selected = true, string secondKey = "")
		{
			// If the key already exists, no tab is created and the passed text, view and flags are
			// ignored. The existing tab is only selected or redrawn.
			var tabItem = this.TabItems.Find(aa => aa.Key.Compare(key));
			if (tabItem == null)
			{
				tabItem = new tbTabPanelItem
				{
					Text = headerText,
					Key = key,
					SecondKey = secondKey,
					AllowsClose = allowClose,
					View = subView,
					IsFocus = false
				};
				// Lets the item request a repaint of just its close button, for example when its
				// hover state changes.
				tabItem.NeedsDisplay += tabitem_NeedsDisplay;
				this.TabItems.Add(tabItem);
				this.calculateTabItemsRect();
			}
			// SelectTabItem also recalculates the layout and redraws, so only the unselected path
			// needs an explicit redraw here.
			if (selected)
			{
				this.SelectTabItem(tabItem);
			}
			else
			{
				this.needsDisplay();
			}
		}

		void tabitem_NeedsDisplay(object sender, EventArgs e)
		{
			var item = sender as tbTabPanelItem;
			this.SetNeedsDisplayInRect(item.CloseRect);
		}

		void needsDisplay()
		{
			// Covers the header strip at the top of the view, one point taller than HeaderHeight,
			// to include the baseline under the tabs.
			CGRect rect = new CGRect(0, this.Frame.Height - HeaderHeight - 1, this.Frame.Width, HeaderHeight + 1);
			this.SetNeedsDisplayInRect(rect);
		}
		public void RemoveTabItem(string key)
		{
			var needRemoveItem = this.TabItems.Find(a => a.Key.Compare(key));
			if (needRemoveItem != null)
			{
				needRemoveItem.NeedsDisplay -= tabitem_NeedsDisplay;
				int itemIndex = -1;
				// Removing the focused tab moves focus to the first remaining tab. Removing any
				// other tab leaves focus unchanged.
				if (needRemoveItem.IsFocus)
				{
					itemIndex = 0;
				}
				if (needRemoveItem.View != null)
				{
					needRemoveItem.View.RemoveFromSuperview();
					if (this.CurrentSubView == needRemoveItem.View)
					{
						this.CurrentSubView = null;
					}
				}
				// Removal happens before relayout, so index 0 refers to the list without the
				// removed tab.
				this.TabItems.Removes(aa => aa.Key.Compare(key));
				this.calculateTabItemsRect();
				if (itemIndex != -1 && this.TabItems.Count > itemIndex)
				{
					tbTabPanelItem newFocusItem = this.TabItems[itemIndex];
					this.SelectTabItem(newFocusItem);
				}
				else
				{
					this.needsDisplay();
				}
			}

		}
		public void Activate(List<tbTabPanelItem> tabItems)
		{
			this.TabItems = tabItems;
			// Uses the last focused item if several are flagged. If none is flagged, nothing is
			// selected and the area below the header stays empty.
			tbTabPanelItem currentItem = this.TabItems.FindLast(a => a.IsFocus);
			if (currentItem != null)
			{
				this.SelectTabItem(currentItem);
			}
		}
		public void SelectTabItem(tbTabPanelItem item)
		{
			// Clearing every flag first keeps exactly one tab focused, even if the list arrived
			// with several flagged.
			this.TabItems.ForEach(aItem =>
			{
				aItem.IsFocus = false;
			});

			item.IsFocus = true;
			// A tab with no view leaves the previous content view in place.
			if (item.View != null)
			{
				this.CurrentSubView = item.View;
			}
			if (SelectItemClick != null)
			{
				SelectItemClick(item, EventArgs.Empty);
			}
			// Layout depends on which tab is focused, because the focused tab keeps its full width
			// when tabs overflow.
			this.calculateTabItemsRect();
			this.needsDisplay();
		}

		/// <summary>
		/// Builds centred, tail-truncating text attributes from TextColor and TextFont. If setting
		/// a value throws, the warning is logged and the partly filled dictionary is still
		/// returned. Callers dispose it.
		/// </summary>
		private NSMutableDictionary getTextAttrible()
		{
			NSMutableDictionary dict = new NSMutableDictionary();
			try
			{
				NSMutableParagraphStyle textStyle = new NSMutableParagraphStyle();
				textStyle.Alignment = NSTextAlignment.Center;
				textStyle.LineBreakMode = NSLineBreakMode.TruncatingTail;


				dict.SetValueForKey(TextColor, NSStringAttributeKey.ForegroundColor);
				dict.SetValueForKey(textStyle, NSStringAttributeKey.ParagraphStyle);
				dict.SetValueForKey(TextFont, NSStringAttributeKey.Font);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "getTextAttrible");
			}

			return dict;
		}


		/// <summary>
		/// Each image getter reloads its image when the field is null, for example after Dispose
		/// cleared _imgClosed.
		/// </summary>
		NSImage selectedImage
		{
			get
			{
				if (_imgSelected == null)
				{
					_imgSelected = ResourcesHelper.GetImage("tab_select.png");
				}
				return _imgSelected;
			}
		}
		NSImage normalImage
		{
			get
			{
				if (_imgNormal == null)
				{
					_imgNormal = ResourcesHelper.GetImage("tab_normal.png");
				}
				return _imgNormal;
			}
		}

		NSImage closeHoverImage
		{
			get
			{
				if (_imgClosedHover == null)
				{
					_imgClosedHover = ResourcesHelper.GetImage("tabitem_close_hover.png");
				}
				return _imgClosedHover;
			}
		}

		NSImage closeDownImage
		{
			get
			{
				if (_imgCloseDown == null)
				{
					_imgCloseDown = ResourcesHelper.GetImage("tabitem_close_down.png");
				}
				return _imgCloseDown;
			}
		}
		NSImage closeButtonImage
		{
			get
			{
				if (_imgClosed == null)
				{
					_imgClosed = ResourcesHelper.GetImage("TabItem_Close.png");
				}
				return _imgClosed;
			}
		}

		void drawTabItem(tbTabPanelItem item)
		{
			var textArrible = this.getTextAttrible();
			NSString text = new NSString(item.Text ?? "");
			CGRect rect = CGRect.Empty, drawsrc = CGRect.Empty;

			NSGraphicsContext g = NSGraphicsContext.CurrentContext;
			if (g != null)
			{
				//state
				g.SaveGraphicsState();
				g.ImageInterpolation = NSImageInterpolation.Medium;
				g.ShouldAntialias = true;
			}

			// The focused tab is cut from the selected image in five slices. For a tab at X=180
			// and width 120, a 1-point baseline runs from 0 to 180, corners fill 180–195 and
			// 285–300, the middle is stretched over 195–285, and a second baseline runs from 300
			// to the view's right edge. This leaves a gap in the line under the focused tab only.
			if (item.IsFocus)
			{
				rect = new CGRect(0, item.VisibleRect.Y, item.VisibleRect.X, 1);
				drawsrc = new CGRect(0, 0, _lineWidth, 1);
				selectedImage.Draw(rect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);

				rect = new CGRect(item.VisibleRect.X, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
				drawsrc = new CGRect(_lineWidth, 0, _cornerWidth, _tabItemHeight);
				selectedImage.Draw(rect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);

				rect = new CGRect(item.VisibleRect.X + _cornerWidth, item.VisibleRect.Y, item.VisibleRect.Width - 2 * _cornerWidth, _tabItemHeight);
				drawsrc = new CGRect(35, 0, _topWidth, _tabItemHeight);
				selectedImage.Draw(rect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);

				rect = new CGRect(item.VisibleRect.X + item.VisibleRect.Width - _cornerWidth, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
				drawsrc = new CGRect(100, 0, _cornerWidth, _tabItemHeight);
				selectedImage.Draw(rect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);

				rect = new CGRect(item.VisibleRect.X + item.VisibleRect.Width, item.VisibleRect.Y, this.Frame.Width - item.VisibleRect.X - item.VisibleRect.Width, 1);
				drawsrc = new CGRect(0, 0, _lineWidth, 1);
				selectedImage.Draw(rect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);

			}
			else
			{
				// Unfocused tabs use the same left corner, stretched middle and right corner
				// layout, with the source slices at 0, 15 and 80 in the normal image.
				rect = new CGRect(item.VisibleRect.X, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
				drawsrc = new CGRect(0, 0, _cornerWidth, _tabItemHeight);
				normalImage.Draw(rect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);

				rect = new CGRect(item.VisibleRect.X + _cornerWidth, item.VisibleRect.Y, item.VisibleRect.Width - 2 * _cornerWidth, _tabItemHeight);
				drawsrc = new CGRect(_cornerWidth, 0, _topWidth, _tabItemHeight);
				normalImage.Draw(rect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);

				rect = new CGRect(item.VisibleRect.X + item.VisibleRect.Width - _cornerWidth, item.VisibleRect.Y, _cornerWidth, _tabItemHeight);
				drawsrc = new CGRect(80, 0, _cornerWidth, _tabItemHeight);
				normalImage.Draw(rect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);
			}

			rect = item.TitleRect;
			text.DrawInRect(rect, textArrible);
			text.Dispose();

			if (item.AllowsClose)
			{
				if (!item.CloseRect.IsEmpty)
				{
					if (item.MouseInCloseButton)
					{
						// The hover image's size sets the source rectangle for both the hover and
						// the pressed image.
						drawsrc = new CGRect(0, 0, this.closeHoverImage.Size.Width, this.closeHoverImage.Size.Height);
						if (item.MouseDownCloseButton)
						{
							this.closeDownImage.Draw(item.CloseRect, drawsrc, NSCompositingOperation.PlusDarker, 1.0f);
						}
						else
						{
							this.closeHoverImage.Draw(item.CloseRect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);
						}
					}
					else
					{
						drawsrc = new CGRect(0, 0, this.closeButtonImage.Size.Width, this.closeButtonImage.Size.Height);
						this.closeButtonImage.Draw(item.CloseRect, drawsrc, NSCompositingOperation.SourceOver, 1.0f);
					}
				}
			}

			if (g != null)
			{
				g.RestoreGraphicsState();
			}

			textArrible.Dispose();
		}


		void calculateTabItemsRect()
		{
			//调用此方法前，TitleWidth 栏宽度 确定, HeaderHeight详情项目高度

			var textArrible = this.getTextAttrible();
			var mainRect = this.Frame;
			// Tabs are laid out left to right from TitleWidth, with their bottom at the top strip
			// of the frame.
			nfloat px = TitleWidth;
			nfloat py = mainRect.Height - HeaderHeight;

			nfloat itemWidth = 0;
			nfloat itemHeight = 0;
			CGSize closeSize = CGSize.Empty;
			// If the close image cannot be loaded, no tab reserves close-button space, and
			// CloseRect is not set here.
			if (this.closeButtonImage != null && this.closeButtonImage.IsValid)
			{
				closeSize = this.closeButtonImage.Size;
			}
			foreach (var item in this.TabItems)
			{
				var text = new NSString(item.Text ?? "");
				//  文本宽度  + 左右线条宽度  +  圆角总宽度
				itemWidth = text.StringSize(textArrible).Width + _lineWidth + (2 * _cornerWidth);
				itemHeight = text.StringSize(textArrible).Height;
				if (item.AllowsClose && !closeSize.IsEmpty)
				{
					//有关闭按钮需要增加item间距
					itemWidth += _itemSplitWidth;
					if (itemWidth < _tabItemWidth)
					{
						//保证tabitem 最小宽度
						itemWidth = _tabItemWidth;
					}
					// The 25 reserves space on the right for the close button, in place of the 20
					// used for tabs without one.
					item.TitleRect = new CGRect(px + _itemSplitWidth + _cornerWidth, py + (HeaderHeight - itemHeight) / 2, itemWidth - 2 * _cornerWidth - 25/*10+15*/, itemHeight).ToInt();
					item.CloseRect = new CGRect(px + itemWidth + 5 - closeSize.Width - _cornerWidth - 2, py + (HeaderHeight - closeSize.Height) / 2.0f, closeSize.Width, closeSize.Height).ToInt();
				}
				else
				{
					if (itemWidth < _tabItemWidth)
					{
						//保证tabitem 最小宽度
						itemWidth = _tabItemWidth;
					}
					item.TitleRect = new CGRect(px + _itemSplitWidth + _cornerWidth, py + (HeaderHeight - itemHeight) / 2, itemWidth - 2 * _cornerWidth - _lineWidth, itemHeight).ToInt();
				}

				item.TabRect = new CGRect(px, py, itemWidth, HeaderHeight).ToInt();
				// VisibleRect starts equal to TabRect and is narrowed only in the overflow pass
				// below.
				item.VisibleRect = item.TabRect;
				px += itemWidth - _itemSplitWidth;
				text.Dispose();
			}
			var totalWidth = this.TabItems.Sum(a => (double)a.TabRect.Width);
			// Adds the overlaps back, because each overlap lets the row hold 10 more points of tab
			// width.
			var visibleWidth = mainRect.Width - TitleWidth + (TabItems.Count - 1) * _itemSplitWidth;
			// Example: frame 500, TitleWidth 180, tabs 150, 200 (focused) and 150 give a visible
			// width of 340. Each unfocused tab gets (340-200)/2=70, so the tabs become 70, 200 and
			// 70, and the row ends exactly at 500.
			if (totalWidth > (double)visibleWidth)
			{
				var focusItem = this.TabItems.Find(a => a.IsFocus);
				int normalItemCount = this.TabItems.Count(a => !a.IsFocus);
				var normalItemWidth = (visibleWidth - (focusItem != null ? focusItem.TabRect.Width : 0)) / normalItemCount;

				px = this.TabItems.First().TabRect.Left;
				for (int index = 0; index < this.TabItems.Count; index++)
				{
					tbTabPanelItem item = this.TabItems[index];
					// The last tab takes whatever visible width remains, so the row always ends
					// flush with the right edge.
					if (index == this.TabItems.Count - 1)
					{
						itemWidth = visibleWidth;
					}
					else if (item.IsFocus)
					{
						itemWidth = item.TabRect.Width;
					}
					else if (item.TabRect.Width < normalItemWidth)
					{
						itemWidth = item.TabRect.Width;
					}
					else
					{
						itemWidth = normalItemWidth;
					}

					// TabRect keeps the natural size. This difference is what MouseMoved uses to
					// decide whether a tooltip is needed.
					item.VisibleRect = new CGRect(px, item.TabRect.Top, itemWidth, item.TabRect.Height).ToInt();
					if (!item.CloseRect.IsEmpty)
					{
						item.TitleRect = new CGRect(px + _itemSplitWidth + _cornerWidth, item.TabRect.Top, itemWidth - 2 * _cornerWidth - 25/*10+15*/, item.TabRect.Height - 2).ToInt();
						item.CloseRect = new CGRect(px + itemWidth + 5 - item.CloseRect.Width - _cornerWidth - 2, item.CloseRect.Top, item.CloseRect.Width, item.CloseRect.Height).ToInt();
					}
					else
					{
						item.TitleRect = new CGRect(px + _itemSplitWidth + _cornerWidth, item.TabRect.Top, itemWidth - 2 * _cornerWidth - _lineWidth, item.TabRect.Height).ToInt();
					}
					visibleWidth -= item.VisibleRect.Width;
					px += item.VisibleRect.Width - _itemSplitWidth;
				}
			}
			textArrible.Dispose();
		}

		public override void ResizeSubviewsWithOldSize(CGSize oldSize)
		{
			base.ResizeSubviewsWithOldSize(oldSize);
			// Layout uses the frame size, so it must be redone before the content view is resized.
			this.calculateTabItemsRect();

			var cur = this.CurrentSubView;
			// Clearing and then reassigning the same view makes the CurrentSubView setter re-add
			// it and size it to the new frame. Assigning the same value directly would be skipped
			// by the equality check.
			CurrentSubView = null;
			CurrentSubView = cur;

			if (ViewDidResize != null)
			{
				ViewDidResize(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Has no outlets to release, so the body is empty.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
		}
	}
}
