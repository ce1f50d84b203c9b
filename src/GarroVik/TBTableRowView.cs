/*
 * Draws table and outline rows itself. DrawBackground picks one fill per row, in the order hover
 * color, selected color, normal image, row color, then AppKit's default. Group rows are handled
 * separately, and DrawSelection stays empty so only that fill shows. Selection is read from
 * OutlineView when it is set, otherwise from the superview table; when that table is a
 * TBTableView, its own AllowsDrawBackground decides. A row built with handlers keeps one tracking
 * area over its bounds, reports pointer enter and exit to the first handler and each layout pass
 * to the second. IsHovered is set from outside and redraws the row, and Reset clears the per-row
 * flags before reuse.
 */
using System;

using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
	public class TBTableRowView : NSTableRowView
	{
		bool _isHovered;

		public bool IsHovered {
			get {
				return _isHovered;
			}
			set {
				// Each change marks the row for redraw, so DrawBackground can switch between the
				// hover fill and the normal fill.
				_isHovered = value;
				NeedsDisplay = true;
				// Only with AllowsHoverDisclosureButton: subviews with the disclosure-button
				// identifier get a white tint while hovered and a null tint, the button's default,
				// otherwise.
				if (AllowsHoverDisclosureButton) {
					foreach (var subView in Subviews) {
						if (subView.Identifier.Compare ("NSOutlineViewDisclosureButtonKey"))
							subView.ToObject<NSButton> ().ContentTintColor = value ? ThemeColor.White : null;
					}
				}
			}
		}

		public bool IsDeleting {
			get;
			set;
		}

		public bool IsGroupRow {
			get;
			set;
		}

		public bool DrawTopLine {
			get;
			set;
		}

		public bool DrawBottomLine {
			get;
			set;
		}

		public bool DrawGroupBackground {
			get;
			set;
		}

		public bool AllowsDrawBackground {
			get;
			set;
		}

		public bool AllowsDrawSelectedRowView {
			get;
			set;
		}

		public bool IsCustomRow {
			get;
			set;
		}

		public NSColor CustomBackgroundColor {
			get;
			set;
		}

		public NSColor SelectedBackgroundColor {
			get;
			set;
		}

		public NSImage SelectedBackgroundImage {
			get;
			set;
		}

		public NSImage NormalBackgroundImage {
			get;
			set;
		}

		/// <summary>
		/// A hovered row is filled with HoverBackgroundColor, group rows too.
		/// </summary>
		public bool AllowDrawHoverRowView {
			get;
			set;
		}

		public NSColor HoverBackgroundColor {
			get;
			set;
		}

		/// <summary>
		/// The hovered row's disclosure button is tinted white, to show on HoverBackgroundColor.
		/// </summary>
		public bool AllowsHoverDisclosureButton {
			get;
			set;
		}

		/// <summary>
		/// The outline whose selection the row reads; without it, its superview.
		/// </summary>
		public NSOutlineView OutlineView {
			get;
			set;
		}

		EventHandler<MouseOperateEnum> _mouseOperate;
		EventHandler _layout;
		NSTrackingArea _trackingArea;

		/// <summary>
		/// Empty hints dictionary passed to each background image draw.
		/// </summary>
		NSDictionary _dictBackground = new NSDictionary();
		/// <summary>
		/// Starts empty, so the first real frame seen always counts as a change.
		/// </summary>
		CGRect _oldFrame = CGRect.Empty;

		#region Constructors
		/// <summary>
		/// Defaults: no separator lines, group rows filled, selection filled with light gray RGB
		/// 225,225,225, and hover and background drawing off until enabled.
		/// </summary>
		public TBTableRowView ()
		{
			DrawTopLine = false;
			DrawBottomLine = false;
			DrawGroupBackground = true;
			AllowsDrawSelectedRowView = true;
			SelectedBackgroundColor = ImageHelper.NSColorFromRgb (225, 225, 225, 1.0f);
		}

		/// <summary>
		/// A row that tells mouseOperate when the pointer enters or leaves it, and layout when it
		/// has laid out its subviews.
		/// </summary>
		public TBTableRowView (EventHandler<MouseOperateEnum> mouseOperate, EventHandler layout) : this ()
		{
			_mouseOperate = mouseOperate;
			_layout = layout;
		}
		#endregion

		/// <summary>
		/// Does nothing without a mouse handler. Otherwise the previous area is removed before a
		/// new one over the current bounds is added, so a resized row never keeps two areas, and
		/// ActiveAlways reports the pointer even when the window is not key.
		/// </summary>
		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			if (_mouseOperate == null)
				return;
			if (_trackingArea != null)
				RemoveTrackingArea (_trackingArea);
			_trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
			AddTrackingArea (_trackingArea);
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			base.MouseEntered (theEvent);
			// Enter and exit reach the same handler and are told apart only by the enum value.
			_mouseOperate?.Invoke (this, MouseOperateEnum.Enter);
		}

		public override void MouseExited (NSEvent theEvent)
		{
			base.MouseExited (theEvent);
			_mouseOperate?.Invoke (this, MouseOperateEnum.Exist);
		}

		public override void Layout ()
		{
			base.Layout ();
			_layout?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>
		/// Not opaque, so AppKit also draws whatever lies behind any part the row leaves unfilled.
		/// </summary>
		public override bool IsOpaque {
			get {
				return false;
			}
		}

		/// <summary>
		/// A different frame drops both cached background images so the next draw rebuilds them at
		/// the new size; a row widened from 300 to 320 points loses its 300-point images, while an
		/// equal frame keeps them.
		/// </summary>
		CGRect OldFrame{
			get{ return _oldFrame; }
			set{
				if (!value.Equals (_oldFrame)) {
					_selectedBackgroundImage = null;
					_normalBackgroundImage = null;
					_oldFrame = value;
				}
			}
		}

		NSImage _selectedBackgroundImage;
		NSImage _normalBackgroundImage;

		/// <summary>
		/// Draws NormalBackgroundImage, or the bundled tbv-selected-bg.png when it is null, built
		/// for the frame by GetNinePartImage and cached in _normalBackgroundImage until OldFrame
		/// sees a new frame.
		/// </summary>
		void drawNormalBackgroundImage ()
		{
			CGRect viewFrame = Frame;
			//绘制区域
			var rect = CGRect.Empty;
			NSImage rectImage = null;

			// Runs before the cache is read, so a frame change clears the stale image first.
			OldFrame = viewFrame;

			using (new NSAutoreleasePool()) {
				rectImage = _normalBackgroundImage;
				if (rectImage == null) {
					var needTransvImage = NormalBackgroundImage;
					if (NormalBackgroundImage == null) {
						needTransvImage = ResourcesHelper.GetImage ("tbv-selected-bg.png");
					}
					rectImage = needTransvImage.GetNinePartImage (Frame, "5,5,5,5");
					_normalBackgroundImage = rectImage;
				}
				if (rectImage != null) {
					rect = new CGRect (0f, 0f, viewFrame.Width, viewFrame.Height);
					// Source and destination are the same row-sized rect, drawn with SourceIn at
					// full opacity.
					rectImage.Draw (rect, rect, NSCompositingOperation.SourceIn, 1f, true, _dictBackground);//Source in 
				}
			}
		}

		/// <summary>
		/// Counterpart of drawNormalBackgroundImage for SelectedBackgroundImage, with its own cache
		/// that OldFrame clears as well.
		/// </summary>
		void drawSelectedBackgroundImage ()
		{
			var viewFrame = Frame;
			var rect = CGRect.Empty;
			NSImage rectImage = null;

			using (new NSAutoreleasePool()) {
				OldFrame = viewFrame;
				rectImage = _selectedBackgroundImage;
				if (rectImage == null) {
					var needTransvImage = SelectedBackgroundImage;
					if (SelectedBackgroundImage == null) {
						needTransvImage = ResourcesHelper.GetImage ("tbv-selected-bg.png");
					}
					rectImage = needTransvImage.GetNinePartImage (Frame, "5,5,5,5");
					_selectedBackgroundImage = rectImage;
				}
				if (rectImage != null) {
					rect = new CGRect (0f, 0f, viewFrame.Width, viewFrame.Height);
					rectImage.Draw (rect, rect, NSCompositingOperation.SourceIn, 1f, true, _dictBackground);
				}
			}
		}

		/// <summary>
		/// Separator gray for group rows, created on first use.
		/// </summary>
		NSColor _lineGrayColor ;

		/// <summary>
		/// Any exception inside is logged and the rest of the background is skipped, leaving the
		/// row partly painted.
		/// </summary>
		public override void DrawBackground (CoreGraphics.CGRect dirtyRect)
		{
			try {
				using (new NSAutoreleasePool()) {
					// Hover wins over everything, group rows included, but only when hover drawing
					// is on and a color is set; otherwise a hovered row falls through to the
					// branches below.
					if (IsHovered && AllowDrawHoverRowView && HoverBackgroundColor != null) {
						HoverBackgroundColor.Set ();
						NSBezierPath.FillRect (dirtyRect);
					} else if (!IsGroupRow) {
						// These defaults stand when no view is found: an empty selection, index -1
						// and background drawing off.
						NSIndexSet selectedIndexes = new NSIndexSet ();
						bool viewAllowsDrawBackground = false;
						nint rowIndex = -1;
						if (OutlineView != null) {
							selectedIndexes = OutlineView.SelectedRows;
							rowIndex = OutlineView.RowForView (this);
							viewAllowsDrawBackground = AllowsDrawBackground;
						}
						else if (Superview.GetType ().IsEqualOrSubclassOf<TBTableView> ()) {
							TBTableView super = Superview as TBTableView;
							selectedIndexes = super.SelectedRows;
							rowIndex = super.RowForView (this);
							viewAllowsDrawBackground = super.AllowsDrawBackground;
						} else if (Superview.GetType ().IsEqualOrSubclassOf<NSTableView> ()) {
							NSTableView super = Superview as NSTableView;
							selectedIndexes = super.SelectedRows;
							rowIndex = super.RowForView (this);
							viewAllowsDrawBackground = AllowsDrawBackground;
						} else if (Superview.GetType ().IsEqualOrSubclassOf<NSOutlineView> ()) {
							NSOutlineView super = Superview as  NSOutlineView;
							selectedIndexes = super.SelectedRows;
							rowIndex = super.RowForView (this);
							viewAllowsDrawBackground = AllowsDrawBackground;
						} 

						// The index passes through uint before nuint, so an unknown row (-1)
						// becomes 4294967295 rather than a real row index.
						bool blnSelected = selectedIndexes != null && selectedIndexes.Contains ((nuint)(uint)rowIndex);
						// A hovered row that did not get the hover fill is painted like a selected
						// one; with AllowsDrawSelectedRowView off nothing is drawn for it here.
						if (blnSelected || IsHovered) {
                            if (AllowsDrawSelectedRowView) {
                                SelectedBackgroundColor.Set();
                                NSBezierPath.FillRect(dirtyRect);
                            }
						} else {
							// Unselected fill, in order: NormalBackgroundImage, then the custom or
							// theme row color when background drawing is allowed, then AppKit's
							// default background.
							if (NormalBackgroundImage != null) {
                                drawNormalBackgroundImage();
							} else if (viewAllowsDrawBackground) {
								if (IsCustomRow) {
									if (CustomBackgroundColor != null) {
										CustomBackgroundColor.Set ();
									} else {
										ThemeColor.TableRowBackgroundColor.Set ();
									}
								} else {
									ThemeColor.TableRowBackgroundColor.Set ();
								}
								NSBezierPath.FillRect (dirtyRect);
							} else {
								base.DrawBackground (dirtyRect);
							}
						}
						// Separators are skipped on selected rows; the bottom one is 1 point tall
						// starting half a point above the bottom edge, and the top one lies along
						// Bounds.Y.
						if (!blnSelected) {
							if (DrawBottomLine) {
								ThemeColor.TableRowBottomLineColor.Set ();
								NSGraphics.RectFill (new CGRect (this.Bounds.X, this.Bounds.Y + this.Bounds.Height - 0.5f, this.Bounds.Width, 1));
							}
							if (DrawTopLine) {
								ThemeColor.TableRowTopLineColor.Set ();
								NSGraphics.RectFill (new CGRect (this.Bounds.X, this.Bounds.Y, this.Bounds.Width, 1));
							}
						}
					} else {
						// Group rows draw nothing unless DrawGroupBackground is on; they fill with
						// the theme background and use the fixed gray for separators, the bottom
						// one fully inside the bounds.
						if (DrawGroupBackground) {
							ThemeColor.BackgroundColor.Set ();
							NSBezierPath.FillRect (dirtyRect);
							if (DrawBottomLine || DrawTopLine) {
								if (_lineGrayColor == null) {
									_lineGrayColor = ImageHelper.NSColorFromRgb (204, 204, 204, 1.0f);
								}
								_lineGrayColor.Set ();
								if (DrawBottomLine) {
									NSGraphics.RectFill (new CGRect (this.Bounds.X, this.Bounds.Y + this.Bounds.Height - 1, this.Bounds.Width, 1));
								}
								if (DrawTopLine) {
									NSGraphics.RectFill (new CGRect (this.Bounds.X, this.Bounds.Y, this.Bounds.Width, 1));
								}
							}
						}
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "TBTableRowView.DrawBackground");
			}
		}

		/// <summary>
		/// Left empty so AppKit's own selection highlight is never drawn; DrawBackground paints
		/// selected rows instead.
		/// </summary>
		public override void DrawSelection (CoreGraphics.CGRect dirtyRect)
		{
			
		}

		/// <summary>
		/// Setting IsHovered here also redraws the row and clears any disclosure tint, while
		/// colors, images and the drawing switches are kept.
		/// </summary>
		public void Reset ()
		{
			this.IsGroupRow = false;
			this.IsCustomRow = false;
			this.IsDeleting = false;
			this.IsHovered = false;
			this.DrawTopLine = false;
			this.DrawBottomLine = false;
		}
	}
}
