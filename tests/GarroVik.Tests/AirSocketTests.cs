using System.Linq;
using System.Threading;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// A request to a device over the relay (GetDataFromPhone with the device on WAN) goes out as
    /// a command with a pid and waits for the device pipe's reply; RecvResponse files the reply
    /// under device id + pid. The request must get its own reply's data, not another request's,
    /// and must give up with a failure when no reply comes.
    /// </summary>
    public class AirSocketTests
    {
        static string waitForRequestKey(AirSocket socket, AirDevice dev)
        {
            for (int i = 0; i < 200; i++)
            {
                string key;
                lock (socket.TimeoutControllers)
                {
                    key = socket.TimeoutControllers.Keys.FirstOrDefault(k => k.StartsWith(dev.DeviceID));
                }
                if (key != null)
                {
                    return key;
                }
                Thread.Sleep(10);
            }
            return null;
        }

        [Fact]
        public void RelayRequestGetsItsOwnReplyOrTimesOut()
        {
            var socket = AirSocket.ShareInstance;
            socket.SocketState = GarroVikStateEnum.Connected;
            var dev = new AirDevice("relay-test-device") { Token7bb = "token-7bb" };
            dev.Status = AirDeviceStatus.Wan;
            Assert.True(dev.IsLinked);

            ExecuteResult result = null;
            var request = new Thread(() => result = socket.GetDataFromPhone(dev, "/sdctl/comm/ping/", 5, 5, false, false));
            request.Start();
            string key = waitForRequestKey(socket, dev);
            Assert.NotNull(key);
            string pid = key.Substring(dev.DeviceID.Length);

            // A reply to another request is filed under its own key and does not end this one.
            socket.RecvResponse(dev, JsonParser.ParseString("{\"pid\":\"" + pid + "x\",\"body\":{\"data\":\"{\\\"port\\\":1}\"}}"));
            Assert.True(request.IsAlive);

            socket.RecvResponse(dev, JsonParser.ParseString("{\"pid\":\"" + pid + "\",\"body\":{\"data\":\"{\\\"port\\\":8080}\"}}"));
            Assert.True(request.Join(5000));
            Assert.Equal(1, result.Code);
            Assert.Equal("{\"port\":8080}", result.ToString());
            Assert.DoesNotContain(key, socket.TimeoutControllers.Keys);

            // No reply at all: the request fails after its timeout.
            result = socket.GetDataFromPhone(dev, "/sdctl/comm/ping/", 5, 1, false, false);
            Assert.NotEqual(1, result.Code);
        }
    }
}
