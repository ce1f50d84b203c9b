/*
 * Records a sequence of CGImage frames into an H.264 MPEG-4 file. Create opens the asset writer,
 * starts a one-second NSTimer that raises Ticker with elapsed hh:mm:ss text, and starts a
 * background worker. AddImage queues frames and wakes the worker, which converts each frame into a
 * Width×Height CVPixelBuffer and appends it with a presentation time taken from wall-clock time
 * since Create. Finish sets a shared stop flag, stops the timer and finalizes the file. Create
 * must run before AddImage, because the queue and worker thread only exist after it.
 */
using System;
using System.Drawing;
using AVFoundation;
using CoreMedia;
using Foundation;
using CoreGraphics;
using CoreVideo;
using System.Collections.Generic;
using AppKit;
using System.Threading;
using System.Timers;
using CoreImage;
using ImageIO;

namespace GarroVik
{
	public class AirVideoRecoder : NSObject
	{
		#region ----构造函数----

		/// <summary>
		/// Highest frame index appended so far; zero means nothing has been appended since Create.
		/// </summary>
		int _frameCount = 0;

		int _frameRate = 10;

		DateTime _startTime;

		/// <summary>
		/// Frames the rate.
		/// </summary>
		/// <value>The frame rate.</value>
		public int FrameRate
		{
			get { return _frameRate; }
			set
			{
				// A zero rate is ignored, so _rate never comes from dividing by zero; the previous
				// rate and _rate are kept.
				if (value == 0)
					return;
				else
				{
					_frameRate = value;
					// Seconds per frame, used to turn elapsed time into a frame index; 10 fps
					// gives 0.1.
					_rate = 1.0f / _frameRate;
				}

			}
		}

		/// <summary>
		/// Counts one-second timer ticks since Create rather than measured time.
		/// </summary>
		double _tickSeconds = 0f;

		/// <summary>
		/// Gets the tick seconds.
		/// </summary>
		/// <value>The tick seconds.</value>
		public double TickSeconds
		{
			get { return this._tickSeconds; }
		}

		NSTimer _tmrTicker;

		Thread _thd;

		float _rate = 1.0f / 10;

		/// <summary>
		/// Frames waiting for the worker; every access locks on the queue itself.
		/// </summary>
		Queue<CGImage> _queue;

		string _deviceId = "";

		private readonly object _locker = new object();

		CVPixelBuffer _lastBuffer;

		/// <summary>
		/// Set by Finish so that a pending append loop stops retrying.
		/// </summary>
		bool _isfinish = false;

		AVAssetWriter _videoWriter;
		AVAssetWriterInput _videoWriterInput;
		AVAssetWriterInputPixelBufferAdaptor _videoAdaptor;
		CVPixelBufferAttributes _attributes;

		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		/// <value>The width.</value>
		public int Width
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		/// <value>The height.</value>
		public int Height
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the output file.
		/// </summary>
		/// <value>The output file.</value>
		public string OutputFile
		{
			get;
			set;
		}

		/// <summary>
		/// Occurs when ticker.
		/// </summary>
		public event EventHandler<string> Ticker;

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroVik.AirVideoRecoder"/> class.
		/// </summary>
		/// <param name="outputFile">Output file.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="frameRate">Frame rate.</param>
		public AirVideoRecoder(string outputFile, int width, int height, int frameRate, string deviceId)
		{
			this._deviceId = deviceId;
			this.OutputFile = outputFile;
			this.Width = width;
			this.Height = height;
			// Goes through the property, so _rate is recomputed for the given rate.
			this.FrameRate = frameRate;
		}

