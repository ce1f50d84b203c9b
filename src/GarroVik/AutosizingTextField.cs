using AppKit;
using CoreGraphics;

namespace GarroVik
{
	/// <summary>
	/// A text field that grows to fit its text while the user types, shifting upward as its height
	/// increases.
	/// </summary>
	public class AutosizingTextField : NSTextField
	{
		/// <summary>
		/// Whether the receiver is currently editing or not
		/// </summary>
		private bool _isEditing;

		public object ObjectItem { get; set; }

		/// <summary>
		/// Gets or sets the superview frame.
		/// </summary>
		/// <value>The superview frame.</value>
		public CGRect SuperviewFrame { get; set; }

		#region Overrides

		public override void DidBeginEditing(Foundation.NSNotification notification)
		{
			base.DidBeginEditing(notification);
			_isEditing = true;
		}

		public override void DidEndEditing(Foundation.NSNotification notification)
		{
			base.DidEndEditing(notification);
			_isEditing = false;
		}

		public override void DidChange(Foundation.NSNotification notification)
		{
			base.DidChange(notification);
			Resize();
		}

		#endregion

		#region Methods

		/// <summary>
		/// While editing, the field editor holds the live text, so a copy of the cell is measured
		/// with that text. The +2 and +1 leave room so the text is not clipped. When not editing,
		/// the width is at least 30.
		/// </summary>
		private CGSize intrinsicContentSize()
		{
			if (_isEditing)
			{
				var textView = Window.FieldEditor(false, this);
				if (textView != null)
				{
					var textFieldCell = Cell.Copy() as NSTextFieldCell;
					textFieldCell.StringValue = textView.Value;

					return new CGSize(textFieldCell.CellSize.Width + 2, textFieldCell.CellSize.Height + 1).ToInt();
				}
			}


			CGSize size = Cell.CellSize;
			if (size.Width < 30)
			{
				size.Width = 30;
			}
			return size.ToInt();

		}

		/// <summary>
		/// Resize this instance.
		/// </summary>
		public void Resize()
		{
			var boundSize = Bounds.Size;
			var intrinsicContentSize = this.intrinsicContentSize();

			var increasedHeight = intrinsicContentSize.Height - boundSize.Height;
			var rect = Frame;
			// The origin is shifted down by the height gained, so the field grows with its top
			// edge fixed.
			Frame = new CGRect(rect.X, rect.Y - increasedHeight, intrinsicContentSize.Width, intrinsicContentSize.Height);
		}

		#endregion

		/// <summary>
		/// Gets the cell size.
		/// </summary>
		/// <value>The size of the cell.</value>
		public CGSize CellSize
		{
			get
			{
				return intrinsicContentSize();
			}
		}
	}


}
