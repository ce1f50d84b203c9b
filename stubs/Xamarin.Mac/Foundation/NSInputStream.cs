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

        internal Stream Stream => stream ?? (stream = open());

        public void Close() { stream?.Dispose(); stream = null; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
