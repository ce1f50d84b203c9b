// Stand-in for macOS (AVFoundation audio and capture): players and recorders keep their state; no
// sound plays and no microphone or camera is present, so a player reports the end of its clip on
// the main thread at once, a recorder cannot start, and access to a capture device is not granted.
using System;
using System.IO;
using System.Threading;
using AudioToolbox;
using Foundation;

namespace AVFoundation
{
    public enum AVAudioQuality : long
    {
        Min = 0,
        Low = 0x20,
        Medium = 0x40,
        High = 0x60,
        Max = 0x7F,
    }

    public class AudioSettings
    {
        public AudioSettings() { }
        public AudioSettings(NSDictionary dictionary) { Dictionary = dictionary; }

        public NSDictionary Dictionary { get; }
        public AudioFormatType? Format { get; set; }
        public double? SampleRate { get; set; }
        public int? NumberChannels { get; set; }
        public int? LinearPcmBitDepth { get; set; }
        public bool? LinearPcmFloat { get; set; }
        public AVAudioQuality? AudioQuality { get; set; }
    }

    public class AVStatusEventArgs : EventArgs
    {
        public AVStatusEventArgs(bool status) { Status = status; }
        public bool Status { get; }
    }

    [Register("AVAudioPlayer", true)]
    public class AVAudioPlayer : NSObject
    {
        AVAudioPlayer(NSUrl url) { Url = url; }

        public event EventHandler<AVStatusEventArgs> FinishedPlaying;

        public NSUrl Url { get; }
        public float Volume { get; set; } = 1;
        public bool Playing { get; private set; }

        /// <summary>Null when the file does not exist.</summary>
        public static AVAudioPlayer FromUrl(NSUrl url) => FromUrl(url, out _);

        public static AVAudioPlayer FromUrl(NSUrl url, out NSError error)
        {
            error = null;
            var path = url?.Path;
            return path != null && File.Exists(path) ? new AVAudioPlayer(url) : null;
        }

        /// <summary>Plays nothing: the clip ends at once, and FinishedPlaying is raised on the main thread.</summary>
        public bool Play()
        {
            Playing = true;
            MainQueue.Post(() =>
            {
                if (!Playing) return;
                Playing = false;
                FinishedPlaying?.Invoke(this, new AVStatusEventArgs(true));
            });
            return true;
        }

        public void Stop() => Playing = false;
    }

    [Register("AVAudioRecorder", true)]
    public class AVAudioRecorder : NSObject
    {
        AVAudioRecorder(NSUrl url, AudioSettings settings) { Url = url; Settings = settings; }

        public event EventHandler<AVStatusEventArgs> FinishedRecording;

        public NSUrl Url { get; }
        public AudioSettings Settings { get; }
        public bool MeteringEnabled { get; set; }
        public bool Recording => false;
        public double currentTime => 0;

        public static AVAudioRecorder Create(NSUrl url, AudioSettings settings, out NSError error)
        {
            error = null;
            return new AVAudioRecorder(url, settings);
        }

        /// <summary>No input device: nothing to record from.</summary>
        public bool PrepareToRecord() => false;
        public bool Record() => false;
        public bool RecordFor(double duration) => false;
        public void Pause() { }
        public void Stop() { }
    }

    public enum AVAuthorizationStatus : long
    {
        NotDetermined = 0,
        Restricted = 1,
        Denied = 2,
        Authorized = 3,
    }

    public delegate void AVRequestAccessStatus(bool accessGranted);

    public static class AVMediaType
    {
        public static NSString Audio { get; } = new NSString("soun");
        public static NSString Video { get; } = new NSString("vide");
    }

    [Register("AVCaptureDevice", true)]
    public class AVCaptureDevice : NSObject
    {
        static int asked;

        AVCaptureDevice() { }

        /// <summary>Not determined until access was asked for, then denied.</summary>
        public static AVAuthorizationStatus GetAuthorizationStatus(NSString avMediaTypeToken) =>
            Volatile.Read(ref asked) == 0 ? AVAuthorizationStatus.NotDetermined : AVAuthorizationStatus.Denied;

        /// <summary>Answers on a worker thread, as macOS does: not granted.</summary>
        public static void RequestAccessForMediaType(NSString avMediaTypeToken, AVRequestAccessStatus completion)
        {
            Interlocked.Exchange(ref asked, 1);
            ThreadPool.QueueUserWorkItem(_ => completion?.Invoke(false));
        }
    }
}
