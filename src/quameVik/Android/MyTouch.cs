/*
 * Encodes touch, mouse, key, text and image input as type–length–value byte records, writing
 * integers most-significant byte first. GetTouch picks the value encoding and the width of the
 * length field from the record type. It then uses IntToArByte for the type byte, the length and
 * any numeric value. IntFromArByte reads such big-endian integers back.
 */
using System;
using AppKit;
using Foundation;

using System.Drawing.Imaging;
using CoreGraphics;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using quameVik.CoreFoundation;


namespace quameVik.Android
{
    public class MyTouch
    {
        /// <summary>
        /// Defaults to 1048576 bytes, which is 1 MiB.
        /// </summary>
        public static int MaxDataLength { get; set; } = 1048576;

        /// <summary>
        /// Takes the low lenBytes bytes of BitConverter's output and writes them in reverse order,
        /// so on a little-endian host the result is big-endian and higher bytes are dropped. For
        /// example, 300 with lenBytes 2 gives {0x01, 0x2C}, and so does 65836. lenBytes must not
        /// exceed 8, the size BitConverter returns for a long.
        /// </summary>
        public static byte[] IntToArByte(long intValue, int lenBytes = 4)
        {
            // 创建一个用来装最终返回的byte[]数组
            byte[] byteArray = new byte[lenBytes];

            // 把int类型的数值转换成byte[]数组
            byte[] intByteArray = BitConverter.GetBytes(intValue);
            // byte[]数组是从index=0的地方开始填充的，但是进行网络传输时是把整个byte[]数组整个发送过去的，我们并不知道有效数据是从哪里开始的，
            // 因此我们将有效数据存放在所以返回的byte[]数组的尾部，这样就知道除去byteArray[]数组头部的无效数据就是有效数据了
            // 比如int值: 17, 将会得到byte[]数组: {0, 0, 0, 17}, 我们只有知道byte[]数组中只有后面一个数是有效的，那么我们就可以发送byte[4-1]，而不用发byte[0]这个无效数据。
            for (int i = 0; i < lenBytes; i++)
            {
                byteArray[lenBytes - 1 - i] = intByteArray[i];
            }
            return byteArray;
        }

        /// <summary>
        /// Reverses the big-endian slice back into host order before converting, so {0x01, 0x2C}
        /// with length 2 becomes 300. Lengths 2, 4 and 8 are read as signed, so {0xFF, 0xFF} gives
        /// -1, while length 1 is read as unsigned. A negative start, a slice past the end of the
        /// array or any other length returns 0.
        /// </summary>
        public static long IntFromArByte(byte[] arrData, int startIndex, int length)
        {
            long intRet = 0;

            if (startIndex >= 0 && arrData.Length >= startIndex && arrData.Length >= (startIndex + length))
            {
                byte[] ProperByteArray = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    ProperByteArray[i] = arrData[startIndex + (length - 1 - i)];
                }

                if (length == 8)
                {
                    intRet = BitConverter.ToInt64(ProperByteArray, 0);
                }
                else if (length == 4)
                {
                    intRet = BitConverter.ToInt32(ProperByteArray, 0);
                }
                else if (length == 2)
                {
                    intRet = BitConverter.ToInt16(ProperByteArray, 0);
                }
                else if (length == 1)
                {
                    intRet = ProperByteArray[0];
                }
            }
            return intRet;
        }

        /// <summary>
        /// Produces one record: a single type byte, then the value's length in 4 bytes for text and
        /// image kinds or in 1 byte for every other kind, then the value. For example, TOUCH_X with
        /// 300 yields the type byte, 0x02, 0x01, 0x2C.
        /// </summary>
        public static byte[] GetTouch(skTouchType type, object value)
        {
            List<byte> bAll = new List<byte>();

            int lengthLen = 1;

            byte[] bValue = null;

            switch (type)
            {
                case skTouchType.PC_TEXT_KIND:
                case skTouchType.PC_IMAGE_KIND:
                    {
                        // A one-byte length would cut off any payload longer than 255 bytes, so
                        // text and image records get a 4-byte length field.
                        lengthLen = 4;
                        // A byte array is sent unchanged for either kind; otherwise text is UTF-8
                        // encoded and an NSImage is saved as PNG into a memory stream.
                        if (value is Byte[])
                            bValue = (byte[])value;
                        else if (type == skTouchType.PC_TEXT_KIND)
                            bValue = System.Text.Encoding.UTF8.GetBytes((string)value);
                        else
                        {
                            using (Stream ms = new System.IO.MemoryStream())
                            {
                                ((NSImage)value).Save(ms, ImageFormat.Png, true);
                                bValue = ((MemoryStream)ms).ToArray();
                            }
                        }
                        break;
                    }

                case skTouchType.TOUCH_X:
                case skTouchType.TOUCH_Y:
                case skTouchType.PC_MOUSE_X:
                case skTouchType.PC_MOUSE_Y:
                    {
                        // Coordinates take 2 bytes, so values outside the signed 16-bit range lose
                        // their high bytes.
                        bValue = IntToArByte((int)value, 2);
                        break;
                    }

                case skTouchType.PC_KEY_CODE:
                case skTouchType.PC_KEY_CTRL_KIND:
                    {
                        bValue = IntToArByte((int)value, 4);
                        break;
                    }

                // Every other type cuts its value to one byte. value must be a boxed int, or the
                // cast throws.
                default:
                    {
                        bValue = IntToArByte((int)value, 1);
                        break;
                    }
            }

            bAll.AddRange(IntToArByte((int)type, 1));
            bAll.AddRange(IntToArByte(bValue.Length, lengthLen));
            bAll.AddRange(bValue);

            return bAll.ToArray();
        }

    }
}
