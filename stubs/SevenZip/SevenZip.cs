// Stand-in for SevenZipSharp as the program embedded it (namespace quameVik.CoreFoundation.SevenZip,
// not in the repo): only the types and members the program calls. Reading hands the work to
// SharpCompress, which opens 7z, zip, rar, tar and gzip archives. SharpCompress cannot write 7z,
// so SevenZipCompressor writes a zip archive (deflate) and refuses a password.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Writers;

namespace quameVik.CoreFoundation.SevenZip
{
    /// <summary>Format of an archive to open; Unknown lets the content decide.</summary>
    public enum InArchiveFormat
    {
        Unknown,
    }

    public enum CompressionMethod
    {
        Default,
    }

    public enum CompressionLevel
    {
        Normal,
    }

    public struct ArchiveFileInfo
    {
        public int Index { get; set; }
        public string FileName { get; set; }
    }

    public class SevenZipExtractor
    {
        readonly string archive;
        readonly string password;

        public SevenZipExtractor(string archiveFullName, string password, InArchiveFormat format)
        {
            if (!File.Exists(archiveFullName))
                throw new FileNotFoundException("archive not found", archiveFullName);
            archive = archiveFullName;
            this.password = string.IsNullOrEmpty(password) ? null : password;
        }

        IArchive Open() => ArchiveFactory.Open(archive, new ReaderOptions { Password = password });

        static readonly ExtractionOptions Options = new ExtractionOptions { ExtractFullPath = true, Overwrite = true };

        public ReadOnlyCollection<ArchiveFileInfo> ArchiveFileData
        {
            get
            {
                using (var a = Open())
                    return a.Entries.Select((e, i) => new ArchiveFileInfo { Index = i, FileName = e.Key }).ToList().AsReadOnly();
            }
        }

        public void ExtractArchive(string directory)
        {
            Directory.CreateDirectory(directory);
            using (var a = Open())
                foreach (var e in a.Entries.Where(e => !e.IsDirectory))
                    e.WriteToDirectory(directory, Options);
        }

        public void ExtractFiles(string directory, params int[] indexes)
        {
            Directory.CreateDirectory(directory);
            using (var a = Open())
            {
                int i = 0;
                foreach (var e in a.Entries)
                {
                    if (indexes.Contains(i++) && !e.IsDirectory)
                        e.WriteToDirectory(directory, Options);
                }
            }
        }
    }

    public class SevenZipCompressor
    {
        public CompressionMethod CompressionMethod { get; set; }
        public CompressionLevel CompressionLevel { get; set; }

        /// <summary>Writes the files under directory (relative paths) into archiveName as a zip.</summary>
        public void CompressDirectory(string directory, string archiveName, bool recursion, string password)
        {
            if (!string.IsNullOrEmpty(password))
                throw new NotSupportedException("SharpCompress writes no encrypted archive");
            using (var stream = File.Create(archiveName))
            using (var writer = WriterFactory.Open(stream, ArchiveType.Zip, new WriterOptions(CompressionType.Deflate)))
                writer.WriteAll(directory, "*", recursion ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }
    }
}
