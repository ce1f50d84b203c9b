/*
 * Carries a log message through an event, with its result flag, display color, file name, an
 * upload flag and a LogState. The two-argument constructor sets only the upload flag and the
 * state, so Result stays true, Msg and FileName stay empty and MsgColor stays black.
 */
using System;
using AppKit;

namespace quameVik.Android
{
    public class LogEventArgs : EventArgs
    {
        bool _IsUploadJira;
        LogState _LS;

        public object Sender;
        public bool Result = true;
        public string Msg = string.Empty;
        public NSColor MsgColor = NSColor.Black;
        public string FileName = string.Empty;

        public bool IsUploadJira
        {
            get
            {
                return _IsUploadJira;
            }

            set
            {
                _IsUploadJira = value;
            }
        }

        public LogState LS
        {
            get
            {
                return _LS;
            }

            set
            {
                _LS = value;
            }
        }

        public LogEventArgs()
        {

        }

        public LogEventArgs(bool b, LogState l)
        {
            this.IsUploadJira = b;
            this.LS = l;
        }
    }
}
