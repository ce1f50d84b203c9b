/*
 * Encrypts and decrypts byte arrays with a 16-byte key, using a 64-bit block cipher of 16 rounds
 * (Encipher/Decipher) chained over 8-byte blocks. QQ_Encrypt builds a plaintext stream and feeds
 * it to Encrypt8Bytes one block at a time: a header byte whose low 3 bits give the random fill
 * length, that many random bytes, two more random bytes, the data and trailing zeros. QQ_Decrypt
 * reverses this with Decrypt8Bytes and checks the zeros. All working state (block buffers,
 * positions and the key copy) lives in instance fields that each public call resets, so calls on
 * one instance must not overlap.
 */
using System;
using System.Security.Cryptography;

namespace quameVik.CoreFoundation
{
    public class QQCrypt
    {
        /// <summary>
        /// Shared by all instances; each Rand call draws 4 bytes from it.
        /// </summary>
        private static readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

        public QQCrypt()
        {
            // The key buffer stays 16 bytes for the instance's lifetime; each public call copies
            // its key into it.
            _kKey = new byte[16];
        }

        // 把32位整数按小端写入数组
        private byte[] WriteInt(byte[] array, int pos, long val)
        {
            // Leaves the array unchanged when fewer than 4 bytes remain after pos. Writing
            // 0x01020304 at pos 0 gives 04 03 02 01.
            if (pos + 4 > array.Length)
            { return array; }

            array[pos + 3] = (byte)((val & 0xFF000000) >> 24);
            array[pos + 2] = (byte)((val & 0xFF0000) >> 16);
            array[pos + 1] = (byte)((val & 0xFF00) >> 8);
            array[pos] = (byte)(val & 0xFF);

            array[pos] &= (0xFF);
            array[pos + 1] &= (0xFF);
            array[pos + 2] &= (0xFF);
            array[pos + 3] &= (0xFF);
            return array;
        }

        // 从数组中按小端读出32位整数
        private long ReadInt(long val, byte[] array, int pos)
        {
            if (pos + 4 > array.Length)
            { return val; }
            long tmp,
              val1 = array[pos + 3] << 24,
              val2 = array[pos + 2] << 16,
              val3 = array[pos + 1] << 8,
              val4 = array[pos];
            tmp = val1 | val2 | val3 | val4;

            return (tmp) & 0xffffffffL;
        }

        // 按大端取出无符号整数
        private long GetUnsignedInt(byte[] in_buf, int startpos, int maxdwlen)
        {
            // Reads up to 8 bytes big-endian from startpos, so bytes 01 02 03 04 with maxdwlen 4
            // give 0x01020304.
            long val = 0;
            int pos,
                len;

            if (maxdwlen > 8)
            { len = startpos + 8; }
            else
            { len = startpos + maxdwlen; }
            for (pos = startpos; pos < len; pos++)
            {
                val <<= 8;
                val |= ((in_buf[pos] & 0xFF));
            }
            // Folds any bits above 32 into the low word (& binds tighter than |). With the 4-byte
            // reads used here the high part is always 0, so this returns the plain 32-bit value.
            val = val & 0xFFFFFFFFL | val >> 32;
            return val;
        }

        private long Rand()
        {
            byte[] bytes = new byte[4];
            _random.GetBytes(bytes);
            // Clearing the sign bit keeps the result in 0..2^31-1; callers then mask it down to
            // one byte.
            return BitConverter.ToInt32(bytes, 0) & 0x7FFFFFFF;
        }

