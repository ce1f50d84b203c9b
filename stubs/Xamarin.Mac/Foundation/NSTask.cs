// Stand-in for macOS (Foundation): NSTask (a child process through System.Diagnostics.Process),
// NSPipe and NSFileHandle over the child's standard output.
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Foundation
{
    [Register("NSTask", true)]
    public class NSTask : NSObject
    {
        Process process;

        public string LaunchPath { get; set; }
        public string[] Arguments { get; set; }
        public NSObject StandardOutput { get; set; }

        public void Launch()
        {
            if (process != null || LaunchPath == null)
                throw new ObjCRuntime.ObjCException(new NSException("NSInvalidArgumentException", process != null ? "task already launched" : "launch path not set", null));
            var psi = new ProcessStartInfo(LaunchPath)
            {
                Arguments = string.Join(" ", (Arguments ?? new string[0]).Select(Quote)),
                UseShellExecute = false,
                RedirectStandardOutput = StandardOutput is NSPipe,
            };
            try { process = Process.Start(psi); }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new ObjCRuntime.ObjCException(new NSException("NSInvalidArgumentException", "launch path not accessible: " + e.Message, null));
            }
            if (StandardOutput is NSPipe o) o.ReadHandle.stream = process.StandardOutput.BaseStream;
        }

        static string Quote(string a)
            => a.Length > 0 && a.IndexOfAny(new[] { ' ', '\t', '"', '\'', '\\' }) < 0 ? a : "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    [Register("NSPipe", true)]
    public class NSPipe : NSObject
    {
        public NSFileHandle ReadHandle { get; } = new NSFileHandle();
    }

    [Register("NSFileHandle", true)]
    public class NSFileHandle : NSObject
    {
        internal Stream stream;

        /// <summary>Reads until the writer closes its end.</summary>
        public NSData ReadDataToEndOfFile()
        {
            if (stream == null) return new NSData();
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return new NSData(ms.ToArray(), false);
        }
    }
}
