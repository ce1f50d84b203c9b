/*
 * Keeps one RSA key pair per process and uses it for hybrid encryption with the phone. The private
 * constructor loads the pair from AirConfig, or makes and saves a new one, and sets AirConfig's
 * encryption mode to match. EncryptData seals content under a fresh AES key that is itself
 * RSA-encrypted with the phone's public key. DecrpytData undoes that framing with this side's
 * private key. MakeEncrpytDataJson and Try2DecodeData wrap and unwrap the same payload in a JSON
 * envelope marked by etype.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GarroVik
{
	public class AirEncryption
	{
		#region 单列

		private static AirEncryption mInstance = null;
		private static object locker = new object();

		#endregion

		#region 属性

		private string mPrivateKey = "";
		private string mPublicKey = "";
		private string mPublicKeyMd5 = "";
		/// <summary>
		/// Set only when a new key pair had to be generated, so callers can tell that the stored
		/// keys were replaced.
		/// </summary>
		private bool mIsUpdateKey = false;

		public string PublicKey
		{
			get { return mPublicKey; }
		}

		public string PublicKeyMd5
		{
			get { return mPublicKeyMd5; }
		}

		public bool IsUpdateKey
		{
			get { return mIsUpdateKey; }
		}

		#endregion

		#region 实例

		public static AirEncryption ShareInstance
		{
			get
			{
				// Double-checked locking: the second null test inside the lock stops two threads
				// that both passed the first test from each building an instance.
				if (mInstance == null)
				{
					lock (locker)
					{
						if (mInstance == null)
						{
							mInstance = new AirEncryption();
						}
					}
				}

				return mInstance;
			}
		}

		private AirEncryption()
		{
			try
			{
				mPrivateKey = AirConfig.ShareInstance.PrivateKey;
				mPublicKey = AirConfig.ShareInstance.PublicKey;
				
				// If either half of the stored pair is missing, both halves are regenerated
				// together so the public key matches the private one.
				if (mPublicKey.IsEmpty() || mPrivateKey.IsEmpty())
				{
					//生成RSA密钥
					mPrivateKey = RSAEncryption.GenerateRSAKeys();
					AirConfig.ShareInstance.PrivateKey = mPrivateKey;
					
					//从私钥获取公钥
					mPublicKey = RSAEncryption.GetRSAPublicKey(mPrivateKey);
					AirConfig.ShareInstance.PublicKey = mPublicKey;

					mIsUpdateKey = true;
				}

				mPublicKeyMd5 = Common.GetHashString(mPublicKey);
				AirConfig.ShareInstance.IsEncryptionMode = true;
			}
			catch (Exception ex)
			{
				// Any failure while loading or generating keys turns encryption mode off instead
				// of throwing out of the singleton getter.
				AirConfig.ShareInstance.IsEncryptionMode = false;
				Log.Warning(ex, "AirEncryption");
			}
		}

		#endregion

		#region 加密/解密

		/// <summary>
		/// 数据加密
		/// </summary>
		/// <param name="content">需要加密的数据</param>
		/// <param name="publicKeyXml">手机端的公钥</param>
		/// <returns></returns>
		public string EncryptData(string content, string publicKeyXml)
		{
			string result = "";

			try
			{
				// A 32-byte random seed is encoded and hashed, and the first 16 characters of the
				// hash become this message's AES key, so each call uses a new key.
				byte[] seed = new byte[32];
				using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				{
					rng.GetBytes(seed);
				}
				string totalContent = Common.GetHashString(Convert.ToBase64String(seed));
				string publicKeyRandom = totalContent.Substring(0, 16);
				string encryptText = new AESHelper(publicKeyRandom, Common.AES_KEY).EncryptoToBase64(content);
				string encryptPublicKey = RSAEncryption.EncryptRSAToJava(publicKeyXml, publicKeyRandom);
				// BitConverter gives 4 bytes for an int, and Base64 turns them into exactly 8
				// characters. Two such fields make the 16-character header that DecrpytData reads.
				// For example, an RSA part of 172 characters and text of 44 give a 232-character
				// result.
				string lengthPublicKey = Convert.ToBase64String(BitConverter.GetBytes(encryptPublicKey.Length));
				
				// Layout: text length, key length, RSA-encrypted key, then AES text. On any
				// exception the method returns an empty string.
				result = Convert.ToBase64String(BitConverter.GetBytes(encryptText.Length)) + lengthPublicKey + encryptPublicKey + encryptText;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirEncryption.EncryptData");
			}
			
			return result;
		}

		/// <summary>
		/// 数据解密
		/// </summary>
		/// <param name="data">待解密数据</param>
		/// <returns></returns>
		public string DecrpytData(string data)
		{
			bool b;
			return DecrpytData(data, out b);
		}

		public string DecrpytData(string data, out bool blnResult)
		{
			// Input of 16 characters or fewer comes back unchanged with blnResult true. On failure
			// the original data comes back with blnResult false.
			string strResult = data;
			blnResult = true;

			try
			{
				if (data.Length > 16)
				{
					string textLengthTmp = data.Substring(0, 8);
					int publicKeyLength = BitConverter.ToInt32((data.Substring(8, 8)).FromBase64String(), 0);
					int textLength = BitConverter.ToInt32(textLengthTmp.FromBase64String(), 0);

					string publicKeyText = data.Substring(16, publicKeyLength);
					string text = data.Substring(16 + publicKeyLength, textLength);

					// The RSA part yields the AES key that EncryptData chose, and that key then
					// decrypts the text.
					strResult = new AESHelper(RSAEncryption.DecryptRSAFromJava(mPrivateKey, publicKeyText), Common.AES_KEY).Decrypto(text);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirEncryption.DecrpytData");
				blnResult = false;
			}

			return strResult;
		}

		/// <summary>
		/// 生成加密后的数据包
		/// </summary>
		/// <returns>The encrpyt data json.</returns>
		public string MakeEncrpytDataJson(string content, string publicKeyXml, string publickeyMd5)
		{
			JsonObject result = new JsonObject();

			result.Add("etype", "1");
			result.Add("pkey", publickeyMd5);
			result.Add("d", EncryptData(content, publicKeyXml));

			return JsonParser.SaveString(result);
		}

		/// <summary>
		/// 尝试解密消息内容
		/// </summary>
		/// <param name="dict">Dict.</param>
		public JsonObject Try2DecodeData(JsonObject dict)
		{
			JsonObject result = dict;

			if (dict == null || !dict.ContainsKey("etype"))
			{
				return result;
			}

			try
			{
				if (dict.ContainsKey("etype") && dict["etype"] as JsonNumber == 1)
				{
					string content = dict["d"].ToString();
					content = DecrpytData(content);
					// If the decrypted text does not parse to a JSON object, the cast gives null.
					// If an exception is thrown, the original dictionary is returned.
					result = JsonParser.ParseJson(content) as JsonObject;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirEncryption.Try2DecodeData");
			}
			return result;
		}

		#endregion
	}
}
