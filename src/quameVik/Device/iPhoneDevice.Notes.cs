/*
 * Orders notes newest first by DateModified. The tick difference is kept as a long and reduced to
 * -1, 0 or 1, because it can exceed the int range.
 */
using Mono.Security;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

using DataUsbLib.Messages;
using DataUsbLib;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public class NoteComparer : IComparer<Note>
    {
        public int Compare(Note objX, Note objY)
        {
            long longValue = objX.DateModified.Ticks - objY.DateModified.Ticks;

            int intValue = 0;
            // A note X modified later than Y gives a positive difference and -1, so X sorts first.
            if (longValue > 0)
                intValue = -1;
            else if (longValue < 0)
                intValue = 1;

            return intValue;
        }
    }
}
