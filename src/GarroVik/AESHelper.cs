/*
 * Encrypts UTF-8 text with AES through one shared RijndaelManaged instance and decrypts it back,
 * giving Base64 text or raw bytes. Key and IV come either from ASCII strings or from byte arrays
 * passed to a constructor, and GetLegalKey and GetLegalIV prefer the arrays when they are set. The
 * overloads without explicit keys resolve them and forward to the byte-array versions. Each
 * encrypt or decrypt writes Key, IV and ECB mode onto the shared instance before building a
 * transform, so those settings carry over from one call to the next. Failures inside the crypto
 * steps come back as an empty string or null, not as an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GarroVik
{
    public class AESHelper
    {
        /// <summary>
        /// Single algorithm object, created by the parameterless constructor and reconfigured by
        /// every encrypt and decrypt call.
        /// </summary>
        private SymmetricAlgorithm mobjCryptoService;
        private string _strKey;
        private string _strIV;
        /// <summary>
        /// Raw key and IV from the byte-array constructor. They are null otherwise, and the string
        /// fields are encoded instead.
        /// </summary>
        private byte[] arrKey;
        private byte[] arrIV;

        /// <summary>
        /// Properly initialize the security object. 
        /// 针对 Java 语言加密串的解密进行修改
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strIv"></param>
        public AESHelper(string strKey,string strIv):this()
        {
            // this() has already run, so the algorithm object exists and the empty defaults are
            // replaced here.
            this._strKey  = strKey;
            this._strIV = strIv;
        }
        /// <summary>
        /// 默认构造函数  
        /// </summary>
        public AESHelper()
        {
            _strKey = "";
            _strIV = "";
            mobjCryptoService = new RijndaelManaged();
        }

        /// <summary>
        /// 使用字节数组形式的密钥和偏移量
        /// </summary>
        /// <param name="keyBytes"></param>
        /// <param name="arrIV"></param>
        public AESHelper(byte[] keyBytes, byte[] arrIV):this()
        {
            this.arrKey = keyBytes;
            this.arrIV = arrIV;
        }

        /// <summary>
        /// ASCII-encodes the key string at one byte per character. A 16, 24 or 32 character key
        /// gives a 128, 192 or 256 bit AES key, and other lengths make the Key setter throw.
        /// </summary>
        private byte[] GetLegalKey()
        {
            if(arrKey != null)
            {
                return arrKey;
            }
            string Key = _strKey;
            return Encoding.ASCII.GetBytes(Key);
        }

        private byte[] GetLegalKeyFromString(string strKey)
        {
            string Key = strKey;
            return Encoding.ASCII.GetBytes(Key);
        }

        private byte[] GetLegalIV()
        {
            if (arrIV != null)
            {
                return arrIV;
            }
            string IV = _strIV;
            return Encoding.ASCII.GetBytes(IV);
        }

        private byte[] GetLegalIVFromString(string strIV)
        {
            string IV = strIV;
            return Encoding.ASCII.GetBytes(IV);
        }

        /// <summary>  
        /// Encrypt some text and return it as a Base64 string.  
        /// </summary>  
        /// <param name="Source"></param>  
        /// <returns></returns>  
        public String EncryptoToBase64(string Source)
        {
            try
            {
                byte[] bIn = Encoding.UTF8.GetBytes(Source);
                MemoryStream msOut = new MemoryStream();
                // A key or IV of the wrong length throws here and lands in the catch, giving an
                // empty result.
                mobjCryptoService.Key = GetLegalKey();
                mobjCryptoService.IV = GetLegalIV();
                mobjCryptoService.Mode = CipherMode.ECB;
                mobjCryptoService.Padding = PaddingMode.PKCS7;
                ICryptoTransform desEncrypt = mobjCryptoService.CreateEncryptor();
                CryptoStream cs = new CryptoStream(msOut, desEncrypt, CryptoStreamMode.Write);
                //将字节流中的所有数据写入加密流并刷新流
                cs.Write(bIn, 0, bIn.Length);
                // FlushFinalBlock writes the last PKCS7-padded block. Without it the output would
                // lack its final block and could not be decrypted.
                cs.FlushFinalBlock();

                msOut.Close();
                // ToArray still works after Close on a MemoryStream. For example, 5 input bytes
                // pad to one 16-byte block, which Base64 renders as 24 characters.
                return Convert.ToBase64String(msOut.ToArray());
            }
            catch
            {

            }
            return "";
            
        }

        /// <summary>
        /// AES加密为字节流。
        /// </summary>
        /// <param name="value"></param>
        /// <param name="keyAry"></param>
        /// <param name="ivAry"></param>
        /// <returns></returns>
        public byte[] EncryptoToBytes(string value,byte[] keyAry,byte[] ivAry)
        {
            try
            {
                byte[] bIn = Encoding.UTF8.GetBytes(value);
                MemoryStream msOut = new MemoryStream();
                mobjCryptoService.Key = keyAry;// 密钥
                mobjCryptoService.IV = ivAry;// 偏移量
                // Padding is not set here, so it keeps whatever the shared instance last had.
                // RijndaelManaged starts with PKCS7.
                mobjCryptoService.Mode = CipherMode.ECB;
                ICryptoTransform desEncrypt = mobjCryptoService.CreateEncryptor();
                CryptoStream cs = new CryptoStream(msOut, desEncrypt, CryptoStreamMode.Write);
                //将字节流中的所有数据写入加密流并刷新流
                cs.Write(bIn, 0, bIn.Length);
                cs.FlushFinalBlock();
                msOut.Close();
                return msOut.ToArray();
            }
            catch
            {

            }
            // Failure returns null here, not the empty string that the Base64 variant returns.
            return null;
        }

        /// <summary>
        /// AES加密为字节流
        /// </summary>
        /// <param name="value"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public byte[] EncryptoToBytes(string value, string key, string iv)
        {
            // Key and IV strings are ASCII-encoded the same way as the stored ones, then passed to
            // the byte-array overload.
            byte[] keyAry = GetLegalKeyFromString(key);
            byte[] ivAry = GetLegalIVFromString(iv);
            return EncryptoToBytes(value, keyAry, ivAry);
        }

        public byte[] EncryptoToBytes(string value)
        {
            byte[] keyAry = GetLegalKey();
            byte[] ivAry = GetLegalIV();
            return EncryptoToBytes(value, keyAry, ivAry);
        }

        /// <summary>  
        /// Decipher a Base64 string and output it as a string  
        /// </summary>  
        /// <param name="value"></param>  
        /// <returns></returns>  
        public string Decrypto(string value)
        {
            // Base64 decoding happens outside any try, so malformed input throws FormatException
            // to the caller instead of returning an empty string.
            byte[] inputByteArray = Convert.FromBase64String(value);
            byte[] keyAry = GetLegalKey();
            byte[] ivAry = GetLegalIV();
            return Decrypto(inputByteArray, keyAry, ivAry);
        }

        /// <summary>
        /// AES解密字符串
        /// </summary>
        /// <param name="value"></param>
        /// <param name="keyAry"></param>
        /// <param name="ivAry"></param>
        /// <returns></returns>
        public string Decrypto(byte[] value, byte[] keyAry, byte[] ivAry)
        {
            try
            {
                MemoryStream ms = new MemoryStream(value, 0, value.Length);
                mobjCryptoService.Key = keyAry;
                mobjCryptoService.IV = ivAry;
                mobjCryptoService.Mode = CipherMode.ECB;
                ICryptoTransform desEncrypt = mobjCryptoService.CreateDecryptor();
                // The reader decodes with UTF-8 by default, which matches the encoding used on
                // encrypt. A wrong key usually shows up as a padding error while reading, and the
                // catch turns that into an empty string.
                StreamReader decrypReader = new StreamReader(new CryptoStream(ms, desEncrypt, CryptoStreamMode.Read));
                return decrypReader.ReadToEnd();
            }
            catch
            {
                
            }
            return "";
        }

        public string Decrypto(byte[] value)
        {
            byte[] keyAry = GetLegalKey();
            byte[] ivAry = GetLegalIV();
            return Decrypto(value, keyAry, ivAry);
        }
    }
}
