using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using GarroVik;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// Sending files to a device: TransferManager queues each file per device as a TaskAction and
    /// its timer starts the uploads; cloud uploads go out in blocks through BlkputClient; the send
    /// screen's task tables sort by their column descriptors. The servers, the device and the
    /// history store's hidden SQL templates are absent, so the send is followed up to the start of
    /// its upload.
    /// </summary>
    public class SendFilesTests
    {
        static AirDevice Device(string prefix) => new AirDevice(prefix + "-" + Guid.NewGuid().ToString("N")) { Name = "Pixel" };

        [Fact]
        public void QueuedFileIsHandedOnceToTheTransferTimerWhichStartsItsUpload()
        {
            var device = Device("send");
            var updates = new List<TaskStatusEnum>();
            var started = new ManualResetEventSlim();
            TaskActionDelegate onUpdate = (t, e) =>
            {
                if (!ReferenceEquals(t.Device, device)) return;
                lock (updates) updates.Add(t.Status);
                if (t.Status == TaskStatusEnum.Connecting) started.Set();
            };
            TransferManager.ShareInstance.TaskUpdate += onUpdate;
            try
            {
                var task = new TaskInfo(false, device) { FileName = "report.pdf", FilePath = "/tmp/report.pdf", FileSize = 2048, IsCloud = true, TransferFrom = AirTransferFrom.BizSendFile };
                TransferManager.ShareInstance.Add(task);
                TransferManager.ShareInstance.Add(task);
                Assert.Same(task, TransferManager.ShareInstance.FindTask(device.DeviceID, task.Identify));
                Assert.Equal(1, TransferManager.ShareInstance.TaskCount(device.DeviceID));
                Assert.Equal(1, TransferManager.ShareInstance.TaskList(device.DeviceID).TotalCount);

                // The timer takes one waiting upload per device and pass, holds a device slot for
                // it and starts its TaskAction, which connects first.
                Assert.True(started.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(task.IsBusy);
                Assert.Equal(1, device.TaskCount);
                lock (updates) Assert.Equal(new[] { TaskStatusEnum.Wait, TaskStatusEnum.Connecting }, updates.Take(2).ToArray());
            }
            finally
            {
                TransferManager.ShareInstance.TaskUpdate -= onUpdate;
            }
        }

        [Fact]
        public void DeviceQueueCountsUploadsUntilNothingRuns()
        {
            var device = Device("count");
            var first = new TaskInfo(false, device) { FileName = "a.txt" };
            var second = new TaskInfo(false, device) { FileName = "b.txt" };
            var received = new TaskInfo(true, device) { FileName = "c.txt" };
            var queue = new TaskActionCollection();
            queue.Add(new TaskAction(first));
            queue.Add(new TaskAction(second));
            queue.Add(new TaskAction(received));
            Assert.Equal(2, queue.TotalCount);
            Assert.True(queue.ContainsKey(second.Identify));

            // A finished upload leaves the total; one cancelled while running takes its count back.
            first.Status = TaskStatusEnum.Completed;
            queue.CompletedTaskCount = 1;
            Assert.True(queue.RemoveWithKey(first.Identify));
            Assert.Equal(2, queue.TotalCount);
            second.Status = TaskStatusEnum.Start;
            second.IsCancelRunning = true;
            Assert.True(queue.RemoveWithKey(second.Identify));
            Assert.Equal(1, queue.TotalCount);
            Assert.Equal(0, queue.CompletedTaskCount);
            Assert.False(queue.RemoveWithKey("missing"));

            // With nothing waiting or running the counters start again from zero.
            received.Status = TaskStatusEnum.Completed;
            queue.Refresh();
            Assert.Equal(0, queue.TotalCount);
            Assert.Single(queue);
        }

        [Theory]
        [InlineData("q")]
        [InlineData("a")]
        public void BlockUploadTakesTheCloudsBlockSizeAndCoversTheFile(string cloud)
        {
            long blockSize = cloud == "a" ? AirConfig.ShareInstance.AWSBlockSize : AirConfig.ShareInstance.QiniuBlockSize;
            // A cancelled task sends nothing, so only the block table is made.
            var task = new TaskInfo(false) { CloudType = cloud, FilePath = "/nonexistent", FileSize = 2 * blockSize + 100, Status = TaskStatusEnum.Cancel };
            var client = new BlkputClient(task);
            Assert.Equal(blockSize, client.BlockSize);
            Assert.Equal(TaskStatusEnum.Cancel, task.Status);

            client.Start();

            Assert.Equal(new[] { 0, blockSize, 2 * blockSize }, task.BlockExtra.Blocks.Select(b => b.Offset));
            Assert.Equal(new[] { blockSize, blockSize, 100L }, task.BlockExtra.Blocks.Select(b => b.Length));
        }

        [Fact]
        public void AnUploadAuthWithoutItsCloudFieldsLeavesNoFormBody()
        {
            // The reply names the cloud but holds no data object, so the form cannot be built and
            // the upload must fail instead of posting an empty body.
            var action = new TaskAction(new TaskInfo(false, Device("auth")) { FileName = "a.txt", FilePath = "/tmp/a.txt" });
            var args = new object[] { JsonParser.ParseString("{\"cloudtype\":\"q\"}"), new Foundation.NSMutableData(), new Foundation.NSMutableUrlRequest() };
            typeof(TaskAction).GetMethod("FillTaskData", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(action, args);
            Assert.Null(args[1]);
        }

        [Fact]
        public void AFileFromANearbyDeviceBecomesAReceiveTask()
        {
            // A file header that did not come through the server names no known device. The
            // receive stops where the history store's hidden connection string is needed, before
            // anything is written.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var phone = new System.Net.Sockets.TcpClient())
                {
                    phone.Connect((System.Net.IPEndPoint)listener.LocalEndpoint);
                    long id = new Random().Next(1, int.MaxValue);
                    byte[] header = System.Text.Encoding.UTF8.GetBytes("{\"type\":0,\"transfer_from\":1,\"unique_device_id\":\"dev-near\",\"file_name\":\"near.txt\",\"file_length\":0,\"unique_id\":" + id + "}");
                    byte[] length = BitConverter.GetBytes(header.Length);
                    Array.Reverse(length);
                    phone.Client.Send(length);
                    phone.Client.Send(header);
                    phone.Client.Shutdown(System.Net.Sockets.SocketShutdown.Send);

                    new TaskSocket(listener.AcceptSocket()) { Socket = AirSocket.ShareInstance }.Start();
                    TaskInfo task = TransferManager.ShareInstance.GetReceiveTask(id.ToString());
                    TransferManager.ShareInstance.RemoveReceiveTask(id.ToString());

                    Assert.NotNull(task);
                    Assert.True(task.IsDownload);
                    Assert.Equal(AirTransferFrom.Unknow, task.TransferFrom);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AnUnknownCloudFailsTheBlockUpload()
        {
            var task = new TaskInfo(false) { CloudType = "f", FileSize = 10, Status = TaskStatusEnum.Start };
            new BlkputClient(task);
            Assert.Equal(TaskStatusEnum.Failed, task.Status);
        }

        [Fact]
        public void TypingInTheSendPagesSearchListsTheAccountsMatchingDevices()
        {
            // The page loads its device tree on the main thread: the test's thread is made the main one.
            using var mainThread = new RemoteControlTests.MainThread();
            var socket = AirSocket.ShareInstance;
            var devices = (JsonArray)JsonParser.ParseJson("[{\"account_id\":\"acc-1\",\"device_id\":\"dev-a\",\"device_name\":\"Front desk\"},"
                + "{\"account_id\":\"acc-1\",\"device_id\":\"dev-b\",\"device_name\":\"Stockroom\"}]");
            socket.User = new AirUser { AccountId = "acc-1", Devices = AirDevice.Convert("acc-1", null, devices) };
            var page = new SendFilesController();
            try
            {
                T outlet<T>(string name) => (T)typeof(SendFilesController).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
                Assert.NotNull(page.View);
                // Without the account's groups (the server's reply) the device tree is empty;
                // the search finds the devices by name.
                outlet<NSTextField>("txtSearch").EnterText("stock");
                var outline = outlet<NSOutlineView>("outlineDevices");
                Assert.Equal(1, (int)outline.RowCount);
                Assert.Equal("dev-b", ((BusinessItem)outline.ItemAtRow(0)).Identifier);
            }
            finally
            {
                page.Dispose();
                socket.User.Devices = null;
                socket.User = null;
            }
        }

        [Fact]
        public void TaskDetailRowsKeepTheColumnOrderWhenANewPageIsSorted()
        {
            var table = new NSTableView();
            var rows = new TBTableViewDataSourceForSendTaskDetail(new[] { "b", "c", "a" }.Select(n => new SendFileTaskDetailInfo { device_name = n }).ToList());
            table.DataSource = rows;
            var detail = new tbTableViewDelegateForTaskDetail(table);

            detail.DidClickTableColumn(table, new NSTableColumn("name"));
            Assert.Equal(new[] { "a", "b", "c" }, rows.Items.Select(r => r.device_name));
            Assert.True(Assert.Single(table.SortDescriptors).Ascending);

            // The next page of the task detail is sorted by the same column descriptor.
            rows.SortByDescriptor(table, new[] { "e", "d", "f" }.Select(n => new SendFileTaskDetailInfo { device_name = n }).ToList());
            Assert.Equal(new[] { "d", "e", "f" }, rows.Items.Select(r => r.device_name));
        }

        [Fact]
        public void ANearbyBatchFailsWhenThePeerDropsTheVerify()
        {
            // The receiving phone reads the verify request and resets the connection without
            // answering: the batch fails instead of waiting for ever.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var device = Device("near");
                device.NetOption = new AirNetOption { IPAddress = "127.0.0.1", FilePort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port };
                var task = new TaskInfo(false, device) { FileName = "near.txt", FileSize = 10, Status = TaskStatusEnum.Wait };
                var batch = new BatchTask { Device = device, Socket = AirSocket.ShareInstance };
                batch.Add(task);
                TransferManager.ShareInstance.Add(batch);
                var phone = new Thread(() =>
                {
                    using (var peer = listener.AcceptSocket())
                    {
                        var length = new byte[4];
                        peer.Receive(length);
                        Array.Reverse(length);
                        var header = new byte[BitConverter.ToInt32(length, 0)];
                        for (int read = 0; read < header.Length;)
                            read += peer.Receive(header, read, header.Length - read, System.Net.Sockets.SocketFlags.None);
                        peer.LingerState = new System.Net.Sockets.LingerOption(true, 0);
                    }
                });
                phone.Start();

                batch.SendVerify(true, false);
                phone.Join();

                Assert.Equal(TaskStatusEnum.Failed, task.Status);
                Assert.False(TransferManager.ShareInstance.CheckBatchTask(batch.Identity));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
