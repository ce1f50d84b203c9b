using System.Linq;
using AppKit;
using CoreGraphics;
using Xunit;

namespace GarroVik.Tests
{
    /// <summary>
    /// Rules of the program's helpers that its windows rest on: the text markup behind links,
    /// bold words and inline images; the emoji check of device names; the Windows key sent for a
    /// Mac key; and the escaping of download URLs.
    /// </summary>
    public class AppHelperTests
    {
        [Fact]
        public void MarkupSplitsIntoNodesAtTheirPlainTextPositions()
        {
            var text = "Scan <cursor=scan bold>the code</cursor> then <image_cell>0</image_cell><link>help</link> <b unclosed";
            var nodes = text.ToAttributeItems();

            Assert.Equal("Scan the code then help <b unclosed", nodes.ToValue());
            var cursor = nodes.Single(n => n.Key == "cursor");
            Assert.Equal("scan", cursor.KeyValue);
            Assert.Equal("the code", cursor.Value);
            Assert.Equal(5, cursor.Location);
            Assert.True(cursor.IsBold);
            // The image takes one character, so the link after it starts one further on.
            Assert.Equal(19, nodes.Single(n => n.Key == "image_cell").Location);
            Assert.Equal(20, nodes.Single(n => n.Key == "link").Location);

            var bold = ("7 " + "days".ToBolodStyle()).ToAttributeItems();
            Assert.Equal("7 days", bold.ToValue());
            Assert.Equal("days", bold.Single(n => n.Key == AttributeNode.Bold_Key).Value);
            Assert.Equal("Link", "contact us".ToLinkStyle("Link").ToAttributeItems().Single().Key);
        }

        [Fact]
        public void DeviceNamesWithEmojiAreRecognised()
        {
            Assert.False("Pixel 7 (2)".ContainsEmoji());
            Assert.False("会议室平板".ContainsEmoji());
            Assert.True("Phone \U0001F600".ContainsEmoji());
            Assert.True("Sun \u2600".ContainsEmoji());
            Assert.False(((string)null).ContainsEmoji());
        }

        [Fact]
        public void MacKeysBecomeWindowsKeys()
        {
            NSEvent Key(ushort code) => NSEvent.KeyEvent(NSEventType.KeyDown, CGPoint.Empty, 0, 0, 0, null, "", "", false, code);

            Assert.Equal(0x41, (int)Key(0x00).GetKeyData());   // A
            Assert.Equal(0x5A, (int)Key(0x06).GetKeyData());   // Z
            Assert.Equal(0x30, (int)Key(0x1D).GetKeyData());   // 0
            Assert.Equal(0x0D, (int)Key(0x24).GetKeyData());   // Return
            Assert.Equal(0x2E, (int)Key(0x75).GetKeyData());   // forward Delete
            Assert.Equal(0x25, (int)Key(0x7B).GetKeyData());   // left arrow
            Assert.Equal(0x70, (int)Key(0x7A).GetKeyData());   // F1
            Assert.Equal(0, (int)Key(0x3F).GetKeyData());      // fn has no Windows key
        }

        [Fact]
        public void ServerDeviceListKeepsTheAccountsDevicesOnce()
        {
            var array = (JsonArray)JsonParser.ParseString(
                "{\"device\":[" +
                "{\"account_id\":\"ACC1\",\"device_id\":\"d1\",\"device_name\":\"Tablet\",\"device_type\":21,\"appVer\":\"1.0\",\"app_version\":\"2.0\",\"beta\":1,\"group_id\":\"g7\"}," +
                "{\"account_id\":\"acc1\",\"deviceId\":\"d1\",\"device_name\":\"Tablet again\"}," +
                "{\"account_id\":\"other\",\"device_id\":\"d2\"}," +
                "{\"device_id\":\"d3\"}]}")["device"];

            var devices = AirDevice.Convert("acc1", null, array);

            var device = Assert.Single(devices);
            Assert.Equal("d1", device.DeviceID);
            Assert.Equal("Tablet", device.Name);
            Assert.Equal(AirDeviceType.Android, device.DeviceType);
            Assert.Equal("2.0", device.AppVersion);
            Assert.True(device.IsBeta);
            Assert.Equal("g7", device.GroupID);
        }

        [Fact]
        public void DownloadUrlsAreEscapedOnlyWhenAsked()
        {
            Assert.Equal("http://files.example/a%20b/%E6%96%87.apk?x=1%202", "http://files.example/a b/文.apk?x=1%202".ToNSUrl(true).AbsoluteString);
            Assert.Equal("http://files.example/a%20b", "http://files.example/a%20b".ToNSUrl().AbsoluteString);
            Assert.Null("".ToNSUrl(true));
        }
    }
}
