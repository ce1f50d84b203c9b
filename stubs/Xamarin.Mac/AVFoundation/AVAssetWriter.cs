// Stand-in for macOS (AVFoundation asset writing): the writer, its inputs and the pixel buffer
// adaptor keep their state (status, settings, frames appended and their times); no video file is
// encoded on this host.
using System;
using System.Collections.Generic;
using CoreMedia;
using CoreVideo;
using Foundation;

namespace AVFoundation
{
    public enum AVAssetWriterStatus : long
    {
        Unknown = 0,
        Writing = 1,
        Completed = 2,
        Failed = 3,
        Cancelled = 4,
    }

    public static class AVFileType
    {
        public static NSString Mpeg4 { get; } = new NSString("public.mpeg-4");
    }

    public static class AVVideo
    {
        public static NSString CodecKey { get; } = new NSString("AVVideoCodecKey");
        public static NSString WidthKey { get; } = new NSString("AVVideoWidthKey");
        public static NSString HeightKey { get; } = new NSString("AVVideoHeightKey");
        public static NSString CodecH264 { get; } = new NSString("avc1");
    }

    [Register("AVAssetWriter", true)]
    public class AVAssetWriter : NSObject
    {
        readonly List<AVAssetWriterInput> inputs = new List<AVAssetWriterInput>();

        AVAssetWriter(NSUrl outputUrl, string outputFileType)
        {
            OutputUrl = outputUrl;
            OutputFileType = outputFileType;
        }

        public NSUrl OutputUrl { get; }
        public string OutputFileType { get; }
        public AVAssetWriterStatus Status { get; private set; }
        public AVAssetWriterInput[] Inputs => inputs.ToArray();
        public CMTime SessionStartTime { get; private set; }

        public static AVAssetWriter FromUrl(NSUrl outputUrl, string outputFileType, out NSError error)
        {
            error = null;
            return new AVAssetWriter(outputUrl, outputFileType);
        }

        public void AddInput(AVAssetWriterInput input)
        {
            if (Status != AVAssetWriterStatus.Unknown)
                throw new InvalidOperationException("Inputs can be added only before writing starts.");
            input.Writer = this;
            inputs.Add(input);
        }

        public bool StartWriting()
        {
            if (Status != AVAssetWriterStatus.Unknown) return false;
            Status = AVAssetWriterStatus.Writing;
            return true;
        }

        public void StartSessionAtSourceTime(CMTime startTime) => SessionStartTime = startTime;

        public bool FinishWriting()
        {
            if (Status != AVAssetWriterStatus.Writing) return false;
            Status = AVAssetWriterStatus.Completed;
            return true;
        }
    }

    [Register("AVAssetWriterInput", true)]
    public class AVAssetWriterInput : NSObject
    {
        bool finished;

        public AVAssetWriterInput(string mediaType, AudioSettings outputSettings)
        {
            MediaType = mediaType;
            OutputSettings = outputSettings;
        }

        internal AVAssetWriter Writer { get; set; }
        public string MediaType { get; }
        public AudioSettings OutputSettings { get; }
        public bool ExpectsMediaDataInRealTime { get; set; }
        public bool ReadyForMoreMediaData => !finished && Writer?.Status == AVAssetWriterStatus.Writing;

        public void MarkAsFinished() => finished = true;
    }

    [Register("AVAssetWriterInputPixelBufferAdaptor", true)]
    public class AVAssetWriterInputPixelBufferAdaptor : NSObject
    {
        CMTime last = CMTime.Invalid;

        AVAssetWriterInputPixelBufferAdaptor(AVAssetWriterInput input) { AssetWriterInput = input; }

        public AVAssetWriterInput AssetWriterInput { get; }
        internal int FramesAppended { get; private set; }

        public static AVAssetWriterInputPixelBufferAdaptor FromInput(AVAssetWriterInput input, NSDictionary sourcePixelBufferAttributes) =>
            new AVAssetWriterInputPixelBufferAdaptor(input);

        /// <summary>Takes the frame when the input is ready and its time comes after the last one.</summary>
        public bool AppendPixelBufferWithPresentationTime(CVPixelBuffer pixelBuffer, CMTime presentationTime)
        {
            if (pixelBuffer == null || !AssetWriterInput.ReadyForMoreMediaData) return false;
            if (!last.IsInvalid && presentationTime.Seconds <= last.Seconds) return false;
            last = presentationTime;
            FramesAppended++;
            return true;
        }
    }
}
