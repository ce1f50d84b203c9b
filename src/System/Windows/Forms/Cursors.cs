/*
 * Maps Windows Forms cursor names onto AppKit's built-in NSCursor instances, fetching each one
 * through a static getter so callers can keep the familiar names.
 */
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using System.Runtime.Versioning;


using CoreGraphics;
using AppKit;
using Foundation;
namespace System.Windows.Forms {
	public class Cursors {
		public static NSCursor Default {				get {return NSCursor.ArrowCursor;}}
		public static NSCursor Arrow {				get {return NSCursor.ArrowCursor;}}
		public static NSCursor Hand {				get {return NSCursor.PointingHandCursor;}}
		public static NSCursor Cross {				get {return NSCursor.CrosshairCursor;}}
		public static NSCursor SizeNS {				get {return NSCursor.ResizeUpDownCursor;}}
		public static NSCursor SizeWE {				get {return NSCursor.ResizeLeftRightCursor;}}
		/// <summary>
		/// Both diagonal resize names return the drag-link cursor, so SizeNWSE and SizeNESW look
		/// the same.
		/// </summary>
		public static NSCursor SizeNWSE {				get {return NSCursor.DragLinkCursor;}}
		public static NSCursor SizeNESW {				get {return NSCursor.DragLinkCursor;}}
	}
}
