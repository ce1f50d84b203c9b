using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using CoreGraphics;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// Signing out from the app menu: the sign-in window's socket handler logs out, and the
    /// status bar icon that the sign-in put up goes with the session, so a click on it can no
    /// longer open the panel of a user who is gone; the menu's Sign Out is disabled again. The
    /// panel the status item opens lists the pushed notifications under its Notification tab.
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
                // What a sign-in leaves: the user on the socket, the status item, Sign Out enabled.
                var socket = SignedInSocket(app);
                var appDelegate = AppDelegate.ShareDelegate;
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

        /// <summary>The started app's socket with the signed-in user on it.</summary>
        static AirSocket SignedInSocket(NSApplication app)
        {
            app.FinishLaunching();
            var socket = AirSocket.ShareInstance;
            socket.User = AirUser.Convert(JsonParser.ParseString("{\"id\":\"acc-1\",\"mail\":\"ops@example.com\"}"));
            return socket;
        }

        [Fact]
        public void ANotificationInThePanelsTabIsDeletedFromItsRow()
        {
            using (new RemoteControlTests.MainThread())
            {
                var app = NSApplication.SharedApplication;
                var socket = SignedInSocket(app);
                var appDelegate = AppDelegate.ShareDelegate;
                appDelegate.MenubarController.ShowStatus(socket, false);
                var panel = appDelegate.MenubarPanelController;
                T outlet<T>(string name) => (T)typeof(MenubarPanelController).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
                try
                {
                    socket.OnCallBack(AirMsgType.SocketNotify, new AirNotify { Title = "Maintenance tonight", NotifyType = AirNotifyType.Server });

                    // A click on the Notification tab (the right one of two, in the nib's frame):
                    // the tab view's own loop takes the click's mouse-up from the queue.
                    var tabs = outlet<tbTabView>("tabView");
                    var point = tabs.ConvertPointToView(new CGPoint(225, 20), null);
                    app.PostEvent(NSEvent.MouseEvent(NSEventType.LeftMouseUp, point, 0, 0, panel.Window.WindowNumber, null, 0, 1, 1), false);
                    tabs.MouseDown(NSEvent.MouseEvent(NSEventType.LeftMouseDown, point, 0, 0, panel.Window.WindowNumber, null, 0, 1, 1));
                    Assert.False(outlet<NSScrollView>("scrvNotifys").Hidden);
                    Assert.True(outlet<NSScrollView>("scrvDevices").Hidden);

                    // Row 0 hovered shows its delete button; pointer in, press, release.
                    var list = outlet<TBTableView>("tbvNotifys");
                    list.HoverRow = 0;
                    var delete = (tbIView)list.GetView(0, 0, false).Subviews.Single(v => v.Identifier == "action_delete");
                    Assert.False(delete.Hidden);
                    delete.MouseEntered(null);
                    delete.MouseDown(null);
                    delete.MouseUp(null);

                    Assert.Equal(0, (int)list.RowCount);
                    Assert.True(outlet<NSScrollView>("scrvNotifys").Hidden);
                    Assert.False(outlet<NSView>("viewGeneral").Hidden);
                }
                finally
                {
                    appDelegate.MenubarPanelController = null;
                    appDelegate.MenubarController.RemoveStatus();
                    socket.User = null;
                }
            }
        }
    }
}
