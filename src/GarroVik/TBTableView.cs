using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// Table view that tracks the row under the mouse (HoverRow): the hovered row view is drawn as
	/// hovered, and the cell subviews named in HoverIdentifiers are shown or hidden by hover, with
	/// OnRowViewHidden letting the owner hide them anyway. Drags go to OnDraggingUpdated and
	/// OnPerformDragOperation.
	/// </summary>
	[Register("TBTableView")]
	public class TBTableView : NSTableView
	{
		nint _hoverRow = -1;
		NSTrackingArea _trackingArea;

		public Dictionary<string, TableRowMouseHoverEnum> HoverIdentifiers { get; } = new Dictionary<string, TableRowMouseHoverEnum>();
		public bool AllowsHover { get; set; }
		/// <summary>
		/// While true the hovered row stays as it is (e.g. while a sheet is open).
		/// </summary>
		public bool HoverLock { get; set; }
		public bool AllowsDrawBackground { get; set; }

		public event EventHandler<RowViewHiddenEventArg> OnRowViewHidden;
		public event DraggingUpdatedEventHandler OnDraggingUpdated;
		public event PerformDragOperationEventHandler OnPerformDragOperation;

		/// <summary>
		/// The delegate's ShouldSelectRowEvent (a tbTableViewDelegate), raised for each row the user
		/// or OnSelectRow selects.
		/// </summary>
		public event EventHandler<ShouldSelectRowEventArg> ShouldSelectRowEvent
		{
			add
			{
				var d = Delegate as tbTableViewDelegate;
				if (d != null)
					d.ShouldSelectRowEvent += value;
			}
			remove
			{
				var d = Delegate as tbTableViewDelegate;
				if (d != null)
					d.ShouldSelectRowEvent -= value;
			}
		}

		public TBTableView()
		{
		}

		public TBTableView(CGRect frameRect) : base(frameRect)
		{
		}

		public TBTableView(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public TBTableView(NSCoder coder) : base(coder)
		{
		}

		public nint HoverRow
		{
			get { return _hoverRow; }
			set
			{
				if (_hoverRow == value)
					return;
				var oldRow = _hoverRow;
				_hoverRow = value;
				updateHoverRow(oldRow);
				updateHoverRow(_hoverRow);
			}
		}

		public void SetStyle(bool allowsDrawBackground, NSColor backgroundColor)
		{
			AllowsDrawBackground = allowsDrawBackground;
			BackgroundColor = backgroundColor;
			NeedsDisplay = true;
		}

		/// <summary>
		/// Column titles, separated by '|', in column order.
		/// </summary>
		public void LoadHeaderText(string headerText)
		{
			if (headerText == null)
				return;
			var titles = headerText.Split('|');
			var columns = TableColumns();
			for (int i = 0; i < columns.Length && i < titles.Length; i++)
			{
				columns[i].Title = titles[i];
			}
			if (HeaderView != null)
				HeaderView.NeedsDisplay = true;
		}

		/// <summary>
		/// Selects a row as the delegate (a tbTableViewDelegate) does, which also tells its listeners.
		/// </summary>
		public void OnSelectRow(nint row)
		{
			var d = Delegate as tbTableViewDelegate;
			if (d != null)
			{
				d.OnSelectRow(row);
			}
			else if (row >= 0 && row < RowCount)
			{
				SelectRow(row, false);
				ScrollRowToVisible(row);
			}
		}

		/// <summary>
		/// Reloads every row and puts the hover state back on the rows.
		/// </summary>
		public void ReloadAllRow()
		{
			ReloadData();
			if (_hoverRow >= RowCount)
				_hoverRow = -1;
			for (nint row = 0; row < RowCount; row++)
				updateHoverRow(row);
		}

		void updateHoverRow(nint row)
		{
			if (row < 0 || row >= RowCount)
				return;
			var rowView = GetRowView(row, false);
			if (rowView == null)
				return;
			var isMouseIn = row == _hoverRow;
			var tbRowView = rowView as TBTableRowView;
			if (tbRowView != null)
				tbRowView.IsHovered = isMouseIn;
			if (HoverIdentifiers.Count > 0)
				updateHoverSubviews(rowView, (int)row, isMouseIn);
		}

		void updateHoverSubviews(NSView view, int row, bool isMouseIn)
		{
			foreach (var subView in view.Subviews)
			{
				TableRowMouseHoverEnum state;
				if (subView.Identifier != null && HoverIdentifiers.TryGetValue(subView.Identifier, out state))
				{
					var hidden = state == TableRowMouseHoverEnum.MustHide ||
						(state == TableRowMouseHoverEnum.Show && !isMouseIn) ||
						(state == TableRowMouseHoverEnum.Hide && isMouseIn);
					var e = new RowViewHiddenEventArg(hidden, subView.Identifier, isMouseIn, state, row);
					OnRowViewHidden?.Invoke(this, e);
					subView.Hidden = e.Hidden;
				}
				updateHoverSubviews(subView, row, isMouseIn);
			}
		}

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			if (_trackingArea != null)
				RemoveTrackingArea(_trackingArea);
			_trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
			AddTrackingArea(_trackingArea);
		}

		public override void MouseMoved(NSEvent theEvent)
		{
			base.MouseMoved(theEvent);
			if (AllowsHover && !HoverLock)
				HoverRow = GetRow(ConvertPointFromView(theEvent.LocationInWindow, null));
		}

		public override void MouseExited(NSEvent theEvent)
		{
			base.MouseExited(theEvent);
			if (AllowsHover && !HoverLock)
				HoverRow = -1;
		}

		public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
		{
			if (OnDraggingUpdated != null)
				return OnDraggingUpdated(this, sender);
			return base.DraggingUpdated(sender);
		}

		public override bool PerformDragOperation(NSDraggingInfo sender)
		{
			if (OnPerformDragOperation != null)
				return OnPerformDragOperation(this, sender);
			return base.PerformDragOperation(sender);
		}
	}
}