		/// <summary>
		/// Create this instance.
		/// </summary>
		public void Create()
		{
			try
			{
				NSError error;
				// Any existing file at the path is deleted first; the error from the removal is
				// not checked.
				NSFileManager.DefaultManager.Remove(OutputFile, out error);
				_videoWriter = AVAssetWriter.FromUrl(NSUrl.FromFilename(OutputFile),
				AVFileType.Mpeg4, out error);
				var videoSettings = new AudioSettings(NSDictionary.FromObjectsAndKeys(new NSObject[]{
					AVVideo.CodecH264,
					NSNumber.FromInt32(this.Width),
					NSNumber.FromInt32(this.Height)
				}, new NSObject[]{
					AVVideo.CodecKey,
					AVVideo.WidthKey,
					AVVideo.HeightKey
				}));
				_videoWriterInput = new AVAssetWriterInput(AVMediaType.Video, videoSettings);
				_videoWriterInput.ExpectsMediaDataInRealTime = true;
				_videoAdaptor = AVAssetWriterInputPixelBufferAdaptor.FromInput(_videoWriterInput, (NSDictionary)null);
				_videoWriter.AddInput(_videoWriterInput);
				_videoWriter.StartWriting();
				// Starting the session at zero makes frame index 0 play at the start of the file,
				// which matches the first append.
				_videoWriter.StartSessionAtSourceTime(CMTime.Zero);


				_frameCount = 0;
				_startTime = DateTime.Now;

				_tickSeconds = 0;
				// Repeats every second on the calling thread's run loop and calls the exported
				// tmrTicker_Ticker selector.
				_tmrTicker = NSTimer.CreateScheduledTimer(1, this, new ObjCRuntime.Selector("tmrTicker_Ticker"), null, true);

				_queue = new Queue<CGImage>();
				_thd = new Thread(new ThreadStart(workRunloop));
				_thd.Name = ThreadManager.ShareInstance.RandomName;
				_thd.IsBackground = true;
				_thd.Start();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirVideoRecoder.Create");
				throw;
			}
		}

		/// <summary>
		/// Finish this instance.
		/// </summary>
		public void Finish()
		{
			using (var pool = new NSAutoreleasePool())
			{
				// Set before anything is torn down so that addImageToVideo leaves its retry loop.
				_isfinish = true;

				_thd.AbortExt();
				if (_tmrTicker != null)
				{
					_tmrTicker.Invalidate();
					_tmrTicker.Dispose();
				}

				if (_lastBuffer != null)
					_lastBuffer.Dispose();

				if (_videoAdaptor != null)
				{
					_videoAdaptor.Dispose();
				}
				if (_videoWriterInput != null)
				{
					// The input is marked finished before FinishWriting closes the file.
					_videoWriterInput.MarkAsFinished();
					_videoWriterInput.Dispose();
				}
				if (_videoWriter != null)
				{
					_videoWriter.FinishWriting();
					_videoWriter.Dispose();
				}

				if (_attributes != null)
				{
					_attributes = null;
				}
				if (_queue != null && _queue.Count > 0)
					_queue.Clear();
			}
		}

		/// <summary>
		/// Tmrs the ticker_ ticker.
		/// </summary>
		[Export("tmrTicker_Ticker")]
		private void tmrTicker_Ticker()
		{
			this._tickSeconds++;
			if (Ticker != null)
			{
				Ticker(this, this.TickerValue);
			}
		}

		/// <summary>
		/// Gets the ticker value.
		/// </summary>
		/// <value>The ticker value.</value>
		public string TickerValue
		{
			// Formats the tick count and keeps the first eight characters of the constant TimeSpan
			// format; 3725 ticks gives 01:02:05.
			get { return TimeSpan.FromSeconds(this._tickSeconds).ToString("c").Substring(0, 8); }
		}

		/// <summary>
		/// Works the runloop.
		/// </summary>
		private void workRunloop()
		{
			while (true)
			{
				try
				{
					// 图片数量为0时暂停线程
					if (_queue.Count == 0)
					{
						try
						{
							// With nothing queued, the worker sleeps until AddImage calls
							// Interrupt; the resulting interrupt exception is swallowed and the
							// loop carries on to the dequeue.
							Thread.Sleep(Timeout.Infinite);
						}
						catch (Exception ex)
						{
						}
					}

					using (var pool = new NSAutoreleasePool())
					{
						CGImage image = null;
						lock (_queue)
							_queue.TryDequeue(out image);
						if (image != null)
						{
							try
							{
								var buffer = getPixelbufferFromImage(image);
								if (buffer != null)
								{
									// The pixel buffer is disposed after each append, and the
									// source image is disposed in finally even when conversion
									// fails.
									buffer.Lock(CVOptionFlags.None);
									addImageToVideo(buffer);
									buffer.Unlock(CVOptionFlags.None);

									buffer.Dispose();
								}
							}
							finally
							{
								image.Dispose();
							}
						}
					}
				}
				catch (ThreadAbortException ex)
				{
				}
				catch (Exception eee)
				{
					Log.Warning(eee, "AirVideoRecoder.workRunloop");
				}
			}
		}

