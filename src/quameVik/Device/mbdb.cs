/*
 * Reads and rewrites the file manifest of a device backup folder. Reload uses the binary
 * Manifest.mbdb when it exists and otherwise queries the SQLite Manifest.db, turning each entry
 * into an MBFileRecord with a key, a phone-side path from FormatPath and, for the binary form, a
 * path on disk. Binary entries are length-prefixed big-endian strings, then a 40-byte fixed block,
 * then optional name/value properties; the private Read and Write helpers are mirror pairs, so
 * records loaded by ReloadMBDB can be written back in the same layout. The Write overloads move
 * any existing Manifest.mbdb aside under a timestamp suffix before creating a new one, so a
 * rebuild has to call Reload first. Other static helpers probe folder access, read the encryption
 * flag, edit Manifest.db rows with SQL and update version keys in three plist files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SQLite3;
using System.Security.Cryptography;
using System.Collections.Specialized;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    /// <summary>
    /// 备份文件清单解析类，直接通过C#解析Manifest.mbdb和Manifest.db文件
    /// </summary>
    public class mbdb
    {
        #region CheckIsNeedDiskFullAccess
        /// <summary>
        /// 检查指定的路径是否可访问
        /// </summary>
        /// <param name="strDir"></param>
        /// <returns></returns>
        public static bool CheckIsNeedDiskFullAccess(string strDir)
        {
            // Convenience overload that probes the folder only, without reading Manifest.plist.
            return CheckIsNeedDiskFullAccess(strDir, false);
        }

        /// <summary>
        /// 检查指定的目录路径是否完全可访问
        /// </summary>
        /// <param name="strDir">指定目录</param>
        /// <param name="checkManifestPlist">是否校验Manifest.plist文件，只有备份目录才需要</param>
        /// <returns></returns>
        public static bool CheckIsNeedDiskFullAccess(string strDir, bool checkManifestPlist)
        {
            // Stays false unless access is denied; a missing folder, or any other exception such
            // as an I/O error, also yields false.
            bool isNeedDiskFullAccess = false;
            try
            {
                if (Directory.Exists(strDir))
                {
                    // The result is discarded; listing subfolders only makes the OS check read
                    // permission on strDir, which throws UnauthorizedAccessException when it is
                    // denied.
                    Directory.GetDirectories(strDir);
                    if (checkManifestPlist)
                    {
                        string strManifestPlist = Path.Combine(strDir, "Manifest.plist");
                        if (File.Exists(strManifestPlist))
                        {
                            // Reading the whole file likewise only probes read access and ignores
                            // the content; a missing Manifest.plist is not an error.
                            File.ReadAllBytes(strManifestPlist);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "CheckIsNeedDiskFullAccess");
                // Only this exception type means full disk access is needed; every other exception
                // has been logged and falls through to false.
                if (ex is UnauthorizedAccessException)
                {
                    isNeedDiskFullAccess = true;
                }
            }
            return isNeedDiskFullAccess;
        }
        #endregion

        #region CheckIsEncrypted
        /// <summary>
        /// 检查并确定是否加过密
        /// </summary>
        /// <param name="dirBackup"></param>
        /// <returns></returns>
        public static bool CheckIsEncrypted(string dirBackup)
        {
            // Defaults to false, so a missing, unreadable or malformed Manifest.plist is reported
            // as not encrypted.
            bool isEncrypted = false;
            try
            {
                string strManifestPlist = Path.Combine(dirBackup, "Manifest.plist");
                if (File.Exists(strManifestPlist))
                {
                    // Anything the parser returns that is not a dictionary becomes null here and
                    // is treated as not encrypted.
                    var info = CoreFoundation.ManagedPropertyListFromXMLData(File.ReadAllBytes(strManifestPlist)) as Dictionary<object, object>;
                    if (info != null)
                    {
                        // The (bool) cast throws if IsEncrypted holds a non-boolean value; the
                        // catch below then leaves the result false.
                        if (info.ContainsKey("IsEncrypted") && (bool)info["IsEncrypted"])
                        {
                            isEncrypted = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "CheckIsEncrypted");
            }
            return isEncrypted;
        }
        #endregion

        #region byte process
        /// <summary>
        /// Copies size bytes starting at offset in reverse order, turning a big-endian field into
        /// the little-endian order BitConverter expects. Example: bytes 00 00 01 02 at offset 6
        /// with size 4 give 02 01 00 00, which ToInt32 reads as 258.
        /// </summary>
        private static byte[] BigEndianByteArray(byte[] src, int offset, int size)
        {
            byte[] result = new byte[size];
            for (int i = offset + size - 1, j = 0; i >= offset; i--, j++)
            {
                result[j] = src[i];
            }
            return result;
        }

        private static Int16 ToInt16_BigEndian(byte[] src, int offset)
        {
            // Only little-endian hosts need the reversal; on a big-endian host the bytes are
            // already in order and are read in place. The same rule holds for the four readers
            // below.
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt16(BigEndianByteArray(src, offset, 2), 0);
            return BitConverter.ToInt16(src, offset);
        }

        private static Int32 ToInt32_BigEndian(byte[] src, int offset)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt32(BigEndianByteArray(src, offset, 4), 0);
            return BitConverter.ToInt32(src, offset);
        }

        private static Int64 ToInt64_BigEndian(byte[] src, int offset)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToInt64(BigEndianByteArray(src, offset, 8), 0);
            return BitConverter.ToInt64(src, offset);
        }

        private static UInt16 ToUInt16_BigEndian(byte[] src, int offset)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToUInt16(BigEndianByteArray(src, offset, 2), 0);
            return BitConverter.ToUInt16(src, offset);
        }

        private static UInt32 ToUInt32_BigEndian(byte[] src, int offset)
        {
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToUInt32(BigEndianByteArray(src, offset, 4), 0);
            return BitConverter.ToUInt32(src, offset);
        }
        #endregion

        #region PCB
        /// <summary>
        /// Maps one hex digit to its value, e.g. 'c' or 'C' to 12; any other character yields 0
        /// instead of throwing.
        /// </summary>
        private static int ConvertCharToInt(char c)
        {
            if ((c >= '0') && (c <= '9'))
            {
                return Asc(c) - Asc('0');
            }
            else if ((c >= 'A') && (c <= 'F'))
            {
                return Asc(c) - Asc('A') + 10;
            }
            else if ((c >= 'a') && (c <= 'f'))
            {
                return Asc(c) - Asc('a') + 10;
            }
            return 0;
        }

        /// <summary>
        /// Asc转换，用于PCB语言代码翻译，类似VB.Net的Asc转换
        /// </summary>
        /// <param name="cStr"></param>
        /// <returns></returns>
        public static int Asc(char cStr)
        {
            int asc = Convert.ToInt32(cStr);
            // ASCII characters need no encoding and are returned as their code point.
            if (asc < 128)
            {
                return asc;
            }
            else
            {
                int I_Asc = 0;
                byte[] btChars = null;
                try
                {
                    // Encoding.Default depends on the platform and the system code page, so the
                    // result for non-ASCII characters can differ between machines.
                    Encoding encoding = Encoding.Default;
                    char[] c = new char[] { cStr };
                    if (encoding.IsSingleByte)
                    {
                        btChars = new byte[1];
                        encoding.GetBytes(c, 0, 1, btChars, 0);
                        return btChars[0];
                    }
                    else
                    {
                        btChars = new byte[2];
                        // When the character still encodes to a single byte in a multibyte code
                        // page, that byte alone is the result.
                        if (encoding.GetBytes(c, 0, 1, btChars, 0) == 1)
                        {
                            return btChars[0];
                        }
                        // For a two-byte encoding the lead byte becomes the high half. Example:
                        // bytes B0 A1 are swapped to A1 B0, and ToInt16 yields 0xB0A1 read as a
                        // signed value, -20319.
                        if (BitConverter.IsLittleEndian)
                        {
                            var bTemp = btChars[0];
                            btChars[0] = btChars[1];
                            btChars[1] = bTemp;
                        }
                        I_Asc = BitConverter.ToInt16(btChars, 0);
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "Asc");
                    throw ex;
                }
                return I_Asc;
            }
        }

        /// <summary>
        /// 此函数为VB.Net的ChrW函数，主要用于PCB翻译
        /// </summary>
        /// <param name="CharCode"></param>
        /// <returns></returns>
        public static char ChrW(int CharCode)
        {
            if (CharCode < -32768 || CharCode > 65535)
            {
                throw new ArgumentException("CharCode参数越界" + CharCode);
            }
            // If CharCode is between 0 and 32767, no worries, return simple Char
            // Otherwise, return (UniCode - 65536) which represents the UniCode
            // using VB's negative-number approach (thus the need to &)
            return Convert.ToChar(CharCode & 65535);
        }

        private static char NibbleToHexChar(int n)
        {
            // Only the low four bits count, so 0x1B is treated as 11 and returns 'B'; values 10 to
            // 15 map to upper-case 'A' to 'F'.
            n = n & 15;
            if (n >= 0 && n <= 9)
            {
                // '0' - '9'
                return ChrW(Convert.ToInt32(Asc('0') + n));
            }
            else
            {
                // 'A' - 'F'
                return ChrW(Convert.ToInt32(Asc('A') + (n - 10)));
            }
        }

        /// <summary>
        /// 此方法仿照API的CryptBinaryToString方法写的，按arrSpaces指定的长度插入空格
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="arrSpaces"></param>
        /// <returns></returns>
        private static string Hex2StrWithSpaces(byte[] buffer, params int[] arrSpaces)
        {
            // Three characters per byte cover two hex digits plus at most one space.
            StringBuilder str = new StringBuilder(buffer.Length * 3);
            int indexSpace = 0;
            int alreadyMove = 0;
            for (int i = 0; i <= buffer.Length - 1; i++)
            {
                // arrSpaces lists group widths in bytes; a space goes before the byte where
                // alreadyMove plus the next width is reached. With widths 2, 4, 4 and a 10-byte
                // buffer the output is four hex digits, a space, eight digits, a space and eight
                // digits. A last width that ends exactly at the buffer end adds no trailing space.
                if (indexSpace < arrSpaces.Length && i == alreadyMove + arrSpaces[indexSpace])
                {
                    str.Append(' ');
                    alreadyMove = alreadyMove + arrSpaces[indexSpace];
                    indexSpace++;
                }
                // High nibble first, then low nibble, so 0x3F prints as "3F".
                str.Append(NibbleToHexChar(Convert.ToInt32(buffer[i] >> 4)));
                str.Append(NibbleToHexChar(Convert.ToInt32(buffer[i] & 15)));
            }

            return str.ToString();
        }

        /// <summary>
        /// Same as NibbleToHexChar but yields lower-case 'a' to 'f'; e.g. 11 gives 'b'.
        /// </summary>
        private static char __NibbleToHexChar(int n)
        {
            n = n & 15;
            if (n >= 0 && n <= 9)
            {
                // '0' - '9'
                return ChrW(Convert.ToInt32(Asc('0') + n));
            }
            else
            {
                // 'a' - 'f'
                return ChrW(Convert.ToInt32(Asc('a') + n - 10));
            }
        }
        #endregion

        #region read value
        /// <summary>
        /// Strings are stored as a two-byte big-endian length and then that many bytes. The length
        /// FF FF marks a null string and returns null, while 00 00 gives an empty string. Example:
        /// prefix 01 02 means 258 bytes follow.
        /// </summary>
        private static string ReadString(FileStream src)
        {
            string str = null;
            byte hi = (byte)src.ReadByte();
            byte lo = (byte)src.ReadByte();

            if (hi != 0xFF || lo != 0xFF)
            {
                byte[] buffer = new byte[hi * 0x100 + lo];
                // Read can return fewer bytes than asked near the end of the file; the unread tail
                // of buffer stays zero.
                src.Read(buffer, 0, buffer.Length);
                int n = 0;
                for (n = 0; n <= buffer.Length - 1; n++)
                {
                    // Scans for any byte outside printable ASCII (32 to 127); n stops at the first
                    // such byte.
                    if (buffer[n] < 32 || buffer[n] >= (char)128)
                        break;
                }
                // Pure printable text is decoded as UTF-8; anything else is kept as a hex string
                // with a trailing "/", the marker WriteHexString checks to decide whether to write
                // hex-decoded bytes. This lets binary fields such as the data hash go through a
                // read and write cycle.
                if (n == buffer.Length)
                    str = Encoding.UTF8.GetString(buffer);
                else
                    str = Common.ToHexString(buffer) + "/";
                // Normalizing to composed form means a name stored decomposed comes back composed,
                // and Write then stores the composed UTF-8 bytes, which can differ in length from
                // the original.
                if (str != null)
                    str = str.Normalize(NormalizationForm.FormC);
            }

            return str;
        }

        /// <summary>
        /// Same length prefix and null marker as ReadString, but the bytes are always decoded as
        /// UTF-8 with no hex fallback; used for domain, path, link target and property names.
        /// </summary>
        private static string ReadAnsiString(FileStream src)
        {
            string str = null;
            byte hi = (byte)src.ReadByte();
            byte lo = (byte)src.ReadByte();

            if (hi != 0xFF || lo != 0xFF)
            {
                byte[] buffer = new byte[hi * 0x100 + lo];
                src.Read(buffer, 0, buffer.Length);
                str = Encoding.UTF8.GetString(buffer);
                if (str != null)
                    str = str.Normalize(NormalizationForm.FormC);
            }

            return str;
        }

        /// <summary>
        /// Returns a buffer of exactly length bytes even when the stream has fewer left; missing
        /// bytes stay zero, so a header comparison on the result still fails cleanly.
        /// </summary>
        private static byte[] ReadBytes(FileStream src, int length)
        {
            byte[] buffer = new byte[length];
            src.Read(buffer, 0, buffer.Length);
            return buffer;
        }
        #endregion

        #region Public

        /// <summary>
        /// 读取备份文件信息
        /// </summary>
        /// <param name="dirBackup"></param>
        /// <returns></returns>
        public static List<MBFileRecord> Reload(string dirBackup)
        {
            // Loads only records that have both a domain and a path.
            return Reload(dirBackup, false);
        }

        /// <summary>
        /// 读取备份文件信息
        /// 如果isLoadTotal为true，则返回所有解析的项，包含Path为空的（平级存储）
        /// </summary>
        /// <param name="dirBackup"></param>
        /// <param name="isLoadTotal"></param>
        /// <returns></returns>
        public static List<MBFileRecord> Reload(string dirBackup, bool isLoadTotal)
        {
            // Starts empty, so the retry below runs both when neither manifest exists and when
            // parsing found nothing.
            List<MBFileRecord> result = new List<MBFileRecord>();
            string fileMBDB = Path.Combine(dirBackup, "Manifest.mbdb");
            string fileDB = Path.Combine(dirBackup, "Manifest.db");

            // Manifest.mbdb takes priority; Manifest.db is only read when no .mbdb file is
            // present.
            string ver = CheckBackupVersion(dirBackup);
            //如果存在mbdb文件，首先解析mbdb
            if (File.Exists(fileMBDB))
            {
                Common.LogException("Manifest.mbdb", "Reload");
                result = ReloadMBDB(fileMBDB, dirBackup, isLoadTotal);
            }
            else if (File.Exists(fileDB))
            {
                Common.LogException("Manifest.db", "Reload");
                result = ReloadDB(fileDB, dirBackup, isLoadTotal);
            }
            // An empty result triggers one retry against a copy of the same manifest. If the copy
            // fails the error is logged and the reload still runs on whatever temp file path
            // exists; a missing temp file simply yields an empty list.
            if (result.Count == 0)
            {
                Common.LogException("file count 0", "Reload");
                //确保每次重试时都时全新的数据库
                if (File.Exists(fileMBDB))
                {
                    string dbTempFile = Path.Combine(dirBackup, "Manifest.mbdbTemp");
                    try
                    {
                        File.Copy(fileMBDB, dbTempFile, true);
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(ex.ToString(), "File.Copy");
                    }
                    // The copy is parsed instead of the original, and the temp file is deleted
                    // afterwards with any delete error ignored.
                    result = ReloadMBDB(dbTempFile, dirBackup, isLoadTotal);
                    try
                    {
                        File.Delete(dbTempFile);
                    }
                    catch { }
                }
                else if (File.Exists(fileDB))
                {
                    string dbTempFile = Path.Combine(dirBackup, "Manifest.dbTemp");
                    try
                    {
                        File.Copy(fileDB, dbTempFile, true);
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(ex.ToString(), "File.Copy");
                    }
                    result = ReloadDB(dbTempFile, dirBackup, isLoadTotal);
                    try
                    {
                        File.Delete(dbTempFile);
                    }
                    catch { }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the "Product Version" value from Info.plist, or an empty string when the file or
        /// key is absent or parsing fails; a null parse result makes ContainsKey throw, which is
        /// caught and logged.
        /// </summary>
        private static string CheckBackupVersion(string dirBackup)
        {
            string strVer = "";
            try
            {
                string strInfoPlist = Path.Combine(dirBackup, "Info.plist");
                if (File.Exists(strInfoPlist))
                {
                    var info = CoreFoundation.ManagedPropertyListFromXMLData(strInfoPlist) as Dictionary<object, object>;
                    if (info.ContainsKey("Product Version"))
                    {
                        strVer = (string)info["Product Version"];
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "CheckBackupVersion");
            }
            return strVer;
        }

        /// <summary>
        /// 读取备份数据
        /// </summary>
        /// <param name="strMBDB"></param>
        /// <returns></returns>
        public static List<MBFileRecord> ReloadMBDB(string strMBDB, string dirBackup, bool isLoadTotal)
        {
            // Any failure before or during parsing is logged and leaves whatever records were
            // already collected.
            List<MBFileRecord> result = new List<MBFileRecord>();
            FileStream fsMBDB = null;
            try
            {
                // A missing file returns an empty list. The encryption flag is read once before
                // parsing because it decides how PathOnPC is built for every record.
                if (File.Exists(strMBDB))
                {
                    //检查是否加过密
                    bool isEncrypted = CheckIsEncrypted(dirBackup);

                    byte[] buf = null;
                    fsMBDB = new FileStream(strMBDB, FileMode.Open, FileAccess.Read);
                    //读取文件头信息
                    buf = ReadBytes(fsMBDB, 6);
                    // BitConverter.ToString renders bytes as upper-case pairs joined by dashes, so
                    // the six header bytes must match exactly; Write emits the same six bytes.
                    if (BitConverter.ToString(buf, 0) != "6D-62-64-62-05-00")
                    {
                        Common.LogException(string.Format("Not a iOS backup file:{0}", strMBDB), "ReloadMBDB");
                        fsMBDB.Close();
                        return result;
                    }

                    // One SHA1 instance is reused for the key of every record and, when encrypted,
                    // for the on-disk name.
                    SHA1 oSHA1Hash = new SHA1CryptoServiceProvider();

                    // Records are read back to back until at most one byte remains; a single
                    // trailing byte is left unread.
                    while (fsMBDB.Position < fsMBDB.Length - 1)
                    {
                        // A failing record is logged and the loop goes on from the current stream
                        // position instead of aborting the whole manifest.
                        try
                        {
                            MBFileRecord mbfile = new MBFileRecord();
                            mbfile.Domain = ReadAnsiString(fsMBDB);
                            mbfile.Path = ReadAnsiString(fsMBDB);
                            mbfile.LinkTarget = ReadAnsiString(fsMBDB);
                            // DataHash and the field stored in alwaysNull use the hex fallback
                            // because they may hold raw bytes.
                            mbfile.DataHash = ReadString(fsMBDB);
                            mbfile.alwaysNull = ReadString(fsMBDB);
                            // Fixed 40-byte block: Mode at 0 (2 bytes), alwaysZero at 2, inode at
                            // 6, UserId at 10, GroupId at 14, three timestamps at 18, 22 and 26 (4
                            // bytes each), FileLength at 30 (8 bytes), flag at 38 and
                            // PropertyCount at 39.
                            buf = ReadBytes(fsMBDB, 40);
                            // The widths 2,4,4,4,4,4,4,4,8,1,1 follow that layout, so data holds
                            // the raw block as hex with a space between fields: four digits for
                            // Mode, eight per 32-bit field, sixteen for the length, two each for
                            // flag and count.
                            mbfile.data = Hex2StrWithSpaces(buf, 2, 4, 4, 4, 4, 4, 4, 4, 8, 1, 1);
                            mbfile.Mode = ToUInt16_BigEndian(buf, 0);
                            mbfile.alwaysZero = ToInt32_BigEndian(buf, 2);
                            mbfile.inode = ToUInt32_BigEndian(buf, 6);
                            mbfile.UserId = (uint)ToInt32_BigEndian(buf, 10);
                            mbfile.GroupId = (uint)ToInt32_BigEndian(buf, 14);
                            // Each timestamp is a 32-bit big-endian value converted by
                            // Common.ConvertToPcTime against the 2001-01-01 reference date; Write
                            // reverses it with ConvertToPhoneTime and the same date.
                            mbfile.aTime = Common.ConvertToPcTime(ToUInt32_BigEndian(buf, 18), DateTime.Parse("2001/01/01 00:00:00"));
                            mbfile.bTime = Common.ConvertToPcTime(ToUInt32_BigEndian(buf, 22), DateTime.Parse("2001/01/01 00:00:00"));
                            mbfile.cTime = Common.ConvertToPcTime(ToUInt32_BigEndian(buf, 26), DateTime.Parse("2001/01/01 00:00:00"));
                            mbfile.FileLength = ToInt64_BigEndian(buf, 30);
                            mbfile.flag = buf[38];
                            mbfile.PropertyCount = buf[39];
                            mbfile.Properties = new NameValueCollection();
                            // PropertyCount is one unsigned byte, so 0 to 255 name/value pairs
                            // follow the block; names use plain UTF-8, values the hex fallback.
                            // Duplicate names are merged by NameValueCollection.Add into one
                            // comma-joined value, so the collection can then hold fewer entries
                            // than PropertyCount.
                            for (Int32 p = 0; p <= mbfile.PropertyCount - 1; p++)
                            {
                                string aPropName = ReadAnsiString(fsMBDB);
                                string aPropValue = ReadString(fsMBDB);
                                mbfile.Properties.Add(aPropName, aPropValue);
                            }
                            string strSha1 = string.Empty;
                            // The key is the SHA-1 of "Domain-Path", or of Domain alone when Path
                            // is empty. Example: domain "HomeDomain" and path "Library/a" hash the
                            // text "HomeDomain-Library/a"; the hex digest is also the file name
                            // used for unencrypted backups below.
                            if (string.IsNullOrEmpty(mbfile.Path))
                                strSha1 = mbfile.Domain;
                            else
                                strSha1 = string.Format("{0}-{1}", mbfile.Domain, mbfile.Path);
                            buf = oSHA1Hash.ComputeHash(Encoding.UTF8.GetBytes(strSha1));
                            mbfile.key = Common.ToHexString(buf);
                            // Only records with both domain and path get phone and PC paths;
                            // entries without a path are kept only when isLoadTotal is set.
                            if (!string.IsNullOrEmpty(mbfile.Domain) && !string.IsNullOrEmpty(mbfile.Path))
                            {
                                //增加对文件夹的计算，如果Path不为null，为目录实体
                                mbfile.PathOnPhone = FormatPath(mbfile.Domain, mbfile.Path);
                                //如果加密了，则需要转换路径
                                if (isEncrypted)
                                {
                                    //必须使用UTF8，否则生成的Hash和已知的Hash不一样
                                    var encode = Encoding.GetEncoding(65001);
                                    var bytesUtf8 = encode.GetBytes(mbfile.PathOnPhone);
                                    var mbFileHash = oSHA1Hash.ComputeHash(bytesUtf8);
                                    // For encrypted backups the file on disk sits under subfolder
                                    // "A" and is named by the SHA-1 of the UTF-8 phone path, not
                                    // by key.
                                    mbfile.PathOnPC = Path.Combine(dirBackup, Convert.ToString("A" + Path.DirectorySeparatorChar + Common.ToHexString(mbFileHash)));
                                }
                                else
                                    mbfile.PathOnPC = Path.Combine(dirBackup, mbfile.key);
                                result.Add(mbfile);
                            }
                            else if (isLoadTotal)
                            {
                                //读取所有内容，需要增加对Path为空的加载
                                result.Add(mbfile);
                            }
                        }
                        catch (Exception ex)
                        {
                            Common.LogException(ex.ToString(), "ReloadMBDB");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ReloadMBDB");
            }
            // Closed here rather than in a finally block; the early return after the header check
            // closes the stream itself.
            if (fsMBDB != null)
            {
                fsMBDB.Close();
            }
            return result;
        }

        /// <summary>
        /// 使用SQLite3数据库读取备份清单，按domain降序、relativepath升序
        /// </summary>
        /// <param name="strDB"></param>
        /// <returns></returns>
        public static List<MBFileRecord> ReloadDB(string strDB, string dirBackup, bool isLoadTotal)
        {
            // The query orders rows by domain descending, then relative path ascending, and the
            // result keeps that order.
            List<MBFileRecord> result = new List<MBFileRecord>();
            SQLiteConnection conn = null;
            try
            {
                // The connection is opened on the given path, which may be the temporary copy made
                // by Reload.
                conn = quameVik.CoreFoundation.SQLiteClass3.CreateConnectionFromFile(strDB);
                var tbl = quameVik.CoreFoundation.SQLiteClass3.ExecuteSQL("select fileid, domain,relativepath, flags, file from Files order by domain desc, relativepath asc", conn);
                if (tbl != null && tbl.Rows.Count > 0)
                {
                    SHA1 sha1 = new SHA1CryptoServiceProvider();
                    bool isDocNewType = false;
                    // The file column's reported data type decides the conversion: when it comes
                    // back as text, the string is turned into UTF-16 bytes with Encoding.Unicode,
                    // otherwise the blob bytes are used as they are.
                    if (tbl.Columns["file"].DataType.Name.ToLower().Contains("string"))
                        isDocNewType = true;
                    foreach (DataRow dr in tbl.Rows)
                    {
                        try
                        {
                            string fileID = Common.GetValue<string>(dr["fileid"], "");
                            string domain = Common.GetValue<string>(dr["domain"], "");
                            string relativepath = Common.GetValue<string>(dr["relativepath"], "");
                            int flags = Common.GetValue<int>(dr["flags"], 0);
                            byte[] valueBuffer = null;
                            if (isDocNewType)
                            {
                                string strValue = Common.GetValue<string>(dr["file"], "");
                                if (!string.IsNullOrEmpty(strValue))
                                {
                                    // An empty text value skips this and leaves FileInfoPlist
                                    // null.
                                    valueBuffer = Encoding.Unicode.GetBytes(strValue);
                                }
                            }
                            else
                                valueBuffer = Common.GetValue<byte[]>(dr["file"], null);

                            MBFileRecord mbfile = new MBFileRecord();
                            mbfile.FileInfoPlist = valueBuffer;
                            mbfile.Domain = domain;
                            // Here the key is the fileid column taken directly, not a hash
                            // computed as in ReloadMBDB.
                            mbfile.key = fileID;
                            // Path is filled only for rows whose flags equal 1 unless isLoadTotal
                            // is set; other rows then fail the domain and path check below and are
                            // dropped.
                            if (flags == 1 || isLoadTotal)
                            {
                                mbfile.Path = relativepath;
                            }
                            // Manifest.db rows carry none of the binary block fields, so fixed
                            // placeholder values are filled in: owner 501, zero inode and mode, no
                            // properties, and timestamps one day before now. Write serializes
                            // these values if the records are written out as .mbdb.
                            mbfile.UserId = 501;
                            mbfile.GroupId = 501;
                            mbfile.inode = 0;
                            mbfile.alwaysZero = 0;
                            mbfile.alwaysNull = null;
                            mbfile.data = null;
                            mbfile.Properties = new NameValueCollection();
                            mbfile.PropertyCount = 0;
                            mbfile.aTime = DateTime.Now.AddDays(-1);
                            mbfile.bTime = DateTime.Now.AddDays(-1);
                            mbfile.cTime = DateTime.Now.AddDays(-1);
                            mbfile.flag = 0;
                            mbfile.Mode = 0;
                            // BackupFolder is set instead of PathOnPC; this branch never computes
                            // an on-disk path.
                            mbfile.BackupFolder = dirBackup;
                            // Only records with both domain and path get a phone path from
                            // FormatPath; the rest are kept only with isLoadTotal.
                            if (!string.IsNullOrEmpty(mbfile.Domain) && !string.IsNullOrEmpty(mbfile.Path))
                            {
                                //增加对文件夹的计算，如果Path不为null，为目录实体
                                mbfile.PathOnPhone = FormatPath(mbfile.Domain, mbfile.Path);
                                result.Add(mbfile);
                            }
                            else if (isLoadTotal)
                            {
                                result.Add(mbfile);
                            }
                        }
                        catch (Exception ex)
                        {
                            Common.LogException(ex.ToString(), "FileId");
                        }
                    }
                }
                tbl = null;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ReloadDB");
            }
            // The connection is closed outside the main try, so a failed query still releases it;
            // close errors are only logged.
            try
            {
                if (null != conn && conn.State != System.Data.ConnectionState.Closed)
                    conn.Close();
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ReloadDB");
            }
            return result;
        }

        /// <summary>
        /// 删除备份中的符合条件的文件
        /// </summary>
        /// <param name="dirBackup"></param>
        /// <param name="strSku"></param>
        /// <returns></returns>
        public static bool WriteDBWeixin(string dirBackup, string strSku)
        {
            // Works on Manifest.db in dirBackup directly; no .mbdb file is involved.
            string fileDB = Path.Combine(dirBackup, "Manifest.db");
            bool success = true;
            SQLiteConnection conn = null;
            try
            {
                conn = quameVik.CoreFoundation.SQLiteClass3.CreateConnectionFromFile(fileDB);
                // Deletes every row whose fileid contains strSku followed by "/". Single quotes
                // are doubled for the SQL literal, but % and _ inside strSku still act as LIKE
                // wildcards. A null strSku becomes "", giving '%/%', which matches every fileid
                // that contains a slash.
                string strSql = string.Format(@"delete from Files
where fileid like '%{0}/%'", (strSku ?? "").Replace("'", "''"));
                int nNum = quameVik.CoreFoundation.SQLiteClass3.ExecuteNoneQuery(strSql, conn);
                // A negative count from ExecuteNoneQuery is taken as failure; deleting zero rows
                // still counts as success.
                if (nNum < 0)
                {
                    success = false;
                }
            }
            catch (Exception ex)
            {
                success = false;
                Common.LogException(ex.ToString(), "5254B0E9-C094-450D-AA38-69113358B59C");
            }
            if (null != conn && conn.State != System.Data.ConnectionState.Closed)
                conn.Close();
            return success;
        }

        /// <summary>
        /// 删除指定的Key，主要用于删除数据模式，常用与不需要删除的，只需要删掉数据即可的情况
        /// </summary>
        /// <param name="dirBackup"></param>
        /// <param name="listDelItem"></param>
        /// <returns></returns>
        public static bool WriteDBWeixin(string dirBackup, List<string> listDelItem)
        {
            // A null or empty list returns false without opening the database.
            if (null == listDelItem || listDelItem.Count <= 0)
                return false;
            string fileDB = Path.Combine(dirBackup, "Manifest.db");
            bool success = true;
            SQLiteConnection conn = null;
            try
            {
                conn = quameVik.CoreFoundation.SQLiteClass3.CreateConnectionFromFile(fileDB);
                StringBuilder sb = new StringBuilder();
                string strFormat = @"delete from Files
where fileid like '%{0}/%'";
                // Builds one DELETE statement per item, each on its own line, with the same quote
                // escaping as the single-value overload; the whole batch then runs in one call and
                // a negative return marks the batch as failed.
                foreach (string item in listDelItem)
                {
                    sb.AppendLine(string.Format(strFormat, (item ?? "").Replace("'", "''")));
                }
                int nNum = quameVik.CoreFoundation.SQLiteClass3.ExecuteNoneQuery(sb.ToString(), conn);
                if (nNum < 0)
                {
                    success = false;
                }
            }
            catch (Exception ex)
            {
                success = false;
                Common.LogException(ex.ToString(), "5254B0E9-C094-450D-AA38-69113358B59C");
            }
            if (null != conn && conn.State != System.Data.ConnectionState.Closed)
                conn.Close();
            return success;
        }

        /// <summary>
        /// 将短信相关项的flags置为0，还原时不处理这些文件
        /// </summary>
        /// <param name="dirBackup"></param>
        /// <returns></returns>
        public static bool WriteDBSMS(string dirBackup)
        {
            // Same connect, execute and close pattern as WriteDBWeixin, with success false on a
            // negative count or an exception.
            string fileDB = Path.Combine(dirBackup, "Manifest.db");
            bool success = true;
            SQLiteConnection conn = null;
            try
            {
                conn = quameVik.CoreFoundation.SQLiteClass3.CreateConnectionFromFile(fileDB);
                // Sets flags to 0 on matching rows and keeps the rows themselves; ReloadDB only
                // assigns Path when flags equal 1, so without isLoadTotal these entries drop out
                // when the manifest is reloaded.
                string strSql = string.Format(@"update Files set flags = 0 where domain = ""HomeDomain"" and relativepath like ""Library/SMS/%Library/SMC%"" or relativepath like ""Library/SMS/%Library/SNBacku%""");
                int nNum = quameVik.CoreFoundation.SQLiteClass3.ExecuteNoneQuery(strSql, conn);
                if (nNum < 0)
                {
                    success = false;
                }
            }
            catch (Exception ex)
            {
                success = false;
                Common.LogException(ex.ToString(), "D782F057-47ED-4959-8E36-FA51483595A0");
            }
            if (null != conn && conn.State != System.Data.ConnectionState.Closed)
                conn.Close();
            return success;
        }

        /// <summary>
        /// 根据domain将备份中的相对路径格式化为手机上的路径
        /// </summary>
        /// <param name="strDomain"></param>
        /// <param name="strRelativePath"></param>
        /// <returns></returns>
        public static string FormatPath(string strDomain, string strRelativePath)
        {
            // Unlisted domains that match neither app prefix return the relative path unchanged.
            string strPhonePath = strRelativePath;
            switch (strDomain)
            {
                case "HomeDomain":
                    // Example: "HomeDomain" with "Library/x" yields "Library/Caches/Library/x".
                    strPhonePath = string.Format("Library/Caches/{0}", strRelativePath);
                    break;
                case "AppDomain-com.apple.Pages":
                    strPhonePath = string.Format("Documents/{0}", strRelativePath);
                    break;
                case "KeyboardDomain":
                case "BooksDomain":
                case "AppDomainPlugin-com.apple.WebUI":
                    strPhonePath = string.Format("Library/Dictionaries/{0}", strRelativePath);
                    break;
                case "AppDomain-com.apple.DocumentsApp":
                    strPhonePath = string.Format("Library/{0}", strRelativePath);
                    break;
                case "CameraRollDomain":
                    strPhonePath = string.Format("Media/{0}", strRelativePath);
                    break;
                case "AppDomainPlugin-com.apple.mobilesafari":
                    strPhonePath = string.Format("Library/{0}", strRelativePath);
                    break;
                case "HealthDomain":
                    strPhonePath = string.Format("Documents/MobileSync/Backup/{0}", strRelativePath);
                    break;
                case "SuiteDomain":
                    strPhonePath = string.Format("Library/Preferences/{0}", strRelativePath);
                    break;
                default:
                    // For app domains the bundle part goes in front. Example: "AppDomain-com.x.y"
                    // with "Documents/a" gives "com.x.y/Library/Preferences/Documents/a". Replace
                    // removes every occurrence of the prefix text, not only the leading one. A
                    // null domain reaches this branch and StartsWith throws; the callers shown
                    // pass only non-empty domains.
                    if (strDomain.StartsWith("AppDomain-"))
                        strPhonePath = string.Format("{0}/Library/Preferences/{1}", strDomain.Replace("AppDomain-", ""), strRelativePath);
                    else if (strDomain.StartsWith("AppDomainGroup-"))
                        strPhonePath = string.Format("{0}/Library/Preferences/{1}", strDomain.Replace("AppDomainGroup-", ""), strRelativePath);
                    break;
            }
            return strPhonePath;
        }

        /// <summary>
        /// 重新读取备份并生成Manifest.mbdb
        /// </summary>
        /// <param name="dirBackup"></param>
        public static void Write(string dirBackup)
        {
            // An empty exclusion list rewrites every loaded record.
            Write(dirBackup, new List<string>());
        }

        /// <summary>
        /// 重新读取备份并生成Manifest.mbdb，跳过listDelItem中指定路径下的项
        /// </summary>
        /// <param name="dirBackup"></param>
        public static void Write(string dirBackup, List<string> listDelItem)
        {
            FileStream fs = null;
            try
            {
                // Reload has to run before the rename below because it reads the existing
                // Manifest.mbdb from the same folder; isLoadTotal keeps entries without a path so
                // they are written back too.
                var listMBFile = Reload(dirBackup, true);
                string fileMBDB = Path.Combine(dirBackup, "Manifest.mbdb");
                if (File.Exists(fileMBDB))
                {
                    // The old manifest is kept under a name with a timestamp suffix, and
                    // FileMode.Create below then starts a fresh file.
                    File.Move(fileMBDB, fileMBDB + "." + DateTime.Now.ToString("yyyyMMddhhmmsss"));
                }
                bool isEncrypted = CheckIsEncrypted(dirBackup);
                byte[] head = new byte[] { 0x6D, 0x62, 0x64, 0x62, 0x05, 0x00 };
                fs = new FileStream(fileMBDB, FileMode.Create, FileAccess.Write);
                Write(fs, head);
                // The BinaryWriter wraps the same stream as the helper writes; flag and
                // PropertyCount go through it between the other fields, in record order.
                BinaryWriter bw = new BinaryWriter(fs);
                int normalCnt = 0;
                foreach (MBFileRecord mbfile in listMBFile)
                {
                    normalCnt++;
                    bool isIgnore = false;
                    // Records without a phone path are never filtered and are always written.
                    if (!string.IsNullOrEmpty(mbfile.PathOnPhone))
                    {
                        foreach (string strDel in listDelItem)
                        {
                            // Matching is by prefix on the phone path; the prefix must end at a
                            // "/" or at the end of the path, so sibling entries are kept.
                            if (mbfile.PathOnPhone.StartsWith(strDel) && (strDel.EndsWith("/") || mbfile.PathOnPhone.Length == strDel.Length || mbfile.PathOnPhone[strDel.Length] == '/'))
                            {
                                // Each skipped path is printed to the console. Example for the
                                // check above: "Library/SMS" skips "Library/SMS" and
                                // "Library/SMS/db" but keeps "Library/SMSX".
                                Console.WriteLine(mbfile.PathOnPhone);
                                isIgnore = true;
                                break;
                            }
                        }
                    }
                    if (!isIgnore)
                    {
                        // Field order and encodings mirror ReloadMBDB: Write for the plain strings
                        // ReadAnsiString reads, WriteHexString for the fields ReadString may have
                        // turned into hex with a "/".
                        Write(fs, mbfile.Domain);
                        Write(fs, mbfile.Path);
                        Write(fs, mbfile.LinkTarget);
                        WriteHexString(fs, mbfile.DataHash);
                        WriteHexString(fs, mbfile.alwaysNull);

                        // Big-endian writes rebuild the 40-byte block field by field; each field's
                        // type picks the Write overload and so its width, and flag and
                        // PropertyCount complete the block through the BinaryWriter.
                        Write(fs, mbfile.Mode);
                        Write(fs, mbfile.alwaysZero);
                        Write(fs, mbfile.inode);
                        Write(fs, mbfile.UserId);
                        Write(fs, mbfile.GroupId);
                        // Timestamps go back through ConvertToPhoneTime with the same 2001-01-01
                        // reference that ReloadMBDB used, then are narrowed to 32 bits.
                        Write(fs, (Int32)Common.ConvertToPhoneTime(mbfile.aTime, DateTime.Parse("2001/01/01 00:00:00")));
                        Write(fs, (Int32)Common.ConvertToPhoneTime(mbfile.bTime, DateTime.Parse("2001/01/01 00:00:00")));
                        Write(fs, (Int32)Common.ConvertToPhoneTime(mbfile.cTime, DateTime.Parse("2001/01/01 00:00:00")));
                        Write(fs, mbfile.FileLength);
                        bw.Write(mbfile.flag);
                        bw.Write(mbfile.PropertyCount);
                        // PropertyCount is written from the record while this loop writes every
                        // key in Properties; the two must agree for the file to read back
                        // correctly.
                        foreach (string aPropName in mbfile.Properties.Keys)
                        {
                            Write(fs, aPropName);
                            WriteHexString(fs, mbfile.Properties[aPropName]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "Write");
                throw;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 将指定的项写入Manifest.mbdb
        /// </summary>
        /// <param name="dirBackup"></param>
        public static void Write(string dirBackup, List<MBFileRecord> listItem)
        {
            FileStream fs = null;
            try
            {
                // Writes the given records in list order with no filtering and no reload; nothing
                // is read from the folder first.
                var listMBFile = listItem;
                string fileMBDB = Path.Combine(dirBackup, "Manifest.mbdb");
                if (File.Exists(fileMBDB))
                {
                    // Same timestamp rename as the other overload, so an existing manifest is
                    // moved aside rather than overwritten.
                    File.Move(fileMBDB, fileMBDB + "." + DateTime.Now.ToString("yyyyMMddhhmmsss"));
                }
                //检查是否加过密
                bool isEncrypted = CheckIsEncrypted(dirBackup);

                //文件头备份标记和版本
                byte[] head = new byte[] { 0x6D, 0x62, 0x64, 0x62, 0x05, 0x00 };

                fs = new FileStream(fileMBDB, FileMode.Create, FileAccess.Write);
                //写入文件头
                Write(fs, head);
                BinaryWriter bw = new BinaryWriter(fs);
                foreach (MBFileRecord mbfile in listMBFile)
                {
                    //写入domain字符串
                    Write(fs, mbfile.Domain);
                    //写入相对路径
                    Write(fs, mbfile.Path);
                    //写入link目标路径
                    Write(fs, mbfile.LinkTarget);
                    //写入文件属性
                    WriteHexString(fs, mbfile.DataHash);
                    WriteHexString(fs, mbfile.alwaysNull);
                    Write(fs, mbfile.Mode);
                    Write(fs, mbfile.alwaysZero);
                    Write(fs, mbfile.inode);
                    Write(fs, mbfile.UserId);
                    Write(fs, mbfile.GroupId);
                    Write(fs, (Int32)Common.ConvertToPhoneTime(mbfile.aTime, DateTime.Parse("2001/01/01 00:00:00")));
                    Write(fs, (Int32)Common.ConvertToPhoneTime(mbfile.bTime, DateTime.Parse("2001/01/01 00:00:00")));
                    Write(fs, (Int32)Common.ConvertToPhoneTime(mbfile.cTime, DateTime.Parse("2001/01/01 00:00:00")));
                    Write(fs, mbfile.FileLength);
                    bw.Write(mbfile.flag);
                    bw.Write(mbfile.PropertyCount);
                    foreach (string aPropName in mbfile.Properties.Keys)
                    {
                        Write(fs, aPropName);
                        // Values are cast to string before the hex-marker check; names are written
                        // as plain UTF-8.
                        WriteHexString(fs, (string)mbfile.Properties[aPropName]);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "Write");
                // Errors are logged and rethrown, while finally still closes the stream; whatever
                // was written so far stays in the new file.
                throw;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// 写值到fs中
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="v"></param>
        private static void Write(FileStream fs, byte[] v)
        {
            fs.Write(v, 0, v.Length);
        }

        /// <summary>
        /// The length prefix is the UTF-8 byte count, not the character count, stored big-endian.
        /// Example: "été" is 5 UTF-8 bytes and is written as 00 05 followed by those bytes. Null
        /// writes FF FF and empty writes 00 00, matching ReadString.
        /// </summary>
        private static void Write(FileStream fs, string v)
        {
            byte[] b0 = null;
            byte[] b1 = null;

            if (v == null)
            {
                b1 = new byte[] { 0xFF, 0xFF };
            }
            else if (v.Length == 0)
            {
                b1 = new byte[] { 0x00, 0x00 };
            }
            else
            {
                b0 = Encoding.UTF8.GetBytes(v);
                // BitConverter.GetBytes of an Int16 is in host order; the next line swaps the two
                // bytes by hand so that on a little-endian host flag[1], the high byte, comes
                // first.
                byte[] flag = BitConverter.GetBytes((Int16)b0.Length);
                b1 = new byte[2]; b1[0] = flag[1]; b1[1] = flag[0];
            }
            fs.Write(b1, 0, b1.Length);
            if (null != b0 && b0.Length > 0)
                fs.Write(b0, 0, b0.Length);
        }

        private static void WriteHexString(FileStream fs, string v)
        {
            byte[] b0 = null;
            byte[] b1 = null;

            if (v == null)
            {
                b1 = new byte[] { 0xFF, 0xFF };
            }
            else if (v.Length == 0)
            {
                b1 = new byte[] { 0x00, 0x00 };
            }
            else
            {
                // A trailing "/" marks text produced by ReadString's hex fallback, so it is turned
                // back into bytes with Common.FromHexString; other text is written as UTF-8 just
                // like Write.
                if (v.EndsWith("/"))
                    b0 = Common.FromHexString(v.TrimEnd('\r'));
                else
                    b0 = Encoding.UTF8.GetBytes(v);
                byte[] flag = BitConverter.GetBytes((Int16)b0.Length);
                b1 = new byte[2]; b1[0] = flag[1]; b1[1] = flag[0];
            }
            fs.Write(b1, 0, b1.Length);
            if (null != b0 && b0.Length > 0)
                fs.Write(b0, 0, b0.Length);
        }

        /// <summary>
        /// Reverses BitConverter's bytes to write big-endian, e.g. 0x81A4 becomes 81 A4 on a
        /// little-endian host.
        /// </summary>
        private static void Write(FileStream fs, ushort value)
        {
            var valueBuf = BitConverter.GetBytes(value);
            List<byte> list = new List<byte>();
            for (int i = valueBuf.Length - 1; i >= 0; i--)
            {
                list.Add(valueBuf[i]);
            }
            byte[] buffer = list.ToArray();
            if (buffer != null && buffer.Length > 0)
            {
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Same reversal for 4 bytes: 258 is written as 00 00 01 02; the uint and long overloads
        /// below do the same for 4 and 8 bytes.
        /// </summary>
        private static void Write(FileStream fs, int value)
        {
            var valueBuf = BitConverter.GetBytes(value);
            List<byte> list = new List<byte>();
            for (int i = valueBuf.Length - 1; i >= 0; i--)
            {
                list.Add(valueBuf[i]);
            }
            byte[] buffer = list.ToArray();
            if (buffer != null && buffer.Length > 0)
            {
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        private static void Write(FileStream fs, uint value)
        {
            var valueBuf = BitConverter.GetBytes(value);
            List<byte> list = new List<byte>();
            for (int i = valueBuf.Length - 1; i >= 0; i--)
            {
                list.Add(valueBuf[i]);
            }
            byte[] buffer = list.ToArray();
            if (buffer != null && buffer.Length > 0)
            {
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        private static void Write(FileStream fs, long value)
        {
            var valueBuf = BitConverter.GetBytes(value);
            List<byte> list = new List<byte>();
            for (int i = valueBuf.Length - 1; i >= 0; i--)
            {
                list.Add(valueBuf[i]);
            }
            byte[] buffer = list.ToArray();
            if (buffer != null && buffer.Length > 0)
            {
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        #endregion

        #region UpdateRollBack
        /// <summary>
        /// 更新备份版本号
        /// </summary> 
        /// <param name="strBackFolder">备份文件夹路径</param>
        /// <param name="strVer">指定的iOS版本号</param>
        /// <returns>成功返回true, 失败返回false</returns>
        public static bool UpdateBackupVersion(string strBackFolder, string strVer)
        {
            // Each of the three plist edits has its own try, so a failure in one still lets the
            // others run; the result is false if any of them throws.
            bool result = true;
            string infoPlist = System.IO.Path.Combine(strBackFolder, "Info.plist");
            string statusPlist = System.IO.Path.Combine(strBackFolder, "Status.plist");
            string manifestPlist = System.IO.Path.Combine(strBackFolder, "Manifest.plist");
            var dictInfoPlist = new Dictionary<object, object>();
            try
            {
                dictInfoPlist = (Dictionary<object, object>)CoreFoundation.ReadPlist_managed(infoPlist);
                // Info.plist uses the key with a space, "Product Version", while the other two
                // files use "ProductVersion". A file without its key is left unchanged and does
                // not make the result false.
                if (dictInfoPlist.ContainsKey("Product Version"))
                {
                    dictInfoPlist["Product Version"] = strVer;
                    CoreFoundation.WritePlist(dictInfoPlist, infoPlist);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Common.LogException(ex.ToString(), "UpdateRollBackInfo");
            }
            try
            {
                // Status.plist is read into the same variable, since the Info.plist dictionary is
                // no longer needed.
                dictInfoPlist = (Dictionary<object, object>)CoreFoundation.ReadPlist_managed(statusPlist);
                if (dictInfoPlist.ContainsKey("ProductVersion"))
                {
                    dictInfoPlist["ProductVersion"] = strVer;
                    CoreFoundation.WritePlist(dictInfoPlist, statusPlist);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Common.LogException(ex.ToString(), "UpdateRollBackInfo");
            }
            try
            {
                dictInfoPlist = (Dictionary<object, object>)CoreFoundation.ReadPlist_managed(manifestPlist);
                if (dictInfoPlist.ContainsKey("ProductVersion"))
                {
                    dictInfoPlist["ProductVersion"] = "7.0.3";
                    CoreFoundation.WritePlist(dictInfoPlist, manifestPlist);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Common.LogException(ex.ToString(), "UpdateRollBackInfo");
            }
            return result;
        }
        #endregion
    }
}
