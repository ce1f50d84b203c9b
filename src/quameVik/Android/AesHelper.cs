/*
 * Encrypts and decrypts text with a RijndaelManaged instance in CBC mode, using key and IV strings
 * given to the constructor. Encrypto turns UTF-8 text into Base64 ciphertext, and Decrypto
 * reverses it. Each call sets Key, IV and Mode on the shared instance again before it builds a
 * transform.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace quameVik.Android
{
	public class AESHelper
	{
		private SymmetricAlgorithm mobjCryptoService;
		private string Key;

		private string IV;

		/// <summary>
		/// The strings are only stored here. A key or IV of invalid length throws only at the first
		/// Encrypto or Decrypto call, when its bytes are assigned.
		/// </summary>
		public AESHelper(string strKey, string strIv)
		{
			mobjCryptoService = new RijndaelManaged();
			Key = "";
			IV = "";
			Key = strKey;
			IV = strIv;
		}

		/// <summary>
		/// ASCII gives one byte per character, so a 16-character key yields a 16-byte (128-bit)
		/// key.
		/// </summary>
		private byte[] GetLegalKey()
		{
			return Encoding.ASCII.GetBytes(Key);
		}

		private byte[] GetLegalIV()
		{
			return Encoding.ASCII.GetBytes(IV);
		}

		public string Encrypto(string Source)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(Source);
			MemoryStream memoryStream = new MemoryStream();
			mobjCryptoService.Key = GetLegalKey();
			mobjCryptoService.IV = GetLegalIV();
			mobjCryptoService.Mode = CipherMode.CBC;
			ICryptoTransform transform = mobjCryptoService.CreateEncryptor();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			cryptoStream.Write(bytes, 0, bytes.Length);
			// FlushFinalBlock writes the padded last block; for example, 5 input bytes become 16
			// cipher bytes, which are 24 Base64 characters.
			cryptoStream.FlushFinalBlock();
			memoryStream.Close();
			return Convert.ToBase64String(memoryStream.ToArray());
		}

		public string Decrypto(string Source)
		{
			byte[] buffer = Convert.FromBase64String(Source);
			MemoryStream stream = new MemoryStream(buffer, 0, buffer.Length);
			mobjCryptoService.Key = GetLegalKey();
			mobjCryptoService.IV = GetLegalIV();
			mobjCryptoService.Mode = CipherMode.CBC;
			ICryptoTransform transform = mobjCryptoService.CreateDecryptor();
			// StreamReader decodes the plaintext as UTF-8, matching the encoding used in Encrypto.
			return new StreamReader(new CryptoStream(stream, transform, CryptoStreamMode.Read)).ReadToEnd();
		}
	}
}
