using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarroVik
{
    /// <summary>
    /// RSA between this program and the phone's Java side. The private key stays here as .NET key
    /// XML; public keys travel as Java writes them, Base64 of the X.509 SubjectPublicKeyInfo (an
    /// XML public key is accepted too). Text goes as UTF-8 with PKCS#1 v1.5 padding, Java's
    /// default for "RSA", and the cipher text as Base64.
    /// </summary>
    public static class RSAEncryption
    {
        private const int KeySize = 2048;

        private static readonly byte[] RsaAlgorithm = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

        public static string GenerateRSAKeys()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(KeySize))
            {
                rsa.PersistKeyInCsp = false;
                return rsa.ToXmlString(true);
            }
        }

        public static string GetRSAPublicKey(string privateKeyXml)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.PersistKeyInCsp = false;
                rsa.FromXmlString(privateKeyXml);
                RSAParameters p = rsa.ExportParameters(false);
                byte[] key = Der(0x30, Der(0x02, Unsigned(p.Modulus)), Der(0x02, Unsigned(p.Exponent)));
                byte[] bits = new byte[key.Length + 1];
                Buffer.BlockCopy(key, 0, bits, 1, key.Length);
                return Convert.ToBase64String(Der(0x30, RsaAlgorithm, Der(0x03, bits)));
            }
        }

        public static string EncryptToRSAForJava(string publicKey, string content)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.PersistKeyInCsp = false;
                if (publicKey.TrimStart().StartsWith("<", StringComparison.Ordinal))
                {
                    rsa.FromXmlString(publicKey);
                }
                else
                {
                    rsa.ImportParameters(ReadPublicKey(Convert.FromBase64String(publicKey)));
                }
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(content), false));
            }
        }

        public static string DecryptRSAFromJava(string privateKeyXml, string content)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.PersistKeyInCsp = false;
                rsa.FromXmlString(privateKeyXml);
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(content), false));
            }
        }

        /// <summary>
        /// Modulus and exponent from a DER SubjectPublicKeyInfo, or from a bare PKCS#1 RSAPublicKey.
        /// </summary>
        private static RSAParameters ReadPublicKey(byte[] der)
        {
            int pos = 0;
            ReadHeader(der, ref pos, 0x30);
            if (der[pos] == 0x30)
            {
                int algorithm = ReadHeader(der, ref pos, 0x30);
                pos += algorithm;
                ReadHeader(der, ref pos, 0x03);
                pos++;
                ReadHeader(der, ref pos, 0x30);
            }
            RSAParameters p = new RSAParameters();
            p.Modulus = ReadInteger(der, ref pos);
            p.Exponent = ReadInteger(der, ref pos);
            return p;
        }

        private static byte[] ReadInteger(byte[] der, ref int pos)
        {
            int length = ReadHeader(der, ref pos, 0x02);
            int skip = 0;
            while (skip < length - 1 && der[pos + skip] == 0)
            {
                skip++;
            }
            byte[] result = new byte[length - skip];
            Buffer.BlockCopy(der, pos + skip, result, 0, result.Length);
            pos += length;
            return result;
        }

        private static int ReadHeader(byte[] der, ref int pos, byte tag)
        {
            if (der[pos++] != tag)
            {
                throw new CryptographicException("not an RSA public key");
            }
            int length = der[pos++];
            if (length > 0x80)
            {
                int count = length - 0x80;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | der[pos++];
                }
            }
            return length;
        }

        private static byte[] Unsigned(byte[] value)
        {
            if (value[0] < 0x80)
            {
                return value;
            }
            byte[] result = new byte[value.Length + 1];
            Buffer.BlockCopy(value, 0, result, 1, value.Length);
            return result;
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            MemoryStream body = new MemoryStream();
            foreach (byte[] part in parts)
            {
                body.Write(part, 0, part.Length);
            }
            int length = (int)body.Length;
            MemoryStream result = new MemoryStream();
            result.WriteByte(tag);
            if (length < 0x80)
            {
                result.WriteByte((byte)length);
            }
            else
            {
                byte[] digits = BitConverter.GetBytes(length);
                int count = length > 0xFFFF ? 3 : (length > 0xFF ? 2 : 1);
                result.WriteByte((byte)(0x80 | count));
                for (int i = count - 1; i >= 0; i--)
                {
                    result.WriteByte(digits[i]);
                }
            }
            body.WriteTo(result);
            return result.ToArray();
        }
    }
}
