/*
 * Orders bookmarks so that non-folders come first, sorted by descending Position, and folders come
 * last, sorted by Name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Timers;

using Mono.Security;
using DataUsbLib;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public class BookmarkComparer : IComparer<Bookmark>
    {
        public int Compare(Bookmark objX, Bookmark objY)
        {
            if (objX.IsFolder)
            {
                if (objY.IsFolder)
                {
                    return string.Compare(objX.Name, objY.Name);
                }
                else
                    return 1;
            }
            else
            {
                if (objY.IsFolder == true)
                    return -1;
            }

            // The negated difference gives descending order: positions 3 and 7 yield 4, so the
            // bookmark at 7 sorts first.
            return -(objX.Position - objY.Position);

        }
    }
}
