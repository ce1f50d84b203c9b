using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mono.Data.Sqlite;
using quameVik.CoreFoundation;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The download queue resumes after a restart from its store and from each download's part
    /// file: a stored task must come back with its addresses, sizes and state and be found by the
    /// queue's queries, and a part file must give back the ranges and the bytes already received.
    /// </summary>
    public class DownloadQueueTests
    {
        [Fact]
        public void StoredTaskComesBackAndIsFoundByClassStateAndAddress()
        {
            string file = Path.Combine(Path.GetTempPath(), "garrovik-download-" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var db = new MultiThreadDownloadDB(file);
                var plugin = new MultiThreadDownloadItemInfo { SaveFolder = "/tmp/dl", Class = ResourceClass.Plugins, Type = ResourceType.piTunesZip, Name = "p.zip", Status = TaskState.Download, ResourceSize = 1000, ReceiveSize = 400 };
                plugin.ListUrl.Add(new KeyValuePair<string, string>("http://host/p.zip", "http://host/ref"));
                plugin.Cookies["token"] = "a=1";
                var app = new MultiThreadDownloadItemInfo { SaveFolder = "/tmp/dl", Class = ResourceClass.Software, Name = "a.ipa", Status = TaskState.Completed };
                app.ListUrl.Add(new KeyValuePair<string, string>("http://host/a.ipa", ""));
                Assert.True(db.Insert_Task(plugin));
                Assert.True(db.Insert_Task(app));
                Assert.NotEqual(plugin.TaskID, app.TaskID);

                plugin.ReceiveSize = 700;
                db.Update_Task(plugin);

                db = new MultiThreadDownloadDB(file);
                var plugins = db.GetAll_Task(ResourceClass.Plugins, ResourceType.piTunesZip, new List<TaskState> { TaskState.All }, "", "", TaskSource.All);
                var again = Assert.Single(plugins);
                Assert.Equal(plugin.TaskID, again.TaskID);
                Assert.Equal("http://host/p.zip", again.Url);
                Assert.Equal("http://host/ref", again.ListUrl[0].Value);
                Assert.Equal("a=1", again.Cookies["token"]);
                Assert.Equal(1000, again.ResourceSize);
                Assert.Equal(700, again.ReceiveSize);
                Assert.Equal(TaskState.Download, again.Status);
                Assert.Equal(plugin.DownloadPath, again.DownloadPath);

                var unfinished = db.GetAll_Task(ResourceClass.All, ResourceType.All, new List<TaskState> { TaskState.Download, TaskState.Waiting }, "", "", TaskSource.All);
                Assert.Equal(plugin.TaskID, Assert.Single(unfinished).TaskID);

                var lookup = new MultiThreadDownloadItemInfo { Class = ResourceClass.Plugins };
                lookup.ListUrl.Add(new KeyValuePair<string, string>("http://host/p.zip", ""));
                Assert.Equal(plugin.TaskID, db.Get_Task(lookup, "").TaskID);
                Assert.True(db.CheckFileExist(app.DownloadPath));

                db.Delete_Task(app);
                Assert.False(db.CheckFileExist(app.DownloadPath));
            }
            finally
            {
                SqliteConnection.ClearAllPools();
                File.Delete(file);
            }
        }

        [Fact]
        public void PartFileGivesBackTheRangesAndTheReceivedBytes()
        {
            string path = Path.Combine(Path.GetTempPath(), "garrovik-part-" + Guid.NewGuid().ToString("N"));
            var args = new MultiThreadDownloadEventArgs { FilePath = path };
            try
            {
                Call(args, "Init", 1000000L, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("http://host/f", "http://host/r") });
                Assert.Equal(2, args.SubThreadInfos.Count);
                Assert.Equal(999999, args.SubThreadInfos[1].To);
                args.SubThreadInfos[0].ReceiveLength = 500000;
                args.SubThreadInfos[1].ReceiveLength = 1234;
                Call(args, "SaveConfig");

                var resumed = new MultiThreadDownloadEventArgs { FilePath = path };
                Call(resumed, "ReLoadFromConfig");
                Assert.Equal(1000000, resumed.ResourceSize);
                Assert.Equal(2, resumed.SubThreadInfos.Count);
                Assert.True(resumed.SubThreadInfos[0].IsCompleted);
                Assert.False(resumed.SubThreadInfos[1].IsCompleted);
                Assert.Equal(500000, resumed.SubThreadInfos[1].From);
                Assert.Equal(1234, resumed.SubThreadInfos[1].ReceiveLength);
                Assert.Equal("http://host/r", resumed.SubThreadInfos[1].ReferenceUrl);
            }
            finally
            {
                File.Delete(args.ConfigPath);
            }
        }

        [Fact]
        public void TasksResumedWhileStoreAppsLeaveAnalysisAreEachQueuedOnce()
        {
            string file = Path.Combine(Path.GetTempPath(), "garrovik-queue-" + Guid.NewGuid().ToString("N") + ".db");
            typeof(MultiThreadDownloadDB).GetField("sInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new MultiThreadDownloadDB(file));
            try
            {
                var queue = MultiThreadDownload.Instance();
                const int storeApps = 300;
                // Store apps without a link go through the analysis thread, which puts each on the
                // waiting list; meanwhile other tasks are resumed. No task has an address, so the
                // timer starts none of them.
                var analysis = new System.Threading.Thread(() =>
                {
                    for (int i = 0; i < storeApps; i++)
                        queue.Start(new MultiThreadDownloadItem(new MultiThreadDownloadItemInfo { TaskID = i + 1, ItemId = "app" + i, Class = ResourceClass.Software, Source = TaskSource.AppleDownload, SaveFolder = "/tmp/dl", Status = TaskState.Waiting }, false));
                });
                analysis.Start();
                const int resumed = 3000;
                for (int i = 0; i < resumed; i++)
                    queue.Start(new MultiThreadDownloadItem(new MultiThreadDownloadItemInfo { TaskID = 100000 + i, ItemId = "task" + i, Class = ResourceClass.Software, Source = TaskSource.Welmero, SaveFolder = "/tmp/dl", Status = TaskState.Download }, false));
                analysis.Join();
                var watch = System.Diagnostics.Stopwatch.StartNew();
                while (queue.WaitingList.Count < storeApps + resumed && watch.Elapsed < TimeSpan.FromSeconds(20))
                    System.Threading.Thread.Sleep(50);

                Assert.Equal(storeApps + resumed, queue.WaitingList.Count);
                var ids = new HashSet<long>();
                foreach (var item in queue.WaitingList)
                    Assert.True(ids.Add(item.ItemInfo.TaskID));
            }
            finally
            {
                SqliteConnection.ClearAllPools();
                File.Delete(file);
            }
        }

        // The part file's members are internal to the program (the download item calls them).
        static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }
    }
}
