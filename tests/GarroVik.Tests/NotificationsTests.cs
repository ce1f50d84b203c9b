using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using Foundation;
using Mono.Data.Sqlite;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// Notifications: a push as the socket receives it, shown in its pop-up (NotifyController),
    /// read, answered and cleared from there; the rules that decide what a notice holds and whom
    /// it is for; and the notification store read back for the list.
    /// </summary>
    public class NotificationsTests
    {
        static T Outlet<T>(object owner, string name) where T : class
            => owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(owner) as T;

        static JsonObject Json(string text) => JsonParser.ParseString(text.Replace('\'', '"'));

        [Fact]
        public void AServerAlertIsShownInItsPopUpAndClosingItMarksItRead()
        {
            var socket = AirSocket.ShareInstance;
            var state = socket.SocketState;
            var events = new List<AirEventArgs>();
            EventHandler<AirEventArgs> listen = (s, e) => events.Add(e);
            socket.SocketState = GarroVikStateEnum.Connected; // signed in: pushes are dropped while the socket is down
            socket.CallBack += listen;
            try
            {
                // The push as the channel hands it on: an "alert" of the server with one notice.
                socket.RecvEvent(Json("{'mid': 91000001, 'msg': {'from': 'server', 'ptype': 'alert', 'body': {'datas': " +
                    "[{'id': 'n-1', 'title': 'Maintenance', 'content': 'Tonight 22:00', 'is_auto_close': '0'}]}}}"));
                var alert = (AirNotify)events.Single(e => e.Type == AirMsgType.SocketNotify).Msg;
                Assert.Equal(AirNotifyType.Alert, alert.NotifyType);
                Assert.Equal("n-1", alert.MsgID);

                // The pop-up the main window opens for it (its nib loads with the window).
                var popUp = new NotifyController(alert, null, socket);
                popUp.ShowWindow(null);
                Assert.True(popUp.Window.IsVisible);
                Assert.Equal("Maintenance", Outlet<NSTextField>(popUp, "lblTitle").StringValue);
                Assert.Equal("Tonight 22:00", Outlet<NSTextField>(popUp, "lblMessage").StringValue);

                // Its close button marks it read: one unread system notice fewer.
                int unread = socket.TipCountOfSystem;
                Outlet<NSButton>(popUp, "btnClose").PerformClick(null);
                Assert.Same(alert, events.Single(e => e.Type == AirMsgType.NotifyIsRead).Msg);
                Assert.Equal(unread - 1, socket.TipCountOfSystem);
            }
            finally
            {
                socket.CallBack -= listen;
                socket.SocketState = state;
            }
        }

        static AirNotify PhoneNotify(AirDevice dev, string content, bool isReply) => new AirNotify
        {
            ApkID = "com.example.chat", ChatId = "c-7", Title = "Ann", Content = content, NID = 11, IsReply = isReply,
            NotifyType = AirNotifyType.Phone, Device = dev, AppInfo = new AppInfo { Name = "Chat" },
        };

        [Fact]
        public void APhoneNotificationIsAnsweredAndDismissedFromItsPopUp()
        {
            var dev = new AirDevice { DeviceID = "dev-1", SDKApiLevel = "30" };

            // Reply: while the answer is typed, a new message of the same chat is added to the
            // one being answered, which stays the pop-up's notification.
            var first = PhoneNotify(dev, "Lunch?", true);
            var popUp = new NotifyController(first, null, AirSocket.ShareInstance);
            popUp.ShowWindow(null);
            Outlet<NSButton>(popUp, "btnTool1").PerformClick(null);
            Assert.True(popUp.IsBusy);
            popUp.Refresh(PhoneNotify(dev, "At noon", true));
            Assert.Same(first, popUp.Notify);
            Assert.Equal("Lunch?\rAt noon", Outlet<NSTextView>(popUp, "txtMessage").Value);
            popUp.CloseWindow();

            // Dismiss: the notification leaves the device's list (and is cleared on the device).
            var other = PhoneNotify(dev, "Bye", false);
            dev.Notifys.Add(other);
            popUp = new NotifyController(other, null, AirSocket.ShareInstance);
            popUp.ShowWindow(null);
            Outlet<NSButton>(popUp, "btnTool1").PerformClick(null);
            Assert.DoesNotContain(other, dev.Notifys);
        }

        [Fact]
        public void APopUpRefreshedWithAnotherNotificationShowsItsButtons()
        {
            // An Android 4.2 phone's notice offers only Disable, on the second button stretched
            // over the first.
            var popUp = new NotifyController(PhoneNotify(new AirDevice { DeviceID = "dev-42", SDKApiLevel = "17" }, "Bye", false), null, AirSocket.ShareInstance);
            popUp.ShowWindow(null);
            Assert.True(Outlet<NSButton>(popUp, "btnTool1").Hidden);

            // Refreshed with a newer phone's message of the same chat, it lays out its buttons as
            // a new pop-up of that message does.
            var dev = new AirDevice { DeviceID = "dev-30", SDKApiLevel = "30" };
            var fresh = new NotifyController(PhoneNotify(dev, "Lunch?", true), null, AirSocket.ShareInstance);
            fresh.ShowWindow(null);
            popUp.Refresh(PhoneNotify(dev, "Lunch?", true));
            Assert.False(Outlet<NSButton>(popUp, "btnTool1").Hidden);
            Assert.Equal(Outlet<NSButton>(fresh, "btnTool2").Frame, Outlet<NSButton>(popUp, "btnTool2").Frame);
            popUp.CloseWindow();
            fresh.CloseWindow();
        }

        [Fact]
        public void AReplyThatTheDeviceDoesNotTakeIsReportedAfterThePopUpCloses()
        {
            // The device is not linked, so each reply sent on the worker fails and a notice of the
            // program itself says so, though the pop-up closed when Send was clicked.
            var socket = AirSocket.ShareInstance;
            var notices = new System.Collections.Concurrent.BlockingCollection<AirNotify>();
            EventHandler<AirEventArgs> listen = (s, e) => { if (e.Type == AirMsgType.SocketNotify) notices.Add((AirNotify)e.Msg); };
            socket.CallBack += listen;
            try
            {
                var dev = new AirDevice { DeviceID = "dev-r", SDKApiLevel = "30" };
                foreach (var answer in new[] { "Yes", "At noon", "See you", "Fine", "Thanks" })
                {
                    var popUp = new NotifyController(PhoneNotify(dev, "Lunch?", true), null, socket);
                    popUp.ShowWindow(null);
                    Outlet<NSButton>(popUp, "btnTool1").PerformClick(null);
                    Outlet<NSTextView>(popUp, "txtContent").Value = answer;
                    Outlet<NSButton>(popUp, "btnSend").PerformClick(null);
                    Assert.True(notices.TryTake(out var notice, 10000), answer);
                    Assert.Equal((AirNotifyType.Custom, "Chat"), (notice.NotifyType, notice.Title));
                }
            }
            finally
            {
                socket.CallBack -= listen;
            }
        }

        [Fact]
        public void AFriendRequestAnswerThatFailsIsReportedAfterThePopUpCloses()
        {
            // The friend server's address is hidden, so the answer fails on the worker, after
            // Accept closed the pop-up; its notice comes back on the main thread.
            var socket = AirSocket.ShareInstance;
            var notices = new List<AirNotify>();
            EventHandler<AirEventArgs> listen = (s, e) => { if (e.Type == AirMsgType.SocketNotify) notices.Add((AirNotify)e.Msg); };
            socket.CallBack += listen;
            try
            {
                using (new RemoteControlTests.MainThread())
                {
                    var request = new AirNotify { ApkID = "friend", Title = "Ann", Content = "wants to be friends", NotifyType = AirNotifyType.FriendAdd,
                        Device = new AirFriend { FriendID = "f-1", NickName = "Ann" } };
                    request.Actions.Add(new ActionObject("accept", "Accept"));
                    request.Actions.Add(new ActionObject("refuse", "Refuse"));
                    var popUp = new NotifyController(request, null, socket);
                    popUp.ShowWindow(null);
                    Outlet<NSButton>(popUp, "btnTool1").PerformClick(null);
                    var until = DateTime.Now.AddSeconds(15);
                    while (notices.Count == 0 && DateTime.Now < until)
                    {
                        // Timers that earlier tests' windows left on the main loop fire here too.
                        try { NSRunLoop.Main.RunUntil(NSRunLoopMode.Default, NSDate.FromTimeIntervalSinceNow(0.1)); } catch (NullReferenceException) { }
                    }
                }
                Assert.Equal((AirNotifyType.FriendResult, "Ann"), (notices.Single().NotifyType, notices.Single().Title));
            }
            finally
            {
                socket.CallBack -= listen;
            }
        }

        [Fact]
        public void APhoneNotificationIsReadFromTheDataTheDeviceSends()
        {
            var socket = AirSocket.ShareInstance;
            var n = AirNotify.Convert(socket, Json("{'nid': 42, 'apkid': 'com.example.mail', 'id': 'm-9', 'title': 'Bob', " +
                "'summary': '2 new', 'content': 'Report attached', 'quick_reply': true, 'chatid': 'c-1', 'sbn_key': '0|k|42', " +
                "'time': 1700000000000, 'appinfo': '{\\'name\\': \\'Mail\\', \\'ver\\': \\'5.1\\'}', 'actionTitles': ['Archive', 'Reply']}"));
            Assert.Equal(42, n.NID);
            Assert.Equal("Report attached", n.Content);
            Assert.True(n.IsReply);
            Assert.Equal("0|k|42", n.SbnKey);
            Assert.Equal(DateTimeHelper.ToLocaltimeFromMilliseconds(1700000000000), n.Date);
            Assert.Equal(new[] { "Archive", "Reply" }, n.Actions.Select(a => a.Key));

            // The app info as the store keeps it (AppInfo.ToString) reads back the same.
            var stored = new AirNotify();
            stored.ConvertAppInfo(n.AppInfo.ToString());
            Assert.Equal(("Mail", "5.1"), (stored.AppInfo.Name, stored.AppInfo.Ver));

            // The summary stands in for a missing text; with neither title nor text there is nothing.
            Assert.Equal("2 new", AirNotify.Convert(socket, Json("{'title': 'Bob', 'summary': '2 new'}")).Content);
            Assert.Null(AirNotify.Convert(socket, Json("{'apkid': 'com.example.mail', 'nid': 3}")));
        }

        [Fact]
        public void ANotificationsStatisticsStayQueuedWhenTheirUploadFails()
        {
            // The upload's address is hidden here, so the post fails as it does offline.
            var collector = AirNotifyCollector.ShareInstance;
            var data = (System.Data.DataSet)typeof(AirNotifyCollector).GetField("mDataSet", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(collector);
            int queued() => data.Tables.Cast<System.Data.DataTable>().Sum(t => t.Rows.Count);
            collector.AddNotify(PhoneNotify(new AirDevice { DeviceID = "dev-stat", SDKApiLevel = "30" }, "Hi", false), 1);
            int before = queued();
            Assert.True(before > 0);
            collector.Send();
            Assert.Equal(before, queued());
        }

        [Theory]
        [InlineData("'link_url': ''", true)]
        [InlineData("'device_type': '21,24'", true)]
        [InlineData("'device_type': '21'", false)]
        [InlineData("'language': 'all'", true)]
        [InlineData("'language': 'xx,{lang}'", true)]
        [InlineData("'language': 'xx'", false)]
        [InlineData("'app_ver_start': '{ver+1}'", false)]
        [InlineData("'app_ver_end': '{ver}'", true)]
        [InlineData("'app_ver_end': '{ver-1}'", false)]
        public void AnAlertIsShownOnlyToTheClientsItIsFor(string target, bool shown)
        {
            int ver = Common.GetVersionNumber();
            target = target.Replace("{lang}", AirConfig.ShareInstance.CLanguageName)
                .Replace("{ver+1}", (ver + 1).ToString()).Replace("{ver-1}", (ver - 1).ToString()).Replace("{ver}", ver.ToString());
            var alert = AirSocket.ShareInstance.AnalyseAlertNotify(Json("{'id': 'a-1', 'title': 'News', " + target + "}"), "alert");
            Assert.Equal(shown, alert != null);
        }

        [Fact]
        public void TheStoreListsADevicesNotificationsNewestFirstAndDeletesThem()
        {
            // The store's file connection string is hidden, so its connection is opened here the
            // way SqlClass opens any, and the store's own table is made on it.
            string file = Path.Combine(Path.GetTempPath(), "garrovik-notify-" + Guid.NewGuid().ToString("N") + ".db");
            var store = AirNotifyDB.ShareInstance;
            var connField = typeof(AirNotifyDB).GetField("mConn", BindingFlags.Instance | BindingFlags.NonPublic);
            var conn = SqlClass.CreateConnection("Data Source=" + file);
            connField.SetValue(store, conn);
            try
            {
                typeof(AirNotifyDB).GetMethod("CreateTable_AirNotify", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(store, new object[] { conn });
                // Rows as InsertNotify writes them: texts DES-encrypted, the date in seconds since 0001-01-01.
                void insert(string device, string title, DateTime date)
                {
                    string key = Common.DB_DES_KEY, error = "";
                    var paras = new[]
                    {
                        new SqliteParameter("@apk", Common.EncryptDES("com.example.mail", key, key)),
                        new SqliteParameter("@title", Common.EncryptDES(title, key, key)),
                        new SqliteParameter("@content", Common.EncryptDES(title + " text", key, key)),
                        new SqliteParameter("@date", (long)(date - DateTime.MinValue).TotalSeconds),
                        new SqliteParameter("@from", device),
                        new SqliteParameter("@app", Common.EncryptDES(new AppInfo { Name = "Mail" }.ToString(), key, key)),
                    };
                    Assert.Equal(1, SqlClass.ExecuteNoneQuery("INSERT INTO [AirNotify](ApkID, Title, Content, MsgID, MsgDate, MsgFrom, PType, AppInfo, IsRead) " +
                        "VALUES(@apk, @title, @content, 'm', @date, @from, 'comm', @app, 0)", conn, paras, null, ref error));
                }
                insert("dev-1", "older", new DateTime(2024, 5, 1, 8, 0, 0));
                insert("dev-2", "elsewhere", new DateTime(2024, 5, 1, 9, 0, 0));
                insert("dev-1", "newer", new DateTime(2024, 5, 2, 8, 0, 0));

                var list = store.GetNotify("dev-1");
                Assert.Equal(new[] { "newer", "older" }, list.Select(n => n.Title));
                Assert.Equal(("newer text", "Mail", "dev-1"), (list[0].Content, list[0].AppInfo.Name, list[0].Device.DeviceID));
                Assert.Equal(new DateTime(2024, 5, 2, 8, 0, 0), list[0].Date);
                Assert.Equal(3, store.GetNotify("").Count);

                Assert.True(store.DeleteNotify(list[0].PID));
                Assert.Equal(new[] { "older" }, store.GetNotify("dev-1").Select(n => n.Title));
                Assert.True(store.RemoveAll("dev-1"));
                Assert.False(store.RemoveAll("dev-1"));
                Assert.Equal(new[] { "elsewhere" }, store.GetNotify("").Select(n => n.Title));
            }
            finally
            {
                connField.SetValue(store, null);
                conn.Close();
                SqliteConnection.ClearAllPools();
                File.Delete(file);
            }
        }
    }
}
