using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AppKit;
using GarroVik;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// The device list: the account's devices as the sign-in data and the list reply bring them
    /// (AirUser.Convert, AirDevice.Convert), with the group, status and network fields the
    /// sidebar shows. Devices here stay offline: a status change logs the device's Info, whose
    /// format is a hidden string.
    /// </summary>
    public class DeviceListTests
    {
        const string FrontDesk = "{\"account_id\":\"ACC-1\",\"device_id\":\"dev-a\",\"device_name\":\"Front desk\",\"device_type\":21,"
            + "\"group_id\":\"g-1\",\"group_name\":\"Shop\",\"note\":\"till 2\",\"owner_id\":\"own-1\",\"model\":\"P40\",\"access\":1,"
            + "\"appVer\":\"100070\",\"app_version\":\"100076\",\"net_opts\":{\"ip\":\"10.0.0.7\",\"port\":8090,\"file_port\":8766},"
            + "\"detail_status\":{\"battery\":64,\"batterycharging\":1,\"timeout\":60,\"server_unix\":1700000090,\"update_unix\":0}}";
        const string Stockroom = "{\"account_id\":\"acc-1\",\"deviceId\":\"dev-b\",\"device_name\":\"Stockroom\",\"group_id\":\"g-2\"}";

        static JsonArray Reply(params string[] devices) => (JsonArray)JsonParser.ParseJson("[" + string.Join(",", devices) + "]");

        [Fact]
        public void SignInDataBringsTheAccountsDevicesInTheirGroups()
        {
            string other = "{\"account_id\":\"acc-2\",\"device_id\":\"dev-x\",\"device_name\":\"Not ours\"}";
            string noAccount = "{\"device_id\":\"dev-y\"}";
            string data = "{\"id\":\"acc-1\",\"mail\":\"ops@example.com\",\"device\":"
                + JsonParser.SaveString(Reply(FrontDesk, other, noAccount, Stockroom, FrontDesk.Replace("Front desk", "Again"))) + "}";

            AirUser user = AirUser.Convert(JsonParser.ParseString(data));

            Assert.Equal("acc-1", user.AccountId);
            Assert.Equal(new[] { "dev-a", "dev-b" }, user.Devices.Select(d => d.DeviceID));
            AirDevice desk = user.GetDevice("dev-a");
            Assert.Equal("Front desk", desk.Name);
            Assert.Equal(AirDeviceType.Android, desk.DeviceType);
            Assert.Equal("g-1", desk.GroupID);
            Assert.Equal("Shop", desk.GroupName);
            Assert.Equal("till 2", desk.Remark);
            Assert.Equal("own-1", desk.OwnerID);
            Assert.Equal("100076", desk.AppVersion);
            Assert.True(desk.NeedAccessAuthorize);
            Assert.Equal("10.0.0.7", desk.NetOption.IPAddress);
            Assert.Equal(8090, desk.NetOption.Port);
            // The server's status of a device never updated: battery shown, still offline.
            Assert.Equal(64, desk.Battery);
            Assert.True(desk.IsBatteryCharging);
            Assert.Equal(AirDeviceStatus.OffLine, desk.UIStatus);
            Assert.Equal("g-2", user.GetDevice("dev-b").GroupID);
            Assert.True(user.IsAndroidDevice("dev-b"));
        }

        [Fact]
        public void ARefreshKeepsTheListedDeviceObjectsAndOnlyTheOthersAreNew()
        {
            var listed = new AirDevice("dev-a") { Name = "Old name", IsNewDevice = false, IsAlive = false };

            List<AirDevice> devices = AirDevice.Convert("acc-1", new List<AirDevice> { listed }, Reply(FrontDesk, Stockroom));

            Assert.Same(listed, devices[0]);
            Assert.Equal("Front desk", listed.Name);
            Assert.True(listed.IsAlive);
            Assert.False(listed.IsNewDevice);
            // The device the refresh brings in is new, so the refresh announces it.
            Assert.Equal("dev-b", devices[1].DeviceID);
            Assert.True(devices[1].IsNewDevice);
        }

        [Theory]
        [InlineData(AirDeviceStatus.OffLine, 1700000000, 64)]
        [InlineData(AirDeviceStatus.Lan, 1700000060, 0)]
        public void TheServersStatusIsTakenOnlyForADeviceShownOffline(AirDeviceStatus shown, long updated, int battery)
        {
            var listed = new AirDevice("dev-a") { UIStatus = shown };
            string stale = FrontDesk.Replace("\"update_unix\":0", "\"update_unix\":" + updated);

            AirDevice.Convert("acc-1", new List<AirDevice> { listed }, Reply(stale));

            // Updated 90 s before the server's time with a 60 s timeout: still offline. A device
            // shown on the LAN keeps what it shows.
            Assert.Equal(shown, listed.UIStatus);
            Assert.Equal(battery, listed.Battery);
        }

        [Fact]
        public void TheRemoteSupportPartFillsTheBusinessIdFromItsData()
        {
            var user = new AirUser { NickName = "Ops" };

            user.ParseRS(JsonParser.ParseString("{\"code\":1,\"rs_data\":{\"code\":1,\"data\":{\"id\":\"rs-9\",\"biz_id\":\"biz-7\",\"nickname\":\"Other\"}}}"));

            Assert.Equal(UserLoginStatusEnum.Success, user.RS_LoginStatus);
            Assert.Equal("biz-7", user.Biz_ID);
            Assert.Equal("rs-9", user.AccountId);
            Assert.Equal("Ops", user.NickName);
        }

        [Fact]
        public void ADeviceFoundInTheSidebarsSearchOpensWhenClicked()
        {
            using var mainThread = new RemoteControlTests.MainThread();
            var socket = AirSocket.ShareInstance;
            socket.User = new AirUser { AccountId = "acc-1", Devices = AirDevice.Convert("acc-1", null, Reply(FrontDesk, Stockroom)) };
            var window = new MCBusinessController(socket);
            T get<T>(string name) => (T)typeof(MCBusinessController).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
            BusinessItem opened = null;
            try
            {
                var outline = get<NSOutlineView>("outlineDevices");
                var home = (BusinessItem)outline.ItemAtRow(outline.SelectedRow);
                Assert.Equal("mc.home", home.Identifier);

                get<NSSearchField>("txtSearch").EnterText("Stock");
                Assert.Equal(1, (int)outline.RowCount);
                // The result's row 0 is where home was: the click still selects it anew.
                outline.ClickRow(0, false);

                opened = get<BusinessItem>("currentItem");
                Assert.Equal("dev-b", opened.Identifier);
                Assert.IsType<AirMirrorHeadControllerController>(opened.ViewController);
                Assert.Same(opened.ViewController.View, Assert.Single(get<NSView>("viewRight").Subviews));
                Assert.False(outline.IsRowSelected(outline.RowForItem(home)));
            }
            finally
            {
                window.WhenClose(ICWindowEventArgs.Empty);
                window.Window.Close();
                window.Dispose();
                opened?.ViewController?.Dispose();
                socket.User.Devices = null;
                socket.User = null;
            }
        }
    }
}
