/*
 * Sets up one AAC recording per instance. The constructor creates a recorder that writes 44.1 kHz,
 * two-channel, high-quality AAC to a temp file named after the current Unix milliseconds. The
 * Begin, Pause and Stop methods act only when a recorder exists. If Create reports an error, it is
 * logged and the recorder is never prepared.
 */
using System;
using System.IO;
using SeldeVia;
using AudioToolbox;
using AVFoundation;
using CoreFoundation;
using Foundation;

//录音类

namespace GarroVik
{
	public class AirAudioRecorder : Foundation.NSObject
	{
		private AVAudioRecorder _recorder;

		public EventHandler<AVStatusEventArgs> FinishedRecording;

		public AirAudioRecorder ()
		{
			NSError error;
			// The millisecond timestamp keeps file names distinct unless two instances are built
			// within the same millisecond.
			var filePath = Path.Combine( Folder.TempFolder, string.Format("{0}.{1}",DateTimeHelper.CurrentUnixMilliseconds.ToString(),"aac"));
			var url = NSUrl.FromFilename (filePath);

			//文件格式
			AudioSettings audioSettings = new AudioSettings ();
			audioSettings.Format = (AudioFormatType?)AudioFormatType.MPEG4AAC;
			//采样率
			audioSettings.SampleRate = (double?)44100.0f;
			audioSettings.NumberChannels = (int?)2;
			//声音质量
			audioSettings.AudioQuality = AVFoundation.AVAudioQuality.High;

			_recorder = AVAudioRecorder.Create (url, audioSettings, out error);
			if (error != null) {
				Log.Warning (string.Format ("Init audioRecorder error->{0}", error.ToString()), "AirAudioRecorder");
				return;
			}
			if (_recorder.PrepareToRecord ())
			{
				Console.WriteLine("---->AirAudioRecorder.PrepareToRecord");
			}
		}

		public void BeginRecord()
		{
			if (_recorder != null)
				_recorder.Record();
		}

		public void PauseRecord()
		{
			if (_recorder != null)
				_recorder.Pause ();
		}
		public void StopRecord()
		{
			if (_recorder != null)
				_recorder.Stop ();
		}
	}
}
