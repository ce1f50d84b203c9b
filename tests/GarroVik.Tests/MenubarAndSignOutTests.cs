using System;
using System.Threading;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// Signing out from the app menu: the sign-in window's socket handler logs out, and the
    /// status bar icon that the sign-in put up goes with the session, so a click on it can no
    /// longer open the panel of a user who is gone; the menu's Sign Out is disabled again.
    /// </summary>
    public class MenubarAndSignOutTests
    {
        [Fact]
        public void SignOutFromTheAppMenuRemovesTheStatusItem()
        {
            // The socket's handlers run on the main thread: the test's thread is made the main one.
            using (new RemoteControlTests.MainThread())
            {
                var app = NSApplication.SharedApplication;
                app.FinishLaunching();
                var appDelegate = AppDelegate.ShareDelegate;
                // What a sign-in leaves: the user on the socket, the status item, Sign Out enabled.
                var socket = AirSocket.ShareInstance;
                socket.User = AirUser.Convert(JsonParser.ParseString("{\"id\":\"acc-1\",\"mail\":\"ops@example.com\"}"));
                appDelegate.AirSocket = socket;
                appDelegate.MenubarController.ShowStatus(socket, false);
                appDelegate.DisableSwitchAccount = false;
                var signOut = app.MainMenu.ItemAt(0).Submenu.ItemAt(10);
                Assert.NotNull(signOut.Action);

                app.SendAction(signOut.Action, signOut.Target, signOut);

                Assert.Null(appDelegate.MenubarController.StatusItemView);
                Assert.Null(signOut.Action);
                Assert.Null(socket.User);
                Assert.True(appDelegate.MWController.MainWindow.IsVisible);
            }
        }
    }
}
