using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using WebKit;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// Feedback: the window (a web page the program talks to), the log that goes with a report,
    /// and the logs window that zips the log folder. The report's own address is hidden, so its
    /// post fails before anything is sent and leaves nothing to look at; the parts around it are
    /// tested.
    /// </summary>
    public class FeedbackTests : IDisposable
    {
        // A closed window hands the keyboard back to the sign-in window, as AppKit does and this
        // host does not; the start test looks for it there.
        public void Dispose() => AppDelegate.ShareDelegate?.MWController?.MainWindow?.MakeKeyWindow();

        static T Outlet<T>(object owner, string name) where T : class
            => owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(owner) as T;

        static FeedbackController OpenFeedback()
        {
            NSApplication.Init();
            NSApplication.SharedApplication.FinishLaunching();
            AppDelegate.ShareDelegate.ShowFeedback();
            return AppDelegate.ShareDelegate.Feedback;
        }

        [Fact]
        public void FeedbackWindowSizesToItsPageAndClosesFromIt()
        {
            var feedback = OpenFeedback();
            Assert.True(feedback.Window.IsVisible);
            var page = Assert.IsType<TBWebView>(Outlet<WebView>(feedback, "webFeedback"));

            // The page asks for a height: the window takes it plus its title bar, keeps its top
            // edge and does not get narrower.
            var before = feedback.Window.Frame;
            var titleBar = before.Height - feedback.Window.ContentView.Frame.Height;
            page.FireFeedbackAction(JObject.Parse("{\"action\":\"triggerWebviewResize\",\"width\":100,\"height\":600}"));
            var after = feedback.Window.Frame;
            Assert.Equal(600 + titleBar, after.Height);
            Assert.Equal(before.Width, after.Width);
            Assert.Equal(before.Y + before.Height, after.Y + after.Height);

            page.TriggerActiveOperate("5", new JObject());
            Assert.False(feedback.Window.IsVisible);
            Assert.Null(AppDelegate.ShareDelegate.Feedback);
        }

        [Fact]
        public void LogGoesWithTheReportAsACopyUnderItsOwnName()
        {
            var feedback = OpenFeedback();
            TaskInfo task = null;
            try
            {
                Log.Warning("FeedbackTests: a line in today's log");
                Assert.True(File.Exists(Log.DefaultLogFile));
                typeof(FeedbackController).GetMethod("uploadLogFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(feedback, new object[] { 4711 });

                task = TransferManager.ShareInstance.TaskList("@Feedback_Tran_log").Select(a => a.Task).Single(t => t.FeedbackId == 4711);
                Assert.Equal(Path.GetFileName(Log.DefaultLogFile), task.FileName);
                Assert.NotEqual(Log.DefaultLogFile, task.FilePath);
                Assert.True(File.Exists(task.FilePath));
                Assert.True(task.IsCloud);
                Assert.Equal(AirTransferFrom.LogFile, task.TransferFrom);
            }
            finally
            {
                if (task != null)
                {
                    TransferManager.ShareInstance.TaskList("@Feedback_Tran_log").RemoveWithKey(task.Identify);
                    File.Delete(task.FilePath);
                }
                AppDelegate.ShareDelegate.CloseFeedback();
            }
        }

        [Fact]
        public void LogsWindowZipsTheLogFolderOntoTheDesktopUnderTheGivenTime()
        {
            NSApplication.Init();
            string desktop = Folder.DesktopFolder;
            bool madeDesktop = !Directory.Exists(desktop);
            Directory.CreateDirectory(desktop);
            string marker = Path.Combine(Folder.LogsFolder, "gv-zip-test.Log");
            File.WriteAllText(marker, "zip me");
            string zip = Path.Combine(desktop, "Log-" + Common.GetOSVersion().Replace(".", "") + "-20240305-2141.zip");
            var window = new UploadLogController();
            try
            {
                string earlier = DateTime.Now.ToString("HH:mm");
                window.ShowWindow(null);
                var txtDate = Outlet<NSTextField>(window, "txtDate");
                var txtTime = Outlet<NSTextField>(window, "txtTime");
                // The time is filled in on the 24-hour clock.
                Assert.Contains(txtTime.StringValue, new[] { earlier, DateTime.Now.ToString("HH:mm") });

                txtDate.StringValue = "2024/03/05";
                txtTime.StringValue = "21:41";
                Outlet<NSButton>(window, "btnCreateToDesktop").PerformClick(null);

                Assert.Equal("copy " + Path.GetFileName(zip) + " to desktop success", Outlet<NSTextField>(window, "lblError").StringValue);
                using (var archive = new ZipFile(zip))
                {
                    Assert.True(archive.FindEntry("gv-zip-test.Log", true) >= 0);
                }
            }
            finally
            {
                window.Close();
                File.Delete(zip);
                File.Delete(marker);
                if (madeDesktop)
                {
                    Directory.Delete(desktop, true);
                }
            }
        }
    }
}
