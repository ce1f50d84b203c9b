using System;
using System.Net;
using System.Threading;
using GarroVik;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The sidebar's pages (home, remote support, non-root, device wall, helper pages). Their web
    /// addresses and the remote-support server are hidden strings, so the pages are followed up
    /// to there; what reaches a device goes to a local HTTP listener standing for its agent.
    /// </summary>
    public class SidebarPagesTests
    {
        /// <summary>
        /// The APK-install sheet starts the install as its nib loads: the agent is asked to
        /// install the saved file (no wear app), naming this computer (d).
        /// </summary>
        [Fact]
        public void TheInstallSheetAsksTheDevicesAgentToInstallTheApk()
        {
            var listener = new HttpListener();
            int port = 20000 + new Random().Next(20000);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            string request = null;
            var got = new ManualResetEventSlim();
            listener.BeginGetContext(r =>
            {
                var ctx = listener.EndGetContext(r);
                request = ctx.Request.RawUrl;
                ctx.Response.Close();
                got.Set();
            }, null);
            try
            {
                var dev = new AirDevice("dev-apk") { Name = "phone", Token7bb = "tok" };
                dev.NetOption.IPAddress = "127.0.0.1";
                dev.NetOption.Port = port;
                dev.SetStatus(AirDeviceStatus.Lan);
                AirSocket.Shares.SocketState = GarroVikStateEnum.Connected;

                Assert.NotNull(new BusinessInstallApkHelperController("/sdcard/Download/shop.apk", dev).Window);

                Assert.True(got.Wait(15000));
                Assert.StartsWith($"/sdctl/comm/install_apk/?saved_path=%2fsdcard%2fDownload%2fshop.apk&install_wear_app=0&d={AirSocket.Shares.Biz_DeviceID}&7bb=tok",
                    request, StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                AirSocket.Shares.SocketState = GarroVikStateEnum.None;
                listener.Close();
            }
        }
    }
}
