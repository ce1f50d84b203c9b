/*
 * Shows a button image that steps through frames on a timer, taken either from the ImageSources
 * array or from the frames of an image file read by CGImageSource. StartAnimate and
 * SetImageWithFile stop any earlier run and start an NSThread in animateStart, whose run loop
 * fires runGifAnimate every interval. Each tick checks _animated and cancellation on that thread,
 * then advances the frame index and sets Image on the main thread. stopAnimate cancels the thread,
 * which ends its loop and invalidates its timer. Dispose calls stopAnimate before releasing the
 * frames.
 */
using System;
using AppKit;
using Foundation;
using ImageIO;
using ObjCRuntime;

namespace GarroVik
{
    [Register("tbAnimatedButton")]
    public class tbAnimatedButton : NSButton
    {
        CGImageSource _imageSource = null;
        string _imagePath = string.Empty;
        NSThread _thdAnimate = null;
        bool _animated = false;
        /// <summary>
        /// Index of the frame shown last; each tick adds one before drawing, so after a reset to 0
        /// the first frame drawn is index 1 (with three images: 1, 2, 0, 1, ...).
        /// </summary>
        nint _imageIndex = 0;
        double _interval = 0.1;

        
        public tbAnimatedButton()
        {
            
        }   
        public tbAnimatedButton(IntPtr handle) : base (handle)
        {
            
        }
        public NSImage[] ImageSources { set; get; }
        /// <summary>
        /// Animates ImageSources and loads no file; ticks show nothing new while ImageSources is
        /// empty, unless an image source from SetImageWithFile is still held.
        /// </summary>
        public void StartAnimate(double interVal = 1f)
        {
            _imageIndex = 0;
            _interval = interVal;
            _animated = true;
            this.stopAnimate();
            
            _thdAnimate = new NSThread(this,new ObjCRuntime.Selector("animateStart"),null);
            _thdAnimate.Start();
        }

        public void SetImageWithFile(string imagePath, bool animated, double interval = 0.1)
        {
            _imagePath = imagePath;
            _animated = animated;
            _interval = interval;
            _imageIndex = 0;
            this.stopAnimate();
            if (_animated)
            {
                _imageSource = CGImageSource.FromUrl(NSUrl.FromFilename(_imagePath));
                // A missing file or one with no frames logs an error and returns with no thread
                // started and NeedsDisplay left unchanged; the empty source stays in _imageSource.
                if (_imageSource == null || _imageSource.ImageCount == 0)
                {
                    Log.Error("tbAnimatedButton create cgimagesource fail!, image path: {0}", _imagePath);
                    return;
                }
                _thdAnimate = new NSThread(this, new ObjCRuntime.Selector("animateStart"), null);
                _thdAnimate.Start();
            }
            else
            {
                // Without animation the file is shown as a still image and no thread runs.
                this.Image = NSImageExtension.LocalImage(_imagePath);
            }
            NeedsDisplay = true;
        }

        void stopAnimate()
        {
            // NSRunLoop.Current is the run loop of the calling thread, so this does not stop the
            // background thread's loop directly; cancelling the thread is what ends that loop,
            // and that thread then invalidates its own timer.
            NSRunLoop.Current.Stop();
            if (_thdAnimate != null)
            {
                _thdAnimate.Cancel();
                _thdAnimate = null;
            }
        }
        /// <summary>
        /// The animation is stopped before base.Dispose, so no later update touches this button.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Clearing _animated makes the tick check fail on the animation thread even before
            // that thread sees its cancellation.
            _animated = false;
            this.stopAnimate();
            if (ImageSources != null && ImageSources.Length > 0)
            {
                Array.Clear(ImageSources, 0, ImageSources.Length);
                ImageSources = null;
            }
            if (_imageSource != null)
            {
                _imageSource.Dispose();
                _imageSource = null;
            }
            base.Dispose(disposing);
        }
        [Export("animateStart")]
        void animateStart()
        {
            try
            {
                // The first frame advances at once, so it does not wait one interval for the
                // timer.
                runGifAnimate();
                // The timer is scheduled on the background thread's run loop, which runs here
                // until this thread is cancelled; the thread then invalidates its own timer.
                NSTimer timer = NSTimer.CreateScheduledTimer(_interval, this, new ObjCRuntime.Selector("runGifAnimate"), null, true);
                NSThread thread = NSThread.Current;
                while (!thread.IsCancelled)
                {
                    // Runs the loop in slices of one interval so IsCancelled is checked between
                    // them; the timer fires inside these slices.
                    NSRunLoop.Current.RunUntil(NSDate.FromTimeIntervalSinceNow(_interval));
                }
                timer.Invalidate();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "animateStart");
            }
        }
        [Export("runGifAnimate")]
        void runGifAnimate()
        {
            // This check runs on the animation thread; the frame work below is queued to the main
            // thread, where Image is set.
            if (!_animated || NSThread.Current.IsCancelled)
            {
                return;
            }
            BeginInvokeOnMainThread(() =>
            {
                // A non-empty ImageSources array takes precedence over a frame source loaded from
                // a file.
                if (ImageSources != null && ImageSources.Length > 0)
                {
                    _imageIndex = (_imageIndex + 1) % ImageSources.Length;

                    using (CoreGraphics.CGImage img = ImageSources[_imageIndex].CGImage)
                    {
                        if (img != null)
                        {
                            // The NSImage is made at the frame's pixel size, and Image changes
                            // only when that image is valid.
                            NSImage image = new NSImage(img, new CoreGraphics.CGSize(img.Width, img.Height));
                            if (image != null && image.IsValid)
                            {
                                this.Image = image;
                            }
                        }
                    }
                }
                else if (_animated && _imageSource != null && _imageSource.ImageCount > 0)
                {
                    // ImageCount is checked above, as a source with zero frames may remain
                    // from SetImageWithFile.
                    _imageIndex = (_imageIndex + 1) % _imageSource.ImageCount;

                    CoreGraphics.CGImage img = _imageSource.CreateImage((int)_imageIndex, (CGImageOptions)null);
                    if (img != null)
                    {
                        NSImage image = new NSImage(img, new CoreGraphics.CGSize(img.Width, img.Height));
                        if (image != null && image.IsValid)
                        {
                            this.Image = image;
                        }
                    }
                }
            });

        }
    }
}
