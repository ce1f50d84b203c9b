using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The program's start as MainClass runs it, without the main loop: the stand-in's
    /// NSApplication creates the registered AppDelegate and sends it WillFinishLaunching and
    /// DidFinishLaunching, which open the sign-in window from its nib. The window must come up
    /// with its controls joined (a sign-in click with no account shows the code's own tip), and
    /// Terminate must run the code's shutdown, which saves the settings.
    /// </summary>
    public class StartTests
    {
        static T Outlet<T>(object owner, string name) where T : class
            => owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(owner) as T;

        [Fact]
        public void LaunchingOpensTheSignInWindowAndQuitSavesTheSettings()
        {
            NSApplication.Init();
            var app = NSApplication.SharedApplication;
            app.FinishLaunching();

            var appDelegate = app.Delegate as AppDelegate;
            Assert.NotNull(appDelegate);
            Assert.Same(appDelegate, AppDelegate.ShareDelegate);
            var controller = appDelegate.MWController as BusinessMainWindowController;
            Assert.NotNull(controller);
            NSWindow window = controller.MainWindow;
            Assert.IsType<BusinessMainWindow>(window);
            Assert.True(window.IsVisible);
            Assert.Contains(window, app.Windows);

            // The menu got the delegate's actions.
            var appMenu = app.MainMenu.ItemAt(0).Submenu;
            Assert.Equal("mnuGarroVikClick:", appMenu.ItemAt(2).Action?.Name);

            // Sign in with an empty account: the code's empty-account tip, and no sign-in starts.
            var txtAccount = Outlet<NSTextField>(controller, "txtAccount");
            var btnLogin = Outlet<NSButton>(controller, "btnLogin");
            var txtTip = Outlet<NSTextField>(controller, "txtTip");
            Assert.IsType<ActionTextField>(txtAccount);
            Assert.IsType<tbButton>(btnLogin);
            txtAccount.StringValue = "";
            txtTip.StringValue = "";
            btnLogin.PerformClick(null);
            Assert.Equal(ResourcesHelper.GetString("Main_Email_Empty") ?? "", txtTip.StringValue ?? "");
            Assert.True(btnLogin.Enabled);

            // Quit: the code's shutdown stamps the terminate time and saves the settings.
            AirConfig.ShareInstance.TerminateTime = 0;
            app.Terminate(null);
            Assert.NotEqual(0L, AirConfig.ShareInstance.TerminateTime);
        }

        [Fact]
        public void TheExtendedResourcesAreUnpackedApartFromTheResourceAndImageCaches()
        {
            // The start reads the resource cache for a downloaded archive before it unpacks into
            // the extended resources folder.
            string cached = Path.Combine(Folder.ResourceCacheFolder, "gv-start-test.zip");
            string images = Folder.ImageCacheFolder;
            File.WriteAllText(cached, "zip");
            try
            {
                string extend = Folder.ExtendResourceFolder;

                Assert.NotEqual(Folder.ResourceCacheFolder, extend);
                Assert.True(File.Exists(cached));
                Assert.True(Directory.Exists(images));
            }
            finally
            {
                File.Delete(cached);
            }
        }
    }
}
