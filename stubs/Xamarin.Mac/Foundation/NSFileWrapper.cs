// Stand-in for macOS (Foundation): NSFileWrapper for a regular file (its contents and its name),
// as a text attachment carries one.
using System;

namespace Foundation
{
    [Register("NSFileWrapper", true)]
    public class NSFileWrapper : NSObject
    {
        readonly NSData contents;

        public NSFileWrapper(NSData contents) { this.contents = contents ?? throw new ArgumentNullException(nameof(contents)); }

        public string PreferredFilename { get; set; }
        public string Filename { get; set; }

        public NSData GetRegularFileContents() => contents;
    }
}
