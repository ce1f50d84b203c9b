using System;
using System.Data;
using System.IO;
using GarroVik;
using Xunit;

namespace GarroVik.Tests
{
    public class CommonTests
    {
        [Fact]
        public void LocalStoreKeysEncryptAndDecryptText()
        {
            foreach (var key in new[] { Common.DB_DES_KEY, Common.BusinessRgbKeyString })
            {
                string cipher = Common.EncryptDES("标题 'one'", key, key);
                Assert.NotNull(cipher);
                Assert.NotEqual("标题 'one'", cipher);
                Assert.Equal("标题 'one'", Common.DecryptDES(cipher, key, key));
            }
        }

        [Theory]
        [InlineData("3.2.1", 321)]
        [InlineData("1.10.0", 1100)]
        [InlineData("", 0)]
        [InlineData("beta", 0)]
        public void VersionNumberIsTheDigitsWithoutDots(string version, int number)
        {
            Assert.Equal(number, Common.GetVersionNumber(version));
        }

        [Fact]
        public void HexTextRoundTripsInLowerCase()
        {
            var bytes = new byte[] { 0x0f, 0xa0, 0x00, 0xff };
            Assert.Equal("0fa000ff", Common.ToHexString(bytes));
            Assert.Equal(bytes, Common.FromHexString("0FA000FF"));
        }

        [Fact]
        public void RemoteSupportKeyPicksEvenlyAndXorsWithTheIV()
        {
            Assert.Equal("adeh", Common.MakeRemoteSupportKey("abcdefgh", 4));
            Assert.Equal(new byte[] { 0xfe, 0x03, 0xf0 }, Common.MakeRemoteSupportKey("01020f", "ff01"));
        }

        [Fact]
        public void DatabaseValuesConvertOrFallBack()
        {
            Assert.Equal(12, Common.GetValue<int>("12"));
            Assert.Equal("none", Common.GetValue(DBNull.Value, "none"));
            Assert.Equal(7L, Common.GetValue<long>(null, 7L));
        }

        [Fact]
        public void SerializedDataSetReadsBack()
        {
            var file = Path.Combine(Path.GetTempPath(), "gv-common-" + Guid.NewGuid().ToString("N"));
            try
            {
                var ds = new DataSet("store");
                var table = ds.Tables.Add("items");
                table.Columns.Add("name", typeof(string));
                table.Rows.Add("a");
                table.Rows.Add("b");

                Assert.True(Common.Serialize(file, ds));
                var back = Common.Deserialize<DataSet>(file);

                Assert.Equal(2, back.Tables["items"].Rows.Count);
                Assert.Equal("b", back.Tables["items"].Rows[1]["name"]);
                Assert.Null(Common.Deserialize<DataSet>(file + ".missing"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
