/*
 * An image view that cycles through images loaded from a folder in the app bundle's resources.
 * StartAnimate starts a background NSThread whose run loop fires a repeating timer. Each tick
 * posts work to the main thread, which advances the frame index and shows that frame. StopAnimate
 * cancels the thread, and a mouse click raises Activated.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using System.Collections.Generic;
using System.IO;

namespace GarroVik
{
	[Register ("tbAnimateImageView")]
	public class tbAnimateImageView : NSImageView
	{
		private string _imagePath;
		int _imageIndex = 0;
		double _interval = 0.1;
		NSThread _thdAnimate = null;
		bool _animated = false;

		public event EventHandler Activated;

		public tbAnimateImageView ()
		{
		}

		public tbAnimateImageView (CoreGraphics.CGRect frame)
		{			
			this.Frame = frame;
		}

		public tbAnimateImageView (IntPtr handle) : base (handle)
		{
		}

		public NSImage[] ImageSources {
			get;
			set;
		}

		/// <summary>
		/// Files are sorted ordinally, so frames play in byte order of their names; for example,
		/// frame10 comes before frame2.
		/// </summary>
		public void LoadImages (string subPath)
		{
			var imageSources = new List<NSImage> ();
			string[] files = Directory.GetFiles (Path.Combine (NSBundle.MainBundle.ResourcePath, subPath));
			Array.Sort (files, StringComparer.Ordinal);
			foreach (var file in files) {
				var img = new NSImage (file);
				if (img != null)
					imageSources.Add (img); 
			}
			this.ImageSources = imageSources.ToArray ();
			imageSources.Clear ();
		}

		/// <summary>
		/// _animated is set before StopAnimate runs, because StopAnimate cancels any earlier thread
		/// but never clears the flag, so the new thread's ticks still animate.
		/// </summary>
		public void StartAnimate (double interVal = 1)
		{
			_imageIndex = 0;	
			_interval = interVal;
			_animated = true;
			this.StopAnimate ();
			_thdAnimate = new NSThread (this, new Selector ("animateStart"), null);//像遇到NSRunLoop这样的类，如果不在这个线程中调用那么就不会工作！
			_thdAnimate.Start ();
		}

		public override void MouseDown (NSEvent theEvent)
		{
			base.MouseDown (theEvent);
			if (this.Activated != null)
				this.Activated (this, EventArgs.Empty);
		}

		public void StopAnimate (bool clearImages = false)
		{
			// This stops the run loop of the calling thread; the animation thread ends through its
			// cancel flag, which runGifAnimate checks.
			NSRunLoop.Current.Stop ();//退出线程，避免占用内存
			if (_thdAnimate != null) {
				_thdAnimate.Cancel ();
				_thdAnimate = null;
			}
			if (clearImages) {
				if (this.ImageSources != null && this.ImageSources.Length > 0)
					Array.Clear (this.ImageSources, 0, this.ImageSources.Length);
			}
		}

		#region implementation
		/// <summary>
		/// Animation is stopped after the base dispose, and then the frame array is cleared and
		/// dropped.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			this.StopAnimate ();
			if (this.ImageSources != null && this.ImageSources.Length > 0) {
				Array.Clear (this.ImageSources, 0, this.ImageSources.Length);
				this.ImageSources = null;
			}
		}
		#endregion

		#region overrideasync
		[Export ("animateStart")]
		private void animateStart ()
		{
			try {
				this.runGifAnimate ();
				// The first frame is shown at once, then repeats every _interval seconds; the
				// run loop serves this thread until the thread is cancelled.
				var timer = NSTimer.CreateScheduledTimer (_interval, this, new Selector ("runGifAnimate"), null, true);
				var thread = NSThread.Current;
				while (!thread.IsCancelled)
					NSRunLoop.Current.RunUntil (NSRunLoopMode.Default, NSDate.DistantFuture);
				timer.Invalidate ();
				timer.Dispose ();
			} catch (Exception ex) {
				Log.Warning (ex.ToString (), "animateStart");
			}
		}

		[Export ("runGifAnimate")]
		private void runGifAnimate ()
		{
			// A tick on a cancelled thread stops that thread's run loop, so the while loop in
			// animateStart sees the cancel and invalidates the timer.
			if (NSThread.Current.IsCancelled) {
				NSRunLoop.Current.Stop ();
				return;
			}
			if (_animated == false)
				return;

			this.BeginInvokeOnMainThread (ags);
		}

		private void ags ()
		{
			if (this.ImageSources != null && this.ImageSources.Length > 0) {        
				// The index starts at 0, so the first frame shown is index 1; with 3 images the
				// order is 1, 2, 0, 1.
				_imageIndex = ((_imageIndex + 1) % this.ImageSources.Length);
				var handle = this.ImageSources [_imageIndex]?.CGImage;
				if (handle != null) {
					// A new NSImage is built from the frame's CGImage at its pixel size, and the
					// CGImage handle is disposed afterwards.
					var bitmapImgae = new NSImage (handle, new CoreGraphics.CGSize (handle.Width, handle.Height));
					if (bitmapImgae != null && bitmapImgae.IsValid)
						this.Image = bitmapImgae;
					handle.Dispose ();
				}
			}
		}
		#endregion
	}
}