        // 8字节的解密
        private byte[] Decipher(byte[] in_buff, byte[] pKey, long pos)
        {
            long y, z, sum;
            byte[] buf = new byte[3 * 8];
            byte[] buf2 = new byte[8];

            // Short input or a key under 16 bytes returns 8 zero bytes rather than throwing.
            if (in_buff.Length < 8) {
                return buf2;
            }

            if (pKey.Length < 16) {
                return buf2;
            }

            // 0x9E3779B9 × 16, truncated to 32 bits, is 0xE3779B90: the value sum reaches after
            // Encipher's 16 rounds. This lets the rounds run backwards.
            sum = 0xE3779B90;
            sum &= 0xffffffffL;

            long DELTA = 0x9E3779B9;
            DELTA &= 0xffffffffL;

            y = GetUnsignedInt(in_buff, (int)pos, 4);
            z = GetUnsignedInt(in_buff, (int)pos + 4, 4);
            // 取出密钥
            long k0, k1, k2, k3;
            k0 = GetUnsignedInt(pKey, 0, 4);
            k1 = GetUnsignedInt(pKey, 4, 4);
            k2 = GetUnsignedInt(pKey, 8, 4);
            k3 = GetUnsignedInt(pKey, 12, 4);
            for (int i = 1; i <= 16; i++)
            {
                // z is undone before y, the reverse of Encipher's order. Every step is masked to
                // 32 bits, because long arithmetic would otherwise keep carries and borrows.
                z -= ((y << 4) + k2) ^ (y + sum) ^ ((y >> 5) + k3);
                z &= 0xffffffffL;
                y -= ((z << 4) + k0) ^ (z + sum) ^ ((z >> 5) + k1);
                y &= 0xffffffffL;
                sum -= DELTA;
                sum &= 0xffffffffL;
            }

            // 字节交换.
            buf = WriteInt(buf, 0, y);
            buf = WriteInt(buf, 4, z);
            // WriteInt stored y and z little-endian; the swap emits each word big-endian, the same
            // order GetUnsignedInt reads. For y = 0x01020304 the first four output bytes are 01 02
            // 03 04.
            buf2[0] = buf[3];
            buf2[1] = buf[2];
            buf2[2] = buf[1];
            buf2[3] = buf[0];
            buf2[4] = buf[7];
            buf2[5] = buf[6];
            buf2[6] = buf[5];
            buf2[7] = buf[4];
            return buf2;
        }

        // 解密函数
        private byte[] Decipher(byte[] in_buff, byte[] pKey)
        {
            return Decipher(in_buff, pKey, 0L);
        }

        // 8字节的加密
        private byte[] Encipher(byte[] in_buff, byte[] pKey, long pos)
        {
            long DELTA = 0x9E3779B9;
            DELTA &= 0xffffffffL;

            byte[] buf2 = new byte[8];
            byte[] buf = new byte[3 * 8];

            if (in_buff.Length < 8) {
                return buf2;
            }

            if (pKey.Length < 16) {
                return buf2;
            }

            long sum = 0;

            long y = 0,
                    z = 0;
            // 取出密钥的
            long k0 = 0,
                    k1 = 0,
                    k2 = 0,
                    k3 = 0;
            y = GetUnsignedInt(in_buff, (int)pos, 4);
            z = GetUnsignedInt(in_buff, (int)pos + 4, 4);
            k0 = GetUnsignedInt(pKey, 0, 4);
            k1 = GetUnsignedInt(pKey, 4, 4);
            k2 = GetUnsignedInt(pKey, 8, 4);
            k3 = GetUnsignedInt(pKey, 12, 4);

            for (int i = 1; i <= 16; i++)
            {
                // sum advances before each round, so the first round already uses DELTA.
                sum += DELTA;
                sum &= 0xffffffffL;
                y += ((z << 4) + k0) ^ (z + sum) ^ ((z >> 5) + k1);
                y &= 0xffffffffL;
                z += ((y << 4) + k2) ^ (y + sum) ^ ((y >> 5) + k3);
                z &= 0xffffffffL;
            }
            // 字节交换.
            buf = WriteInt(buf, 0, y);
            buf = WriteInt(buf, 4, z);
            buf2[0] = buf[3];
            buf2[1] = buf[2];
            buf2[2] = buf[1];
            buf2[3] = buf[0];
            buf2[4] = buf[7];
            buf2[5] = buf[6];
            buf2[6] = buf[5];
            buf2[7] = buf[4];
            return buf2;
        }

        // 加密函数
        private byte[] Encipher(byte[] in_buff, byte[] pKey)
        {
            return Encipher(in_buff, pKey, 0L);
        }

        // 加密一个8字节的块
        private void Encrypt8Bytes()
        {
            // Chaining: the block is XORed with the previous cipher block (or, for the first
            // block, with the zeroed _arrayPrevPlain), enciphered, and the result XORed with the
            // previous block's enciphered input.
            _dwPos = 0;
            while (_dwPos <= 7)
            {
                if (_bHeader)
                {
                    _arrayPlain[_dwPos] = (byte)(_arrayPlain[_dwPos] ^ _arrayPrevPlain[_dwPos]);
                }
                else
                {
                    _arrayPlain[_dwPos] = (byte)(_arrayPlain[_dwPos] ^ _arrayOut[_dwPrevCryptPos + _dwPos]);
                }
                _dwPos++;
            }

            byte[] cryptBuffer = Encipher(_arrayPlain, _kKey);

            for (int i = 0; i <= 7; i++)
            {
                _arrayOut[_dwCryptPos + i] = cryptBuffer[i];
            }

            _dwPos = 0;
            while (_dwPos <= 7)
            {
                // _arrayPrevPlain still holds the previous block's pre-encipher input here; it is
                // replaced only after this XOR.
                _arrayOut[_dwCryptPos + _dwPos] = (byte)(_arrayOut[_dwCryptPos + _dwPos] ^ _arrayPrevPlain[_dwPos]);
                _dwPos++;
            }
            // Stores this block's enciphered input for the next block; _dwPrevCryptPos marks where
            // its cipher text sits in _arrayOut.
            _arrayPlain.CopyTo(_arrayPrevPlain, 0);
            _dwPrevCryptPos = _dwCryptPos;
            _dwCryptPos += 8;
            _dwPos = 0;
            _bHeader = false;
        }

