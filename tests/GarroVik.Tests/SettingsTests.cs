using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using Foundation;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The settings live in AirConfig's property list: what the Preferences window changes is
    /// written there when the window closes and must come back from the file, and the signed-in
    /// account with its token is kept in the file as one DES-encrypted entry that the next start
    /// reads back.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        // A closed window hands the keyboard back to the sign-in window, as AppKit does and this
        // host does not; the start test looks for it there.
        public void Dispose() => AppDelegate.ShareDelegate?.MWController?.MainWindow?.MakeKeyWindow();

        static T Outlet<T>(object owner, string name) where T : class
            => owner.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.GetValue(owner) as T;

        static string ConfigFile
            => (string)typeof(AirConfig).GetField("_airConfigFile", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AirConfig.ShareInstance);

        [Fact]
        public void PreferencesChosenInTheWindowAreSavedToThePlistAndShownAgain()
        {
            NSApplication.Init();
            NSApplication.SharedApplication.FinishLaunching();
            var config = AirConfig.ShareInstance;
            bool hideDock = config.HideDock, stream = config.AllowUseStream;
            int rate = config.StreamRate, newRate = rate == 27 ? 9 : 27;
            try
            {
                AppDelegate.ShareDelegate.ShowSetting();
                var prefs = NSApplication.SharedApplication.Windows.Select(w => w.WindowController).OfType<BusinessSettingController>().Single();
                Assert.True(prefs.Window.IsVisible);
                var chkHideDock = Outlet<NSButton>(prefs, "chkHideDock");
                var rates = Outlet<NSPopUpButton>(prefs, "btnWebrtcRate");
                var modes = Outlet<NSPopUpButton>(prefs, "btnConnectMode");

                // A check box in the nib; the nib is not in the repo, so its button type is set here.
                chkHideDock.SetButtonType(NSButtonType.Switch);
                chkHideDock.PerformClick(null);
                rates.ChooseItem(rates.IndexOfItem(newRate.ToString()));
                modes.ChooseItem(stream ? 1 : 0);
                // The title view's close button: closing saves the settings.
                var titleView = prefs.Window.ContentView.Superview.Subviews.OfType<TBTitleView>().Single();
                titleView.CloseButton.PerformClick(null);
                Assert.False(prefs.Window.IsVisible);

                var stored = new AirConfig();
                Assert.Equal(!hideDock, stored.HideDock);
                Assert.Equal(newRate, stored.StreamRate);
                Assert.Equal(!stream, stored.AllowUseStream);

                AppDelegate.ShareDelegate.ShowSetting();
                Assert.True(prefs.Window.IsVisible);
                Assert.Equal(hideDock ? NSCellStateValue.Off : NSCellStateValue.On, chkHideDock.State);
                Assert.Equal(newRate.ToString(), rates.TitleOfSelectedItem);
                Assert.Equal(stream ? 1 : 0, (int)modes.IndexOfSelectedItem);
                prefs.Window.Close();
            }
            finally
            {
                config.HideDock = hideDock;
                config.StreamRate = rate;
                config.AllowUseStream = stream;
                config.SaveSetting();
            }
        }

        [Fact]
        public void TurningOnTheDockSettingShowsTheUnreadCountOnTheDockIcon()
        {
            // The setting's change reaches the window on the main thread only.
            using var mainThread = new RemoteControlTests.MainThread();
            NSApplication.SharedApplication.FinishLaunching();
            var config = AirConfig.ShareInstance;
            var socket = AirSocket.ShareInstance;
            int dock = config.ShowUnreadMessagesInDock, unread = socket.TipCountOfSystem;
            try
            {
                AppDelegate.ShareDelegate.ShowSetting();
                var prefs = NSApplication.SharedApplication.Windows.Select(w => w.WindowController).OfType<BusinessSettingController>().Single();
                config.ShowUnreadMessagesInDock = 0;
                socket.TipCountOfSystem = 3;

                config.ShowUnreadMessagesInDock = 1;

                Assert.Equal("3", NSApplication.SharedApplication.DockTile.BadgeLabel);
                prefs.Window.Close();
            }
            finally
            {
                socket.TipCountOfSystem = unread;
                config.ShowUnreadMessagesInDock = dock;
                config.SaveSetting();
            }
        }

        [Fact]
        public void AccountAndTokenAreStoredEncryptedAndRestoredAtTheNextStart()
        {
            string file = ConfigFile;
            byte[] before = File.Exists(file) ? File.ReadAllBytes(file) : null;
            var token = TokenManager.Item("gv-settings-test");
            try
            {
                var config = new AirConfig { UserAccount = "ann@example.com", AccountID = "4242" };
                token.Token = "tok-1";
                token.RefreshToken = "ref-1";
                token.TokenExpired = 60;
                token.LastTokenTime = 1234;
                config.MainToken = token;

                string entry = NSDictionary.FromFile(file)["AirConfig"].ToString();
                Assert.DoesNotContain("ann@example.com", entry);
                Assert.DoesNotContain("tok-1", entry);

                token.Clear();
                var next = new AirConfig();
                next.Initial();

                Assert.Equal("ann@example.com", next.UserAccount);
                Assert.Equal("4242", next.AccountID);
                Assert.Same(token, next.MainToken);
                Assert.Equal("tok-1", token.Token);
                Assert.Equal("ref-1", token.RefreshToken);
                Assert.Equal(60, token.TokenExpired);
                Assert.Equal(1234, token.LastTokenTime);
            }
            finally
            {
                token.Clear();
                if (before != null)
                {
                    File.WriteAllBytes(file, before);
                }
            }
        }

        [Fact]
        public void ResetAtSignOutLeavesNoEarlierSettingInThePlist()
        {
            string file = ConfigFile;
            byte[] before = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                var config = new AirConfig { HideDock = true };
                config.SaveSetting();

                config.Reset();
                config.SaveSetting();

                Assert.False(new AirConfig().HideDock);
            }
            finally
            {
                if (before != null)
                {
                    File.WriteAllBytes(file, before);
                }
            }
        }
    }
}
