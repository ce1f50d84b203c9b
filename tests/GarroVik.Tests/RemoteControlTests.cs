using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using AppKit;
using CoreGraphics;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// Remote control of a device's screen. The phone's agent is a local HTTP listener reached over
    /// the LAN path (the device's address and 7bb token) of a signed-in socket; it records the
    /// requests. The window's constructor logs Device.Info, whose format is a hidden string (null),
    /// so the window is made without a device and given it after, as the constructor allows.
    /// </summary>
    public class RemoteControlTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        sealed class Agent : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly List<string> Requests = new List<string>();
            public readonly AutoResetEvent Got = new AutoResetEvent(false);
            public int Port { get; }

            public Agent()
            {
                for (Port = 20000 + new Random().Next(20000); ; Port++)
                {
                    try { listener.Prefixes.Clear(); listener.Prefixes.Add($"http://127.0.0.1:{Port}/"); listener.Start(); break; }
                    catch (HttpListenerException) { listener.Close(); listener = new HttpListener(); }
                }
                new Thread(() =>
                {
                    while (listener.IsListening)
                    {
                        try
                        {
                            var ctx = listener.GetContext();
                            lock (Requests) Requests.Add(ctx.Request.RawUrl);
                            var body = Encoding.UTF8.GetBytes("{\"result\":1}");
                            ctx.Response.OutputStream.Write(body, 0, body.Length);
                            ctx.Response.Close();
                            Got.Set();
                        }
                        catch (Exception) { return; }
                    }
                }) { IsBackground = true }.Start();
            }

            public AirDevice Device()
            {
                var dev = new AirDevice("dev-1") { Name = "phone" };
                dev.NetOption.IPAddress = "127.0.0.1";
                dev.NetOption.Port = Port;
                dev.SetStatus(AirDeviceStatus.Lan);
                dev.Token7bb = "tok";
                AirSocket.Shares.SocketState = GarroVikStateEnum.Connected;
                return dev;
            }

            /// <summary>The agent's one request: path and query up to the socket's session token.</summary>
            public string Request
            {
                get
                {
                    string url;
                    lock (Requests) url = Assert.Single(Requests);
                    return url.Substring(0, url.IndexOf("&session=", StringComparison.Ordinal));
                }
            }

            public void Dispose()
            {
                AirSocket.Shares.SocketState = GarroVikStateEnum.None;
                listener.Close();
            }
        }

        static T Get<T>(object owner, string name) where T : class
            => (owner.GetType().GetProperty(name, Any)?.GetValue(owner) ?? owner.GetType().GetField(name, Any)?.GetValue(owner)) as T;

        static AirMirrorViewController Window(AirDevice dev)
        {
            var window = new AirMirrorViewController(null, "phone") { Device = dev };
            Assert.NotNull(window.View);
            return window;
        }

        /// <summary>
        /// The window lays itself out on the main thread only. The host's main thread is the one
        /// that first called NSApplication.Init, and xunit may run a later test on another thread,
        /// so the test's thread is made the main one for its run (what Init does for its caller).
        /// </summary>
        internal sealed class MainThread : IDisposable
        {
            static readonly Type queue = typeof(NSApplication).Assembly.GetType("Foundation.MainQueue");
            readonly object before;

            public MainThread()
            {
                NSApplication.Init();
                before = queue.GetProperty("MainThread").GetValue(null);
                queue.GetMethod("SetMainThread").Invoke(null, new object[] { Thread.CurrentThread });
            }

            public void Dispose() => queue.GetMethod("SetMainThread").Invoke(null, new[] { before });
        }

        [Fact]
        public void HomeOnTheToolbarReachesThePhonesAgentThroughTheAccessibilityService()
        {
            using (new MainThread())
            using (var agent = new Agent())
            {
                var dev = agent.Device();
                dev.AirMirror.IsAccessibilityOn = true;
                var window = Window(dev);

                Get<NSButton>(window, "btnHome").PerformClick(null);

                Assert.True(agent.Got.WaitOne(15000));
                Assert.Equal($"/sdctl/comm/perform_action/?d={AirSocket.Shares.Biz_DeviceID}&action={(int)PerformActionEnum.Home}&7bb=tok",
                    agent.Request);
            }
        }

        /// <summary>
        /// The IME switch names this computer (d) and the wanted state; with the accessibility
        /// service on, the state is the tether-LAN value.
        /// </summary>
        [Theory]
        [InlineData(false, 1, 1)]
        [InlineData(true, 1, (int)ImeActiveStatusEnum.OpenTetherLan)]
        [InlineData(true, 0, (int)ImeActiveStatusEnum.DisableTetherLan)]
        public void SwitchingTheImeAsksTheAgentForTheState(bool accessibility, int state, int switchOn)
        {
            using (var agent = new Agent())
            {
                var mirror = agent.Device().AirMirror;
                mirror.IsAccessibilityOn = accessibility;

                mirror.SwitchIme(state);

                Assert.Equal($"/sdctl/screenmirror/switch_ime/?d={AirSocket.Shares.Biz_DeviceID}&switch_on={switchOn}&7bb=tok",
                    agent.Request);
            }
        }

        static byte[] Frame(byte? marker, string header, byte[] image)
        {
            var bytes = new List<byte>();
            if (marker.HasValue) bytes.Add(marker.Value);
            bytes.AddRange(Encoding.UTF8.GetBytes(header.PadRight(128)));
            bytes.AddRange(image);
            return bytes.ToArray();
        }

        [Fact]
        public void AStepIsWaitedForUntilItIsSet()
        {
            string peer = "peer-" + Guid.NewGuid().ToString("N");
            Assert.False(quameVik.Android.MyReset.WaitOne(peer, "Offer", 0.2));
            new Thread(() => { Thread.Sleep(300); quameVik.Android.MyReset.Set(peer, "Answer"); }).Start();
            Assert.True(quameVik.Android.MyReset.WaitOne(peer, "Answer", 10));
        }

        [Fact]
        public void AFramesHeaderGivesItsRectsRotationQualityAndImage()
        {
            var image = new byte[] { 1, 2, 3, 4, 5 };
            var args = new AirMirrorScreenshotArgs(null, Frame(0x10,
                "[\"w\":1080,\"h\":2340,\"x\":0,\"y\":100,\"width\":540,\"height\":1170,\"message_id\":1,\"data_length\":5,\"rotation_degrees\":1,\"quality\":4]", image));

            Assert.Equal(AirFeatureTypeEnum.VirtualDisplay, args.ImageMode);
            Assert.Equal(new CGRect(0, 100, 540, 1170), args.DisplayRect);
            Assert.Equal(new CGRect(0, 0, 1080, 2340), args.RealScreenRect);
            Assert.Equal(1, args.MsgId);
            Assert.True(args.IsFirst);
            Assert.Equal(ScreenRotationEnum.Left, args.Rotation);
            Assert.Equal(AirMirrorQualityEnum.HD, args.Quality);
            Assert.Equal(image, args.ImageData.ToArray());
        }

        /// <summary>
        /// No real size: the shown size; no shown size: message 99 (nothing to draw); a length
        /// beyond the bytes: no image; a camera frame: no header, all the rest is the image.
        /// </summary>
        [Theory]
        [InlineData(null, "[\"width\":720,\"height\":1280,\"message_id\":2,\"data_length\":3]", 3, 2, 720, 1280, true)]
        [InlineData(null, "[\"message_id\":2,\"data_length\":3]", 3, 99, 0, 0, true)]
        [InlineData(null, "[\"width\":720,\"height\":1280,\"message_id\":2,\"data_length\":4]", 3, 2, 720, 1280, false)]
        [InlineData((byte)0x20, "", 3, 0, 0, 0, true)]
        public void AFramesHeaderRules(byte? marker, string header, int imageLength, int msgId, int realWidth, int realHeight, bool hasImage)
        {
            var image = Enumerable.Repeat((byte)7, imageLength).ToArray();
            var data = marker == 0x20 ? new byte[] { 0x20 }.Concat(image).ToArray() : Frame(marker, header, image);

            var args = new AirMirrorScreenshotArgs(null, data);

            Assert.Equal(msgId, args.MsgId);
            Assert.Equal(new CGSize(realWidth, realHeight), args.RealScreenRect.Size);
            Assert.Equal(hasImage, args.ImageData != null);
            if (marker == 0x20)
            {
                Assert.Equal(AirFeatureTypeEnum.Camera, args.ImageMode);
                Assert.Equal(image, args.ImageData.ToArray());
            }
        }

        /// <summary>
        /// A 400x800 picture (it fits the 1440x877 screen unscaled) shown turned: each click on
        /// "turn left" adds a quarter turn; turned a quarter, the image is laid out 800 wide and 400
        /// high, the title bar added to the window's height. A click on the image at (100, 200)
        /// (AppKit's y up) then names the device point of a 1080x1920 phone.
        /// </summary>
        [Theory]
        [InlineData(0, 400, 800, 270, 1440)]
        [InlineData(1, 800, 400, 540, 240)]
        [InlineData(2, 400, 800, 810, 480)]
        [InlineData(3, 800, 400, 540, 1680)]
        public void TurningThePictureLaysItOutAndMapsClicksToTheDevice(int turns, int width, int height, int deviceX, int deviceY)
        {
            using (new MainThread())
            {
                var dev = new AirDevice("dev-1") { Name = "phone" };
                var window = Window(dev);
                typeof(AirMirrorViewController).GetField("_rtDisplay", Any).SetValue(window, new CGRect(0, 0, 400, 800));
                typeof(AirMirrorViewController).GetField("_realResolution", Any).SetValue(window, new CGRect(0, 0, 1080, 1920));
                var image = Get<tbScreenshotImageView>(window, "imgScreenshot");

                window.RefreshScreenshot(true, "test");
                for (int i = 0; i < turns; i++)
                    Get<NSButton>(window, "btnTurnLeft").PerformClick(null);

                Assert.Equal(new CGSize(width, height), image.Frame.Size);
                AirMouseEventArgs click = null;
                image.MouseEvent += (s, e) => click = e;
                image.MouseDown(NSEvent.MouseEvent(NSEventType.LeftMouseDown, image.ConvertPointToView(new CGPoint(100, 200), null),
                    0, 0, 0, null, 0, 1, 1));
                Assert.Equal(new CGPoint(deviceX, deviceY), click.Location);
            }
        }

        /// <summary>
        /// The server hands the screen relay's address as a URL; host and port come from it
        /// whatever the host's first letters and the scheme (rfb or vnc).
        /// </summary>
        [Fact]
        public void TheRelayAddressGivesItsHostAndPort()
        {
            var vnc = new VncSocketMember();
            vnc.Url = "rfb://relay.example.com:5900";
            Assert.Equal("relay.example.com", vnc.IP);
            Assert.Equal(5900, vnc.Port);
            vnc.Url = "vnc://10.0.0.2:5901";
            Assert.Equal("10.0.0.2", vnc.IP);
            Assert.Equal(5901, vnc.Port);
        }
    }
}
