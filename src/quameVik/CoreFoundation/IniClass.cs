/*
 * Reads and rewrites INI-style text files. A file is handled as lines: a section runs from its
 * bracketed header line to the next header or the end of file, and a key-value line is split at
 * the first KeyDelimiter. Every reader and writer finds a section's half-open line range with
 * GetSectionTextPosBegin and GetSectionTextPosEnd and then scans only that range. Readers re-read
 * the file on every call and take no lock. Writers take a per-path lock object, rebuild the whole
 * file in a StringBuilder and write it back as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Utility = GarroVik.Utility;

namespace quameVik.CoreFoundation
{
    public static class IniClass
    {
        /// <summary>
        /// Key分割符
        /// </summary>
        private static string keyDelimiter = "=";
        /// <summary>
        /// 注释
        /// </summary>
        private static string commentDelimiter = "#";

        /// <summary>
        /// Static and shared by every caller, so changing it affects all later reads and writes of
        /// any file. Splits use a count of 2, so only the first delimiter separates key from value:
        /// "a=b=c" gives key "a" and value "b=c".
        /// </summary>
        public static string KeyDelimiter { get => keyDelimiter;
            set { keyDelimiter = value; } }
        /// <summary>
        /// Only whole lines whose trimmed text starts with this string (ordinal match) count as
        /// comments. A null or empty value turns comment detection off. Text after a delimiter on a
        /// key line stays part of the value, so "a=1 # x" reads as "1 # x".
        /// </summary>
        public static string CommentDelimiter { get => commentDelimiter;
            set { commentDelimiter = value; } }

        /// <summary>
        /// An empty or missing value gives defaultValue. Only a case-insensitive "true" gives true;
        /// any other text, such as "1" or "yes", gives false.
        /// </summary>
        public static bool GetIniSectionKeyAsBoolean(string section, string key, string iniPath, bool defaultValue = false)
        {
            bool result = false;
            var value = GetIniSectionKey(section, key, iniPath);
            if (string.IsNullOrEmpty(value))
            {
                result = defaultValue;
            }
            else if (string.Compare(value, "true", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Returns "" when the section is null, the key is empty, the file does not exist, or the
        /// section or key is not found. Key matching is case-insensitive, the first matching line
        /// wins and the value is trimmed, so " Port = 80 " read with key "port" gives "80".
        /// </summary>
        public static string GetIniSectionKey(string section, string key, string iniPath, int lenValue = 0)
        {
            string sValue = string.Empty;
            if ((section != null) && (!string.IsNullOrEmpty(key)) && File.Exists(iniPath))
            {
                int sectionStart = 0;
                int sectionEnd = 0;
                string[] lines = File.ReadAllLines(iniPath);
                // An empty section name means the lines before the first header.
                if (string.IsNullOrEmpty(section))
                {
                    sectionEnd = GetSectionTextPosEnd(lines, 0);
                }
                else
                {
                    sectionStart = GetSectionTextPosBegin(lines, section);
                    // The search starts one line past the header so the header itself is not taken
                    // as the section's end. When the section is missing, start is -1, and the
                    // check below skips the scan.
                    sectionEnd = GetSectionTextPosEnd(lines, sectionStart + 1);
                }
                if (!sectionStart.Equals(-1))
                {
                    for (int i = sectionStart; i < sectionEnd; i++)
                    {
                        if (IsKeyValueLine(lines[i]))
                        {
                            // The split has two parts here, because IsKeyValueLine has already
                            // confirmed that the delimiter is present.
                            string[] splitText = lines[i].Split(new string[] { KeyDelimiter }, 2, StringSplitOptions.None);
                            string trim = splitText[0].Trim();
                            if (key.Equals(trim, StringComparison.OrdinalIgnoreCase))
                            {
                                sValue = splitText[1].Trim();
                                break;
                            }
                        }
                    }
                }
            }
            return sValue;
        }

        /// <summary>
        /// 获取Ini配置文件中所有分节名称
        /// </summary>
        /// <param name="sIniFileName">Ini文件全名</param>
        /// <returns></returns>
        public static string[] GetIniAllSection(string sIniFileName)
        {
            // Section names come from trimmed lines with the outer brackets removed. Duplicates
            // are dropped by exact, case-sensitive comparison, and names keep their order of first
            // appearance. A missing file gives an empty array.
            List<string> sectionNames = new List<string>();
            if (File.Exists(sIniFileName))
            {
                String[] readText = File.ReadAllLines(sIniFileName);
                if (readText != null && readText.Length > 0)
                {
                    for (int i = 0; i < readText.Length; i++)
                    {
                        string line = readText[i].Trim();
                        if (IsSetcionLine(line))
                        {
                            // Because the line was trimmed first, "  [Main]" yields "Main".
                            string name = line.Substring(1, line.Length - 2);
                            if (!sectionNames.Contains(name))
                                sectionNames.Add(name);
                        }
                    }

                }
            }
            return sectionNames.ToArray();
        }

        /// <summary>
        /// 获取Ini文件中某分节的所有主键名
        /// </summary>
        /// <param name="sSection">分节名</param>
        /// <param name="sIniFileName">Ini路径</param>
        /// <returns></returns>
        public static string[] GetIniSectionAllKey(string sSection, string sIniFileName)
        {
            // Returns the trimmed key names of the section in file order, without exact-case
            // duplicates. An empty section name lists the keys before the first header, and an
            // unknown section gives an empty array.
            List<string> keys = new List<string>();
            if (File.Exists(sIniFileName))
            {
                int sectionStart = 0;
                int sectionEnd = 0;
                string[] readText = File.ReadAllLines(sIniFileName);
                if (readText != null && readText.Length > 0)
                {
                    //查找节在文件中的范围
                    if (string.IsNullOrEmpty(sSection))
                    {
                        sectionEnd = GetSectionTextPosEnd(readText, 0);
                    }
                    else
                    {
                        sectionStart = GetSectionTextPosBegin(readText, sSection);
                        sectionEnd = GetSectionTextPosEnd(readText, sectionStart + 1);
                    }
                    if (!sectionStart.Equals(-1))
                    {
                        for (int i = sectionStart; i < sectionEnd; i++)
                        {
                            if (string.IsNullOrEmpty(readText[i]))
                                continue;
                            if (IsKeyValueLine(readText[i]))
                            {
                                string[] spliteText = readText[i].Split(new string[] { KeyDelimiter }, 2, StringSplitOptions.None);
                                string trim = spliteText[0].Trim();
                                if (!keys.Contains(trim))
                                    keys.Add(trim);
                            }
                        }
                    }
                }
            }
            return keys.ToArray();
        }
        /// <summary>
        /// Instances are used only as monitor objects, one per path string. FilePath is stored but
        /// not read by this class.
        /// </summary>
        private class FileLock
        {
            public string FilePath = string.Empty;
        }

        private static object _fileLocksSync = new object();
        /// <summary>
        /// Keyed by the exact path string and never pruned. Two spellings of the same file get
        /// different locks, and locking only orders writers inside this process.
        /// </summary>
        private static Dictionary<string, FileLock> _fileLocks = new Dictionary<string, FileLock>();
        private static FileLock GetFileLock(string path) {
            FileLock ret = null;
            // Guards the dictionary, so two threads asking for the same new path receive the same
            // lock object.
            lock (_fileLocksSync) {
                if (_fileLocks.ContainsKey(path))
                {
                    ret = _fileLocks[path];
                }
                else
                {
                    ret = new FileLock();
                    ret.FilePath = path;
                    _fileLocks[path] = ret;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns false for an empty section, key or path, or when reading or writing throws (the
        /// exception is logged). Otherwise it returns true after writing. Every line in the section
        /// whose trimmed key equals key is replaced. If none matches, the new line becomes the
        /// section's last line, just before the next header and after any trailing blank lines. A
        /// missing section is appended, with a new header, at the end of the file.
        /// </summary>
        public static bool SetIniSectionKey(string section, string key, string value, string iniPath) {
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(iniPath))
            {
                return false;
            }

            bool ret = false;
            var alock = GetFileLock(iniPath);
            lock (alock) {

                int sectionStart = 0;
                int sectionEnd = 0;
                string[] lines = null;
            try
            {
                if (!File.Exists(iniPath))
                {
                    lines = new String[] { "[" + section + "]", key + KeyDelimiter + value };
                }
                else {
                    lines = File.ReadAllLines(iniPath);
                }

                if (string.IsNullOrEmpty(section))
                {
                    sectionEnd = GetSectionTextPosEnd(lines, 0);
                }
                else
                {
                    sectionStart = GetSectionTextPosBegin(lines, section);
                    sectionEnd = GetSectionTextPosEnd(lines, sectionStart + 1);
                }
                StringBuilder strbOut = new StringBuilder();
                // The section was not found: all existing lines are copied, and then the new
                // header and key are added.
                if (sectionStart == -1)
                {
                    for (int j = 0; j < lines.Length; j++)
                    {
                        strbOut.AppendLine(lines[j]);
                    }
                    strbOut.AppendLine("[" + section + "]");
                    strbOut.AppendLine(key + KeyDelimiter + value);
                    ret = true;
                }
                else
                {
                    for (int i = 0; i < sectionStart; i++)
                    {
                        strbOut.AppendLine(lines[i]);
                    }
                    bool keyFound = false;
                    for (int i = sectionStart; i < sectionEnd; i++)
                    {
                        string line = lines[i];
                        // This comparison is ordinal and case-sensitive, unlike the readers, so
                        // "Name" is not replaced when key is "name" and gets an extra line
                        // instead. Lines without the delimiter yield "" and never match the
                        // non-empty key.
                        if (GetKeyByKeyValueLine(line) == key)
                        {
                            strbOut.AppendLine(key + KeyDelimiter + value);
                            keyFound = true;
                        }
                        else
                        {
                            strbOut.AppendLine(line);
                        }
                    }
                    if (!keyFound)
                    {
                        strbOut.AppendLine(key + KeyDelimiter + value);
                    }
                    for (var i = sectionEnd; i < lines.Length; i++)
                    {
                        strbOut.AppendLine(lines[i]);
                    }



                }

                // The whole file is replaced. AppendLine uses Environment.NewLine, so every line
                // ending is rewritten in the platform's form.
                File.WriteAllText(iniPath, strbOut.ToString(), Encoding.UTF8);
                ret = true;
            }
            catch (Exception e2)
            {
                // On failure the exception is logged, the lock is released and ret stays false.
                Utility.LogException(e2.ToString(), "读写Ini文件失败");
            }
            }
            return ret;
        }

        public static void DeleteSectionKey(string section, string key, string iniPath)
        {
            if (string.IsNullOrEmpty(iniPath) || string.IsNullOrEmpty(key))
            {
                return;
            }

            var alock = GetFileLock(iniPath);
            lock (alock) {
             int sectionStart = 0;
                int sectionEnd = 0;
                string[] lines =null;

            try
            { 
                 lines = File.ReadAllLines(iniPath);

                sectionStart = GetSectionTextPosBegin(lines, section);
                sectionEnd = GetSectionTextPosEnd(lines, sectionStart + 1); 
                 
                if (sectionStart == -1)
                {
                     // The file is left untouched when the section does not exist.
                     return;
                }
                StringBuilder strbOut = new StringBuilder();
                for (int i = 0; i < lines.Length; i++)
                {
                    if (i >= sectionStart && i < sectionEnd)
                    {
                        // The part before the first delimiter is compared without IsKeyValueLine,
                        // so a bare "key" line with no delimiter is also removed. Matching is
                        // case-insensitive, and every matching line in the range is dropped.
                        string line = lines[i].Split(new string[] { KeyDelimiter }, 2, StringSplitOptions.None)[0].Trim();
                        if (key.Equals(line, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                    }
                    strbOut.AppendLine(lines[i]);
                }
                File.WriteAllText(iniPath, strbOut.ToString(), Encoding.UTF8);
            }
            catch (Exception e2)
            {
                Utility.LogException(e2.ToString(), "读写Ini文件失败");
            }
            }

        }
        /// <summary>
        /// Removes the header line and every line up to, but not including, the next header. A
        /// missing section leaves the file unchanged. A missing file is logged through the catch.
        /// </summary>
        public static void DeleteSection(string section, string iniPath)
        {
            if (string.IsNullOrEmpty(iniPath))
            {
                return;
            }

            var alock = GetFileLock(iniPath);
            lock (alock)
            {
                int sectionStart = 0;
                int sectionEnd = 0;
                string[] lines = null;

                try
                {
                    lines = File.ReadAllLines(iniPath);

                    sectionStart = GetSectionTextPosBegin(lines, section);
                    sectionEnd = GetSectionTextPosEnd(lines, sectionStart + 1);

                    if (sectionStart == -1)
                    {
                        return;
                    }
                    StringBuilder strbOut = new StringBuilder();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (i < sectionStart || i >= sectionEnd)
                        {
                            strbOut.AppendLine(lines[i]);
                        }
                    }
                    File.WriteAllText(iniPath, strbOut.ToString(), Encoding.UTF8);
                }
                catch (Exception e2)
                {
                    Utility.LogException(e2.ToString(), "读写Ini文件失败");
                }
            }

        }

        /// <summary>
        /// 获取分节开始位置，不存在则返回-1
        /// </summary>
        /// <param name="textLines">文本内容</param>
        /// <param name="section">分节名称</param>
        /// <returns></returns>
        private static int GetSectionTextPosBegin(string[] textLines, string section)
        {
            // Null means the start of the file. An empty string instead searches for a "[]"
            // header.
            if (section == null)
            {
                return 0;
            }

            for (int i = 0; i < textLines.Length; i++)
            {
                string line = textLines[i];
                // Compares the text between the first and last characters, lowercased on both
                // sides, so "[Main]" matches "main". The first matching header wins.
                if (IsSetcionLine(line) && line.Substring(1, line.Length - 2).ToLower().Equals(section.ToLower()))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// 获取分节结束位置
        /// </summary>
        /// <param name="textLines">文本内容</param>
        /// <param name="position">开始位置</param>
        /// <returns></returns>
        private static int GetSectionTextPosEnd(string[] textLines, int position)
        {
            // The returned index is exclusive: either the next header at or after position, or
            // Length when no header follows.
            for (int i = position; i < textLines.Length; i++)
            {
                if (IsSetcionLine(textLines[i]))
                {
                    return i;
                }
            }
            return textLines.Length;
        }

        /// <summary>
        /// 判断是否为分节所在行
        /// </summary>
        /// <param name="line">行内容</param>
        /// <returns></returns>
        private static bool IsSetcionLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }
            // The first non-blank character must be '[', but the untrimmed last character must be
            // ']'. A header followed by trailing spaces is therefore not treated as a section
            // line.
            if (line.Trim()[0].Equals('[') && line[line.Length - 1].Equals(']'))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 判断是否为注释
        /// </summary>
        /// <param name="line">行内容</param>
        /// <returns></returns>
        private static bool IsCommentLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }
            if (string.IsNullOrEmpty(CommentDelimiter) || !line.Trim().StartsWith(CommentDelimiter, StringComparison.Ordinal))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 判断是否为键值行
        /// </summary>
        /// <param name="line">行内容</param>
        /// <returns></returns>
        private static bool IsKeyValueLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }
            if (IsSetcionLine(line) || IsCommentLine(line))
            {
                return false;
            }
            // A lone "=" is rejected by the length check, while "=x" passes and has an empty key.
            if (line.Contains(KeyDelimiter))
            {
                if (line.Length > 1)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 获取行内容Key
        /// </summary>
        /// <param name="line">行内容</param>
        /// <returns></returns>
        private static string GetKeyByKeyValueLine(string line)
        {
            // Returns "" for blank lines and for lines without the delimiter.
            if (string.IsNullOrWhiteSpace(line) || !line.Contains(KeyDelimiter))
            {
                return "";
            }
            return line.Split(new string[] { KeyDelimiter }, 2, StringSplitOptions.None)[0].Trim();
        }
    }
}
