using System;
using System.IO;
using System.Reflection;
using System.Threading;
using AppKit;
using Foundation;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The update check: the update server's reply is judged against this version, a newer one
    /// opens the update window, whose buttons ignore that version or put the automatic check off
    /// for a day. The server's address is hidden, so every check that runs ends as a failed one.
    /// </summary>
    public class UpdateCheckTests : IDisposable
    {
        // A closed window hands the keyboard back to the sign-in window, as AppKit does and this
        // host does not; the start test looks for it there.
        public void Dispose() => AppDelegate.ShareDelegate?.MWController?.MainWindow?.MakeKeyWindow();

        static T Outlet<T>(object owner, string name) where T : class
            => owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(owner) as T;

        // The reply's key names are hidden strings (null here), so the test names them itself.
        static void NameReplyKeys(bool named)
        {
            string Name(string key) => named ? "k_" + key : null;
            CommonKeys.version = Name("v"); CommonKeys.innerver = Name("iv"); CommonKeys.canignore = Name("ci");
            CommonKeys.forceupdate = Name("fu"); CommonKeys.md5 = Name("h"); CommonKeys.urldownload = Name("dl");
            CommonKeys.urlupdatelog = Name("log"); CommonKeys.urlnavigate = Name("nav");
        }

        // The update that CheckSoftUpdate makes of the reply's data, or null for none.
        static AirSoftUpdateArgs Judge(string reply)
            => (AirSoftUpdateArgs)typeof(GarroVikBusiness.AirHelper).GetMethod("ToUpdateArgs", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { JsonParser.ParseString(reply).GetDataObject(), "" });

        // Whether the check went on to ask the server (it then reports back, finding nothing here).
        static bool Asked(bool isManual)
        {
            var done = new ManualResetEventSlim();
            GarroVikBusiness.AirHelper.CheckSoftUpdate(isManual, found => done.Set());
            return done.Wait(2000);
        }

        [Fact]
        public void NewerVersionOpensTheUpdateWindowWhoseIgnoreSkipsIt()
        {
            NSApplication.Init();
            NSApplication.SharedApplication.FinishLaunching();
            var config = AirConfig.ShareInstance;
            int ignored = config.IgnoreVersion;
            try
            {
                NameReplyKeys(true);
                var update = Judge("{\"code\":1,\"data\":{\"k_v\":\"99.0.1\",\"k_iv\":9901,\"k_ci\":true,\"k_fu\":false,"
                    + "\"k_h\":\"0cc175b9c0f1b6a831c399e269772661\",\"k_dl\":\"https://dl.example.com/mac/GarroVik_99.0.1.dmg\",\"k_log\":\"\",\"k_nav\":\"\"}}");
                Assert.NotNull(update);
                Assert.Equal(Common.GetSoftVersion(true), update.CurrentVersion);
                Assert.Equal("99.0.1", update.NewVersion);
                Assert.Equal(9901, update.InnerVersion);
                Assert.False(update.IsForce);

                var window = new UpdateSoftController(update);
                window.ShowWindow(null);
                Assert.True(window.Window.IsVisible);
                Assert.NotEmpty(Outlet<NSTextView>(window, "txtLog").Value);
                var btnIgnore = Outlet<NSButton>(window, "btnIgnore");
                Assert.False(btnIgnore.Hidden);
                btnIgnore.PerformClick(null);
                Assert.False(window.Window.IsVisible);
                Assert.Equal(9901, config.IgnoreVersion);

                // A reply naming this very version is no update.
                Assert.Null(Judge("{\"code\":1,\"data\":{\"k_v\":\"" + Common.GetSoftVersion(true) + "\",\"k_iv\":1}}"));
            }
            finally
            {
                NameReplyKeys(false);
                config.IgnoreVersion = ignored;
            }
        }

        [Fact]
        public void RemindMeLaterHoldsTheAutomaticCheckBackForADayButNotAManualOne()
        {
            NSApplication.Init();
            NSApplication.SharedApplication.FinishLaunching();
            var config = AirConfig.ShareInstance;
            try
            {
                var window = new UpdateSoftController(new AirSoftUpdateArgs { CurrentVersion = "1.0.0", NewVersion = "99.0.1", InnerVersion = 9901, FileUrl = "https://dl.example.com/mac/GarroVik_99.0.1.dmg" });
                window.ShowWindow(null);
                Outlet<NSButton>(window, "btnCancel").PerformClick(null);
                Assert.False(window.Window.IsVisible);
                Assert.Equal(0, config.IgnoreVersion);

                Assert.False(Asked(isManual: false));
                Assert.True(Asked(isManual: true));
                config.LastUpdateDateTime = DateTime.Now.AddHours(-25).ToString();
                Assert.True(Asked(isManual: false));
            }
            finally
            {
                config.LastUpdateDateTime = "";
            }
        }

        [Fact]
        public void AnAutomaticCheckInFullScreenWaitsUntilFullScreenIsLeft()
        {
            var config = AirConfig.ShareInstance;
            config.LastUpdateDateTime = "";
            try
            {
                config.IsOnFullScreenAppSpace = true;
                Assert.False(Asked(isManual: false));
                Assert.True(config.CheckSoftUpdateWhenExitFullScreenAppSpace);

                config.IsOnFullScreenAppSpace = false;
                Assert.False(config.CheckSoftUpdateWhenExitFullScreenAppSpace);
            }
            finally
            {
                config.CheckSoftUpdateWhenExitFullScreenAppSpace = false;
                config.IsOnFullScreenAppSpace = false;
            }
        }

        /// <summary>
        /// The update's download: a server error fails it and leaves the file already there, and
        /// a body that cannot be saved fails it too, so the window offers the retry.
        /// </summary>
        [Fact]
        public void ADownloadAnsweredWithAServerErrorOrNotSavedFails()
        {
            string file = Path.Combine(Path.GetTempPath(), "garrovik-update-" + Guid.NewGuid().ToString("N") + ".dmg");
            File.WriteAllText(file, "earlier download");
            try
            {
                foreach (var (status, path) in new[] { (500, file), (200, Path.Combine(file, "GarroVik.dmg")) })
                {
                    var task = new TaskInfo { IsDownload = true, FilePath = path, Url = "https://dl.example.com/mac/GarroVik_99.0.1.dmg", Status = TaskStatusEnum.Start };
                    var download = new TBUrlConnectionDelegate(task, null, false);
                    download.ReceivedResponse(null, new NSHttpUrlResponse(NSUrl.FromString(task.Url), status, "HTTP/1.1", null));
                    download.ReceivedData(null, NSData.FromString("body"));
                    download.FinishedLoading(null);
                    Assert.Equal(TaskStatusEnum.Failed, task.Status);
                    Assert.Equal("earlier download", File.ReadAllText(file));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
