/*
 * A single shared instance loads an RSA key pair from AirConfig on first access, or generates and
 * saves a new pair, and then turns encryption mode on. Outgoing text is AES-encrypted under a
 * fresh random key, and that key is RSA-encrypted with the peer's public key. Both parts are
 * packed with length headers into one string. Incoming packets are unpacked the same way with the
 * local private key, and the JSON helpers wrap and unwrap packets flagged by Common.Encrypted_Key.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Serilog;

namespace GarroVik
{
    public class AirEncryption
    {
        private string _privateKey;    //RSA私钥
        private string _publicKey;     //RSA公钥
        private string _publicKeyMd5;  //RSA公钥MD5
        private bool _blnIsUpdateKey;

        private static AirEncryption _singleton = null;//单例模式
        private static object _lock = new object();

        public string PublicKey             { get { return _publicKey; } }
        public string PublicKeyMd5          { get { return _publicKeyMd5; } }
        public bool IsUpdateKey { get { return _blnIsUpdateKey; } }

        public static AirEncryption ShareInstance => Shares;
        public static AirEncryption Shares
        {
            get
            {
                // The second check inside the lock stops a thread that waited on the lock from
                // creating another instance after the first thread has finished.
                if (_singleton == null)
                {
                    lock (_lock)
                    {
                        if (_singleton == null)
                        {
                            _singleton = new AirEncryption();
                        }
                    }
                }
                return _singleton;
            }
        }

        private AirEncryption()
        {
            _privateKey = "";
            _publicKey = "";
            _publicKeyMd5 = "";
            try
            {
                _privateKey = AirConfig.Shares.PrivateKey;
                _publicKey = AirConfig.Shares.PublicKey;
                // If either half of the pair is missing, both are regenerated and saved, so the
                // saved public key is derived from the saved private key.
                if( _publicKey.IsEmpty() || _privateKey.IsEmpty())
                {
                    _privateKey = RSAEncryption.GenerateRSAKeys();
                    AirConfig.Shares.PrivateKey = _privateKey;
                    _publicKey = RSAEncryption.GetRSAPublicKey(_privateKey);
                    AirConfig.Shares.PublicKey = _publicKey;
                    _blnIsUpdateKey = true;
                }
                _publicKeyMd5 = Common.GetHashString(_publicKey);

                AirConfig.Shares.IsEncryptionMode = true;
            }
            catch (Exception e)
            {
                // Any failure leaves encryption mode off, and fields assigned before the exception
                // keep their values.
                AirConfig.Shares.IsEncryptionMode = false;
                Log.Warning(e, "生成公私钥异常");
            }
        }

        // 加密数据
        public string EncryptData(string content, string publicKeyXml)
        {
            string strEncryption = "";
            try
            {
                // Eight random bytes become a 16-character lowercase hex string, which serves as
                // the per-message AES key text.
                byte[] randomKeyBytes = new byte[8];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomKeyBytes);
                }
                string randomKey = BitConverter.ToString(randomKeyBytes).Replace("-", "").ToLowerInvariant();
                AESHelper aes = new AESHelper(randomKey, Common.AES_KEY);
                string strToRSA = aes.EncryptoToBase64(content);

                string strRandomKeyToRSA = RSAEncryption.EncryptToRSAForJava(publicKeyXml, randomKey);

                // Each length is an Int32 turned into 4 bytes in machine byte order and
                // base64-encoded to exactly 8 characters, so 344 becomes "WAEAAA==" on
                // little-endian. The layout is AES length, RSA length, RSA text, AES text.
                string strRandomKeyToRSALength = Convert.ToBase64String(BitConverter.GetBytes(strRandomKeyToRSA.Length));
                strEncryption = Convert.ToBase64String(BitConverter.GetBytes(strToRSA.Length)) + strRandomKeyToRSALength + strRandomKeyToRSA + strToRSA;
            }
            catch (Exception e)
            {
                Log.Warning(e, "加密数据异常");
            }

            // Returns an empty string if any step throws.
            return strEncryption;
        }

        public string DecrpytData(string data)
        {
            bool blnResult = false;
            return DecrpytData(data, out blnResult);
        }

        // 解密数据
        public string DecrpytData(string data, out bool blnResult)
        {
            string strDecrypt = data;
            blnResult = true;
            try
            {
                // Input of 16 characters or fewer cannot hold both headers, so it is returned
                // unchanged with blnResult still true.
                if (data.Length > 16)
                {
                    // Reads the headers in the order EncryptData writes them: the first 8
                    // characters give the AES text length and the next 8 the RSA text length. The
                    // RSA part starts at offset 16, and the AES part follows it.
                    string strHINTDataToRSALength = data.Substring(0, 8);
                    int strToRSALength = BitConverter.ToInt32(ObjectExtension.FromBase64String(data.Substring(8, 8)), 0);
                    int strHINTDataToRSALengthInt = BitConverter.ToInt32(ObjectExtension.FromBase64String(strHINTDataToRSALength), 0); ;
                    string strDataToRSA = data.Substring(16, strToRSALength);
                    string strHINTData = data.Substring(16 + strToRSALength, strHINTDataToRSALengthInt);

                    AESHelper aes = new AESHelper(RSAEncryption.DecryptRSAFromJava(_privateKey, strDataToRSA), Common.AES_KEY);
                    strDecrypt = aes.Decrypto(strHINTData);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "解密数据异常");
                // On failure the original input is returned, because strDecrypt is replaced only
                // after decryption succeeds.
                blnResult = false;
            }

            return strDecrypt;
        }

        // 制作加密包
        public string MakeEncrpytDataJson(string content, string publicKeyXml, string publickeyMd5)
        {
            // If EncryptData fails, the command field holds an empty string while the flag still
            // reads "1".
            JsonObject jsonObj = new JsonObject
            {
                { Common.Encrypted_Key,                "1"                                                },
                { Common.Public_Key,        publickeyMd5                                              },
                { Common.EncryptedCommand_Key,          EncryptData(content, publicKeyXml)                },
            };

            return JsonParser.SaveString(jsonObj);
        }

        public JsonObject Try2DecodeData(JsonObject dict)
        {
            JsonObject jsonOut = dict;
            if (dict != null && dict.ContainsKey(Common.Encrypted_Key))
            {
                try
                {
                    // Only a flag value of 1 triggers decryption, and any other value returns the
                    // input object unchanged.
                    if (dict.ContainsKey(Common.Encrypted_Key) && dict[Common.Encrypted_Key] as JsonNumber == 1)
                    {
                        string strDecryptData = dict[Common.EncryptedCommand_Key].ToString();
                        strDecryptData = DecrpytData(strDecryptData);
                        // Decrypted text that parses to something other than a JSON object makes
                        // the result null through the as-cast, while a thrown exception keeps the
                        // original dict.
                        jsonOut = JsonParser.ParseJson(strDecryptData) as JsonObject;
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "解密json失败");
                }
            }

            return jsonOut;
        }
    }

}
