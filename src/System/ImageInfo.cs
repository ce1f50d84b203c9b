/*
 * Wraps a CGImageSource and, for sources with more than one frame, collects each frame's GIF delay
 * in milliseconds and an NSImage per frame. The Frame setter moves the current index only on
 * animated sources, marks it dirty and raises the frame-changed handler with the source as sender;
 * AdvanceFrame then steps the index cyclically.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AppKit;
using CoreGraphics;
using Foundation;
using ImageIO;
using ObjCRuntime;

namespace System
{
	public class ImageInfo
	{

		CGImageSource image;
		int frame = 0;
		int frameCount = 0;
		bool frameDirty = false;
		bool animated = false;
		EventHandler frameChanged = null;
		int[] frameDelay;
		int VperiodMS;

		private List<NSImage> imageList = new List<NSImage>();
		public List<NSImage> ImageList { get => imageList; set => imageList = value; }
		public ImageInfo(CGImageSource image)
		{

			this.image = image;
			frameCount = (int)image.ImageCount;
			animated = frameCount > 1;
			if (animated)
			{
				// Delays and images are gathered only for animated sources, so a single-frame
				// source leaves frameDelay null and ImageList empty.
				frameDelay = new int[FrameCount];
				// Retrieve frame delay for each frame
				for (int n = 0; n < FrameCount; n++)
				{
					var props = image.GetProperties(n, null).Dictionary;
					var gifDict = props[new NSString("{GIF}")] as NSDictionary;
					if (gifDict != null)
					{
						var delayCs = (gifDict[new NSString("DelayTime")] as NSNumber)?.DoubleValue ?? 0.05;
						if (delayCs <= 0)
							delayCs = 0.05; // that's what they do on safari, and browsers don't like 0 framerates.
						// DelayTime is multiplied by 1000, so 0.1 becomes 100, and a missing or
						// non-positive value becomes 0.05, giving 50. Frames without a GIF
						// dictionary keep 0.
						frameDelay[n] = (int)(delayCs * 1000);
					}

					using (var img = image.CreateImage(n, null))
					{
						var newImage = new NSImage(img, new CGSize(img.Width, img.Height));
						ImageList.Add(newImage);
					}
				}
			}
		}

		public int FrameDelay(int frame)
		{
			return frameDelay[frame];
		}
		protected void OnFrameChanged(EventArgs e)
		{
			if (frameChanged != null)
				frameChanged(image, e);
		}

		internal void AdvanceFrame()
		{
			// Nothing advances until the Frame setter has set frameDirty, which is never cleared
			// here.
			if (frameDirty)
			{
				int nextFrame = frame + 1;
				if (nextFrame >= FrameCount)
					nextFrame = 0;
				Frame = nextFrame;
			}
		}

		public bool Animated => animated;
		public int Frame { get => frame;
			set
			{
				if (frame != value)
				{
					// Out-of-range indexes fall back to 0, so setting 5 on a three-frame source
					// selects frame 0.
					if (value < 0 || value >= FrameCount)
						value = 0;
					if (Animated)
					{
						frame = value;
						frameDirty = true;
						OnFrameChanged(EventArgs.Empty);
					}
				}
			}
		}

		public bool FrameDirty => frameDirty;

		public EventHandler FrameChangedHandler { get => frameChanged; set => frameChanged = value; }
		public int FrameCount => frameCount;

		internal int GetTag()
		{
			return VperiodMS;
		}

		internal void SetTag(int value)
		{
			VperiodMS = value;
		}

		internal CGImageSource GetImageSource()
		{
			return image;
		}
	}
}
