/*
 * Mutable settings for one extraction filter: a filter name, two matching flags (vague and end),
 * and two path-handling flags. It also carries working values, EntryName, FilterNameNew and
 * Offset, which every property exposes for reading and writing. The constructors chain toward the
 * five-argument form. The three-argument form supplies parentDirIsPayload = false, and the
 * four-argument form supplies endMatch = false.
 */
namespace quameVik.CoreFoundation
{
    public class UnzipInfo
    {
        private string mFilterName;//文件名过滤名称
        private string mFilterNameNew;//文件名过滤名称
        private string mEntryName;//当前文件名称
        private bool mVagueMatch;//是否模糊匹配
        private bool mEndMatch;//是否为最后匹配
        private bool mKeepExistingPath;//保存原有路径.
        private bool mParentDirIsPayload;//保存上层目录为payload目录.
        private long mOffset;//移动偏移位置.

        //构造函数
        public UnzipInfo(string filterName, bool vagueMath, bool keepExistingPath) :
            this(filterName, vagueMath, keepExistingPath, false)
        {
        }

        /// <summary>
        /// Passes endMatch as false to the full constructor.
        /// </summary>
        public UnzipInfo(string filterName, bool vagueMath, bool keepExistingPath, bool parentDirIsPayload) :
            this(filterName, vagueMath, keepExistingPath, parentDirIsPayload, false)
        {
        }

        /// <summary>
        /// Only this constructor assigns fields. The two shorter overloads reach it through
        /// chaining, so all three start from the same defaults.
        /// </summary>
        public UnzipInfo(string filterName, bool vagueMath, bool keepExistingPath, bool parentDirIsPayload, bool endMatch)
        {
            mFilterName = string.Empty;
            mFilterNameNew = string.Empty;
            mEntryName = string.Empty;
            // Offset starts at -1, not 0. FilterNameNew and EntryName start as empty strings
            // rather than null, and no constructor parameter sets them.
            mOffset = -1;

            // The filter name is stored as given, so passing null replaces the empty default with
            // null.
            mFilterName = filterName;
            mVagueMatch = vagueMath;
            mKeepExistingPath = keepExistingPath;
            mParentDirIsPayload = parentDirIsPayload;
            mEndMatch = endMatch;
        }

        //属性列表
        public string FilterName
        {
            get { return mFilterName; }
            set { mFilterName = value; }
        }

        public string FilterNameNew
        {
            get { return mFilterNameNew; }
            set { mFilterNameNew = value; }
        }

        public string EntryName
        {
            get { return mEntryName; }
            set { mEntryName = value; }
        }

        public bool VagueMatch
        {
            get { return mVagueMatch; }
            set { mVagueMatch = value; }
        }

        public bool EndMatch
        {
            get { return mEndMatch; }
            set { mEndMatch = value; }
        }

        public bool KeepExistingPath
        {
            get { return mKeepExistingPath; }
            set { mKeepExistingPath = value; }
        }

        public bool ParentDirIsPayload
        {
            get { return mParentDirIsPayload; }
            set { mParentDirIsPayload = value; }
        }

        public long Offset
        {
            get { return mOffset; }
            set { mOffset = value; }
        }
    }
}
