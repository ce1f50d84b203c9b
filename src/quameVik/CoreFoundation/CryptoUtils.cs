/*
 * Hides a byte array behind an 8-byte header. A random 8-byte factor is XORed cyclically over the
 * data, and the factor itself, DES-encrypted as one block with the given key and the shared IV,
 * becomes the first 8 bytes. Decrypt reverses this: it decrypts the header to get the factor back,
 * then XORs the remaining bytes with it. Overloads without an out factor simply discard it, and
 * the methods with try blocks log exceptions instead of throwing them.
 */
using System;
using System.Security.Cryptography;

namespace quameVik.CoreFoundation
{
	public static class CryptoUtils
	{
		/// <summary>
		/// Used by both encryption and decryption, which must agree on it for the header to decrypt
		/// back to the same factor.
		/// </summary>
		private static readonly byte[] DesIV = new byte[8];

		public static byte[] Encrypt(byte[] desKey, byte[] input)
		{
			byte[] factor;
			return Encrypt(desKey, input, out factor);
		}

		/// <summary>
		/// Output is the input length plus 8. For example, 10 input bytes give 18 output bytes, and
		/// input[8] is XORed with factor[0] again once the index wraps.
		/// </summary>
		public static byte[] Encrypt(byte[] desKey, byte[] input, out byte[] factor)
		{
			byte[] output = null;
			factor = null;
			try
			{
				if (input == null)
				{
					throw new ArgumentNullException("input");
				}
				factor = CreateFactor();
				int length = input.Length;
				output = new byte[length + 8];
				int factorIndex = 0;
				int inputIndex = 0;
				int outputIndex = 8;
				while (inputIndex < length)
				{
					output[outputIndex] = (byte)(input[inputIndex] ^ factor[factorIndex]);
					if (++factorIndex == 8)
					{
						factorIndex = 0;
					}
					inputIndex++;
					outputIndex++;
				}
				using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
				{
					using (ICryptoTransform transform = des.CreateEncryptor(desKey, DesIV))
					{
						// Puts the encrypted factor into output[0..8], the slots the XOR loop left
						// empty.
						transform.TransformBlock(factor, 0, 8, output, 0);
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is logged but not rethrown, so a null input returns null.
				Common.LogException(ex.ToString(), "Encrypt");
			}
			return output;
		}

		/// <summary>
		/// Builds the same layout as Encrypt, but the caller supplies the factor, and errors reach
		/// the caller as exceptions.
		/// </summary>
		public static byte[] EncryptWithFactor(byte[] desKey, byte[] input, byte[] factor)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			if (factor == null)
			{
				throw new ArgumentNullException("factor");
			}
			if (factor.Length != 8)
			{
				throw new ArgumentException($"Invalid Factor Length [{factor.Length}]");
			}
			int length = input.Length;
			byte[] output = new byte[length + 8];
			int factorIndex = 0;
			int inputIndex = 0;
			int outputIndex = 8;
			while (inputIndex < length)
			{
				output[outputIndex] = (byte)(input[inputIndex] ^ factor[factorIndex]);
				if (++factorIndex == 8)
				{
					factorIndex = 0;
				}
				inputIndex++;
				outputIndex++;
			}
			using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
			{
				using (ICryptoTransform transform = des.CreateEncryptor(desKey, DesIV))
				{
					transform.TransformBlock(factor, 0, 8, output, 0);
				}
			}
			return output;
		}

		public static byte[] Decrypt(byte[] desKey, byte[] input)
		{
			byte[] factor;
			return Decrypt(desKey, input, out factor);
		}

		public static byte[] Decrypt(byte[] desKey, byte[] input, out byte[] factor)
		{
			byte[] output = null;
			factor = null;
			try
			{
				if (input == null)
				{
					throw new ArgumentNullException("input");
				}
				int length = input.Length;
				if (length < 8)
				{
					throw new ArgumentException($"Invalid Data Length [{input.Length}] < {8}");
				}
				byte[] encryptedFactor = new byte[8];
				Buffer.BlockCopy(input, 0, encryptedFactor, 0, 8);
				using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
				{
					// With Zeros padding, this single-block TransformBlock writes its 8 bytes at
					// once instead of holding them back as a possible padded final block.
					des.Padding = PaddingMode.Zeros;
					using (ICryptoTransform transform = des.CreateDecryptor(desKey, DesIV))
					{
						factor = new byte[8];
						transform.TransformBlock(encryptedFactor, 0, 8, factor, 0);
					}
				}
				// An input of exactly 8 bytes gives an empty array.
				output = new byte[length - 8];
				int factorIndex = 0;
				int inputIndex = 8;
				int outputIndex = 0;
				while (inputIndex < length)
				{
					output[outputIndex] = (byte)(input[inputIndex] ^ factor[factorIndex]);
					if (++factorIndex == 8)
					{
						factorIndex = 0;
					}
					inputIndex++;
					outputIndex++;
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "Encrypt");
			}
			return output;
		}

		/// <summary>
		/// Folds the 16 GUID bytes into 8 by XORing the first half with the second.
		/// </summary>
		private static byte[] CreateFactor()
		{
			byte[] factor = new byte[8];
			byte[] guidBytes = Guid.NewGuid().ToByteArray();
			Buffer.BlockCopy(guidBytes, 0, factor, 0, 8);
			for (int i = 0; i < 8; i++)
			{
				factor[i] ^= guidBytes[8 + i];
			}
			return factor;
		}
	}
}
