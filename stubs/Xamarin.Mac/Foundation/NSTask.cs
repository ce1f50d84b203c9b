// Stand-in for macOS (Foundation): NSTask (a child process through System.Diagnostics.Process),
// NSPipe and NSFileHandle over the child's standard streams.
using System;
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
        public string CurrentDirectoryPath { get; set; }
        public NSDictionary Environment { get; set; }
        public NSObject StandardInput { get; set; }
        public NSObject StandardOutput { get; set; }
        public NSObject StandardError { get; set; }

        public bool IsRunning => process != null && !process.HasExited;
        public int ProcessIdentifier => process?.Id ?? 0;
        public int TerminationStatus => process != null && process.HasExited ? process.ExitCode : 0;

        public void Launch()
        {
            if (process != null) throw new ObjCRuntime.ObjCException(new NSException("NSInvalidArgumentException", "task already launched", null));
            var psi = new ProcessStartInfo(LaunchPath ?? throw new ObjCRuntime.ObjCException(new NSException("NSInvalidArgumentException", "launch path not set", null)))
            {
                Arguments = string.Join(" ", (Arguments ?? new string[0]).Select(Quote)),
                UseShellExecute = false,
                RedirectStandardInput = StandardInput is NSPipe,
                RedirectStandardOutput = StandardOutput is NSPipe,
                RedirectStandardError = StandardError is NSPipe,
                WorkingDirectory = CurrentDirectoryPath ?? Directory.GetCurrentDirectory(),
            };
            if (Environment != null)
            {
                psi.EnvironmentVariables.Clear();
                foreach (var kv in Environment) psi.EnvironmentVariables[kv.Key.ToString()] = kv.Value.ToString();
            }
            try { process = Process.Start(psi); }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new ObjCRuntime.ObjCException(new NSException("NSInvalidArgumentException", "launch path not accessible: " + e.Message, null));
            }
            if (StandardInput is NSPipe i) i.WriteHandle.stream = process.StandardInput.BaseStream;
            if (StandardOutput is NSPipe o) o.ReadHandle.stream = process.StandardOutput.BaseStream;
            if (StandardError is NSPipe e2) e2.ReadHandle.stream = process.StandardError.BaseStream;
        }

        static string Quote(string a)
            => a.Length > 0 && a.IndexOfAny(new[] { ' ', '\t', '"', '\'', '\\' }) < 0 ? a : "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        public void WaitUntilExit() => process?.WaitForExit();
        public void Terminate() { try { if (IsRunning) process.Kill(); } catch (InvalidOperationException) { } }
    }

    [Register("NSPipe", true)]
    public class NSPipe : NSObject
    {
        public NSFileHandle ReadHandle { get; } = new NSFileHandle();
        public NSFileHandle WriteHandle { get; } = new NSFileHandle();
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

        public NSData ReadDataOfLength(nuint length)
        {
            if (stream == null) return new NSData();
            var buf = new byte[(int)length];
            int n = 0, r;
            while (n < buf.Length && (r = stream.Read(buf, n, buf.Length - n)) > 0) n += r;
            Array.Resize(ref buf, n);
            return new NSData(buf, false);
        }

        public void WriteData(NSData data)
        {
            stream?.Write(data.buf, 0, data.len);
            stream?.Flush();
        }

        public void CloseFile() { stream?.Dispose(); stream = null; }
    }
}
