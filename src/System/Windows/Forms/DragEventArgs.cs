/*
 * Carries a drag-and-drop event's data, key state, pointer position and effects, and turns the
 * chosen effect back into an AppKit drag operation. The data is either wrapped from a native
 * dragging session in DataObject or passed in directly. Handlers set Effect, and ToDragOperation
 * reads it.
 */
using System;
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.ComponentModel;


using CoreGraphics;
using AppKit;
using Foundation;
namespace System.Windows.Forms {
	[ComVisible(true)]
	public class DragEventArgs : EventArgs {
		private readonly IDataObject data;

		private readonly int keyState;

		private readonly int x;

		private readonly int y;

		private readonly DragDropEffects allowedEffect;

		private DragDropEffects effect;

		public IDataObject Data => data;

		public int KeyState => keyState;

		public int X => x;

		public int Y => y;

		public DragDropEffects AllowedEffect => allowedEffect;

		public DragDropEffects Effect {
			get {
				return effect;
			}
			set {
				effect = value;
			}
		}

		/// <summary>
		/// Only the data is filled in here; key state, position and both effects keep their
		/// defaults of zero and None.
		/// </summary>
		public DragEventArgs(NSDraggingInfo draggingInfo) {
			data = new DataObject(draggingInfo);
		}

		public DragEventArgs(IDataObject data = null,
			int keyState = 0,
			int x = 0,
			int y = 0,
			DragDropEffects allowedEffect = DragDropEffects.None,
			DragDropEffects effect = DragDropEffects.None) {
			this.data = data;
			this.keyState = keyState;
			this.x = x;
			this.y = y;
			this.allowedEffect = allowedEffect;
			this.effect = effect;
		}

		/// <summary>
		/// Only exact single values match, so a combined effect such as Copy | Move maps to None
		/// unless it equals All.
		/// </summary>
		public NSDragOperation ToDragOperation() {

			switch (effect) {
			case DragDropEffects.Move:
				return NSDragOperation.Move;
			case DragDropEffects.Copy:
				return NSDragOperation.Copy;
			case DragDropEffects.Link:
				return NSDragOperation.Link;
			case DragDropEffects.All:
				return NSDragOperation.All;
			default:
				return NSDragOperation.None;
			}
		}
	}
}
