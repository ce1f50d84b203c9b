using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// Helpers the library jobs rest on: a package's named entry (an app's iTunesArtwork) is taken
    /// out of the archive by name, and a download's file name is read from its
    /// Content-Disposition header.
    /// </summary>
    public class LibraryUtilityTests
    {
        [Fact]
        public void NamedEntryIsExtractedAloneIntoTheFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "garrovik-zip-" + Guid.NewGuid().ToString("N"));
            string zipFile = dir + ".zip";
            Directory.CreateDirectory(dir);
            try
            {
                using (var zip = new ZipOutputStream(File.Create(zipFile)))
                {
                    foreach (var name in new[] { "Payload/A.app/Info.plist", "iTunesArtwork", "Payload/A.app/iTunesArtwork.png", "../evil" })
                    {
                        zip.PutNextEntry(new ZipEntry(name));
                        byte[] data = Encoding.UTF8.GetBytes("data of " + name);
                        zip.Write(data, 0, data.Length);
                    }
                }
                var files = new List<string>();
                int count = Utility.unzip(zipFile, dir, new Dictionary<string, bool> { { "iTunesArtwork", false } }, files, true, false, false, null);

                Assert.Equal(1, count);
                Assert.Equal(new[] { Path.Combine(dir, "iTunesArtwork") }, files.ToArray());
                Assert.Equal("data of iTunesArtwork", File.ReadAllText(Path.Combine(dir, "iTunesArtwork")));
                Assert.Single(Directory.GetFileSystemEntries(dir));
                Assert.True(Utility.zipContains(zipFile, "Info.plist"));
                Assert.False(Utility.zipContains(zipFile, "Info"));
                Assert.Equal(3, Utility.unzip(zipFile, dir));
                Assert.True(File.Exists(Path.Combine(dir, "Payload", "A.app", "Info.plist")));
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(dir), "evil")));
            }
            finally
            {
                Directory.Delete(dir, true);
                File.Delete(zipFile);
            }
        }

        [Fact]
        public void FileNameIsReadFromContentDisposition()
        {
            Assert.Equal("a b.ipa", Utility.GetParamValueFromQuery("filename", "attachment; FileName=\"a b.ipa\"", "=", true));
            Assert.Equal("x.zip", Utility.GetParamValueFromQuery("filename", "attachment;filename=x.zip", "=", true));
            Assert.Equal("", Utility.GetParamValueFromQuery("filename", "attachment", "=", true));
        }

        [Fact]
        public void AUtf16FileIsKnownByItsByteOrderMark()
        {
            string file = Path.Combine(Path.GetTempPath(), "garrovik-utf16-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                foreach (var encoding in new Encoding[] { Encoding.Unicode, Encoding.BigEndianUnicode })
                {
                    File.WriteAllText(file, "名称=GarroVik", encoding);
                    Assert.Equal(encoding, Utility.CheckFileEncoding(file));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
