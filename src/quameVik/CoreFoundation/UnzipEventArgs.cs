/*
 * Event data for one file during extraction. The source path and target path are fixed at
 * construction, along with whether a file was extracted. MustUnzip and CancelUnzip have setters,
 * so a handler can change whether the file is extracted or ask for extraction to be cancelled.
 */
using System;

namespace quameVik.CoreFoundation
{
    public class UnzipEventArgs : EventArgs
    {
        private bool mMustUnzip; // 要解压的文件，全部解压或部分
        private bool mCancelUnzip; //是否取消解压
        private string msourceFile; // 被解压的文件
        private string mtargetFile; // 文件解压前source，解压后与target的对应关系
        private bool mUnZiped; // 是否解压出文件

        // 构造函数
        public UnzipEventArgs(string sourcefile, string targetfile, bool mustUnzip)
        {
            // These empty defaults are overwritten on the next lines. A null argument is therefore
            // stored as null, not as "".
            msourceFile = "";
            mtargetFile = "";

            msourceFile = sourcefile;
            mtargetFile = targetfile;
            mMustUnzip = mustUnzip;
        }
        /// <summary>
        /// Only this overload sets UnZiped. The three-argument constructor leaves it false. Neither
        /// constructor sets CancelUnzip, so it starts false.
        /// </summary>
        public UnzipEventArgs(string sourcefile, string targetfile, bool mustUnzip, bool unziped)
        {
            msourceFile = "";
            mtargetFile = "";

            msourceFile = sourcefile;
            mtargetFile = targetfile;
            mMustUnzip = mustUnzip;
            mUnZiped = unziped;
        }

        // 属性列表
        public string sourceFile
        {
            get { return msourceFile; }
        }
        public string targetFile
        {
            get { return mtargetFile; }
        }
        public bool UnZiped
        {
            get { return mUnZiped; }
        }
        public bool MustUnzip
        {
            get { return mMustUnzip; }
            set { mMustUnzip = value; }
        }
        public bool CancelUnzip
        {
            get { return mCancelUnzip; }
            set { mCancelUnzip = value; }
        }
    }
}
