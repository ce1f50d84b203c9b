/*
 * Keeps one iPhoneBookmark per device identifier in a static dictionary, creating and loading it
 * on first request. Later calls return the cached object: if its device reports not connected it
 * is replaced by a new one built from the passed device and loaded again, otherwise it is reloaded
 * only when blnReload is true.
 */
using System.Collections.Generic;
using quameVik.DL;
using quameVik.Device;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public class BookmarkHelper
    {
        static object objInstanceLock = new object();
        static Dictionary<string, iPhoneBookmark> InstanceDict = new Dictionary<string, iPhoneBookmark>();

        static public iPhoneBookmark Instance(iPhoneDevice device)
        {
            // Uses the cached bookmark without reloading it unless the stored device has
            // disconnected.
            return Instance(device, false);
        }

        static public iPhoneBookmark Instance(iPhoneDevice device, bool blnReload)
        {
            string uuid = device.Identifier;
            // Dictionary lookups, replacement and the Load calls run under the shared lock.
            lock (objInstanceLock)
            {
                if (InstanceDict.ContainsKey(uuid))
                {
                    iPhoneBookmark existsDevice = InstanceDict[uuid];
                    // A disconnected cached entry is discarded rather than reloaded, so the new
                    // bookmark is bound to the device passed in now.
                    if (!existsDevice.Device.IsConnected)
                    {
                        InstanceDict.Remove(uuid);

                        iPhoneBookmark tempDevice = new iPhoneBookmark(device);
                        InstanceDict.Add(uuid, tempDevice);
                        tempDevice.Load();
                    }
                    else
                    {
                        if (blnReload)
                        {
                            existsDevice.Load();
                        }
                    }
                }
                else
                {
                    iPhoneBookmark tempDevice = new iPhoneBookmark(device);
                    InstanceDict.Add(uuid, tempDevice);
                    tempDevice.Load();
                }

            }

            return InstanceDict[uuid];
        }
    }
}
