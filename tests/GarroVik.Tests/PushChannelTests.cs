using System;
using System.Collections.Generic;
using System.Linq;
using GarroVik;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The push channel: frames the push server sends, handed to the socket's receive side
    /// (RecvEvent) with a signed-in user, the push settings frame (AirPushConfig.Convert, as
    /// recvConfig hands it over) and the push server addresses (AirSetting).
    /// </summary>
    public class PushChannelTests
    {
        static readonly long Run = DateTimeHelper.CurrentUnixMilliseconds;

        /// <summary>Runs the frames on the socket with acc-1 and its devices dev-a, dev-b signed in.</summary>
        static List<AirEventArgs> Receive(params string[] frames)
        {
            AirSocket socket = AirSocket.ShareInstance;
            GarroVikStateEnum state = socket.SocketState;
            var events = new List<AirEventArgs>();
            EventHandler<AirEventArgs> record = (s, e) => events.Add(e);
            var devices = (JsonArray)JsonParser.ParseJson("[{\"account_id\":\"acc-1\",\"device_id\":\"dev-a\",\"device_name\":\"A\"},"
                + "{\"account_id\":\"acc-1\",\"device_id\":\"dev-b\",\"device_name\":\"B\"}]");
            socket.User = new AirUser { AccountId = "acc-1", NickName = "Ops", Devices = AirDevice.Convert("acc-1", null, devices) };
            socket.SocketState = GarroVikStateEnum.Connected;
            socket.CallBack += record;
            try
            {
                foreach (string frame in frames)
                {
                    socket.RecvEvent(JsonParser.ParseString(frame));
                }
            }
            finally
            {
                socket.CallBack -= record;
                socket.SocketState = state;
                // Disposing a device off the main thread re-posts itself; with no main loop in a
                // test that never ends, so the devices are let go before the user.
                socket.User.Devices = null;
                socket.User = null;
            }
            return events;
        }

        static string Undeploy(long mid, string account) =>
            "{\"mid\":" + mid + ",\"msg\":{\"ptype\":\"biz_status_change\",\"from\":\"server\",\"account_id\":\"" + account + "\","
            + "\"name\":\"undeploy\",\"device_ids\":[\"dev-b\"],\"body\":{\"uri\":\"/cfunc/biz_status_change_msg/\"}}}";

        [Fact]
        public void AnUndeployFromTheServerRemovesTheDevicesOnceAndOnlyForThisAccount()
        {
            List<AirEventArgs> events = Receive(Undeploy(Run, "acc-1"), Undeploy(Run, "acc-1"), Undeploy(Run + 1, "acc-2"));

            AirEventArgs removed = Assert.Single(events);
            Assert.Equal(AirMsgType.DeviceRemoved, removed.Type);
            Assert.Equal("[\"dev-b\"]", JsonParser.SaveString((JsonArray)removed.Msg));
        }

        [Theory]
        [InlineData("acc-1", "Night shift")]
        [InlineData("acc-2", "Ops")]
        public void AUserUpdateChangesOnlyTheSignedInAccount(string account, string nickName)
        {
            AirUser user = null;
            string frame = "{\"mid\":" + (Run + 10 + account[4]) + ",\"msg\":{\"ptype\":\"user_update\",\"from\":\"server\","
                + "\"body\":{\"data\":{\"id\":\"" + account + "\",\"nickname\":\"Night shift\"}}}}";
            AirSocket socket = AirSocket.ShareInstance;
            GarroVikStateEnum state = socket.SocketState;
            socket.User = user = new AirUser { AccountId = "acc-1", NickName = "Ops" };
            socket.SocketState = GarroVikStateEnum.Connected;
            try
            {
                socket.RecvEvent(JsonParser.ParseString(frame));
            }
            finally
            {
                socket.SocketState = state;
                socket.User = null;
            }
            Assert.Equal(nickName, user.NickName);
        }

        [Fact]
        public void AMessageThatFailsToDecryptIsCountedAsADecryptFailure()
        {
            AirConfig config = AirConfig.ShareInstance;
            bool all = config.EnableSendPushStat, success = config.EnableSendSuccesPushStat, fail = config.EnableSendFailPushStat;
            config.EnableSendPushStat = false;
            config.EnableSendSuccesPushStat = false;
            config.EnableSendFailPushStat = true;
            long mid = Run + 20;
            try
            {
                Receive("{\"mid\":" + mid + ",\"msg\":{\"ptype\":\"notify\",\"from\":\"device\",\"etype\":1,\"body\":\"00ff00ff\"}}");
            }
            finally
            {
                config.EnableSendPushStat = all;
                config.EnableSendSuccesPushStat = success;
                config.EnableSendFailPushStat = fail;
            }

            JsonObject stat = ActionCollectDB.ShareInstance.GetAllRow()
                .SelectMany(row => row.ItemArray.OfType<string>())
                .Select(JsonParser.ParseString)
                .Single(json => json != null && json.GetLong("mid") == mid);
            Assert.Equal((int)AirPushState.DecryptFail, stat.GetInt("event_type"));
            Assert.Equal(1, stat.GetInt("etype"));
        }

        [Theory]
        [InlineData(4, 100, 10, 100)]
        [InlineData(60, 100, 60, 220)]
        public void ThePushSettingsFrameGivesTheTimings(int timeout, int interval, int pingTimeout, int pingInterval)
        {
            string frame = "{\"ptype\":\"pushclient_config\",\"from\":\"server\",\"body\":{\"connecting_timeout\":20,\"reconnect_interval\":0,"
                + "\"reconnect_max_num\":0,\"heartbeat_timeout\":" + timeout + ",\"heartbeat_interval\":" + interval + ",\"push_reconnect_alert_count\":3}}";

            AirPushConfig config = AirPushConfig.Convert(JsonParser.ParseString(frame));

            Assert.Equal(20, config.ConnectingTimeout);
            Assert.Equal(10, config.CnnInterval);
            Assert.Equal(0, config.CnnMax);
            Assert.Equal(3, config.BatchRetryCount);
            Assert.Equal(5, config.PingFailTry);
            // The timeout is at least 10 s and the interval leaves room for two timeouts.
            Assert.Equal(pingTimeout, config.PingTimeout);
            Assert.Equal(pingInterval, config.PingInterval);
            Assert.Null(AirPushConfig.Convert(JsonParser.ParseString("{\"ptype\":\"pushclient_config\"}")));
        }

        [Fact]
        public void TheBackupPushAddressIsUsedAfterTheReconnectLimit()
        {
            AirSetting.ParsePushUrl(JsonParser.ParseString("{\"PushTcpSubUrl\":\"push-a.example.net:9000\",\"PushTcpSubUrlBack\":\"push-b.example.net:9000\"}"));
            int max = AirConfig.ShareInstance.ReconnectMaxCount;
            string result, error;

            Assert.Equal("push-a.example.net:9000", AirSetting.GetPushUrl("acc-1", max, false, out result, out error));
            Assert.Equal("push-b.example.net:9000", AirSetting.GetPushUrl("acc-1", max + 1, false, out result, out error));
            Assert.Equal("push-b.example.net:9000", AirSetting.GetPushUrl("acc-1", 0, true, out result, out error));
        }

        [Fact]
        public void TheHeartBeatStartsWhenThePingIntervalIsTwiceTheTimeout()
        {
            string frame = "{\"ptype\":\"pushclient_config\",\"from\":\"server\",\"body\":{\"heartbeat_timeout\":30,\"heartbeat_interval\":60}}";
            AirPushConfig config = AirPushConfig.Convert(JsonParser.ParseString(frame));
            PushHeartBeatMgr heartBeat = PushHeartBeatMgr.ShareInstance;
            try
            {
                // As AirSocket.recvConfig hands the frame's settings over.
                heartBeat.StartHeartBeat(config, AirSocket.ShareInstance);
                Assert.True(heartBeat.HasStarted);
            }
            finally
            {
                heartBeat.StopHeartBeat();
            }
        }
    }
}