        // 解密一个8字节的块
        private bool Decrypt8Bytes(byte[] arrayIn, long offset)
        {
            // XORs the next cipher block into the previous enciphered input and deciphers it,
            // which recovers this block's enciphered input. The caller then XORs that with the
            // previous cipher block to get plaintext.
            _dwPos = 0;
            while (_dwPos <= 7)
            {
                // When the next block would run past the input, it returns true without
                // deciphering or advancing.
                if (offset + _dwContextStart + _dwPos > arrayIn.Length - 1)
                {
                    return true;
                }
                _arrayPrevPlain[_dwPos] = (byte)(_arrayPrevPlain[_dwPos] ^ arrayIn[offset + _dwCryptPos + _dwPos]);
                _dwPos++;
            }
            try
            {
                _arrayPrevPlain = Decipher(_arrayPrevPlain, _kKey);
            }
            catch
            {
                return false;
            }
            _dwContextStart += 8;
            _dwCryptPos += 8;
            _dwPos = 0;
            return true;
        }

        private bool Decrypt8Bytes(byte[] arrayIn)
        {
            return Decrypt8Bytes(arrayIn, 0);
        }

        /// <summary>
        /// Output length is data length + fill + 10, always a multiple of 8. With 5 data bytes the
        /// fill is 1 and the output is 16 bytes: header, 1 fill byte, 2 random bytes, 5 data bytes
        /// and 7 zeros.
        /// </summary>
        public byte[] QQ_Encrypt(byte[] arrayIn, byte[] arrayKey, long offset)
        {
            _arrayPlain = new byte[8];
            _arrayPrevPlain = new byte[8];
            _dwPadding = 0;
            _dwCryptPos = _dwPrevCryptPos = 0;
            // A key longer than 16 bytes makes CopyTo throw. A shorter one overwrites only its own
            // length, and the remaining bytes keep earlier contents.
            arrayKey.CopyTo(_kKey, 0);
            _bHeader = true;

            // 计算需要填充的字节数
            _dwPos = (arrayIn.Length - offset + 10) % 8;
            if (_dwPos != 0)
            {
                _dwPos = 8 - _dwPos;
            }

            _arrayOut = new byte[arrayIn.Length - offset + _dwPos + 10];
            // The low 3 bits carry the fill count for QQ_Decrypt; the upper bits are random.
            _arrayPlain[0] = (byte)((Rand() & 0xF8) | _dwPos);
            for (int i = 1; i <= _dwPos; i++)
            {
                _arrayPlain[i] = (byte)(Rand() & 0xFF);
            }
            _dwPos++;

            // 两个字节的随机填充
            _dwPadding = 1;
            while (_dwPadding < 3)
            {
                if (_dwPos < 8)
                {
                    _arrayPlain[_dwPos] = (byte)(Rand() & 0xFF);
                    _dwPadding++;
                    _dwPos++;
                }
                else if (_dwPos == 8)
                {
                    // A block is encrypted only when it is full and another byte is due, so each
                    // loop can cross block boundaries.
                    Encrypt8Bytes();
                }
            }

            // 明文数据
            int dwPlainPos = (int)offset;
            long lRestLen = arrayIn.Length - offset;
            while (lRestLen > 0)
            {
                if (_dwPos < 8)
                {
                    _arrayPlain[_dwPos] = arrayIn[dwPlainPos];
                    dwPlainPos++;
                    _dwPos++;
                    lRestLen--;
                }
                else if (_dwPos == 8)
                {
                    Encrypt8Bytes();
                }
            }

            // 使用0字节来进行填充
            _dwPadding = 1;
            // After the seventh zero the output is exactly filled and that block is encrypted. The
            // eighth zero only starts a new block that is never emitted, so the output ends with
            // seven zero plaintext bytes.
            while (_dwPadding < 9)
            {
                if (_dwPos < 8)
                {
                    _arrayPlain[_dwPos] = 0;
                    _dwPos++;
                    _dwPadding++;
                }
                else if (_dwPos == 8)
                {
                    Encrypt8Bytes();
                }
            }

            return _arrayOut;
        }
        public byte[] QQ_Encrypt(byte[] arrayIn, byte[] arrayKey)
        {
            return QQ_Encrypt(arrayIn, arrayKey, 0L);
        }

