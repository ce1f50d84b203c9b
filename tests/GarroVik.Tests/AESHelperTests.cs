using GarroVik;
using Xunit;

namespace GarroVik.Tests
{
    public class AESHelperTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBack()
        {
            var aes = new AESHelper("0123456789abcdef", "fedcba9876543210");
            string cipher = aes.EncryptoToBase64("GarroVik 设备 #1");
            Assert.NotEqual("", cipher);
            Assert.NotEqual("GarroVik 设备 #1", cipher);
            Assert.Equal("GarroVik 设备 #1", aes.Decrypto(cipher));
        }
    }
}
