using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace uCOBH5CuxS2v7vJJttY
{
    /// <summary>
    /// Static entry point over the device libraries. Each public wrapper further down picks the
    /// macOS framework import or the iTunesMobileDevice.dll import with the same entry point, based
    /// on isMac. The CF helpers (file, value and message wrappers) create CoreFoundation objects
    /// from managed values and release them before returning, so callers never own those
    /// temporaries.
    /// </summary>
    internal class iyeAtTCPm5I3xUNrBmh
    {
        /// <summary>
        /// Selects which native import every dispatch wrapper calls. No code in this class assigns
        /// it after initialisation, so here the macOS framework imports are always the ones called.
        /// The iTunesMobileDevice.dll branches only run if this is set to false somewhere.
        /// </summary>
        private static bool isMac = true;

        /// <summary>
        /// Returned as-is by D8qMpdFSru. Nothing in this class writes to it, so it stays empty
        /// unless it is changed elsewhere.
        /// </summary>
        private static string infoText = string.Empty;

        /// <summary>
        /// Probes once, per process, for an optional native library and a symbol in it, and records
        /// the result in procFound. Any failure leaves procFound false: the library not loading,
        /// the symbol being absent, or an exception.
        /// </summary>
        static iyeAtTCPm5I3xUNrBmh()
        {
            // Runs before the probe. Keep it first so the static constructor behaves the same as
            // the instance constructor.
            WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
            try
            {
                // A zero handle means the library is not present. Returning early leaves procFound
                // at its default of false rather than treating this as an error.
                IntPtr library = quameVik.CoreFoundation.API.LoadLibrary(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136088));
                if (library == IntPtr.Zero)
                {
                    return;
                }
                // procFound is set only when both the library and the named export resolve. A
                // non-null handle alone is not enough.
                if (quameVik.CoreFoundation.API.GetProcAddress(library, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136238)) != IntPtr.Zero)
                {
                    procFound = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed on purpose. A failing probe must not make
                // the type initializer throw, because that would make every later call into this
                // class fail with TypeInitializationException.
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136298));
            }
        }

        /// <summary>
        /// Instances carry no state. All members are static, and the constructor only repeats the
        /// same setup call as the static constructor.
        /// </summary>
        public iyeAtTCPm5I3xUNrBmh()
        {
            WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
        }

        /// <summary>
        /// Reads the next entry of an open AFC directory and decodes its name. On a non-zero
        /// result, or on a zero entry pointer, entryName is set to null and the native result is
        /// returned unchanged. A caller looping over a directory should therefore stop on a
        /// non-zero result or on a null name.
        /// </summary>
        public static int YC4CQIl7DC(IntPtr afcConnection, IntPtr directory, ref string entryName)
        {
            IntPtr entry = IntPtr.Zero;
            int result = zyCOaV5hTt(afcConnection, directory, ref entry);
            if (result == 0 && entry != IntPtr.Zero)
            {
                int offset = 0;
                List<byte> bytes = new List<byte>();
                // The entry is a NUL-terminated C string owned by the native side. It is copied
                // byte by byte up to the terminator, and the terminator is not included. An entry
                // whose first byte is 0 yields an empty string, not null.
                while (Marshal.ReadByte(entry, offset) != 0)
                {
                    bytes.Add(Marshal.ReadByte(entry, offset));
                    offset++;
                }
                // Decoding happens once, after all bytes are collected. A multi-byte UTF-8
                // character is therefore never split across reads. For example, the bytes C3 A9
                // decode to a single character.
                entryName = Encoding.UTF8.GetString(bytes.ToArray());
            }
            else
            {
                entryName = null;
            }
            return result;
        }

        /// <summary>
        /// Reads one device value by domain and key. Returns null when the native call yields no
        /// value. Otherwise the CF result is converted to a managed object first and then released,
        /// so the returned object does not depend on native memory.
        /// </summary>
        public static object tG9CXIQlUR(IntPtr device, string domain, string key)
        {
            object value = null;
            IntPtr domainRef = quameVik.Device.CoreFoundation.StringToCFString(domain);
            IntPtr keyRef = quameVik.Device.CoreFoundation.StringToCFString(key);
            // The domain and key CF strings must stay alive until this call returns. That is why
            // they are released only afterwards.
            IntPtr valueRef = i0mOSB6EF8(device, domainRef, keyRef);
            if (domainRef != IntPtr.Zero)
            {
                quameVik.Device.CoreFoundation.CFRelease(domainRef);
            }
            if (keyRef != IntPtr.Zero)
            {
                quameVik.Device.CoreFoundation.CFRelease(keyRef);
            }
            if (valueRef != IntPtr.Zero)
            {
                // Convert before releasing. Reversing these two lines would read a released CF
                // object.
                value = quameVik.Device.CoreFoundation.ManagedTypeFromCFType(valueRef);
                quameVik.Device.CoreFoundation.CFRelease(valueRef);
            }
            return value;
        }

        /// <summary>
        /// Writes one device value. Returns true only when the native setter returns 0. The three
        /// CF objects are released whether or not the write succeeded.
        /// </summary>
        public static bool CdsCbF5nev(IntPtr device, string domain, string key, object value)
        {
            bool success = false;
            IntPtr domainRef = quameVik.Device.CoreFoundation.StringToCFString(domain);
            IntPtr keyRef = quameVik.Device.CoreFoundation.StringToCFString(key);
            // The managed value is converted to a CF object that this method owns and releases
            // below. The caller keeps ownership of the managed value only.
            IntPtr valueRef = quameVik.Device.CoreFoundation.CFTypeFromManagedType(value);
            if (aeLOVmP7Td(device, domainRef, keyRef, valueRef) == 0)
            {
                success = true;
            }
            if (domainRef != IntPtr.Zero)
            {
                quameVik.Device.CoreFoundation.CFRelease(domainRef);
            }
            if (keyRef != IntPtr.Zero)
            {
                quameVik.Device.CoreFoundation.CFRelease(keyRef);
            }
            if (valueRef != IntPtr.Zero)
            {
                quameVik.Device.CoreFoundation.CFRelease(valueRef);
            }
            return success;
        }

        /// <summary>
        /// Removes one device value. Returns true only on a native result of 0. An exception is
        /// logged and reported as false instead of being thrown to the caller.
        /// </summary>
        public static bool UZNCdEENDP(IntPtr device, string domain, string key)
        {
            bool success = false;
            try
            {
                IntPtr domainRef = quameVik.Device.CoreFoundation.StringToCFString(domain);
                IntPtr keyRef = quameVik.Device.CoreFoundation.StringToCFString(key);
                if (No0OBwAh96(device, domainRef, keyRef) == 0)
                {
                    success = true;
                }
                if (domainRef != IntPtr.Zero)
                {
                    quameVik.Device.CoreFoundation.CFRelease(domainRef);
                }
                if (keyRef != IntPtr.Zero)
                {
                    quameVik.Device.CoreFoundation.CFRelease(keyRef);
                }
            }
            catch (Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136334));
            }
            return success;
        }

        /// <summary>
        /// Creates a wake-up operation from a token and an options value, and schedules it on the
        /// main run loop. Returns 0 without scheduling when no operation could be created.
        /// Otherwise it returns the scheduling result.
        /// </summary>
        public static int QN4C4tr4rB(string token, object options)
        {
            int result = 0;
            IntPtr tokenRef = quameVik.Device.CoreFoundation.CFTypeFromManagedType(token);
            // The options value is first turned into a CF object. That object is then parsed as
            // XML property-list data, so the managed options must convert to plist XML bytes for
            // the parse to succeed.
            IntPtr optionsData = quameVik.Device.CoreFoundation.CFTypeFromManagedType(options);
            IntPtr error = IntPtr.Zero;
            // The parsed list is created immutable. The wake-up call only reads it, and it is
            // released at the end of this method.
            IntPtr optionsList = quameVik.Device.CoreFoundation.CFPropertyListCreateFromXMLData(IntPtr.Zero, optionsData, quameVik.Device.CFPropertyListMutabilityOptions.kCFPropertyListImmutable, ref error);
            IntPtr operation = AMDeviceWakeupOperationCreateWithToken(IntPtr.Zero, tokenRef, optionsList);
            if (operation != IntPtr.Zero)
            {
                IntPtr runLoopMode = quameVik.Device.CoreFoundation.CFStringMakeConstantString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47144));
                // The operation is attached to the main run loop. Its callbacks therefore run only
                // while that run loop is being pumped.
                IntPtr runLoop = quameVik.Device.CoreFoundation.CFRunLoopGetMain();
                result = lo6Ot9dbUT(operation, runLoop, runLoopMode);
            }
            // The token, raw options and parsed list are released after scheduling. Scheduling
            // must not rely on the caller keeping them alive.
            quameVik.Device.CoreFoundation.CFRelease(optionsList);
            quameVik.Device.CoreFoundation.CFRelease(optionsData);
            quameVik.Device.CoreFoundation.CFRelease(tokenRef);
            return result;
        }

        /// <summary>
        /// Runs an AFC operation synchronously on a connection. It succeeds only when the
        /// processing call returns 0 and the operation's own result status is also 0: a transport
        /// success with a failed operation counts as failure.
        /// </summary>
        public static bool qm8CWoC0hq(IntPtr connection, IntPtr operation)
        {
            bool success = false;
            try
            {
                // The connection's current I/O timeout is reused, so this call waits no longer
                // than other I/O on the same connection.
                int timeout = uXTCKFvfhL(connection);
                if (UnuCJG2jcE(connection, operation, timeout, 1078853632) == 0 && jDLCP7hb04(operation) == 0)
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136376));
            }
            return success;
        }

        /// <summary>
        /// Builds a read-directory operation. The connection argument is zero, so the operation is
        /// not bound here. It has to be run through a connection, for example with qm8CWoC0hq. The
        /// path CF string is released right after creation.
        /// </summary>
        public static IntPtr BsNCOrOyvG(string path)
        {
            IntPtr pathRef = quameVik.Device.CoreFoundation.StringToCFString(path);
            IntPtr operation = QkiCavpDAX(IntPtr.Zero, pathRef, IntPtr.Zero);
            quameVik.Device.CoreFoundation.CFRelease(pathRef);
            return operation;
        }

        /// <summary>
        /// Builds an open-file operation with mode 0 and no descriptor output. Like the other
        /// builders here, it is unbound until processed on a connection.
        /// </summary>
        public static IntPtr f8tCM0Y8Jo(string path)
        {
            IntPtr pathRef = quameVik.Device.CoreFoundation.StringToCFString(path);
            IntPtr operation = KQ0CmlTpTE(IntPtr.Zero, pathRef, 0u, IntPtr.Zero);
            quameVik.Device.CoreFoundation.CFRelease(pathRef);
            return operation;
        }

        /// <summary>
        /// Builds a get-file-info operation with no key filter. It is unbound until processed on a
        /// connection.
        /// </summary>
        public static IntPtr oHsC623SHe(string path)
        {
            IntPtr pathRef = quameVik.Device.CoreFoundation.StringToCFString(path);
            IntPtr operation = NVJCGMJaOW(IntPtr.Zero, pathRef, IntPtr.Zero);
            quameVik.Device.CoreFoundation.CFRelease(pathRef);
            return operation;
        }

        /// <summary>
        /// Builds a get-size-of-path-contents operation with all three flags set to 0. It is
        /// unbound until processed on a connection.
        /// </summary>
        public static IntPtr S7rCrWVvSS(string path)
        {
            IntPtr pathRef = quameVik.Device.CoreFoundation.StringToCFString(path);
            IntPtr operation = HDwC2TOvYP(IntPtr.Zero, pathRef, 0, 0, 0);
            quameVik.Device.CoreFoundation.CFRelease(pathRef);
            return operation;
        }

        /// <summary>
        /// Opens a house-arrest service connection for one app bundle. Returns IntPtr.Zero when the
        /// native call fails, because the output is only written on success. The console line is
        /// written on success only.
        /// </summary>
        public static IntPtr rCbC1g5Oo1(IntPtr device, string bundleId)
        {
            IntPtr connection = IntPtr.Zero;
            Dictionary<object, object> options = new Dictionary<object, object>();
            // The option dictionary holds a single fixed entry, which is passed to the service as
            // its creation options.
            options.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136434), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136452));
            IntPtr bundleIdRef = quameVik.Device.CoreFoundation.StringToCFString(bundleId);
            IntPtr optionsRef = quameVik.Device.CoreFoundation.CFTypeFromManagedType(options);
            if (UPICFGRE69(device, bundleIdRef, optionsRef, ref connection) == 0)
            {
                Console.WriteLine(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136482) + bundleId);
            }
            // The bundle identifier string is no longer needed once the service call has returned.
            quameVik.Device.CoreFoundation.CFRelease(bundleIdRef);
            return connection;
        }

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceCreateHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UPICFGRE69(IntPtr device, IntPtr bundleId, IntPtr options, ref IntPtr connection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationGetResultObject", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr uDPCEOy76A(IntPtr operation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationGetResultStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int jDLCP7hb04(IntPtr operation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionGetIOTimeout", CallingConvention = CallingConvention.Cdecl)]
        public static extern int uXTCKFvfhL(IntPtr connection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionProcessOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UnuCJG2jcE(IntPtr connection, IntPtr operation, int timeoutSeconds, int flags);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetSizeOfPathContents", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr HDwC2TOvYP(IntPtr connection, IntPtr path, int acceptSymlinks, int sizeOfPathString, int stopAt64Bit);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetConnectionInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateGetConnectionInfo(IntPtr connection, IntPtr clientInfoDictionary);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr UP2CTY6PEP(IntPtr connection, IntPtr clientInfoDictionary);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetFileHash", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr K2KCHBu36r(IntPtr networkClient, IntPtr path, IntPtr fileKeys);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NVJCGMJaOW(IntPtr networkClient, IntPtr path, IntPtr fileKeys);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateLinkPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr uF1CqXYvFj(IntPtr networkClient, uint index, IntPtr sourceFilename, IntPtr targetFilename, IntPtr createOption);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateMakeDirectory", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr cQBClMP14S(IntPtr connection, IntPtr handle, IntPtr path);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateOpenFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr KQ0CmlTpTE(IntPtr connection, IntPtr path, uint mode, IntPtr fileDescriptorOutput);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateReadDirectory", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr QkiCavpDAX(IntPtr networkClient, IntPtr pathString, IntPtr dirHandle);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateRemovePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Se9CjKu4u9(IntPtr networkClient, IntPtr handle, IntPtr path);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateRenamePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr fJOCoSsquv(IntPtr networkClient, IntPtr pathString, IntPtr oldPathString, IntPtr newPathString);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateSetConnectionOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr wOhC70TYbY(IntPtr connection, IntPtr options, IntPtr value);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateSetModTime", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr w14CY7qw8f(IntPtr connection, IntPtr path, long modTime, IntPtr OutputOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateCloseOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr dqoCypHVOI(IntPtr fileDescriptor, IntPtr closeOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateGetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GXnCLBHyJx(IntPtr fileDescriptor, IntPtr operationReturn);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateLockOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr xHbCkFPCVE(IntPtr fileDescriptor, IntPtr operationReturn);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateReadAtPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ixDCxHbQvr(IntPtr fileDescriptor, IntPtr buffer, byte[] data, ref int bytesRead, long offset, IntPtr readResultOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateReadOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr kFyCIA7bRM(IntPtr fileDescriptor, IntPtr buffer, byte[] data, ref int bytesRead, IntPtr readResultOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateSetImmutableHintOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AjtCcjDUZS(IntPtr fileDescriptor, IntPtr immutableHintValue, IntPtr OutputOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateSetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr lxLChF44eA(IntPtr fileDescriptor, IntPtr value, long offset, uint osOffset, IntPtr OutputOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateSetSizeOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr e6wC5eX8bB(IntPtr fileDescriptor, IntPtr size, long offset, IntPtr OutputOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateUnlockOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr qL2CC0DssM(IntPtr fileDescriptor, IntPtr operation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateWriteAtPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr mHtCNFo9Nh(IntPtr fileDescriptor, IntPtr buffer, byte[] data, ref int bytesWritten, long offset, IntPtr writeResultOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateWriteOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ml1CiwbWY5(IntPtr fileDescriptor, IntPtr buffer, byte[] data, ref int bytesWritten, IntPtr writeResultOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int sJICppcJlN();

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceNotificationSubscribe", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oufCsj2UPh(GLLL71C8OJyRuEyGfh5.kw31b6CgdIlfeuaffvX callback, uint reserved0, uint reserved1, uint userData, ref IntPtr subscription);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceNotificationUnsubscribe", CallingConvention = CallingConvention.Cdecl)]
        public static extern int sKFCUxIBOX(IntPtr subscription);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRestoreRegisterForDeviceNotifications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AG3CZrXmDX(SFgcnnCeB8TcylSOJLE.UeVg4BCVLUd1VaNM2gN notificationCallback, lsG4iJCSfMpsDsGeCg2.JwYFdvCAyTRI3P1VMdR context, SFgcnnCeB8TcylSOJLE.UeVg4BCVLUd1VaNM2gN unknownCallback, lsG4iJCSfMpsDsGeCg2.JwYFdvCAyTRI3P1VMdR unknownContext, uint flags, ref IntPtr registration);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceIsPaired", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AqVCAv7Npw(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDevicePair", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BgfCnL7CfQ(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDevicePairWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int iJaCzPwsuq(IntPtr device, IntPtr pairRecord);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceUnpair", CallingConvention = CallingConvention.Cdecl)]
        public static extern int mLUNSx1Al0(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceValidatePairing", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PutNVN5YTB(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern int q1sNBKJ86h(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMSInitialize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ywBN9Y4qCb(IntPtr options);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int byDNwZwwAJ(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int qG2Nt9RYK8(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceRetain", CallingConvention = CallingConvention.Cdecl)]
        public static extern void nZxN37ASI0(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceStartService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Le7NRZqPbf(IntPtr device, IntPtr serviceName, ref int port, IntPtr checkinConnection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureStartService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DhONuOvYRE(IntPtr device, IntPtr serviceName, IntPtr options, ref IntPtr servConnectionOut);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceStartServiceWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OZ8Ng5V6KR(IntPtr device, IntPtr serviceName, IntPtr options, ref int port);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionGetSocket", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OIxN0jRjwc(IntPtr serviceConnection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionGetSecureIOContext", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr hcpNfLgToV(IntPtr serviceConnection);

        /// <summary>
        /// Two imports share AMDServiceConnectionSend. This one sends from a single uint passed by
        /// reference, so length must not exceed 4. The next one sends from an arbitrary native
        /// buffer.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        public static extern int toFNDpXGhH(IntPtr serviceConnection, ref uint data, int length);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CieNv7gqPZ(IntPtr serviceConnection, IntPtr buffer, int length);

        /// <summary>
        /// Like the send pair: this form receives into one uint, so length must be at most 4. The
        /// IntPtr form below receives into a caller-owned buffer of at least length bytes.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QGbN87axXF(IntPtr serviceConnection, ref uint data, int length);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int F0QNQx5pPr(IntPtr serviceConnection, IntPtr buffer, int length);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionSendMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RWFNXRWclt(IntPtr serviceConnection, IntPtr message, quameVik.Device.CFPropertyListFormat format);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionReceiveMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int nMGNb2JYo6(IntPtr serviceConnection, ref IntPtr message, quameVik.Device.CFPropertyListFormat format);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionSetSecureContext", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SayNdNYXYj(IntPtr afcConnection, IntPtr secureContext);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceStartSession", CallingConvention = CallingConvention.Cdecl)]
        public static extern int P6FN4gS7Dn(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceStopSession", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DUbNFaAH8W(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRestoreModeDeviceCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Tj8NEKTsTo(uint reserved, int connectionId, uint options);

        /// <summary>
        /// Reports which native library family the dispatch wrappers are using.
        /// </summary>
        public static bool snfMNudBfy()
        {
            return isMac;
        }

        public static string D8qMpdFSru()
        {
            return infoText;
        }

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceTransferApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SPpNPUp5V0(IntPtr serviceConnection, IntPtr path, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceInstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WdmNK6YP5v(int socket, IntPtr path, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceUninstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int y8uNJiWEfw(int socket, IntPtr bundleId, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceLookupApplications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int J2qN26vUX2(IntPtr device, IntPtr options, ref IntPtr result);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceCopyDeviceIdentifier", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr RyXNeQ3BI3(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDPostNotification", CallingConvention = CallingConvention.Cdecl)]
        public static extern int l0ZNTljfCH(int socket, IntPtr notification, uint userInfo);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDObserveNotification", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oFSNH7vt54(int socket, IntPtr notification);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDListenForNotifications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int nQdNGj8YWW(int socket, L4iIFBCjRdykVnnvF2D.wKT6QhCwK3mJY5nIZfr callback, IntPtr refcon);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceCopyValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr LJyNqMv9Kj(IntPtr device, IntPtr domain, IntPtr key);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSetValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int H9bNlBn6HA(IntPtr device, IntPtr domain, IntPtr key, IntPtr value);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceRemoveValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int hY0NmnZCKp(IntPtr device, IntPtr domain, IntPtr key);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceEnterRecovery", CallingConvention = CallingConvention.Cdecl)]
        public static extern int O2PNaZ7kyC(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceWakeupOperationCreateWithToken", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AMDeviceWakeupOperationCreateWithTokenMac(IntPtr allocator, IntPtr token, IntPtr options);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceWakeupOperationSchedule", CallingConvention = CallingConvention.Cdecl)]
        public static extern int bveNoNjTX7(IntPtr operation, IntPtr runLoop, IntPtr runLoopMode);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceGetInterfaceType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int D0wN7KQcWK(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long aSVNYKxUZa(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceGetConnectionID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Nu2NyNUMBa(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "USBMuxConnectByPort", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pQuNLVgrBl(int connectionId, int port, ref int socket);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureTransferPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Lj2Nk4R9vR(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, IntPtr callback, int context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMSBackupWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CknNxJ5vVs(IntPtr targetId, IntPtr targetName, IntPtr sourceId, IntPtr options, GIBPv5CnwHUTt5qpKPr.tPgHOFCLQWbsYhW1CMA callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureInstallApplicationBundle", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WmUNIpN7hk(IntPtr device, IntPtr url, IntPtr options, wk4su1CrwyGX0dsbDCm.GvcapVC1dKvSpGNvKiD callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureTransferPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UndNcBYxTJ(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, wk4su1CrwyGX0dsbDCm.GvcapVC1dKvSpGNvKiD callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureInstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int b7yNhsNSTd(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, wk4su1CrwyGX0dsbDCm.GvcapVC1dKvSpGNvKiD callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceCopyProvisioningProfiles", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr oHkN58puqP(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceRemoveProvisioningProfile", CallingConvention = CallingConvention.Cdecl)]
        public static extern int fR7NCHcwl9(IntPtr device, IntPtr profileUuid);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProfileCreateDataRepresentation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr qy0NNg7Pa3(IntPtr profileData);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProfileCreateWithData", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr oa8Ni0uTBl(IntPtr profileData, IntPtr profileError);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProfileCreateWithFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr reXNp86lSK(IntPtr profilePath, IntPtr profileError);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetCreationDate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr oVBNWhoyAW(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetDeveloperCertificates", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr EiBNO7NUSC(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetExpirationDate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AHPNMDijEW(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetName", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr g28N61y7Y4(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetProvisionedDevices", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NFxNrBy6Hj(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetUUID", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pGbN18i5bk(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oX6NsfW8OK(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EX0NU1yfH2(int socket, uint ioTimeout, ref IntPtr afcConnection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AEiNZGMCJE(IntPtr afcConnection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDeviceInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int hPdNANjEiX(IntPtr afcConnection, ref IntPtr dictionary);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDirectoryOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int gXSNn6QlAh(IntPtr afcConnection, IntPtr path, ref IntPtr directory);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDirectoryClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BsYNzmycyJ(IntPtr afcConnection, IntPtr directory);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDirectoryCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IviiSnBauw(IntPtr afcConnection, IntPtr path);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDirectoryRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Uh1iV3io04(IntPtr afcConnection, IntPtr directory, ref IntPtr entry);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCRemovePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int yTKiBhNmM2(IntPtr afcConnection, IntPtr path);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCRenamePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int yn0i9wdTlA(IntPtr afcConnection, IntPtr oldPath, IntPtr newPath);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int heYiw6TKMs(IntPtr afcConnection, IntPtr path, ref IntPtr dictionary);

        /// <summary>
        /// Two signatures for AFCFileRefOpen. One passes mode as an int followed by a reserved int;
        /// the other passes mode as a single 64-bit value. Use the one whose argument layout
        /// matches the caller's mode value.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int hGMitvGwqf(IntPtr afcConnection, IntPtr path, int mode, int reserved, ref long fileRef);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ivri3V4frI(IntPtr afcConnection, IntPtr path, long mode, ref long fileRef);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr mqtiR3bnZq(IntPtr afcConnection, long fileRef);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ouUiuU33KQ(IntPtr afcConnection, long fileRef, byte[] buffer, ref uint length);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefWrite", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EDGigLZK74(IntPtr afcConnection, long fileRef, byte[] buffer, uint length);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefLock", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IeZi0DBpG3(IntPtr afcConnection, long fileRef);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefUnlock", CallingConvention = CallingConvention.Cdecl)]
        public static extern int n8tifYkmvB(IntPtr afcConnection, long fileRef);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefTell", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cGWiDWY5MS(IntPtr afcConnection, long fileRef, ref long position);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFlushData", CallingConvention = CallingConvention.Cdecl)]
        public static extern int jjaivutv0e(IntPtr afcConnection, long fileRef);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefSeek", CallingConvention = CallingConvention.Cdecl)]
        public static extern int E2gi8BVfBA(IntPtr afcConnection, long fileRef, long offset, uint whence);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefSetFileSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int iqqiQTfSgS(IntPtr afcConnection, long fileRef, uint size);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kU9iXQw2qM(IntPtr afcConnection, IntPtr path, ref IntPtr buffer, ref uint length);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCKeyValueRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int iOVibEC7Ge(IntPtr dictionary, ref IntPtr key, ref IntPtr value);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCKeyValueClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cQlidservN(IntPtr dictionary);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceCopyAuthlnstallPreflightOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr mIWi4VlY5c(IntPtr recoveryDevice, IntPtr options, IntPtr extra);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceCopyIMEI", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr l4LiFPAJ1C(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceCopySerialNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr r8GiEaRRTw(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetLocationID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int fY4iPxVelF(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetProductID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int tQCiKhOkcZ(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetProductType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int E2giJpi9Ld(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetProgress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int A1hi2fQa55(IntPtr recoveryDevice, IntPtr progress, IntPtr status);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int eeRiekrgel(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceReboot", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Go3iTWWMcd(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceSetAutoBoot", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NajiHslcht(IntPtr recoveryDevice, byte autoBoot);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeGetSoftwareBuildVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kLTiGmuwcm(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long J9aiqrDcKS(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRestoreModeDeviceCopySerialNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ASqilsexVH(IntPtr restoreDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceCopyAuthlnstallPreflightOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr XvwimFc6t4(IntPtr dfuDevice, IntPtr options, IntPtr extra);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetLocationID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int d5siaom3Lk(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetProductID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LRYijHNZHZ(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetProductType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int agfiolWg5p(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetProgress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int g0ei7ENXKU(IntPtr dfuDevice, IntPtr progress, IntPtr status);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int egLiYgUCiy(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long nJSiypx0El(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetChipID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long n73iLtFLWw(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetBoardID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long HPjik2LN0K(IntPtr dfuDevice);

        /// <summary>
        /// Every wrapper from here on has the same shape: the macOS framework import when isMac is
        /// true, otherwise the iTunesMobileDevice.dll import with the same entry point. The
        /// arguments and return value pass through untouched, so the native result codes keep their
        /// meaning across both branches.
        /// </summary>
        public static int XiAWeQKslf(GLLL71C8OJyRuEyGfh5.kw31b6CgdIlfeuaffvX callback, uint reserved0, uint reserved1, uint userData, ref IntPtr subscription)
        {
            if (isMac)
            {
                // The native side keeps calling this callback after the function returns. The
                // caller must hold a reference to the delegate for as long as the subscription
                // lives, or the garbage collector may collect it.
                return oufCsj2UPh(callback, reserved0, reserved1, userData, ref subscription);
            }
            return xNuixMe2bo(callback, reserved0, reserved1, userData, ref subscription);
        }

        public static int XS0WTO5duE(IntPtr subscription)
        {
            if (isMac)
            {
                return sKFCUxIBOX(subscription);
            }
            return rAOiIOVnG0(subscription);
        }

        /// <summary>
        /// As with the device subscription, both delegates passed here must stay referenced by the
        /// caller for the whole registration lifetime.
        /// </summary>
        public static int CaVWHa4BOe(SFgcnnCeB8TcylSOJLE.UeVg4BCVLUd1VaNM2gN notificationCallback, lsG4iJCSfMpsDsGeCg2.JwYFdvCAyTRI3P1VMdR context, SFgcnnCeB8TcylSOJLE.UeVg4BCVLUd1VaNM2gN unknownCallback, lsG4iJCSfMpsDsGeCg2.JwYFdvCAyTRI3P1VMdR unknownContext, uint flags, ref IntPtr registration)
        {
            if (isMac)
            {
                return AG3CZrXmDX(notificationCallback, context, unknownCallback, unknownContext, flags, ref registration);
            }
            return mBAicw1mp7(notificationCallback, context, unknownCallback, unknownContext, flags, ref registration);
        }

        public static int WUeWGJPMWK(IntPtr device)
        {
            if (isMac)
            {
                return AqVCAv7Npw(device);
            }
            return M1kihQbtyc(device);
        }

        public static int kJLWqSHODR(IntPtr device)
        {
            if (isMac)
            {
                return BgfCnL7CfQ(device);
            }
            return Ypci5xlOOh(device);
        }

        public static int DB8Wl2hsQj(IntPtr device, IntPtr pairRecord)
        {
            if (isMac)
            {
                return iJaCzPwsuq(device, pairRecord);
            }
            return CN6iCqUT9g(device, pairRecord);
        }

        public static int kp3WmUfLBv(IntPtr device)
        {
            if (isMac)
            {
                return mLUNSx1Al0(device);
            }
            return NvfiNqQXFu(device);
        }

        public static int TeGWa8Jirt(IntPtr device)
        {
            if (isMac)
            {
                return PutNVN5YTB(device);
            }
            return KrOii4IUwb(device);
        }

        public static int vw9Wjmxnu8(IntPtr device)
        {
            if (isMac)
            {
                return q1sNBKJ86h(device);
            }
            return QY7ipNBSTd(device);
        }

        public static int dtBWoNbLIP(IntPtr options)
        {
            if (isMac)
            {
                return ywBN9Y4qCb(options);
            }
            return JDjiWKpPhs(options);
        }

        public static int opgW7Hi7nC(IntPtr device)
        {
            if (isMac)
            {
                return byDNwZwwAJ(device);
            }
            return CpYiOvha69(device);
        }

        public static int Ub3WYa0mH4(IntPtr device)
        {
            if (isMac)
            {
                return qG2Nt9RYK8(device);
            }
            return P4tiMh6ls1(device);
        }

        /// <summary>
        /// Retain has no return code. The early return keeps the Windows import from also running
        /// on macOS.
        /// </summary>
        public static void faZWyAPYr7(IntPtr device)
        {
            if (isMac)
            {
                nZxN37ASI0(device);
                return;
            }
            rx3i6QpAiV(device);
        }

        public static int BpFWLcTQEh(IntPtr device, IntPtr serviceName, ref int port, IntPtr checkinConnection)
        {
            if (isMac)
            {
                return Le7NRZqPbf(device, serviceName, ref port, checkinConnection);
            }
            return zlhirKuhAn(device, serviceName, ref port, checkinConnection);
        }

        public static int FxAWkGAc3r(IntPtr device, IntPtr serviceName, IntPtr options, ref IntPtr servConnectionOut)
        {
            if (isMac)
            {
                return DhONuOvYRE(device, serviceName, options, ref servConnectionOut);
            }
            return SjKi1gaedO(device, serviceName, options, ref servConnectionOut);
        }

        public static int fBVWxAMWgt(IntPtr device, IntPtr serviceName, IntPtr options, ref int port)
        {
            if (isMac)
            {
                return OZ8Ng5V6KR(device, serviceName, options, ref port);
            }
            return tmqis4S06n(device, serviceName, options, ref port);
        }

        public static int CgoWIDdhu8(IntPtr serviceConnection)
        {
            if (isMac)
            {
                return OIxN0jRjwc(serviceConnection);
            }
            return ljjiUoiFZU(serviceConnection);
        }

        public static IntPtr urKWc07IJZ(IntPtr serviceConnection)
        {
            if (isMac)
            {
                return hcpNfLgToV(serviceConnection);
            }
            return c5aiZTc2Gh(serviceConnection);
        }

        /// <summary>
        /// Forwards the single-uint send form, so length must be at most 4.
        /// </summary>
        public static int hMuWhVvwYr(IntPtr serviceConnection, ref uint data, int length)
        {
            if (isMac)
            {
                return toFNDpXGhH(serviceConnection, ref data, length);
            }
            return HnfiAXE2ng(serviceConnection, ref data, length);
        }

        public static int eFEW5nE1yS(IntPtr serviceConnection, IntPtr buffer, int length)
        {
            if (isMac)
            {
                return CieNv7gqPZ(serviceConnection, buffer, length);
            }
            return CaBinTS7Xx(serviceConnection, buffer, length);
        }

        /// <summary>
        /// Forwards the single-uint receive form, so length must be at most 4.
        /// </summary>
        public static int KyCWCc0YTI(IntPtr serviceConnection, ref uint data, int length)
        {
            if (isMac)
            {
                return QGbN87axXF(serviceConnection, ref data, length);
            }
            return SA1izjioR9(serviceConnection, ref data, length);
        }

        public static int M0QWNPTBve(IntPtr serviceConnection, IntPtr buffer, int length)
        {
            if (isMac)
            {
                return F0QNQx5pPr(serviceConnection, buffer, length);
            }
            return A67pSegNN0(serviceConnection, buffer, length);
        }

        public static int c63WilLoBC(IntPtr serviceConnection, IntPtr message, quameVik.Device.CFPropertyListFormat format)
        {
            if (isMac)
            {
                return RWFNXRWclt(serviceConnection, message, format);
            }
            return lGtpVOdYSf(serviceConnection, message, format);
        }

        public static int fxUWpSiTN9(IntPtr serviceConnection, ref IntPtr message, quameVik.Device.CFPropertyListFormat format)
        {
            if (isMac)
            {
                return nMGNb2JYo6(serviceConnection, ref message, format);
            }
            return kJLpBMJmTQ(serviceConnection, ref message, format);
        }

        public static int guGWWg8ibC(IntPtr afcConnection, IntPtr secureContext)
        {
            if (isMac)
            {
                return SayNdNYXYj(afcConnection, secureContext);
            }
            return vtSp9V714d(afcConnection, secureContext);
        }

        public static int KGmWO9SOZs(IntPtr device)
        {
            if (isMac)
            {
                return P6FN4gS7Dn(device);
            }
            return bgVpwirMp0(device);
        }

        public static int iXFWMjn0Sn(IntPtr device)
        {
            if (isMac)
            {
                return DUbNFaAH8W(device);
            }
            return UXjptiVD4Y(device);
        }

        public static int EEqW6FJJAM(uint reserved, int connectionId, uint options)
        {
            if (isMac)
            {
                return Tj8NEKTsTo(reserved, connectionId, options);
            }
            return BKnp33cYiO(reserved, connectionId, options);
        }

        public static int N9VWrRpFDw(IntPtr serviceConnection, IntPtr path, IntPtr options, IntPtr callback, IntPtr context)
        {
            if (isMac)
            {
                return SPpNPUp5V0(serviceConnection, path, options, callback, context);
            }
            return EbLpROMa0O(serviceConnection, path, options, callback, context);
        }

        public static int QwPW1TWiU2(int socket, IntPtr path, IntPtr options, IntPtr callback, IntPtr context)
        {
            if (isMac)
            {
                return WdmNK6YP5v(socket, path, options, callback, context);
            }
            return mjBpuMffcV(socket, path, options, callback, context);
        }

        public static int FaDWsvdCEJ(int socket, IntPtr bundleId, IntPtr options, IntPtr callback, IntPtr context)
        {
            if (isMac)
            {
                return y8uNJiWEfw(socket, bundleId, options, callback, context);
            }
            return KdjpgUJCmp(socket, bundleId, options, callback, context);
        }

        public static int eHIWUjCgPG(IntPtr device, IntPtr options, ref IntPtr result)
        {
            if (isMac)
            {
                return J2qN26vUX2(device, options, ref result);
            }
            return fi3p016Ikm(device, options, ref result);
        }

        public static IntPtr QshWZ3A7Av(IntPtr device)
        {
            if (isMac)
            {
                return RyXNeQ3BI3(device);
            }
            return HMApfkhZGn(device);
        }

        public static int lbNWAOCSrA(int socket, IntPtr notification, uint userInfo)
        {
            if (isMac)
            {
                return l0ZNTljfCH(socket, notification, userInfo);
            }
            return OeHpDnssB2(socket, notification, userInfo);
        }

        public static int KbUWnW3V4o(int socket, IntPtr notification)
        {
            if (isMac)
            {
                return oFSNH7vt54(socket, notification);
            }
            return FBHpvVuoyV(socket, notification);
        }

        /// <summary>
        /// The callback delegate must outlive the listening session, because native code calls it
        /// after this wrapper returns.
        /// </summary>
        public static int fEPWzVI5gK(int socket, L4iIFBCjRdykVnnvF2D.wKT6QhCwK3mJY5nIZfr callback, IntPtr refcon)
        {
            if (isMac)
            {
                return nQdNGj8YWW(socket, callback, refcon);
            }
            return cZlp8wMb1Q(socket, callback, refcon);
        }

        public static IntPtr i0mOSB6EF8(IntPtr device, IntPtr domain, IntPtr key)
        {
            if (isMac)
            {
                return LJyNqMv9Kj(device, domain, key);
            }
            return cbgpQ5Br77(device, domain, key);
        }

        public static int aeLOVmP7Td(IntPtr device, IntPtr domain, IntPtr key, IntPtr value)
        {
            if (isMac)
            {
                return H9bNlBn6HA(device, domain, key, value);
            }
            return f1OpX8akRK(device, domain, key, value);
        }

        public static int No0OBwAh96(IntPtr device, IntPtr domain, IntPtr key)
        {
            if (isMac)
            {
                return hY0NmnZCKp(device, domain, key);
            }
            return sKIpbjVJ5i(device, domain, key);
        }

        public static int tWcO9wME4G(IntPtr device)
        {
            if (isMac)
            {
                return O2PNaZ7kyC(device);
            }
            return bZ8pdwjf79(device);
        }

        /// <summary>
        /// Kept private because only QN4C4tr4rB uses it. That method owns the token and options
        /// objects passed in.
        /// </summary>
        private static IntPtr AMDeviceWakeupOperationCreateWithToken(IntPtr allocator, IntPtr token, IntPtr options)
        {
            if (isMac)
            {
                return AMDeviceWakeupOperationCreateWithTokenMac(allocator, token, options);
            }
            return AMDeviceWakeupOperationCreateWithTokenWin(allocator, token, options);
        }

        public static int lo6Ot9dbUT(IntPtr operation, IntPtr runLoop, IntPtr runLoopMode)
        {
            if (isMac)
            {
                return bveNoNjTX7(operation, runLoop, runLoopMode);
            }
            return XxxpFuhgIq(operation, runLoop, runLoopMode);
        }

        public static int QsDO3LlJmn(IntPtr device)
        {
            if (isMac)
            {
                return D0wN7KQcWK(device);
            }
            return oNupEZoyJS(device);
        }

        public static long OOvORuttVi(IntPtr device)
        {
            if (isMac)
            {
                return aSVNYKxUZa(device);
            }
            return ikVpPwUTr7(device);
        }

        public static int QY2Ou5PpGr(IntPtr device)
        {
            if (isMac)
            {
                return Nu2NyNUMBa(device);
            }
            return QDlpKimArl(device);
        }

        public static int AT6OgSZgX4(int connectionId, int port, ref int socket)
        {
            if (isMac)
            {
                return pQuNLVgrBl(connectionId, port, ref socket);
            }
            return ouhpJglx9E(connectionId, port, ref socket);
        }

        public static int ms9O0TDykL(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, IntPtr callback, int context)
        {
            if (isMac)
            {
                return Lj2Nk4R9vR(reserved, device, url, options, callback, context);
            }
            return H58p2SkVF9(reserved, device, url, options, callback, context);
        }

        public static int LJUOf26y5R(IntPtr targetId, IntPtr targetName, IntPtr sourceId, IntPtr options, GIBPv5CnwHUTt5qpKPr.tPgHOFCLQWbsYhW1CMA callback, IntPtr context)
        {
            if (isMac)
            {
                return CknNxJ5vVs(targetId, targetName, sourceId, options, callback, context);
            }
            return LUTpeLc9xI(targetId, targetName, sourceId, options, callback, context);
        }

        public static int Gt2ODi4tvH(IntPtr device, IntPtr url, IntPtr options, wk4su1CrwyGX0dsbDCm.GvcapVC1dKvSpGNvKiD callback, IntPtr context)
        {
            if (isMac)
            {
                return WmUNIpN7hk(device, url, options, callback, context);
            }
            return iiMpT5N56a(device, url, options, callback, context);
        }

        public static int KhFOvqwnO2(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, wk4su1CrwyGX0dsbDCm.GvcapVC1dKvSpGNvKiD callback, IntPtr context)
        {
            if (isMac)
            {
                return UndNcBYxTJ(reserved, device, url, options, callback, context);
            }
            return ulJpH8qZn7(reserved, device, url, options, callback, context);
        }

        public static int vXyO8Vgvsu(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, wk4su1CrwyGX0dsbDCm.GvcapVC1dKvSpGNvKiD callback, IntPtr context)
        {
            if (isMac)
            {
                return b7yNhsNSTd(reserved, device, url, options, callback, context);
            }
            return AHrpGGV5qV(reserved, device, url, options, callback, context);
        }

        public static IntPtr V4EOQWF2nv(IntPtr device)
        {
            if (isMac)
            {
                return oHkN58puqP(device);
            }
            return bwHpqg6UOS(device);
        }

        public static int F0jOXgfBT7(IntPtr device, IntPtr profileUuid)
        {
            if (isMac)
            {
                return fR7NCHcwl9(device, profileUuid);
            }
            return KUfpluCQ1X(device, profileUuid);
        }

        public static IntPtr QxTObNa2G1(IntPtr profileData)
        {
            if (isMac)
            {
                return qy0NNg7Pa3(profileData);
            }
            return s55pms4JlR(profileData);
        }

        public static IntPtr yfYOd3EqCF(IntPtr profileData, IntPtr profileError)
        {
            if (isMac)
            {
                return oa8Ni0uTBl(profileData, profileError);
            }
            return b0fpaUsUBY(profileData, profileError);
        }

        public static IntPtr BhyO40rrn2(IntPtr profilePath, IntPtr profileError)
        {
            if (isMac)
            {
                return reXNp86lSK(profilePath, profileError);
            }
            return zIipjAsgxL(profilePath, profileError);
        }

        public static IntPtr VRxOFoey7s(IntPtr profile)
        {
            if (isMac)
            {
                return oVBNWhoyAW(profile);
            }
            return xv3po9016H(profile);
        }

        public static IntPtr UK9OE0jP12(IntPtr profile)
        {
            if (isMac)
            {
                return EiBNO7NUSC(profile);
            }
            return cY1p7vXFbA(profile);
        }

        public static IntPtr fq1OPuNdqu(IntPtr profile)
        {
            if (isMac)
            {
                return AHPNMDijEW(profile);
            }
            return VlapYNNxAP(profile);
        }

        public static IntPtr UflOKUDXIY(IntPtr profile)
        {
            if (isMac)
            {
                return g28N61y7Y4(profile);
            }
            return i1upymlamd(profile);
        }

        public static IntPtr XB1OJXfoO0(IntPtr profile)
        {
            if (isMac)
            {
                return NFxNrBy6Hj(profile);
            }
            return kXSpLYmA4e(profile);
        }

        public static IntPtr FQ4O2wEhUF(IntPtr profile)
        {
            if (isMac)
            {
                return pGbN18i5bk(profile);
            }
            return BhrpkAjbeX(profile);
        }

        public static int AjBOeU0BpO(IntPtr profile)
        {
            if (isMac)
            {
                return oX6NsfW8OK(profile);
            }
            return QyFpxomf2E(profile);
        }

        public static int aJgOTCmpRK(int socket, uint ioTimeout, ref IntPtr afcConnection)
        {
            if (isMac)
            {
                return EX0NU1yfH2(socket, ioTimeout, ref afcConnection);
            }
            return ErRpIEbmn3(socket, ioTimeout, ref afcConnection);
        }

        public static int MKNOHpHfBO(IntPtr afcConnection)
        {
            if (isMac)
            {
                return AEiNZGMCJE(afcConnection);
            }
            return jQOpcqTUs7(afcConnection);
        }

        public static int OFvOG7ed2U(IntPtr afcConnection, ref IntPtr dictionary)
        {
            if (isMac)
            {
                return hPdNANjEiX(afcConnection, ref dictionary);
            }
            return gsyphjCkLd(afcConnection, ref dictionary);
        }

        public static int uDlOqUiAa9(IntPtr afcConnection, IntPtr path, ref IntPtr directory)
        {
            if (isMac)
            {
                return gXSNn6QlAh(afcConnection, path, ref directory);
            }
            return Nwrp5cGgDq(afcConnection, path, ref directory);
        }

        public static int GuUOlp10Gc(IntPtr afcConnection, IntPtr directory)
        {
            if (isMac)
            {
                return BsYNzmycyJ(afcConnection, directory);
            }
            return w2IpCh7ywN(afcConnection, directory);
        }

        public static int EV0OmYkm4m(IntPtr afcConnection, IntPtr path)
        {
            if (isMac)
            {
                return IviiSnBauw(afcConnection, path);
            }
            return Wq9pNDHsEA(afcConnection, path);
        }

        public static int zyCOaV5hTt(IntPtr afcConnection, IntPtr directory, ref IntPtr entry)
        {
            if (isMac)
            {
                return Uh1iV3io04(afcConnection, directory, ref entry);
            }
            return aRHpixjDNe(afcConnection, directory, ref entry);
        }

        public static int T2FOjWmyl4(IntPtr afcConnection, IntPtr path)
        {
            if (isMac)
            {
                return yTKiBhNmM2(afcConnection, path);
            }
            return zMappetI5l(afcConnection, path);
        }

        public static int cNFOouOhfH(IntPtr afcConnection, IntPtr oldPath, IntPtr newPath)
        {
            if (isMac)
            {
                return yn0i9wdTlA(afcConnection, oldPath, newPath);
            }
            return HKipWKcDLG(afcConnection, oldPath, newPath);
        }

        public static int g03O7hRvqX(IntPtr afcConnection, IntPtr path, ref IntPtr dictionary)
        {
            if (isMac)
            {
                return heYiw6TKMs(afcConnection, path, ref dictionary);
            }
            return UdDpOeSnIP(afcConnection, path, ref dictionary);
        }

        public static int KGdOYnBpIM(IntPtr afcConnection, IntPtr path, int mode, int reserved, ref long fileRef)
        {
            if (isMac)
            {
                return hGMitvGwqf(afcConnection, path, mode, reserved, ref fileRef);
            }
            return QxDpM7SMYi(afcConnection, path, mode, reserved, ref fileRef);
        }

        public static int F3VOy6qFoO(IntPtr afcConnection, IntPtr path, long mode, ref long fileRef)
        {
            if (isMac)
            {
                return ivri3V4frI(afcConnection, path, mode, ref fileRef);
            }
            return NWSp6uqBdF(afcConnection, path, mode, ref fileRef);
        }

        public static IntPtr aDeOLGeE1v(IntPtr afcConnection, long fileRef)
        {
            if (isMac)
            {
                return mqtiR3bnZq(afcConnection, fileRef);
            }
            return HaCprtpetu(afcConnection, fileRef);
        }

        public static int mtYOkK7m0b(IntPtr afcConnection, long fileRef, byte[] buffer, ref uint length)
        {
            if (isMac)
            {
                return ouUiuU33KQ(afcConnection, fileRef, buffer, ref length);
            }
            return tJRp1CyGb3(afcConnection, fileRef, buffer, ref length);
        }

        public static int lj4OxEc97i(IntPtr afcConnection, long fileRef, byte[] buffer, uint length)
        {
            if (isMac)
            {
                return EDGigLZK74(afcConnection, fileRef, buffer, length);
            }
            return oXtpsR8cen(afcConnection, fileRef, buffer, length);
        }

        public static int rcgOIFDQ1W(IntPtr afcConnection, long fileRef)
        {
            if (isMac)
            {
                return IeZi0DBpG3(afcConnection, fileRef);
            }
            return f9qpUTxHdT(afcConnection, fileRef);
        }

        public static int cHIOcsghS9(IntPtr afcConnection, long fileRef)
        {
            if (isMac)
            {
                return n8tifYkmvB(afcConnection, fileRef);
            }
            return Q0EpZfcoZo(afcConnection, fileRef);
        }

        public static int i5lOhbUHF9(IntPtr afcConnection, long fileRef, ref long position)
        {
            if (isMac)
            {
                return cGWiDWY5MS(afcConnection, fileRef, ref position);
            }
            return fEapA5RyBs(afcConnection, fileRef, ref position);
        }

        public static int Hk2O5T7I7D(IntPtr afcConnection, long fileRef)
        {
            if (isMac)
            {
                return jjaivutv0e(afcConnection, fileRef);
            }
            return ATWpnnRX2G(afcConnection, fileRef);
        }

        public static int CWqOC7Yhxl(IntPtr afcConnection, long fileRef, long offset, uint whence)
        {
            if (isMac)
            {
                return E2gi8BVfBA(afcConnection, fileRef, offset, whence);
            }
            return xDnpzrPtpI(afcConnection, fileRef, offset, whence);
        }

        public static int bDrONJBW0g(IntPtr afcConnection, long fileRef, uint size)
        {
            if (isMac)
            {
                return iqqiQTfSgS(afcConnection, fileRef, size);
            }
            return xoUWSjBSaL(afcConnection, fileRef, size);
        }

        public static int HykOiSYk0e(IntPtr afcConnection, IntPtr path, ref IntPtr buffer, ref uint length)
        {
            if (isMac)
            {
                return kU9iXQw2qM(afcConnection, path, ref buffer, ref length);
            }
            return WNfWV18KHK(afcConnection, path, ref buffer, ref length);
        }

        public static int juVOpfMId3(IntPtr dictionary, ref IntPtr key, ref IntPtr value)
        {
            if (isMac)
            {
                return iOVibEC7Ge(dictionary, ref key, ref value);
            }
            return fseWBdlCne(dictionary, ref key, ref value);
        }

        public static int g2KOWxyWM4(IntPtr dictionary)
        {
            if (isMac)
            {
                return cQlidservN(dictionary);
            }
            return XJXW9PjWod(dictionary);
        }

        public static IntPtr DYjOOK6uCB(IntPtr recoveryDevice, IntPtr options, IntPtr extra)
        {
            if (isMac)
            {
                return mIWi4VlY5c(recoveryDevice, options, extra);
            }
            return y0RWw5tCIE(recoveryDevice, options, extra);
        }

        public static IntPtr nFQOMyWUxo(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return l4LiFPAJ1C(recoveryDevice);
            }
            return WiAWtZE3hv(recoveryDevice);
        }

        public static IntPtr gCEO6wbCJR(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return r8GiEaRRTw(recoveryDevice);
            }
            return hAyW3OAgNn(recoveryDevice);
        }

        public static int rB5OrA42no(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return fY4iPxVelF(recoveryDevice);
            }
            return TUFWRYjnVR(recoveryDevice);
        }

        public static int bIBO1OsXdm(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return tQCiKhOkcZ(recoveryDevice);
            }
            return msyWuqjdig(recoveryDevice);
        }

        public static int ET3OsfWej6(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return E2giJpi9Ld(recoveryDevice);
            }
            return RjuWgeayrn(recoveryDevice);
        }

        public static int lJpOUCfgcS(IntPtr recoveryDevice, IntPtr progress, IntPtr status)
        {
            if (isMac)
            {
                return A1hi2fQa55(recoveryDevice, progress, status);
            }
            return j6fW06YlUH(recoveryDevice, progress, status);
        }

        public static int TE7OZ8YMVl(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return eeRiekrgel(recoveryDevice);
            }
            return CHQWf5Ml4o(recoveryDevice);
        }

        public static int hmWOAj7QjN(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return Go3iTWWMcd(recoveryDevice);
            }
            return GgvWDiBaZg(recoveryDevice);
        }

        public static int AQJOnPuXk0(IntPtr recoveryDevice, byte autoBoot)
        {
            if (isMac)
            {
                return NajiHslcht(recoveryDevice, autoBoot);
            }
            return gdFWvmn3XG(recoveryDevice, autoBoot);
        }

        public static int lGhOz8BP0q(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return kLTiGmuwcm(recoveryDevice);
            }
            return qv4W8Da0WA(recoveryDevice);
        }

        public static long LUxMSnjwsH(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return J9aiqrDcKS(recoveryDevice);
            }
            return vFGWQtlEnU(recoveryDevice);
        }

        public static IntPtr FoOMV55Zdu(IntPtr restoreDevice)
        {
            if (isMac)
            {
                return ASqilsexVH(restoreDevice);
            }
            return BIYWX0n044(restoreDevice);
        }

        public static IntPtr jTKMBPBG2v(IntPtr dfuDevice, IntPtr options, IntPtr extra)
        {
            if (isMac)
            {
                return XvwimFc6t4(dfuDevice, options, extra);
            }
            return A9KWbca0YV(dfuDevice, options, extra);
        }

        public static int HuqM9Lq2mc(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return d5siaom3Lk(dfuDevice);
            }
            return pbOWd3p63f(dfuDevice);
        }

        public static int rtiMwx45iK(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return LRYijHNZHZ(dfuDevice);
            }
            return raJW4ALAJQ(dfuDevice);
        }

        public static int pttMtTFFBm(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return agfiolWg5p(dfuDevice);
            }
            return g2EWFjAXSS(dfuDevice);
        }

        public static int uTyM3WtygB(IntPtr dfuDevice, IntPtr progress, IntPtr status)
        {
            if (isMac)
            {
                return g0ei7ENXKU(dfuDevice, progress, status);
            }
            return CMYWEyvIea(dfuDevice, progress, status);
        }

        public static int prCMRKHKhp(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return egLiYgUCiy(dfuDevice);
            }
            return DCIWPA8wWD(dfuDevice);
        }

        public static long bJsMuUo7oH(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return nJSiypx0El(dfuDevice);
            }
            return sWDWK0eEtQ(dfuDevice);
        }

        public static long J90MgpWo2N(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return n73iLtFLWw(dfuDevice);
            }
            return b9uWJTo1SB(dfuDevice);
        }

        public static long ywpM0Bjdcb(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return HPjik2LN0K(dfuDevice);
            }
            return PwfW2cGyNv(dfuDevice);
        }

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceNotificationSubscribe", CallingConvention = CallingConvention.Cdecl)]
        public static extern int xNuixMe2bo(GLLL71C8OJyRuEyGfh5.kw31b6CgdIlfeuaffvX callback, uint reserved0, uint reserved1, uint userData, ref IntPtr subscription);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceNotificationUnsubscribe", CallingConvention = CallingConvention.Cdecl)]
        public static extern int rAOiIOVnG0(IntPtr subscription);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRestoreRegisterForDeviceNotifications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int mBAicw1mp7(SFgcnnCeB8TcylSOJLE.UeVg4BCVLUd1VaNM2gN notificationCallback, lsG4iJCSfMpsDsGeCg2.JwYFdvCAyTRI3P1VMdR context, SFgcnnCeB8TcylSOJLE.UeVg4BCVLUd1VaNM2gN unknownCallback, lsG4iJCSfMpsDsGeCg2.JwYFdvCAyTRI3P1VMdR unknownContext, uint flags, ref IntPtr registration);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceIsPaired", CallingConvention = CallingConvention.Cdecl)]
        public static extern int M1kihQbtyc(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDevicePair", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Ypci5xlOOh(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDevicePairWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CN6iCqUT9g(IntPtr device, IntPtr pairRecord);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceUnpair", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NvfiNqQXFu(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceValidatePairing", CallingConvention = CallingConvention.Cdecl)]
        public static extern int KrOii4IUwb(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QY7ipNBSTd(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMSInitialize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int JDjiWKpPhs(IntPtr options);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CpYiOvha69(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int P4tiMh6ls1(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRetain", CallingConvention = CallingConvention.Cdecl)]
        public static extern void rx3i6QpAiV(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int zlhirKuhAn(IntPtr device, IntPtr serviceName, ref int port, IntPtr checkinConnection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureStartService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SjKi1gaedO(IntPtr device, IntPtr serviceName, IntPtr options, ref IntPtr servConnectionOut);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartServiceWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int tmqis4S06n(IntPtr device, IntPtr serviceName, IntPtr options, ref int port);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionGetSocket", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ljjiUoiFZU(IntPtr serviceConnection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionGetSecureIOContext", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr c5aiZTc2Gh(IntPtr serviceConnection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HnfiAXE2ng(IntPtr serviceConnection, ref uint data, int length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CaBinTS7Xx(IntPtr serviceConnection, IntPtr buffer, int length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SA1izjioR9(IntPtr serviceConnection, ref uint data, int length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int A67pSegNN0(IntPtr serviceConnection, IntPtr buffer, int length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionSendMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int lGtpVOdYSf(IntPtr serviceConnection, IntPtr message, quameVik.Device.CFPropertyListFormat format);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionReceiveMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kJLpBMJmTQ(IntPtr serviceConnection, ref IntPtr message, quameVik.Device.CFPropertyListFormat format);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionSetSecureContext", CallingConvention = CallingConvention.Cdecl)]
        public static extern int vtSp9V714d(IntPtr afcConnection, IntPtr secureContext);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartSession", CallingConvention = CallingConvention.Cdecl)]
        public static extern int bgVpwirMp0(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStopSession", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UXjptiVD4Y(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRestoreModeDeviceCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BKnp33cYiO(uint reserved, int connectionId, uint options);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceTransferApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EbLpROMa0O(IntPtr serviceConnection, IntPtr path, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceInstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int mjBpuMffcV(int socket, IntPtr path, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceUninstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int KdjpgUJCmp(int socket, IntPtr bundleId, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceLookupApplications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int fi3p016Ikm(IntPtr device, IntPtr options, ref IntPtr result);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyDeviceIdentifier", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr HMApfkhZGn(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDPostNotification", CallingConvention = CallingConvention.Cdecl)]
        public static extern int OeHpDnssB2(int socket, IntPtr notification, uint userInfo);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDObserveNotification", CallingConvention = CallingConvention.Cdecl)]
        public static extern int FBHpvVuoyV(int socket, IntPtr notification);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDListenForNotifications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int cZlp8wMb1Q(int socket, L4iIFBCjRdykVnnvF2D.wKT6QhCwK3mJY5nIZfr callback, IntPtr refcon);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr cbgpQ5Br77(IntPtr device, IntPtr domain, IntPtr key);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSetValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int f1OpX8akRK(IntPtr device, IntPtr domain, IntPtr key, IntPtr value);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRemoveValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int sKIpbjVJ5i(IntPtr device, IntPtr domain, IntPtr key);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceEnterRecovery", CallingConvention = CallingConvention.Cdecl)]
        public static extern int bZ8pdwjf79(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceWakeupOperationCreateWithToken", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AMDeviceWakeupOperationCreateWithTokenWin(IntPtr allocator, IntPtr token, IntPtr options);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceWakeupOperationSchedule", CallingConvention = CallingConvention.Cdecl)]
        public static extern int XxxpFuhgIq(IntPtr operation, IntPtr runLoop, IntPtr runLoopMode);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceGetInterfaceType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oNupEZoyJS(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long ikVpPwUTr7(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceGetConnectionID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QDlpKimArl(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "USBMuxConnectByPort", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ouhpJglx9E(int connectionId, int port, ref int socket);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureTransferPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int H58p2SkVF9(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, IntPtr callback, int context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMSBackupWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int LUTpeLc9xI(IntPtr targetId, IntPtr targetName, IntPtr sourceId, IntPtr options, GIBPv5CnwHUTt5qpKPr.tPgHOFCLQWbsYhW1CMA callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureInstallApplicationBundle", CallingConvention = CallingConvention.Cdecl)]
        public static extern int iiMpT5N56a(IntPtr device, IntPtr url, IntPtr options, wk4su1CrwyGX0dsbDCm.GvcapVC1dKvSpGNvKiD callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureTransferPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ulJpH8qZn7(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, wk4su1CrwyGX0dsbDCm.GvcapVC1dKvSpGNvKiD callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureInstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AHrpGGV5qV(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, wk4su1CrwyGX0dsbDCm.GvcapVC1dKvSpGNvKiD callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyProvisioningProfiles", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr bwHpqg6UOS(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRemoveProvisioningProfile", CallingConvention = CallingConvention.Cdecl)]
        public static extern int KUfpluCQ1X(IntPtr device, IntPtr profileUuid);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProfileCreateDataRepresentation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr s55pms4JlR(IntPtr profileData);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProfileCreateWithData", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr b0fpaUsUBY(IntPtr profileData, IntPtr profileError);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProfileCreateWithFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr zIipjAsgxL(IntPtr profilePath, IntPtr profileError);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetCreationDate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr xv3po9016H(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetDeveloperCertificates", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr cY1p7vXFbA(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetExpirationDate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr VlapYNNxAP(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetName", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr i1upymlamd(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetProvisionedDevices", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr kXSpLYmA4e(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetUUID", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BhrpkAjbeX(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QyFpxomf2E(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ErRpIEbmn3(int socket, uint ioTimeout, ref IntPtr afcConnection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int jQOpcqTUs7(IntPtr afcConnection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDeviceInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int gsyphjCkLd(IntPtr afcConnection, ref IntPtr dictionary);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Nwrp5cGgDq(IntPtr afcConnection, IntPtr path, ref IntPtr directory);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int w2IpCh7ywN(IntPtr afcConnection, IntPtr directory);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Wq9pNDHsEA(IntPtr afcConnection, IntPtr path);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int aRHpixjDNe(IntPtr afcConnection, IntPtr directory, ref IntPtr entry);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRemovePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int zMappetI5l(IntPtr afcConnection, IntPtr path);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRenamePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HKipWKcDLG(IntPtr afcConnection, IntPtr oldPath, IntPtr newPath);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UdDpOeSnIP(IntPtr afcConnection, IntPtr path, ref IntPtr dictionary);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int QxDpM7SMYi(IntPtr afcConnection, IntPtr path, int mode, int reserved, ref long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int NWSp6uqBdF(IntPtr afcConnection, IntPtr path, long mode, ref long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr HaCprtpetu(IntPtr afcConnection, long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int tJRp1CyGb3(IntPtr afcConnection, long fileRef, byte[] buffer, ref uint length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefWrite", CallingConvention = CallingConvention.Cdecl)]
        public static extern int oXtpsR8cen(IntPtr afcConnection, long fileRef, byte[] buffer, uint length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefLock", CallingConvention = CallingConvention.Cdecl)]
        public static extern int f9qpUTxHdT(IntPtr afcConnection, long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefUnlock", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Q0EpZfcoZo(IntPtr afcConnection, long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefTell", CallingConvention = CallingConvention.Cdecl)]
        public static extern int fEapA5RyBs(IntPtr afcConnection, long fileRef, ref long position);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFlushData", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATWpnnRX2G(IntPtr afcConnection, long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSeek", CallingConvention = CallingConvention.Cdecl)]
        public static extern int xDnpzrPtpI(IntPtr afcConnection, long fileRef, long offset, uint whence);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSetFileSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int xoUWSjBSaL(IntPtr afcConnection, long fileRef, uint size);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WNfWV18KHK(IntPtr afcConnection, IntPtr path, ref IntPtr buffer, ref uint length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCKeyValueRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int fseWBdlCne(IntPtr dictionary, ref IntPtr key, ref IntPtr value);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCKeyValueClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int XJXW9PjWod(IntPtr dictionary);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceCopyAuthlnstallPreflightOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr y0RWw5tCIE(IntPtr recoveryDevice, IntPtr options, IntPtr extra);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceCopyIMEI", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr WiAWtZE3hv(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceCopySerialNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr hAyW3OAgNn(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetLocationID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int TUFWRYjnVR(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetProductID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int msyWuqjdig(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetProductType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RjuWgeayrn(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetProgress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int j6fW06YlUH(IntPtr recoveryDevice, IntPtr progress, IntPtr status);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CHQWf5Ml4o(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceReboot", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GgvWDiBaZg(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceSetAutoBoot", CallingConvention = CallingConvention.Cdecl)]
        public static extern int gdFWvmn3XG(IntPtr recoveryDevice, byte autoBoot);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeGetSoftwareBuildVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int qv4W8Da0WA(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long vFGWQtlEnU(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRestoreModeDeviceCopySerialNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BIYWX0n044(IntPtr restoreDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceCopyAuthlnstallPreflightOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr A9KWbca0YV(IntPtr dfuDevice, IntPtr options, IntPtr extra);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetLocationID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pbOWd3p63f(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetProductID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int raJW4ALAJQ(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetProductType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int g2EWFjAXSS(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetProgress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CMYWEyvIea(IntPtr dfuDevice, IntPtr progress, IntPtr status);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DCIWPA8wWD(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long sWDWK0eEtQ(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetChipID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long b9uWJTo1SB(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetBoardID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long PwfW2cGyNv(IntPtr dfuDevice);

        /// <summary>
        /// The macOS C library imports (shutdown, send, recv and byte-order conversions) are bound
        /// directly to libSystem. They have no Windows branch.
        /// </summary>
        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "shutdown", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ShutdownSocket(int socket, int how);

        /// <summary>
        /// send and recv each come in two forms: one passes a single uint by reference (length at
        /// most 4), the other passes a native buffer of at least length bytes.
        /// </summary>
        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "send", CallingConvention = CallingConvention.Cdecl)]
        public static extern int lGRMvLLW3o(int socket, ref uint buffer, int length, int flags);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "send", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SaAM80Lgwp(int socket, IntPtr buffer, int length, int flags);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "recv", CallingConvention = CallingConvention.Cdecl)]
        public static extern int yCwMQmf5WP(int socket, ref uint buffer, int length, int flags);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "recv", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IDEMXg6tqI(int socket, IntPtr buffer, int length, int flags);

        /// <summary>
        /// Byte-order helpers. On a little-endian host, htonl(1) returns 0x01000000. ntohl reverses
        /// it.
        /// </summary>
        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "htonl", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint s24MbYnl8k(uint value);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "ntohl", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint YFJMdAjKvg(uint value);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "htons", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort x6aM4eAUnJ(ushort value);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "ntohs", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort C5fMFUX3UI(ushort value);

        /// <summary>
        /// Shuts down both directions of the socket (how = 2). It does not close the descriptor, so
        /// the socket must still be closed separately.
        /// </summary>
        public static int f4XMDNNVRe(int socket)
        {
            return ShutdownSocket(socket, 2);
        }

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATCFMessageCreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ATCFMessageCreate(int sessionNumber, IntPtr name, IntPtr parameters);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATProcessLinkSendMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern void VuUM5L0i5u(IntPtr link, IntPtr message);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostMessageLinkSendMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern void F3BMC8S3wW(IntPtr link, IntPtr message);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionCreateWithLibrary", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr sqEMKGe1vE(IntPtr library);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendPowerAssertion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pfvMJOJK2A(IntPtr hostConnection, IntPtr assertion);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendHostInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern int yBjM2HEKXl(IntPtr hostConnection, IntPtr hostInfo);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionReadMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr VmJMewYRU3(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendAssetMetricsRequest", CallingConvention = CallingConvention.Cdecl)]
        public static extern int dr4MTnft8d(IntPtr hostConnection, IntPtr dataclass);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendSyncRequest", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PlNMHWTvCJ(IntPtr hostConnection, IntPtr dataclasses, IntPtr anchors, IntPtr hostInfo);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendMetadataSyncFinished", CallingConvention = CallingConvention.Cdecl)]
        public static extern int bhxMGqfHvr(IntPtr hostConnection, IntPtr syncTypes, IntPtr anchors);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionGetCurrentSessionNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern int jUoMq0Ntdl(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionGetGrappaSessionId", CallingConvention = CallingConvention.Cdecl)]
        public static extern int wE3MlucMSh(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionRetain", CallingConvention = CallingConvention.Cdecl)]
        public static extern int kjCMmWAeMP(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendFileError", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ATHostConnectionSendFileError(IntPtr hostConnection, IntPtr dataclass, IntPtr assetId, int errorCode);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendAssetCompleted", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ATHostConnectionSendAssetCompleted(IntPtr hostConnection, IntPtr dataclass, IntPtr assetId, IntPtr path);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATCFMessageGetName", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AqhMYXG6qf(IntPtr message);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATCFMessageGetPara", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr dKFMyjiNwE(IntPtr message, IntPtr name);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendFileProgress", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ATHostConnectionSendFileProgress(IntPtr hostConnection, IntPtr dataclass, IntPtr assetId, int progressLow, int progressHigh, int overallLow, int overallHigh);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr bShMxYtaww(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionInvalidate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr jTmMIVlUkS(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionCreateWithLibrary", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ATHostConnectionCreateWithLibrary(IntPtr libraryId, IntPtr deviceId, IntPtr options);

        /// <summary>
        /// Creates a host connection from a library id and a device id. Both CF strings are
        /// released once the native call returns. The result is printed and returned unchanged,
        /// including zero on failure.
        /// </summary>
        public static IntPtr bW3MEXBVJU(string libraryId, string deviceId)
        {
            IntPtr type = quameVik.Device.CoreFoundation.StringToCFString(libraryId);
            IntPtr url = quameVik.Device.CoreFoundation.StringToCFString(deviceId);
            // No options are ever passed, so the release guarded below never runs as the code
            // stands. The guard matters only if options get built here later.
            IntPtr options = System.IntPtr.Zero;
            IntPtr data = ATHostConnectionCreateWithLibrary(type, url, options);
            quameVik.Device.CoreFoundation.CFRelease(url);
            quameVik.Device.CoreFoundation.CFRelease(type);
            if (options != System.IntPtr.Zero) quameVik.Device.CoreFoundation.CFRelease(options);
            System.Console.WriteLine(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136528) + data.ToString());
            return data;
        }

        /// <summary>
        /// Reports a file error for one asset. The dataclass and asset id are built from UTF-8
        /// bytes and released after the send.
        /// </summary>
        public static int YGCMab7j2R(IntPtr hostConnection, string dataclass, string assetId, int errorCode)
        {
            IntPtr dataclassRef = quameVik.Device.CoreFoundation.__CFStringMakeConstantString(Encoding.UTF8.GetBytes(dataclass));
            IntPtr assetIdRef = quameVik.Device.CoreFoundation.__CFStringMakeConstantString(Encoding.UTF8.GetBytes(assetId));
            int result = ATHostConnectionSendFileError(hostConnection, dataclassRef, assetIdRef, errorCode);
            quameVik.Device.CoreFoundation.CFRelease(dataclassRef);
            quameVik.Device.CoreFoundation.CFRelease(assetIdRef);
            return result;
        }

        /// <summary>
        /// Reports a completed asset with its path. All three CF strings are released after the
        /// call, whatever its result.
        /// </summary>
        public static int wfkMoGmpDk(IntPtr hostConnection, string dataclass, string assetId, string path)
        {
            IntPtr dataclassRef = quameVik.Device.CoreFoundation.__CFStringMakeConstantString(Encoding.UTF8.GetBytes(dataclass));
            IntPtr assetIdRef = quameVik.Device.CoreFoundation.__CFStringMakeConstantString(Encoding.UTF8.GetBytes(assetId));
            IntPtr pathRef = quameVik.Device.CoreFoundation.__CFStringMakeConstantString(Encoding.UTF8.GetBytes(path));
            int result = ATHostConnectionSendAssetCompleted(hostConnection, dataclassRef, assetIdRef, pathRef);
            quameVik.Device.CoreFoundation.CFRelease(dataclassRef);
            quameVik.Device.CoreFoundation.CFRelease(assetIdRef);
            quameVik.Device.CoreFoundation.CFRelease(pathRef);
            return result;
        }

        /// <summary>
        /// Sends two progress values as doubles. Each is passed as two 32-bit halves, low word
        /// first, because the import takes ints. With BitConverter on a little-endian host, 0.5
        /// (bits 0x3FE0000000000000) becomes low = 0 and high = 0x3FE00000 (1071644672). Swapping
        /// the two ToInt32 offsets would send a different number.
        /// </summary>
        public static int WgsMLQuOXU(IntPtr hostConnection, string dataclass, string assetId, double progress, double overallProgress)
        {
            IntPtr dataclassRef = quameVik.Device.CoreFoundation.__CFStringMakeConstantString(Encoding.UTF8.GetBytes(dataclass));
            IntPtr assetIdRef = quameVik.Device.CoreFoundation.__CFStringMakeConstantString(Encoding.UTF8.GetBytes(assetId));
            byte[] progressBytes = BitConverter.GetBytes(progress);
            byte[] overallBytes = BitConverter.GetBytes(overallProgress);
            int result = ATHostConnectionSendFileProgress(hostConnection, dataclassRef, assetIdRef,
                BitConverter.ToInt32(progressBytes, 0), BitConverter.ToInt32(progressBytes, 4),
                BitConverter.ToInt32(overallBytes, 0), BitConverter.ToInt32(overallBytes, 4));
            quameVik.Device.CoreFoundation.CFRelease(dataclassRef);
            quameVik.Device.CoreFoundation.CFRelease(assetIdRef);
            return result;
        }

        /// <summary>
        /// Builds a message from a session number, a name and a parameter dictionary. The temporary
        /// name and parameter CF objects are released after creation, and the caller owns the
        /// returned message.
        /// </summary>
        public static IntPtr fCHMcDrVtJ(int sessionNumber, string name, Dictionary<object, object> parameters)
        {
            IntPtr nameRef = quameVik.Device.CoreFoundation.StringToCFString(name);
            IntPtr parametersRef = quameVik.Device.CoreFoundation.CFTypeFromManagedType(parameters);
            IntPtr message = ATCFMessageCreate(sessionNumber, nameRef, parametersRef);
            quameVik.Device.CoreFoundation.CFRelease(nameRef);
            quameVik.Device.CoreFoundation.CFRelease(parametersRef);
            return message;
        }

        /// <summary>
        /// True only if the static constructor found both the probed library and its symbol. It is
        /// never re-checked later in the process.
        /// </summary>
        public static bool A2sMOSIE9q()
        {
            return procFound;
        }

        static bool procFound;
    }
}