		/// <summary>
		/// Adds the images to video.
		/// </summary>
		/// <param name="buffer">Buffer.</param>
		private void addImageToVideo(CVPixelBuffer buffer)
		{
			try
			{
				lock (_locker)
				{
					bool appendSucceeded = false;
					int times = 0;
					// Tries up to five times while the input is not ready for more data, with no
					// wait between tries; any append attempt ends the loop, whether or not it
					// succeeded.
					while (!appendSucceeded && times < 5)
					{
						if (_isfinish)
							break;
						if (_videoAdaptor != null && _videoAdaptor.AssetWriterInput != null
						    && _videoAdaptor.AssetWriterInput.ReadyForMoreMediaData)
						{
							var totalSeconds = DateTime.Now.Subtract(_startTime).TotalSeconds;
							// Frame index comes from wall-clock time: at 10 fps (_rate 0.1), an
							// image arriving 2.35 s after Create gets frame 23, shown at
							// CMTime(23, 10) = 2.3 s.
							var frame = (int)(totalSeconds / this._rate);
							// The first append is forced to frame 0 to match the session start.
							// Later indexes must strictly increase, so a second image that still
							// computes frame 23 when _frameCount is 23 is bumped to 24.
							if (_frameCount == 0)
							{
								frame = 0;
								_frameCount++;
							} else
							{
								if (frame <= _frameCount)
									frame = _frameCount + 1;
								_frameCount = frame;
							}
							Log.Verbose("frameCount: {0}, totalSeconds: {1}, rate: {2}", frame, totalSeconds, _rate);
							CMTime time = new CMTime(frame, this.FrameRate);
							appendSucceeded = _videoAdaptor.AppendPixelBufferWithPresentationTime(buffer, time);
							break;
						}
						else
						{
							Log.Verbose("adaptor not ready {0}, {1}", _frameCount, times);
							times++;
						}
					}

					if (!appendSucceeded)
					{
						Log.Verbose("error appending image {0}, times {1}", _frameCount, times);
					}

				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirVideoRecoder.addImageToVideo");
			}
		}



		/// <summary>
		/// Adds the image.
		/// </summary>
		/// <param name="cgImage">Cg image.</param>
		public void AddImage(CGImage cgImage)
		{
			lock (this._queue)
				this._queue.Enqueue(cgImage);

			// 如果线程处于Suspend状态，进行恢复
			if ((this._thd.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
			{
				this._thd.Interrupt();
			}
		}


		/// <summary>
		/// Pixelbuffers from image.
		/// </summary>
		/// <returns>The from image.</returns>
		/// <param name="cgImage">Image.</param>
		private CVPixelBuffer getPixelbufferFromImage(CGImage cgImage)
		{
			CVPixelBuffer buffer = null;
			try
			{
				using (NSAutoreleasePool pool = new NSAutoreleasePool())
				{
					// Attributes are built once and reused for every buffer until Finish clears
					// them.
					if (_attributes == null)
						_attributes = new CVPixelBufferAttributes()
						{
							CGImageCompatibility = true, 
							CGBitmapContextCompatibility = true
						};
					

					// The buffer is always Width×Height 32-bit ARGB, whatever the source size;
					// DrawImage below scales the image into the full rect.
					buffer = new CVPixelBuffer(Width, Height, CVPixelFormatType.CV32ARGB, _attributes);
					buffer.Lock(CVOptionFlags.None);
					IntPtr pixelData = buffer.BaseAddress;
					
					// 获得每个像素点占用的bytes 数量
					int bytesPerPixel = ((int)cgImage.BitsPerPixel / 8);
					// 以缓冲区实际的每行字节数为准
					int bytesPerRow = (int)buffer.BytesPerRow;
					Log.Debug("AirVideoRecoder.drawImage => width: {0}, height: {1}, bitsPerComponent: {2}, bitsPerPixel: {3}, bytesPerPixel: {4}, old bytesPerRow: {5}, new bytesPerRow: {6}, device: {7}", 
						Width, Height, cgImage.BitsPerComponent, cgImage.BitsPerPixel, bytesPerPixel, cgImage.BytesPerRow, bytesPerRow, _deviceId);
					// The context writes straight into the locked buffer memory using the buffer's
					// own row stride, which can exceed Width×4 because of padding. NoneSkipFirst
					// treats the first byte of each pixel as unused alpha, matching the ARGB
					// layout.
					CGBitmapContext cgBitmapContext = new CGBitmapContext(pixelData, Width, Height, cgImage.BitsPerComponent,
						bytesPerRow,
						cgImage.ColorSpace, 
						CGBitmapFlags.NoneSkipFirst);
					cgBitmapContext.ConcatCTM(CGAffineTransform.MakeRotation(0));
					cgBitmapContext.DrawImage(new CGRect(0, 0, Width, Height), cgImage);
					cgBitmapContext.Dispose();
					buffer.Unlock(CVOptionFlags.None);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirVideoRecoder.pixelbufferFromImage");
			}
			// Null if creating the buffer threw.
			return buffer;
		}
		#endregion
	}
}