        /// <summary>
        /// Needs at least 16 bytes after offset, a length that is a multiple of 8 and a key of
        /// exactly 16 bytes; otherwise it returns an empty array. It also returns empty when the
        /// padding or block decryption fails.
        /// </summary>
        public byte[] QQ_Decrypt(byte[] arrayIn, byte[] arrayKey, long offset)
        {
            byte[] buf = new byte[0];
            if ((arrayIn.Length - offset < 16) || ((arrayIn.Length - offset) % 8) != 0)
            {
                return buf;
            }
            // 密钥不为16字节
            if (arrayKey.Length != 16)
            {
                return buf;
            }

            // Holds the previous cipher block at index offset + _dwPrevCryptPos. It starts zeroed
            // because the first block was not chained with any earlier cipher text.
            byte[] v3out = new byte[offset + 8];
            arrayKey.CopyTo(_kKey, 0);
            _dwCryptPos = _dwPrevCryptPos = 0;

            // The first block is deciphered directly; XORed with the zero v3out, it yields the
            // header byte and fill.
            _arrayPrevPlain = Decipher(arrayIn, arrayKey, offset);
            _dwPos = _arrayPrevPlain[0] & 0x7;

            // 真实的数据大小
            long dwCount = arrayIn.Length - offset - _dwPos - 10;
            if (dwCount <= 0)
            {
                return buf;
            }
            _arrayOut = new byte[dwCount];

            _dwPrevCryptPos = 0;
            _dwCryptPos = 8;
            _dwContextStart = 8;
            _dwPos++;

            // 跳过两个字节的随机填充
            _dwPadding = 1;
            while (_dwPadding < 3)
            {
                if (_dwPos < 8)
                {
                    _dwPos++;
                    _dwPadding++;
                }
                else if (_dwPos == 8)
                {
                    // Copies the first offset+8 input bytes, so v3out then holds cipher block 0 as
                    // the chaining value for block 1.
                    for (int im = 0; im < v3out.Length; im++)
                    {
                        v3out[im] = arrayIn[im];
                    }
                    if (!Decrypt8Bytes(arrayIn, offset))
                    {
                        return buf;
                    }
                }
            }

            // 解出明文
            long index = 0;
            while (dwCount != 0)
            {
                if (_dwPos < 8)
                {
                    // Plaintext is the deciphered block XORed with the previous cipher block.
                    _arrayOut[index] = (byte)(v3out[offset + _dwPrevCryptPos + _dwPos] ^ _arrayPrevPlain[_dwPos]);
                    index++;
                    dwCount--;
                    _dwPos++;
                }
                else if (_dwPos == 8)
                {
                    // From here the input itself supplies the previous cipher blocks.
                    // _dwPrevCryptPos points at the block just consumed, before Decrypt8Bytes
                    // advances to the next one.
                    v3out = arrayIn;
                    _dwPrevCryptPos = _dwCryptPos - 8;
                    if (!Decrypt8Bytes(arrayIn, offset))
                    {
                        return buf;
                    }
                }
            }

            // 校验末尾的0填充
            _dwPadding = 1;
            while (_dwPadding <= 7)
            {
                if (_dwPos < 8)
                {
                    // Any nonzero byte where the trailing zeros belong, as a wrong key or altered
                    // data would produce, makes the whole result empty.
                    if ((v3out[offset + _dwPrevCryptPos + _dwPos] ^ _arrayPrevPlain[_dwPos]) != 0)
                    {
                        return buf;
                    }
                    _dwPos++;
                }
                else if (_dwPos == 8)
                {
                    for (int im = 0; im < v3out.Length; im++)
                    {
                        v3out[im] = arrayIn[im];
                    }
                    _dwPrevCryptPos = _dwCryptPos;
                    if (!Decrypt8Bytes(arrayIn, offset))
                    {
                        return buf;
                    }
                }
                _dwPadding++;
            }

            return _arrayOut;
        }

        public byte[] QQ_Decrypt(byte[] arrayIn, byte[] arrayKey)
        {
            return QQ_Decrypt(arrayIn, arrayKey, 0L);
        }

        /// <summary>
        /// These fields carry state between the block helpers and the public methods; each public
        /// call reinitializes them before use.
        /// </summary>
        private byte[] _arrayPlain;
        private byte[] _arrayPrevPlain;
        private byte[] _arrayOut;
        private long _dwCryptPos;
        private long _dwPrevCryptPos;
        private long _dwPadding;
        private byte[] _kKey;
        private bool _bHeader;
        private long _dwContextStart;
        private long _dwPos;
    }
}
