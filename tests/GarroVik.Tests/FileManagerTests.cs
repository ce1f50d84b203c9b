using System;
using System.Reflection;
using AppKit;
using GarroVik;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The device file manager: its transfer items carry a folder download's progress to the
    /// transfer sheet (per file, then summed on the folder), and its tree of file nodes gives the
    /// paths, lookups and column sorting the two outlines show. AirFileAdapter itself cannot be
    /// made here (its constructor logs AirDevice.Info, whose format is a hidden string), so the
    /// tests take the parts it hands its results to.
    /// </summary>
    public class FileManagerTests
    {
        static AirFileNode Node(string name, AndroidFileTypes type, long size = 0)
        {
            var node = (AirFileNode)Activator.CreateInstance(typeof(AirFileNode), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { name, type, false }, null);
            node.Size = size;
            return node;
        }

        [Fact]
        public void FolderDownloadProgressSumsItsFilesAndReportsTheSpeed()
        {
            var folder = Node("DCIM", AndroidFileTypes.Directory);
            var big = Node("a.jpg", AndroidFileTypes.File, 3000000);
            var small = Node("b.jpg", AndroidFileTypes.File, 1000000);
            var download = new AirFileTransItem(folder, "/tmp/dl") { IsDirectory = true, TransType = FileTransTypeEnum.Download };
            var first = new AirFileTransItem(big, "/tmp/dl/DCIM") { TransType = FileTransTypeEnum.Download };
            var second = new AirFileTransItem(small, "/tmp/dl/DCIM") { TransType = FileTransTypeEnum.Download };
            download.AddChild(first);
            download.AddChild(second);
            Assert.Equal("/tmp/dl/DCIM/a.jpg.tmp", first.TempFile);
            Assert.Equal(4000000, download.TotalTransFileSize);

            // The first file starts and runs: the folder follows its first active child.
            first.TaskState = AirFileTaskStateEnum.Start;
            Assert.Equal(AirFileTaskStateEnum.Start, download.TaskState);
            first.TransSize = 1500000;
            first.TaskState = AirFileTaskStateEnum.Running;
            Assert.Equal(AirFileTaskStateEnum.Running, download.TaskState);
            Assert.Equal(37, download.ProgressValue);

            // Two seconds later it is written out; the second file is skipped (it exists locally).
            first.LastTransTime = first.StartTime.AddSeconds(2);
            first.TransState = AirCloudStateEnum.Completed;
            Assert.Equal(AirFileTaskStateEnum.Completed, first.TaskState);
            Assert.Equal(75, download.ProgressValue);
            Assert.False(download.IsCompleted);
            second.WillSkip = true;
            Assert.True(download.IsCompleted);
            Assert.Equal(100, download.ProgressValue);
            Assert.Equal("2.00MB/s", first.Speed.Replace(',', '.'));
            // Sixty and a half seconds later (a stall) the speed is worked out again.
            second.TransSize = 8000000;
            typeof(AirFileTransItem).GetField("_speedTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(first, DateTime.Now.AddSeconds(-60.5));
            Assert.NotEqual("2.00MB/s", first.Speed.Replace(',', '.'));

            // A stopped folder shows no progress and offers a retry to its files.
            download.TaskState = AirFileTaskStateEnum.Stop;
            Assert.Equal(0, download.ProgressValue);
            Assert.True(download.CanRetryTask);
            Assert.True(first.IsStoped);
        }

        [Fact]
        public void NodesBuildTheirPathsFromTheTreeAndAreFoundByEitherStoragePath()
        {
            var root = new FileOutlineViewDataSource("/", null, null, null).RootNode;
            var sdcard = Node("sdcard", AndroidFileTypes.Directory);
            var dcim = Node("DCIM", AndroidFileTypes.Directory);
            var photo = Node("a.jpg", AndroidFileTypes.File, 10);
            root.AddChild(sdcard);
            sdcard.AddChild(dcim);
            dcim.AddChild(photo);
            Assert.Equal("/", root.FullName);
            Assert.Equal("/sdcard/DCIM/", dcim.FullName);
            Assert.Equal("/sdcard/DCIM/a.jpg", photo.FullName);
            Assert.Equal(3, photo.Indent);
            Assert.True(sdcard.IsSDCard);
            Assert.True(photo.IsImageType);

            Assert.Same(photo, root.FindNode("/storage/emulated/0/DCIM/a.jpg"));
            Assert.Same(dcim, root.FindNode("/sdcard/DCIM"));
            Assert.Null(root.FindNode("/sdcard/Music/"));

            // A second node of the same path is not added; with updateNode its size is taken.
            dcim.AddChild(Node("a.jpg", AndroidFileTypes.File, 99), true);
            Assert.Single(dcim.Children);
            Assert.Equal(99, photo.Size);

            // An upload that landed in new subfolders creates the folders below the node.
            var uploaded = Node("b.jpg", AndroidFileTypes.File);
            uploaded.FatherPath = "/sdcard/DCIM/Camera/2024";
            sdcard.AddSubChild(uploaded);
            var year = root.FindNode("/sdcard/DCIM/Camera/2024/");
            Assert.NotNull(year);
            Assert.True(year.IsDirectory);
            Assert.False(year.IsLoad);
            Assert.True(year.CanWrite);
            Assert.Equal(2, dcim.Children.Count);
        }

        [Fact]
        public void SearchLoadsEachFolderOnThePathDownToTheFile()
        {
            var root = new FileOutlineViewDataSource("/", null, null, null).RootNode;
            var sdcard = Node("sdcard", AndroidFileTypes.Directory);
            var dcim = Node("DCIM", AndroidFileTypes.Directory);
            root.AddChild(sdcard);
            sdcard.AddChild(dcim);
            // DCIM is not listed yet: the search's callback lists it, as the file manager does.
            var found = root.SearchNode("/sdcard/DCIM/a.jpg", true, n => { if (n == dcim && n.Children.Count == 0) n.AddChild(Node("a.jpg", AndroidFileTypes.File, 10)); });
            Assert.NotNull(found);
            Assert.Equal("/sdcard/DCIM/a.jpg", found.FullName);
        }

        [Fact]
        public void ClickingTheSizeColumnSortsEveryLoadedFolderBySize()
        {
            var outline = new NSOutlineView();
            var files = new FileOutlineViewDelegate(outline) { DataSource = new FileOutlineViewDataSource("/sdcard/", null, null, null) };
            var root = files.RootNode;
            var music = Node("Music", AndroidFileTypes.Directory);
            root.AddChild(Node("b.txt", AndroidFileTypes.File, 300));
            root.AddChild(music);
            root.AddChild(Node("a.txt", AndroidFileTypes.File, 100));
            music.AddChild(Node("y.mp3", AndroidFileTypes.File, 9));
            music.AddChild(Node("x.mp3", AndroidFileTypes.File, 5));

            files.DidClickTableColumn(outline, new NSTableColumn("size"));

            Assert.Equal(new[] { "Music", "a.txt", "b.txt" }, root.Children.ConvertAll(n => n.Name));
            Assert.Equal(new[] { "x.mp3", "y.mp3" }, music.Children.ConvertAll(n => n.Name));
            var descriptor = Assert.Single(outline.SortDescriptors);
            Assert.Equal("size|Size", descriptor.Key);
            Assert.True(descriptor.Ascending);
        }

        [Theory]
        [InlineData(999, true, "999B")]
        [InlineData(1500, true, "1.50KB")]
        [InlineData(2500000, true, "2.50MB")]
        [InlineData(1000000000, true, "1.00GB")]
        [InlineData(1048576, false, "1.00MB")]
        [InlineData(1073741824, false, "1.00GB")]
        public void SizesAreShownInDecimalOrBinaryUnits(long size, bool forLinux, string shown)
        {
            Assert.Equal(shown, FileHelper.FormatFileSize(size, forLinux).Replace(',', '.'));
        }
    }
}
