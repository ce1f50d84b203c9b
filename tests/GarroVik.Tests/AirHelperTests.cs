using System.Text;
using GarroVik;
using GarroVikBusiness;
using Xunit;

namespace GarroVik.Tests
{
    public class AirHelperTests
    {
        static readonly byte[] Key = Encoding.ASCII.GetBytes("k3y!Biz8");

        [Fact]
        public void EncryptedTextDecryptsBackWithTheSameKey()
        {
            const string text = "{\"account_id\":\"42\",\"name\":\"设备 #1\"}";
            string cipher = AirHelper.GetEncryptString(text, Key);

            Assert.NotEqual("", cipher);
            Assert.NotEqual(text, cipher);
            Assert.Matches("^[0-9a-f]+$", cipher);
            Assert.Equal(text, AirHelper.GetDecryptString(cipher, Key));
        }

        [Fact]
        public void UpperCasedCipherStillDecrypts()
        {
            string cipher = AirHelper.GetEncryptString("q=1&b=2", Key).ToUpper();
            Assert.Equal("q=1&b=2", AirHelper.GetDecryptString(cipher, Key));
        }

        [Fact]
        public void WithoutAKeyNothingIsEncryptedAndTextComesBackUnchanged()
        {
            Assert.Equal("", AirHelper.GetEncryptString("secret", null));
            Assert.Equal("plain reply", AirHelper.GetDecryptString("plain reply", null));
        }

        [Fact]
        public void AWrongKeyLeavesTheTextAsItCame()
        {
            string cipher = AirHelper.GetEncryptString("hello", Key);
            bool decrypted;
            string result = AirHelper.GetDecryptString(cipher, out decrypted, Encoding.ASCII.GetBytes("otherKey"));
            Assert.NotEqual("hello", result);
            if (!decrypted)
            {
                Assert.Equal(cipher, result);
            }
        }

        [Fact]
        public void FormBodyCarriesTheCipherAsQ()
        {
            string body = Encoding.UTF8.GetString(AirHelper.GetEncryptArrayForParamQ("{}", Key));
            Assert.StartsWith("q=", body);
            Assert.Equal("{}", AirHelper.GetDecryptString(body.Substring(2), Key));
        }
    }
}
