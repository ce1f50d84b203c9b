// Stand-in for macOS (Foundation): NSInputStream over a .NET stream (a request's BodyStream).
using System;
using System.IO;

namespace Foundation
{
    [Register("NSInputStream", true)]
    public class NSInputStream : NSObject
    {
        readonly Func<Stream> open;
        Stream stream;

        NSInputStream(Func<Stream> open) { this.open = open; }

        public static NSInputStream FromFile(string path) => new NSInputStream(() => File.OpenRead(path));
        public static NSInputStream FromData(NSData data) => new NSInputStream(() => new MemoryStream(data.ToArray(), false));

        internal Stream Stream => stream ?? (stream = open());

        public void Open() { _ = Stream; }
        public void Close() { stream?.Dispose(); stream = null; }
        public bool HasBytesAvailable() => Stream.CanRead && (!Stream.CanSeek || Stream.Position < Stream.Length);

        public nint Read(byte[] buffer, nuint len) => Stream.Read(buffer, 0, (int)Math.Min((ulong)buffer.Length, (ulong)len));

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
