/*
 * Exposes native device-management calls from the MobileDevice library, the AirTrafficHost
 * framework and BSD sockets as static C# methods. Managed helpers wrap strings and objects as Core
 * Foundation references around a native call. Most MobileDevice functions are imported twice, once
 * by framework path and once by Windows DLL name. A public dispatcher picks between the two by
 * reading isMac on every call, and since the runtime binds an import only on its first call, the
 * library of the branch not taken is never loaded. The static constructor probes one library
 * symbol once and keeps the outcome for IsProcFound.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace quameVik.Device
{
    /// <summary>
    /// Holds no instance state: every field and member except the instance constructor is static,
    /// so an instance carries nothing and all callers share the two flags below. The first group of
    /// helpers converts managed arguments to Core Foundation references and releases the temporary
    /// ones they create. Handles they return, such as operations, connections and messages, pass to
    /// the caller.
    /// </summary>
    internal class MobileDeviceNative
    {
        /// <summary>
        /// Chooses the import set in every dispatcher: true sends calls to the framework-path
        /// imports, false to the iTunesMobileDevice.dll imports. It starts true and is read fresh
        /// on each call rather than cached per method, so a change would switch all later calls at
        /// once. IsMac reports it.
        /// </summary>
        private static bool isMac = true;

        /// <summary>
        /// Returned as-is by GetInfoText. Nothing in this class writes to it, so it stays empty
        /// unless it is changed elsewhere.
        /// </summary>
        private static string infoText = string.Empty;

        /// <summary>
        /// Runs once, before the first access to any static member or the first instance. It loads
        /// a library by a name supplied by the string helper and looks up one exported symbol.
        /// procFound becomes true only when both steps succeed. A zero library handle returns early
        /// with procFound left false. Any exception inside the try is logged and swallowed, so a
        /// missing library does not make type initialization fail.
        /// </summary>
        static MobileDeviceNative()
        {
            // Runs before the library probe and outside the try, so an exception it throws is not
            // caught here. The runtime would then wrap it in a TypeInitializationException, and
            // every later use of the class would fail with that same exception.
            WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
            try
            {
                // The handle obtained here is used only for the symbol lookup below and is not
                // kept in any field.
                IntPtr library = quameVik.CoreFoundation.API.LoadLibrary(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136088));
                if (library == IntPtr.Zero)
                {
                    return;
                }
                // procFound records only that the symbol exists; the symbol is not called here, so
                // a true value says nothing about whether calling it would succeed.
                if (quameVik.CoreFoundation.API.GetProcAddress(library, E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136238)) != IntPtr.Zero)
                {
                    procFound = true;
                }
            }
            catch (Exception ex)
            {
                // Logging here instead of rethrowing keeps the class usable. None of the
                // dispatchers or imports reads procFound, so they still work when the probe fails.
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136298));
            }
        }

        /// <summary>
        /// The instance constructor only repeats the helper call that the static constructor also
        /// makes. The static constructor has already finished by the time this body executes, so
        /// the helper runs a second time for each new instance.
        /// </summary>
        public MobileDeviceNative()
        {
            WjVbCmJGt4QkHJy3IW9.r0NLQ0JpQP0SNTVAQbb.o35oiSlzMOrmb();
        }

        /// <summary>
        /// Managed overload of the directory read. It calls the IntPtr dispatcher, then copies the
        /// entry name byte by byte until a zero byte and decodes the bytes as UTF-8, so multi-byte
        /// names survive. For an entry holding 0x61 0xC3 0xA9 0x00, the loop collects three bytes
        /// and entryName becomes "aé". If the native result is non-zero, or it is zero but no entry
        /// pointer came back, entryName is set to null. The native result is returned unchanged, so
        /// callers check both it and a null name to find the end of a listing.
        /// </summary>
        public static int AFCDirectoryRead(IntPtr afcConnection, IntPtr directory, ref string entryName)
        {
            IntPtr entry = IntPtr.Zero;
            int result = AFCDirectoryRead(afcConnection, directory, ref entry);
            if (result == 0 && entry != IntPtr.Zero)
            {
                int offset = 0;
                List<byte> bytes = new List<byte>();
                // Each byte is read twice, once for the test and once for the add. The loop has no
                // upper bound, so it needs the native side to end the name with a zero byte.
                while (Marshal.ReadByte(entry, offset) != 0)
                {
                    bytes.Add(Marshal.ReadByte(entry, offset));
                    offset++;
                }
                // Decoding after all bytes are collected, rather than byte by byte, is what lets a
                // UTF-8 sequence longer than one byte become a single character. An entry whose
                // first byte is zero yields the empty string, not null.
                entryName = Encoding.UTF8.GetString(bytes.ToArray());
            }
            else
            {
                entryName = null;
            }
            return result;
        }

        /// <summary>
        /// Reads one device value. Domain and key are wrapped as CF strings, the IntPtr dispatcher
        /// is called, and then both strings are released. A returned value is converted to a
        /// managed object first and released only afterwards, because releasing it first would let
        /// the conversion read freed memory. A zero value handle yields null. Each release is
        /// guarded, so a zero reference never reaches CFRelease.
        /// </summary>
        public static object AMDeviceCopyValue(IntPtr device, string domain, string key)
        {
            object value = null;
            IntPtr domainRef = quameVik.Device.CoreFoundation.StringToCFString(domain);
            IntPtr keyRef = quameVik.Device.CoreFoundation.StringToCFString(key);
            IntPtr valueRef = AMDeviceCopyValue(device, domainRef, keyRef);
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
                value = quameVik.Device.CoreFoundation.ManagedTypeFromCFType(valueRef);
                quameVik.Device.CoreFoundation.CFRelease(valueRef);
            }
            return value;
        }

        /// <summary>
        /// Writes one device value. Domain, key and value are turned into CF references and the
        /// native call is made; true is returned only when that call reports 0. The three
        /// references are released after the call whether it succeeded or not, each only when
        /// non-zero. The value can be anything CFTypeFromManagedType accepts; the callers in this
        /// class pass it strings and dictionaries.
        /// </summary>
        public static bool AMDeviceSetValue(IntPtr device, string domain, string key, object value)
        {
            bool success = false;
            IntPtr domainRef = quameVik.Device.CoreFoundation.StringToCFString(domain);
            IntPtr keyRef = quameVik.Device.CoreFoundation.StringToCFString(key);
            IntPtr valueRef = quameVik.Device.CoreFoundation.CFTypeFromManagedType(value);
            if (AMDeviceSetValue(device, domainRef, keyRef, valueRef) == 0)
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
        /// Removes one device value and returns true only when the native call reports 0. Unlike
        /// AMDeviceSetValue, the whole body sits in a try. An exception from string conversion, or
        /// from binding the import on its first call, is logged and becomes false instead of
        /// reaching the caller.
        /// </summary>
        public static bool AMDeviceRemoveValue(IntPtr device, string domain, string key)
        {
            bool success = false;
            try
            {
                IntPtr domainRef = quameVik.Device.CoreFoundation.StringToCFString(domain);
                IntPtr keyRef = quameVik.Device.CoreFoundation.StringToCFString(key);
                if (AMDeviceRemoveValue(device, domainRef, keyRef) == 0)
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
        /// Builds a device wakeup operation and schedules it on the main run loop. The token is
        /// converted, and the options are converted and then parsed as an XML property list into an
        /// immutable list; both go to the private create call. The operation is scheduled only when
        /// creation returns one, using the main run loop and a fixed mode string. Otherwise 0 is
        /// returned without scheduling. Scheduled work runs only while the main run loop runs.
        /// </summary>
        public static int ScheduleWakeupOperation(string token, object options)
        {
            int result = 0;
            IntPtr tokenRef = quameVik.Device.CoreFoundation.CFTypeFromManagedType(token);
            IntPtr optionsData = quameVik.Device.CoreFoundation.CFTypeFromManagedType(options);
            IntPtr error = IntPtr.Zero;
            // CFPropertyListCreateFromXMLData parses CF data holding a serialized property list,
            // so options must be something CFTypeFromManagedType turns into such data. error
            // receives any parse error, and this method never examines it.
            IntPtr optionsList = quameVik.Device.CoreFoundation.CFPropertyListCreateFromXMLData(IntPtr.Zero, optionsData, quameVik.Device.CFPropertyListMutabilityOptions.kCFPropertyListImmutable, ref error);
            // A zero allocator means the default allocator for CFPropertyListCreateFromXMLData
            // above, and the same zero is passed here.
            IntPtr operation = AMDeviceWakeupOperationCreateWithToken(IntPtr.Zero, tokenRef, optionsList);
            if (operation != IntPtr.Zero)
            {
                // The mode string is made a constant CF string from the string helper's output.
                // CFRunLoopGetMain follows the Core Foundation Get rule, so the run loop it
                // returns is not owned here, and neither it nor the mode is among the references
                // released below.
                IntPtr runLoopMode = quameVik.Device.CoreFoundation.CFStringMakeConstantString(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(47144));
                IntPtr runLoop = quameVik.Device.CoreFoundation.CFRunLoopGetMain();
                result = AMDeviceWakeupOperationSchedule(operation, runLoop, runLoopMode);
            }
            // The releases come after scheduling and run in reverse order of creation, so the
            // token and options were still alive while the operation was created and scheduled.
            quameVik.Device.CoreFoundation.CFRelease(optionsList);
            quameVik.Device.CoreFoundation.CFRelease(optionsData);
            quameVik.Device.CoreFoundation.CFRelease(tokenRef);
            return result;
        }

        /// <summary>
        /// Runs an AFC operation on a connection using the connection's own I/O timeout, so the
        /// caller does not pick one. It returns true only when the processing call returns 0 and
        /// the operation's own result status is also 0. A transport success with a failed operation
        /// still yields false. Exceptions are logged and yield false, including a missing native
        /// entry point on the first call.
        /// </summary>
        public static bool AFCConnectionProcessOperation(IntPtr connection, IntPtr operation)
        {
            bool success = false;
            try
            {
                int timeout = AFCConnectionGetIOTimeout(connection);
                // The fourth argument is a fixed constant passed unchanged on every call. Because
                // && short-circuits, the result status is queried only after the processing call
                // returned 0.
                if (AFCConnectionProcessOperation(connection, operation, timeout, 1078853632) == 0 && AFCOperationGetResultStatus(operation) == 0)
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
        /// not bound here. It has to be run through a connection, for example with AFCConnectionProcessOperation. The
        /// path CF string is released right after creation.
        /// </summary>
        public static IntPtr AFCOperationCreateReadDirectory(string path)
        {
            IntPtr pathRef = quameVik.Device.CoreFoundation.StringToCFString(path);
            IntPtr operation = AFCOperationCreateReadDirectory(IntPtr.Zero, pathRef, IntPtr.Zero);
            quameVik.Device.CoreFoundation.CFRelease(pathRef);
            return operation;
        }

        /// <summary>
        /// Passes 0u as the mode and zero as the descriptor-output pointer, so this wrapper cannot
        /// choose a mode or receive a descriptor directly. Callers who need either use the extern
        /// of the same name, which C# selects when they pass IntPtr arguments instead of a string.
        /// </summary>
        public static IntPtr AFCOperationCreateOpenFile(string path)
        {
            IntPtr pathRef = quameVik.Device.CoreFoundation.StringToCFString(path);
            IntPtr operation = AFCOperationCreateOpenFile(IntPtr.Zero, pathRef, 0u, IntPtr.Zero);
            quameVik.Device.CoreFoundation.CFRelease(pathRef);
            return operation;
        }

        /// <summary>
        /// Passes zero for fileKeys, so no key list is supplied. The extern overload takes the same
        /// three pointers for callers who need one.
        /// </summary>
        public static IntPtr AFCOperationCreateGetFileInfo(string path)
        {
            IntPtr pathRef = quameVik.Device.CoreFoundation.StringToCFString(path);
            IntPtr operation = AFCOperationCreateGetFileInfo(IntPtr.Zero, pathRef, IntPtr.Zero);
            quameVik.Device.CoreFoundation.CFRelease(pathRef);
            return operation;
        }

        /// <summary>
        /// Fixes all three integer options to 0. The path string is released only after the native
        /// create call has returned, so it is alive for the whole call.
        /// </summary>
        public static IntPtr AFCOperationCreateGetSizeOfPathContents(string path)
        {
            IntPtr pathRef = quameVik.Device.CoreFoundation.StringToCFString(path);
            IntPtr operation = AFCOperationCreateGetSizeOfPathContents(IntPtr.Zero, pathRef, 0, 0, 0);
            quameVik.Device.CoreFoundation.CFRelease(pathRef);
            return operation;
        }

        /// <summary>
        /// Opens a house-arrest connection for one app bundle. An options dictionary with a single
        /// fixed key and value is converted to CF, the bundle id is wrapped as a CF string, and the
        /// native call writes the connection through its ref parameter. connection starts at zero
        /// and is not changed here when the call fails, so a zero return signals failure. The
        /// bundle-id string is released before returning.
        /// </summary>
        public static IntPtr AMDeviceCreateHouseArrestService(IntPtr device, string bundleId)
        {
            IntPtr connection = IntPtr.Zero;
            Dictionary<object, object> options = new Dictionary<object, object>();
            // Key and value both come from the string helper. The dictionary is converted to CF
            // below, so they reach the native call as a one-entry CF dictionary.
            options.Add(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136434), E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136452));
            IntPtr bundleIdRef = quameVik.Device.CoreFoundation.StringToCFString(bundleId);
            IntPtr optionsRef = quameVik.Device.CoreFoundation.CFTypeFromManagedType(options);
            if (AMDeviceCreateHouseArrestService(device, bundleIdRef, optionsRef, ref connection) == 0)
            {
                // The console line is written only on a 0 result. Failure writes nothing here and
                // shows only as a zero return.
                Console.WriteLine(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136482) + bundleId);
            }
            quameVik.Device.CoreFoundation.CFRelease(bundleIdRef);
            return connection;
        }

        /// <summary>
        /// All imports from here to the dispatchers name the framework by absolute path and use
        /// cdecl. They bind lazily: the library is loaded the first time one of them is called, so
        /// on a machine without this path only that call throws DllNotFoundException. This import
        /// shares its name with the managed helper above, and C# picks the overload by argument
        /// type, string or IntPtr.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceCreateHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceCreateHouseArrestService(IntPtr device, IntPtr bundleId, IntPtr options, ref IntPtr connection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationGetResultObject", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationGetResultObject(IntPtr operation);

        /// <summary>
        /// Gives the status of an operation after it has been processed.
        /// AFCConnectionProcessOperation requires it to be 0 in addition to a 0 processing result.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationGetResultStatus", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCOperationGetResultStatus(IntPtr operation);

        /// <summary>
        /// The value read here is passed straight back as the timeout argument of the processing
        /// call, so the operation runs under whatever timeout the connection already has.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionGetIOTimeout", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionGetIOTimeout(IntPtr connection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionProcessOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionProcessOperation(IntPtr connection, IntPtr operation, int timeoutSeconds, int flags);

        /// <summary>
        /// The three int arguments are values the managed builder always sets to 0; call this
        /// import directly to pass others.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetSizeOfPathContents", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateGetSizeOfPathContents(IntPtr connection, IntPtr path, int acceptSymlinks, int sizeOfPathString, int stopAt64Bit);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetConnectionInfo", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AFCOperationCreateGetConnectionInfo(IntPtr connection, IntPtr clientInfoDictionary);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateGetDeviceInfo(IntPtr connection, IntPtr clientInfoDictionary);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetFileHash", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateGetFileHash(IntPtr networkClient, IntPtr path, IntPtr fileKeys);

        /// <summary>
        /// Takes the same argument shapes as the managed AFCOperationCreateGetFileInfo, which fixes
        /// networkClient and fileKeys to zero.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateGetFileInfo(IntPtr networkClient, IntPtr path, IntPtr fileKeys);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateLinkPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateLinkPath(IntPtr networkClient, uint index, IntPtr sourceFilename, IntPtr targetFilename, IntPtr createOption);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateMakeDirectory", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateMakeDirectory(IntPtr connection, IntPtr handle, IntPtr path);

        /// <summary>
        /// mode is passed through unchanged as an unsigned 32-bit value; the managed builder always
        /// uses 0u.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateOpenFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateOpenFile(IntPtr connection, IntPtr path, uint mode, IntPtr fileDescriptorOutput);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateReadDirectory", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateReadDirectory(IntPtr networkClient, IntPtr pathString, IntPtr dirHandle);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateRemovePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateRemovePath(IntPtr networkClient, IntPtr handle, IntPtr path);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateRenamePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateRenamePath(IntPtr networkClient, IntPtr pathString, IntPtr oldPathString, IntPtr newPathString);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateSetConnectionOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateSetConnectionOptions(IntPtr connection, IntPtr options, IntPtr value);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCOperationCreateSetModTime", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCOperationCreateSetModTime(IntPtr connection, IntPtr path, long modTime, IntPtr OutputOperation);

        /// <summary>
        /// The AFCFileDescriptor builders below create operations from a file descriptor rather
        /// than a connection. Their last pointer argument is passed through as given.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateCloseOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateCloseOperation(IntPtr fileDescriptor, IntPtr closeOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateGetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateGetPositionOperation(IntPtr fileDescriptor, IntPtr operationReturn);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateLockOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateLockOperation(IntPtr fileDescriptor, IntPtr operationReturn);

        /// <summary>
        /// A byte[] is marshaled by pinning it for this call only, so its address is stable only
        /// until the call returns. bytesRead is passed by reference, so its value after the call
        /// can differ from the value passed in. offset is a signed 64-bit position.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateReadAtPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateReadAtPositionOperation(IntPtr fileDescriptor, IntPtr buffer, byte[] data, ref int bytesRead, long offset, IntPtr readResultOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateReadOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateReadOperation(IntPtr fileDescriptor, IntPtr buffer, byte[] data, ref int bytesRead, IntPtr readResultOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateSetImmutableHintOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateSetImmutableHintOperation(IntPtr fileDescriptor, IntPtr immutableHintValue, IntPtr OutputOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateSetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateSetPositionOperation(IntPtr fileDescriptor, IntPtr value, long offset, uint osOffset, IntPtr OutputOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateSetSizeOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateSetSizeOperation(IntPtr fileDescriptor, IntPtr size, long offset, IntPtr OutputOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateUnlockOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateUnlockOperation(IntPtr fileDescriptor, IntPtr operation);

        /// <summary>
        /// Same shape as the read builders, with bytesWritten in place of bytesRead and the array
        /// used as the data to write.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateWriteAtPositionOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateWriteAtPositionOperation(IntPtr fileDescriptor, IntPtr buffer, byte[] data, ref int bytesWritten, long offset, IntPtr writeResultOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorCreateWriteOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileDescriptorCreateWriteOperation(IntPtr fileDescriptor, IntPtr buffer, byte[] data, ref int bytesWritten, IntPtr writeResultOperation);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileDescriptorGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileDescriptorGetTypeID();

        /// <summary>
        /// The delegate is turned into a native function pointer for this call. That pointer stays
        /// valid only while the delegate object is reachable, so the caller must hold a reference
        /// to it for as long as the subscription exists. Otherwise a later notification would call
        /// into a collected delegate. subscription receives the handle that the unsubscribe import
        /// takes.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceNotificationSubscribe", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationSubscribeMac(DeviceNotificationCallback callback, uint reserved0, uint reserved1, uint userData, ref IntPtr subscription);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceNotificationUnsubscribe", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationUnsubscribeMac(IntPtr subscription);

        /// <summary>
        /// The callbacks come in the order DFU connected, recovery connected, DFU disconnected,
        /// recovery disconnected, so the two delegate types alternate. Swapping two arguments of
        /// the same type still compiles but swaps the events they are registered for.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRestoreRegisterForDeviceNotifications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRestoreRegisterForDeviceNotificationsMac(DFUNotificationCallback dfuConnectedCallback, RecoveryNotificationCallback recoveryConnectedCallback, DFUNotificationCallback dfuDisconnectedCallback, RecoveryNotificationCallback recoveryDisconnectedCallback, uint flags, ref IntPtr registration);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceIsPaired", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceIsPairedMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDevicePair", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDevicePairMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDevicePairWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDevicePairWithOptionsMac(IntPtr device, IntPtr pairRecord);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceUnpair", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceUnpairMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceValidatePairing", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceValidatePairingMac(IntPtr device);

        /// <summary>
        /// Release returns an int status, while the matching AMDeviceRetain below returns nothing.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceReleaseMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMSInitialize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMSInitializeMac(IntPtr options);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceConnectMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceDisconnectMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceRetain", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AMDeviceRetainMac(IntPtr device);

        /// <summary>
        /// port is written through its reference by the native call; callers pass a local int and
        /// read it afterwards.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceStartService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartServiceMac(IntPtr device, IntPtr serviceName, ref int port, IntPtr checkinConnection);

        /// <summary>
        /// servConnectionOut receives a service-connection handle, the kind that the
        /// AMDServiceConnection imports below take.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureStartService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureStartServiceMac(IntPtr device, IntPtr serviceName, IntPtr options, ref IntPtr servConnectionOut);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceStartServiceWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartServiceWithOptionsMac(IntPtr device, IntPtr serviceName, IntPtr options, ref int port);

        /// <summary>
        /// Gives the socket number of a service connection as an int, the same type that the
        /// socket-based install, uninstall and notification imports take.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionGetSocket", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionGetSocketMac(IntPtr serviceConnection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionGetSecureIOContext", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDServiceConnectionGetSecureIOContextMac(IntPtr serviceConnection);

        /// <summary>
        /// Two overloads bind the same native symbol. ref uint passes the address of one 32-bit
        /// value, so a length above 4 would read past it. IntPtr passes unmanaged memory the caller
        /// has allocated. C# overload resolution picks between them by argument type.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionSendMac(IntPtr serviceConnection, ref uint data, int length);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionSendMac(IntPtr serviceConnection, IntPtr buffer, int length);

        /// <summary>
        /// Receive mirrors send. With ref uint, up to four bytes land in the variable; with IntPtr,
        /// the buffer must hold at least length bytes.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionReceiveMac(IntPtr serviceConnection, ref uint data, int length);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionReceiveMac(IntPtr serviceConnection, IntPtr buffer, int length);

        /// <summary>
        /// format selects the property-list format used for the message, and the enum is passed as
        /// its underlying integer.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionSendMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionSendMessageMac(IntPtr serviceConnection, IntPtr message, quameVik.Device.CFPropertyListFormat format);

        /// <summary>
        /// message is written through its reference. Nothing in this class converts or releases
        /// what arrives there, so handling it is left to the caller.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDServiceConnectionReceiveMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionReceiveMessageMac(IntPtr serviceConnection, ref IntPtr message, quameVik.Device.CFPropertyListFormat format);

        /// <summary>
        /// secureContext has the pointer type that AMDServiceConnectionGetSecureIOContext returns,
        /// and it is forwarded unchanged.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionSetSecureContext", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionSetSecureContextMac(IntPtr afcConnection, IntPtr secureContext);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceStartSession", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartSessionMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceStopSession", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStopSessionMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRestoreModeDeviceCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRestoreModeDeviceCreateMac(uint reserved, int connectionId, uint options);

        /// <summary>
        /// Reports the dispatch flag, so callers can tell which import set the dispatchers are
        /// using.
        /// </summary>
        public static bool IsMac()
        {
            return isMac;
        }

        public static string GetInfoText()
        {
            return infoText;
        }

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceTransferApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceTransferApplicationMac(IntPtr serviceConnection, IntPtr path, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceInstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceInstallApplicationMac(int socket, IntPtr path, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceUninstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceUninstallApplicationMac(int socket, IntPtr bundleId, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceLookupApplications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceLookupApplicationsMac(IntPtr device, IntPtr options, ref IntPtr result);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceCopyDeviceIdentifier", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyDeviceIdentifierMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDPostNotification", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDPostNotificationMac(int socket, IntPtr notification, uint userInfo);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDObserveNotification", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDObserveNotificationMac(int socket, IntPtr notification);

        /// <summary>
        /// The callback delegate is marshaled to a function pointer. As with subscriptions, it must
        /// stay reachable while notifications can still arrive. refcon is passed through unchanged.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDListenForNotifications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDListenForNotificationsMac(int socket, AMDNotificationCallback callback, IntPtr refcon);

        /// <summary>
        /// The managed AMDeviceCopyValue releases what this returns after converting it, so direct
        /// callers take on the same release.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceCopyValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyValueMac(IntPtr device, IntPtr domain, IntPtr key);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSetValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSetValueMac(IntPtr device, IntPtr domain, IntPtr key, IntPtr value);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceRemoveValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceRemoveValueMac(IntPtr device, IntPtr domain, IntPtr key);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceEnterRecovery", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceEnterRecoveryMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceWakeupOperationCreateWithToken", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AMDeviceWakeupOperationCreateWithTokenMac(IntPtr allocator, IntPtr token, IntPtr options);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceWakeupOperationSchedule", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceWakeupOperationScheduleMac(IntPtr operation, IntPtr runLoop, IntPtr runLoopMode);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceGetInterfaceType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceGetInterfaceTypeMac(IntPtr device);

        /// <summary>
        /// The ECID comes back as a 64-bit long; narrowing it to int would lose the high 32 bits.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDeviceGetECIDMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceGetConnectionID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceGetConnectionIDMac(IntPtr device);

        /// <summary>
        /// socket is written through its reference. The int it receives is the kind the
        /// socket-based imports and the libSystem send and recv take.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "USBMuxConnectByPort", CallingConvention = CallingConvention.Cdecl)]
        public static extern int USBMuxConnectByPortMac(int connectionId, int port, ref int socket);

        /// <summary>
        /// Two imports bind AMDeviceSecureTransferPath. This one takes the callback as a raw
        /// pointer and the context as an int; the later one takes a delegate and an IntPtr context.
        /// The argument types at the call site decide how the callback is marshaled.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureTransferPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureTransferPathMac(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, IntPtr callback, int context);

        /// <summary>
        /// The backup callback is a delegate marshaled to a function pointer. It must stay
        /// referenced while the backup can still call it.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMSBackupWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMSBackupWithOptionsMac(IntPtr targetId, IntPtr targetName, IntPtr sourceId, IntPtr options, AMSBackupCallback callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureInstallApplicationBundle", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureInstallApplicationBundleMac(IntPtr device, IntPtr url, IntPtr options, AMDeviceProgressCallback callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureTransferPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureTransferPathMac(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, AMDeviceProgressCallback callback, IntPtr context);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceSecureInstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureInstallApplicationMac(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, AMDeviceProgressCallback callback, IntPtr context);

        /// <summary>
        /// Returns the profile collection as a pointer. The MIS imports below work on single
        /// profile handles made from data or from files.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceCopyProvisioningProfiles", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyProvisioningProfilesMac(IntPtr device);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDeviceRemoveProvisioningProfile", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceRemoveProvisioningProfileMac(IntPtr device, IntPtr profileUuid);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProfileCreateDataRepresentation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProfileCreateDataRepresentationMac(IntPtr profileData);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProfileCreateWithData", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProfileCreateWithDataMac(IntPtr profileData, IntPtr profileError);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProfileCreateWithFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProfileCreateWithFileMac(IntPtr profilePath, IntPtr profileError);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetCreationDate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetCreationDateMac(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetDeveloperCertificates", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetDeveloperCertificatesMac(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetExpirationDate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetExpirationDateMac(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetName", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetNameMac(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetProvisionedDevices", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetProvisionedDevicesMac(IntPtr profile);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetUUID", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetUUIDMac(IntPtr profile);

        /// <summary>
        /// Version is returned as an int, while the other profile getters return pointers.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "MISProvisioningProfileGetVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MISProvisioningProfileGetVersionMac(IntPtr profile);

        /// <summary>
        /// afcConnection is written through its reference and is the handle the AFC directory, file
        /// and key-value imports take. ioTimeout is unsigned here.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionOpenMac(int socket, uint ioTimeout, ref IntPtr afcConnection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCConnectionClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionCloseMac(IntPtr afcConnection);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDeviceInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDeviceInfoOpenMac(IntPtr afcConnection, ref IntPtr dictionary);

        /// <summary>
        /// Writes a directory handle that AFCDirectoryRead reads from and AFCDirectoryClose ends.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDirectoryOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryOpenMac(IntPtr afcConnection, IntPtr path, ref IntPtr directory);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDirectoryClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryCloseMac(IntPtr afcConnection, IntPtr directory);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDirectoryCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryCreateMac(IntPtr afcConnection, IntPtr path);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCDirectoryRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryReadMac(IntPtr afcConnection, IntPtr directory, ref IntPtr entry);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCRemovePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCRemovePathMac(IntPtr afcConnection, IntPtr path);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCRenamePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCRenamePathMac(IntPtr afcConnection, IntPtr oldPath, IntPtr newPath);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileInfoOpenMac(IntPtr afcConnection, IntPtr path, ref IntPtr dictionary);

        /// <summary>
        /// Two imports bind AFCFileRefOpen. This one passes mode and a reserved word as two ints;
        /// the next passes mode as one long. Both write the file reference as a 64-bit long, the
        /// type every AFCFileRef import here takes.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefOpenMac(IntPtr afcConnection, IntPtr path, int mode, int reserved, ref long fileRef);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefOpenMac(IntPtr afcConnection, IntPtr path, long mode, ref long fileRef);

        /// <summary>
        /// Close returns an IntPtr, unlike the int status of the other file imports.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileRefCloseMac(IntPtr afcConnection, long fileRef);

        /// <summary>
        /// buffer is a managed array pinned for the call. length is passed by reference, so its
        /// value after the call can differ from what was passed, and callers read it afterwards.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefReadMac(IntPtr afcConnection, long fileRef, byte[] buffer, ref uint length);

        /// <summary>
        /// length is passed by value and must not exceed buffer.Length, since it tells the native
        /// side how many bytes of the pinned array to use.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefWrite", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefWriteMac(IntPtr afcConnection, long fileRef, byte[] buffer, uint length);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefLock", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefLockMac(IntPtr afcConnection, long fileRef);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefUnlock", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefUnlockMac(IntPtr afcConnection, long fileRef);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefTell", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefTellMac(IntPtr afcConnection, long fileRef, ref long position);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFlushData", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFlushDataMac(IntPtr afcConnection, long fileRef);

        /// <summary>
        /// offset is a signed 64-bit value, and whence is an unsigned selector passed unchanged.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefSeek", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSeekMac(IntPtr afcConnection, long fileRef, long offset, uint whence);

        /// <summary>
        /// size is a uint, so this import cannot express sizes above 4294967295 bytes; a long size
        /// must be narrowed before the call.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCFileRefSetFileSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSetFileSizeMac(IntPtr afcConnection, long fileRef, uint size);

        /// <summary>
        /// Both buffer and length come back through references, so a single call hands out a
        /// pointer together with a size.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCGetFileInfoMac(IntPtr afcConnection, IntPtr path, ref IntPtr buffer, ref uint length);

        /// <summary>
        /// Each call fills key and value through references. Together with AFCKeyValueClose, it
        /// works on the dictionary handle that AFCDeviceInfoOpen and AFCFileInfoOpen write out.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCKeyValueRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueReadMac(IntPtr dictionary, ref IntPtr key, ref IntPtr value);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AFCKeyValueClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueCloseMac(IntPtr dictionary);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceCopyAuthlnstallPreflightOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMRecoveryModeDeviceCopyAuthInstallPreflightOptionsMac(IntPtr recoveryDevice, IntPtr options, IntPtr extra);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceCopyIMEI", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMRecoveryModeDeviceCopyIMEIMac(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceCopySerialNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMRecoveryModeDeviceCopySerialNumberMac(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetLocationID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetLocationIDMac(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetProductID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetProductIDMac(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetProductType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetProductTypeMac(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetProgress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetProgressMac(IntPtr recoveryDevice, IntPtr progress, IntPtr status);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetTypeIDMac(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceReboot", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceRebootMac(IntPtr recoveryDevice);

        /// <summary>
        /// autoBoot is passed as a single byte, exactly as given.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceSetAutoBoot", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceSetAutoBootMac(IntPtr recoveryDevice, byte autoBoot);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeGetSoftwareBuildVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeGetSoftwareBuildVersionMac(IntPtr recoveryDevice);

        /// <summary>
        /// ECIDs in recovery and DFU modes are also 64-bit longs, like the normal-mode
        /// AMDeviceGetECID.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRecoveryModeDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMRecoveryModeDeviceGetECIDMac(IntPtr recoveryDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMRestoreModeDeviceCopySerialNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMRestoreModeDeviceCopySerialNumberMac(IntPtr restoreDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceCopyAuthlnstallPreflightOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDFUModeDeviceCopyAuthInstallPreflightOptionsMac(IntPtr dfuDevice, IntPtr options, IntPtr extra);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetLocationID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetLocationIDMac(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetProductID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetProductIDMac(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetProductType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetProductTypeMac(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetProgress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetProgressMac(IntPtr dfuDevice, IntPtr progress, IntPtr status);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetTypeIDMac(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDFUModeDeviceGetECIDMac(IntPtr dfuDevice);

        /// <summary>
        /// Chip and board identifiers come back as longs, so narrowing them to int drops the high
        /// bits.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetChipID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDFUModeDeviceGetChipIDMac(IntPtr dfuDevice);

        [DllImport("/System/Library/PrivateFrameworks/MobileDevice.framework/Versions/A/MobileDevice", EntryPoint = "AMDFUModeDeviceGetBoardID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDFUModeDeviceGetBoardIDMac(IntPtr dfuDevice);

        /// <summary>
        /// Every dispatcher below has the same shape. It reads isMac, calls the framework import
        /// when it is true and the DLL import otherwise, and returns the result unchanged. No
        /// dispatcher converts arguments or results, so handles and status codes look the same
        /// whichever branch runs.
        /// </summary>
        public static int AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint reserved0, uint reserved1, uint userData, ref IntPtr subscription)
        {
            if (isMac)
            {
                return AMDeviceNotificationSubscribeMac(callback, reserved0, reserved1, userData, ref subscription);
            }
            return AMDeviceNotificationSubscribeWin(callback, reserved0, reserved1, userData, ref subscription);
        }

        /// <summary>
        /// Takes the subscription handle written by AMDeviceNotificationSubscribe. The subscription
        /// delegate has to stay referenced at least until this returns.
        /// </summary>
        public static int AMDeviceNotificationUnsubscribe(IntPtr subscription)
        {
            if (isMac)
            {
                return AMDeviceNotificationUnsubscribeMac(subscription);
            }
            return AMDeviceNotificationUnsubscribeWin(subscription);
        }

        /// <summary>
        /// As with the device subscription, the four delegates passed here must stay referenced by the
        /// caller for the whole registration lifetime.
        /// </summary>
        public static int AMRestoreRegisterForDeviceNotifications(DFUNotificationCallback dfuConnectedCallback, RecoveryNotificationCallback recoveryConnectedCallback, DFUNotificationCallback dfuDisconnectedCallback, RecoveryNotificationCallback recoveryDisconnectedCallback, uint flags, ref IntPtr registration)
        {
            if (isMac)
            {
                return AMRestoreRegisterForDeviceNotificationsMac(dfuConnectedCallback, recoveryConnectedCallback, dfuDisconnectedCallback, recoveryDisconnectedCallback, flags, ref registration);
            }
            return AMRestoreRegisterForDeviceNotificationsWin(dfuConnectedCallback, recoveryConnectedCallback, dfuDisconnectedCallback, recoveryDisconnectedCallback, flags, ref registration);
        }

        /// <summary>
        /// Returns the native int unchanged; no mapping to bool happens here.
        /// </summary>
        public static int AMDeviceIsPaired(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceIsPairedMac(device);
            }
            return AMDeviceIsPairedWin(device);
        }

        /// <summary>
        /// AMDevicePair and AMDevicePairWithOptions reach different native symbols. The second also
        /// forwards a pairRecord pointer unchanged.
        /// </summary>
        public static int AMDevicePair(IntPtr device)
        {
            if (isMac)
            {
                return AMDevicePairMac(device);
            }
            return AMDevicePairWin(device);
        }

        public static int AMDevicePairWithOptions(IntPtr device, IntPtr pairRecord)
        {
            if (isMac)
            {
                return AMDevicePairWithOptionsMac(device, pairRecord);
            }
            return AMDevicePairWithOptionsWin(device, pairRecord);
        }

        public static int AMDeviceUnpair(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceUnpairMac(device);
            }
            return AMDeviceUnpairWin(device);
        }

        public static int AMDeviceValidatePairing(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceValidatePairingMac(device);
            }
            return AMDeviceValidatePairingWin(device);
        }

        /// <summary>
        /// Releases the device through the library that isMac selects at call time. Pairing it with
        /// an AMDeviceRetain made under the same flag keeps retain and release in one library.
        /// </summary>
        public static int AMDeviceRelease(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceReleaseMac(device);
            }
            return AMDeviceReleaseWin(device);
        }

        public static int AMSInitialize(IntPtr options)
        {
            if (isMac)
            {
                return AMSInitializeMac(options);
            }
            return AMSInitializeWin(options);
        }

        /// <summary>
        /// Connect and Disconnect are separate dispatchers. Nothing here tracks connection state,
        /// so a Disconnect without a prior Connect goes to the native side as is.
        /// </summary>
        public static int AMDeviceConnect(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceConnectMac(device);
            }
            return AMDeviceConnectWin(device);
        }

        public static int AMDeviceDisconnect(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceDisconnectMac(device);
            }
            return AMDeviceDisconnectWin(device);
        }

        /// <summary>
        /// The only void dispatcher. With no result to return, the Mac branch needs an explicit
        /// return so it does not fall through into the Windows call.
        /// </summary>
        public static void AMDeviceRetain(IntPtr device)
        {
            if (isMac)
            {
                AMDeviceRetainMac(device);
                return;
            }
            AMDeviceRetainWin(device);
        }

        /// <summary>
        /// port is passed by reference through both branches, so the value written by whichever
        /// import runs reaches the caller's variable.
        /// </summary>
        public static int AMDeviceStartService(IntPtr device, IntPtr serviceName, ref int port, IntPtr checkinConnection)
        {
            if (isMac)
            {
                return AMDeviceStartServiceMac(device, serviceName, ref port, checkinConnection);
            }
            return AMDeviceStartServiceWin(device, serviceName, ref port, checkinConnection);
        }

        /// <summary>
        /// servConnectionOut is forwarded by reference in the same way. A connection from here is
        /// what AMDServiceConnectionGetSocket and the send and receive dispatchers take.
        /// </summary>
        public static int AMDeviceSecureStartService(IntPtr device, IntPtr serviceName, IntPtr options, ref IntPtr servConnectionOut)
        {
            if (isMac)
            {
                return AMDeviceSecureStartServiceMac(device, serviceName, options, ref servConnectionOut);
            }
            return AMDeviceSecureStartServiceWin(device, serviceName, options, ref servConnectionOut);
        }

        public static int AMDeviceStartServiceWithOptions(IntPtr device, IntPtr serviceName, IntPtr options, ref int port)
        {
            if (isMac)
            {
                return AMDeviceStartServiceWithOptionsMac(device, serviceName, options, ref port);
            }
            return AMDeviceStartServiceWithOptionsWin(device, serviceName, options, ref port);
        }

        public static int AMDServiceConnectionGetSocket(IntPtr serviceConnection)
        {
            if (isMac)
            {
                return AMDServiceConnectionGetSocketMac(serviceConnection);
            }
            return AMDServiceConnectionGetSocketWin(serviceConnection);
        }

        /// <summary>
        /// Returns the secure I/O context pointer, the value AFCConnectionSetSecureContext takes as
        /// secureContext.
        /// </summary>
        public static IntPtr AMDServiceConnectionGetSecureIOContext(IntPtr serviceConnection)
        {
            if (isMac)
            {
                return AMDServiceConnectionGetSecureIOContextMac(serviceConnection);
            }
            return AMDServiceConnectionGetSecureIOContextWin(serviceConnection);
        }

        /// <summary>
        /// The ref uint overloads send one 32-bit value straight from the caller's variable, in
        /// machine byte order unless the caller applies htonl first. With length 4 on a
        /// little-endian machine, data = 0x00000010 goes out as bytes 10 00 00 00, while
        /// htonl(0x10) goes out as 00 00 00 10.
        /// </summary>
        public static int AMDServiceConnectionSend(IntPtr serviceConnection, ref uint data, int length)
        {
            if (isMac)
            {
                return AMDServiceConnectionSendMac(serviceConnection, ref data, length);
            }
            return AMDServiceConnectionSendWin(serviceConnection, ref data, length);
        }

        /// <summary>
        /// For IntPtr buffers, the caller allocates and frees the memory, for example with
        /// Marshal.AllocHGlobal, and it must hold at least length bytes.
        /// </summary>
        public static int AMDServiceConnectionSend(IntPtr serviceConnection, IntPtr buffer, int length)
        {
            if (isMac)
            {
                return AMDServiceConnectionSendMac(serviceConnection, buffer, length);
            }
            return AMDServiceConnectionSendWin(serviceConnection, buffer, length);
        }

        /// <summary>
        /// Receiving into ref uint fills the variable's bytes in arrival order. ntohl turns a
        /// big-endian value into host order: bytes 00 00 01 00 read as 0x00010000 on a
        /// little-endian machine and become 256 after ntohl.
        /// </summary>
        public static int AMDServiceConnectionReceive(IntPtr serviceConnection, ref uint data, int length)
        {
            if (isMac)
            {
                return AMDServiceConnectionReceiveMac(serviceConnection, ref data, length);
            }
            return AMDServiceConnectionReceiveWin(serviceConnection, ref data, length);
        }

        public static int AMDServiceConnectionReceive(IntPtr serviceConnection, IntPtr buffer, int length)
        {
            if (isMac)
            {
                return AMDServiceConnectionReceiveMac(serviceConnection, buffer, length);
            }
            return AMDServiceConnectionReceiveWin(serviceConnection, buffer, length);
        }

        /// <summary>
        /// The message pointer is passed as is. Creating it, for example with
        /// CFTypeFromManagedType, and releasing it after the send stay with the caller.
        /// </summary>
        public static int AMDServiceConnectionSendMessage(IntPtr serviceConnection, IntPtr message, quameVik.Device.CFPropertyListFormat format)
        {
            if (isMac)
            {
                return AMDServiceConnectionSendMessageMac(serviceConnection, message, format);
            }
            return AMDServiceConnectionSendMessageWin(serviceConnection, message, format);
        }

        /// <summary>
        /// message is passed by reference through both branches, so the handle written by the
        /// native receive reaches the caller.
        /// </summary>
        public static int AMDServiceConnectionReceiveMessage(IntPtr serviceConnection, ref IntPtr message, quameVik.Device.CFPropertyListFormat format)
        {
            if (isMac)
            {
                return AMDServiceConnectionReceiveMessageMac(serviceConnection, ref message, format);
            }
            return AMDServiceConnectionReceiveMessageWin(serviceConnection, ref message, format);
        }

        public static int AFCConnectionSetSecureContext(IntPtr afcConnection, IntPtr secureContext)
        {
            if (isMac)
            {
                return AFCConnectionSetSecureContextMac(afcConnection, secureContext);
            }
            return AFCConnectionSetSecureContextWin(afcConnection, secureContext);
        }

        /// <summary>
        /// Start and stop sessions go through the same flag test, so while isMac is unchanged both
        /// reach the same library. Nothing here enforces that a stop follows a start.
        /// </summary>
        public static int AMDeviceStartSession(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceStartSessionMac(device);
            }
            return AMDeviceStartSessionWin(device);
        }

        public static int AMDeviceStopSession(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceStopSessionMac(device);
            }
            return AMDeviceStopSessionWin(device);
        }

        public static int AMRestoreModeDeviceCreate(uint reserved, int connectionId, uint options)
        {
            if (isMac)
            {
                return AMRestoreModeDeviceCreateMac(reserved, connectionId, options);
            }
            return AMRestoreModeDeviceCreateWin(reserved, connectionId, options);
        }

        /// <summary>
        /// callback and context are raw pointers on this path. A managed delegate has to be
        /// converted by the caller, for example with Marshal.GetFunctionPointerForDelegate, and
        /// kept alive by the caller.
        /// </summary>
        public static int AMDeviceTransferApplication(IntPtr serviceConnection, IntPtr path, IntPtr options, IntPtr callback, IntPtr context)
        {
            if (isMac)
            {
                return AMDeviceTransferApplicationMac(serviceConnection, path, options, callback, context);
            }
            return AMDeviceTransferApplicationWin(serviceConnection, path, options, callback, context);
        }

        /// <summary>
        /// Install and uninstall take a socket int rather than a device handle. Such a socket can
        /// come from AMDServiceConnectionGetSocket or USBMuxConnectByPort.
        /// </summary>
        public static int AMDeviceInstallApplication(int socket, IntPtr path, IntPtr options, IntPtr callback, IntPtr context)
        {
            if (isMac)
            {
                return AMDeviceInstallApplicationMac(socket, path, options, callback, context);
            }
            return AMDeviceInstallApplicationWin(socket, path, options, callback, context);
        }

        public static int AMDeviceUninstallApplication(int socket, IntPtr bundleId, IntPtr options, IntPtr callback, IntPtr context)
        {
            if (isMac)
            {
                return AMDeviceUninstallApplicationMac(socket, bundleId, options, callback, context);
            }
            return AMDeviceUninstallApplicationWin(socket, bundleId, options, callback, context);
        }

        /// <summary>
        /// result is forwarded by reference, so the pointer the native lookup writes reaches the
        /// caller's variable. Converting that pointer is left to the caller.
        /// </summary>
        public static int AMDeviceLookupApplications(IntPtr device, IntPtr options, ref IntPtr result)
        {
            if (isMac)
            {
                return AMDeviceLookupApplicationsMac(device, options, ref result);
            }
            return AMDeviceLookupApplicationsWin(device, options, ref result);
        }

        public static IntPtr AMDeviceCopyDeviceIdentifier(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceCopyDeviceIdentifierMac(device);
            }
            return AMDeviceCopyDeviceIdentifierWin(device);
        }

        /// <summary>
        /// AMDPostNotification, AMDObserveNotification and AMDListenForNotifications all act on a
        /// socket int and forward it unchanged.
        /// </summary>
        public static int AMDPostNotification(int socket, IntPtr notification, uint userInfo)
        {
            if (isMac)
            {
                return AMDPostNotificationMac(socket, notification, userInfo);
            }
            return AMDPostNotificationWin(socket, notification, userInfo);
        }

        public static int AMDObserveNotification(int socket, IntPtr notification)
        {
            if (isMac)
            {
                return AMDObserveNotificationMac(socket, notification);
            }
            return AMDObserveNotificationWin(socket, notification);
        }

        /// <summary>
        /// The callback delegate is marshaled for this call and has to stay referenced while
        /// notifications can still arrive on the socket. refcon travels through unchanged.
        /// </summary>
        public static int AMDListenForNotifications(int socket, AMDNotificationCallback callback, IntPtr refcon)
        {
            if (isMac)
            {
                return AMDListenForNotificationsMac(socket, callback, refcon);
            }
            return AMDListenForNotificationsWin(socket, callback, refcon);
        }

        /// <summary>
        /// This IntPtr overload is used by the managed AMDeviceCopyValue. Calling it directly
        /// leaves creating the CF domain and key, and releasing the result, to the caller.
        /// </summary>
        public static IntPtr AMDeviceCopyValue(IntPtr device, IntPtr domain, IntPtr key)
        {
            if (isMac)
            {
                return AMDeviceCopyValueMac(device, domain, key);
            }
            return AMDeviceCopyValueWin(device, domain, key);
        }

        /// <summary>
        /// Used by the managed AMDeviceSetValue, which treats only a 0 result as success.
        /// </summary>
        public static int AMDeviceSetValue(IntPtr device, IntPtr domain, IntPtr key, IntPtr value)
        {
            if (isMac)
            {
                return AMDeviceSetValueMac(device, domain, key, value);
            }
            return AMDeviceSetValueWin(device, domain, key, value);
        }

        /// <summary>
        /// Used by the managed AMDeviceRemoveValue, which likewise counts only a 0 result as
        /// success.
        /// </summary>
        public static int AMDeviceRemoveValue(IntPtr device, IntPtr domain, IntPtr key)
        {
            if (isMac)
            {
                return AMDeviceRemoveValueMac(device, domain, key);
            }
            return AMDeviceRemoveValueWin(device, domain, key);
        }

        public static int AMDeviceEnterRecovery(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceEnterRecoveryMac(device);
            }
            return AMDeviceEnterRecoveryWin(device);
        }

        /// <summary>
        /// Kept private because only ScheduleWakeupOperation uses it. That method owns the token and options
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

        /// <summary>
        /// Public, unlike the create call it pairs with. ScheduleWakeupOperation passes it the
        /// operation, the main run loop and a constant mode string.
        /// </summary>
        public static int AMDeviceWakeupOperationSchedule(IntPtr operation, IntPtr runLoop, IntPtr runLoopMode)
        {
            if (isMac)
            {
                return AMDeviceWakeupOperationScheduleMac(operation, runLoop, runLoopMode);
            }
            return AMDeviceWakeupOperationScheduleWin(operation, runLoop, runLoopMode);
        }

        public static int AMDeviceGetInterfaceType(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceGetInterfaceTypeMac(device);
            }
            return AMDeviceGetInterfaceTypeWin(device);
        }

        /// <summary>
        /// The 64-bit ECID passes through both branches unchanged; assigning it to an int would
        /// drop the high 32 bits.
        /// </summary>
        public static long AMDeviceGetECID(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceGetECIDMac(device);
            }
            return AMDeviceGetECIDWin(device);
        }

        public static int AMDeviceGetConnectionID(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceGetConnectionIDMac(device);
            }
            return AMDeviceGetConnectionIDWin(device);
        }

        /// <summary>
        /// socket is forwarded by reference, so the socket number written by the native call
        /// reaches the caller. It can then be used with AFCConnectionOpen or the install calls.
        /// </summary>
        public static int USBMuxConnectByPort(int connectionId, int port, ref int socket)
        {
            if (isMac)
            {
                return USBMuxConnectByPortMac(connectionId, port, ref socket);
            }
            return USBMuxConnectByPortWin(connectionId, port, ref socket);
        }

        /// <summary>
        /// The two AMDeviceSecureTransferPath dispatchers differ only in their callback and context
        /// types. The argument types at the call site choose between raw-pointer and delegate
        /// marshaling.
        /// </summary>
        public static int AMDeviceSecureTransferPath(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, IntPtr callback, int context)
        {
            if (isMac)
            {
                return AMDeviceSecureTransferPathMac(reserved, device, url, options, callback, context);
            }
            return AMDeviceSecureTransferPathWin(reserved, device, url, options, callback, context);
        }

        public static int AMSBackupWithOptions(IntPtr targetId, IntPtr targetName, IntPtr sourceId, IntPtr options, AMSBackupCallback callback, IntPtr context)
        {
            if (isMac)
            {
                return AMSBackupWithOptionsMac(targetId, targetName, sourceId, options, callback, context);
            }
            return AMSBackupWithOptionsWin(targetId, targetName, sourceId, options, callback, context);
        }

        /// <summary>
        /// The progress delegate is marshaled for this call. If the native side calls it after this
        /// returns, the caller must still hold a reference to it.
        /// </summary>
        public static int AMDeviceSecureInstallApplicationBundle(IntPtr device, IntPtr url, IntPtr options, AMDeviceProgressCallback callback, IntPtr context)
        {
            if (isMac)
            {
                return AMDeviceSecureInstallApplicationBundleMac(device, url, options, callback, context);
            }
            return AMDeviceSecureInstallApplicationBundleWin(device, url, options, callback, context);
        }

        public static int AMDeviceSecureTransferPath(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, AMDeviceProgressCallback callback, IntPtr context)
        {
            if (isMac)
            {
                return AMDeviceSecureTransferPathMac(reserved, device, url, options, callback, context);
            }
            return AMDeviceSecureTransferPathWin(reserved, device, url, options, callback, context);
        }

        public static int AMDeviceSecureInstallApplication(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, AMDeviceProgressCallback callback, IntPtr context)
        {
            if (isMac)
            {
                return AMDeviceSecureInstallApplicationMac(reserved, device, url, options, callback, context);
            }
            return AMDeviceSecureInstallApplicationWin(reserved, device, url, options, callback, context);
        }

        public static IntPtr AMDeviceCopyProvisioningProfiles(IntPtr device)
        {
            if (isMac)
            {
                return AMDeviceCopyProvisioningProfilesMac(device);
            }
            return AMDeviceCopyProvisioningProfilesWin(device);
        }

        public static int AMDeviceRemoveProvisioningProfile(IntPtr device, IntPtr profileUuid)
        {
            if (isMac)
            {
                return AMDeviceRemoveProvisioningProfileMac(device, profileUuid);
            }
            return AMDeviceRemoveProvisioningProfileWin(device, profileUuid);
        }

        /// <summary>
        /// The MIS dispatchers pass profile pointers through untouched; none of them converts or
        /// releases the objects they return.
        /// </summary>
        public static IntPtr MISProfileCreateDataRepresentation(IntPtr profileData)
        {
            if (isMac)
            {
                return MISProfileCreateDataRepresentationMac(profileData);
            }
            return MISProfileCreateDataRepresentationWin(profileData);
        }

        public static IntPtr MISProfileCreateWithData(IntPtr profileData, IntPtr profileError)
        {
            if (isMac)
            {
                return MISProfileCreateWithDataMac(profileData, profileError);
            }
            return MISProfileCreateWithDataWin(profileData, profileError);
        }

        public static IntPtr MISProfileCreateWithFile(IntPtr profilePath, IntPtr profileError)
        {
            if (isMac)
            {
                return MISProfileCreateWithFileMac(profilePath, profileError);
            }
            return MISProfileCreateWithFileWin(profilePath, profileError);
        }

        public static IntPtr MISProvisioningProfileGetCreationDate(IntPtr profile)
        {
            if (isMac)
            {
                return MISProvisioningProfileGetCreationDateMac(profile);
            }
            return MISProvisioningProfileGetCreationDateWin(profile);
        }

        public static IntPtr MISProvisioningProfileGetDeveloperCertificates(IntPtr profile)
        {
            if (isMac)
            {
                return MISProvisioningProfileGetDeveloperCertificatesMac(profile);
            }
            return MISProvisioningProfileGetDeveloperCertificatesWin(profile);
        }

        public static IntPtr MISProvisioningProfileGetExpirationDate(IntPtr profile)
        {
            if (isMac)
            {
                return MISProvisioningProfileGetExpirationDateMac(profile);
            }
            return MISProvisioningProfileGetExpirationDateWin(profile);
        }

        public static IntPtr MISProvisioningProfileGetName(IntPtr profile)
        {
            if (isMac)
            {
                return MISProvisioningProfileGetNameMac(profile);
            }
            return MISProvisioningProfileGetNameWin(profile);
        }

        public static IntPtr MISProvisioningProfileGetProvisionedDevices(IntPtr profile)
        {
            if (isMac)
            {
                return MISProvisioningProfileGetProvisionedDevicesMac(profile);
            }
            return MISProvisioningProfileGetProvisionedDevicesWin(profile);
        }

        public static IntPtr MISProvisioningProfileGetUUID(IntPtr profile)
        {
            if (isMac)
            {
                return MISProvisioningProfileGetUUIDMac(profile);
            }
            return MISProvisioningProfileGetUUIDWin(profile);
        }

        public static int MISProvisioningProfileGetVersion(IntPtr profile)
        {
            if (isMac)
            {
                return MISProvisioningProfileGetVersionMac(profile);
            }
            return MISProvisioningProfileGetVersionWin(profile);
        }

        /// <summary>
        /// ioTimeout is unsigned here, while AFCConnectionGetIOTimeout returns an int.
        /// afcConnection is forwarded by reference and receives the handle the AFC calls need.
        /// </summary>
        public static int AFCConnectionOpen(int socket, uint ioTimeout, ref IntPtr afcConnection)
        {
            if (isMac)
            {
                return AFCConnectionOpenMac(socket, ioTimeout, ref afcConnection);
            }
            return AFCConnectionOpenWin(socket, ioTimeout, ref afcConnection);
        }

        public static int AFCConnectionClose(IntPtr afcConnection)
        {
            if (isMac)
            {
                return AFCConnectionCloseMac(afcConnection);
            }
            return AFCConnectionCloseWin(afcConnection);
        }

        /// <summary>
        /// dictionary receives a handle that is read with AFCKeyValueRead and ended with
        /// AFCKeyValueClose.
        /// </summary>
        public static int AFCDeviceInfoOpen(IntPtr afcConnection, ref IntPtr dictionary)
        {
            if (isMac)
            {
                return AFCDeviceInfoOpenMac(afcConnection, ref dictionary);
            }
            return AFCDeviceInfoOpenWin(afcConnection, ref dictionary);
        }

        public static int AFCDirectoryOpen(IntPtr afcConnection, IntPtr path, ref IntPtr directory)
        {
            if (isMac)
            {
                return AFCDirectoryOpenMac(afcConnection, path, ref directory);
            }
            return AFCDirectoryOpenWin(afcConnection, path, ref directory);
        }

        public static int AFCDirectoryClose(IntPtr afcConnection, IntPtr directory)
        {
            if (isMac)
            {
                return AFCDirectoryCloseMac(afcConnection, directory);
            }
            return AFCDirectoryCloseWin(afcConnection, directory);
        }

        public static int AFCDirectoryCreate(IntPtr afcConnection, IntPtr path)
        {
            if (isMac)
            {
                return AFCDirectoryCreateMac(afcConnection, path);
            }
            return AFCDirectoryCreateWin(afcConnection, path);
        }

        /// <summary>
        /// Used by the string overload near the top, which starts entry at zero and decodes it only
        /// when the result is 0 and the pointer is non-zero.
        /// </summary>
        public static int AFCDirectoryRead(IntPtr afcConnection, IntPtr directory, ref IntPtr entry)
        {
            if (isMac)
            {
                return AFCDirectoryReadMac(afcConnection, directory, ref entry);
            }
            return AFCDirectoryReadWin(afcConnection, directory, ref entry);
        }

        public static int AFCRemovePath(IntPtr afcConnection, IntPtr path)
        {
            if (isMac)
            {
                return AFCRemovePathMac(afcConnection, path);
            }
            return AFCRemovePathWin(afcConnection, path);
        }

        public static int AFCRenamePath(IntPtr afcConnection, IntPtr oldPath, IntPtr newPath)
        {
            if (isMac)
            {
                return AFCRenamePathMac(afcConnection, oldPath, newPath);
            }
            return AFCRenamePathWin(afcConnection, oldPath, newPath);
        }

        public static int AFCFileInfoOpen(IntPtr afcConnection, IntPtr path, ref IntPtr dictionary)
        {
            if (isMac)
            {
                return AFCFileInfoOpenMac(afcConnection, path, ref dictionary);
            }
            return AFCFileInfoOpenWin(afcConnection, path, ref dictionary);
        }

        /// <summary>
        /// The two AFCFileRefOpen dispatchers match the two imports of the same symbol. C# picks
        /// one by whether the caller passes an int mode plus reserved word or a single long mode,
        /// and both write the file reference as a long.
        /// </summary>
        public static int AFCFileRefOpen(IntPtr afcConnection, IntPtr path, int mode, int reserved, ref long fileRef)
        {
            if (isMac)
            {
                return AFCFileRefOpenMac(afcConnection, path, mode, reserved, ref fileRef);
            }
            return AFCFileRefOpenWin(afcConnection, path, mode, reserved, ref fileRef);
        }

        public static int AFCFileRefOpen(IntPtr afcConnection, IntPtr path, long mode, ref long fileRef)
        {
            if (isMac)
            {
                return AFCFileRefOpenMac(afcConnection, path, mode, ref fileRef);
            }
            return AFCFileRefOpenWin(afcConnection, path, mode, ref fileRef);
        }

        /// <summary>
        /// Returns the native result as an IntPtr, unlike the int status of the other file
        /// dispatchers.
        /// </summary>
        public static IntPtr AFCFileRefClose(IntPtr afcConnection, long fileRef)
        {
            if (isMac)
            {
                return AFCFileRefCloseMac(afcConnection, fileRef);
            }
            return AFCFileRefCloseWin(afcConnection, fileRef);
        }

        /// <summary>
        /// length goes in by reference; read it after the call instead of assuming the whole buffer
        /// was filled.
        /// </summary>
        public static int AFCFileRefRead(IntPtr afcConnection, long fileRef, byte[] buffer, ref uint length)
        {
            if (isMac)
            {
                return AFCFileRefReadMac(afcConnection, fileRef, buffer, ref length);
            }
            return AFCFileRefReadWin(afcConnection, fileRef, buffer, ref length);
        }

        /// <summary>
        /// length is passed by value and must not exceed buffer.Length, because it tells the native
        /// side how many bytes of the pinned array to use.
        /// </summary>
        public static int AFCFileRefWrite(IntPtr afcConnection, long fileRef, byte[] buffer, uint length)
        {
            if (isMac)
            {
                return AFCFileRefWriteMac(afcConnection, fileRef, buffer, length);
            }
            return AFCFileRefWriteWin(afcConnection, fileRef, buffer, length);
        }

        public static int AFCFileRefLock(IntPtr afcConnection, long fileRef)
        {
            if (isMac)
            {
                return AFCFileRefLockMac(afcConnection, fileRef);
            }
            return AFCFileRefLockWin(afcConnection, fileRef);
        }

        public static int AFCFileRefUnlock(IntPtr afcConnection, long fileRef)
        {
            if (isMac)
            {
                return AFCFileRefUnlockMac(afcConnection, fileRef);
            }
            return AFCFileRefUnlockWin(afcConnection, fileRef);
        }

        public static int AFCFileRefTell(IntPtr afcConnection, long fileRef, ref long position)
        {
            if (isMac)
            {
                return AFCFileRefTellMac(afcConnection, fileRef, ref position);
            }
            return AFCFileRefTellWin(afcConnection, fileRef, ref position);
        }

        public static int AFCFlushData(IntPtr afcConnection, long fileRef)
        {
            if (isMac)
            {
                return AFCFlushDataMac(afcConnection, fileRef);
            }
            return AFCFlushDataWin(afcConnection, fileRef);
        }

        public static int AFCFileRefSeek(IntPtr afcConnection, long fileRef, long offset, uint whence)
        {
            if (isMac)
            {
                return AFCFileRefSeekMac(afcConnection, fileRef, offset, whence);
            }
            return AFCFileRefSeekWin(afcConnection, fileRef, offset, whence);
        }

        /// <summary>
        /// The uint size limits this path to 4294967295 bytes; a larger long size cannot be passed
        /// without losing its high bits.
        /// </summary>
        public static int AFCFileRefSetFileSize(IntPtr afcConnection, long fileRef, uint size)
        {
            if (isMac)
            {
                return AFCFileRefSetFileSizeMac(afcConnection, fileRef, size);
            }
            return AFCFileRefSetFileSizeWin(afcConnection, fileRef, size);
        }

        public static int AFCGetFileInfo(IntPtr afcConnection, IntPtr path, ref IntPtr buffer, ref uint length)
        {
            if (isMac)
            {
                return AFCGetFileInfoMac(afcConnection, path, ref buffer, ref length);
            }
            return AFCGetFileInfoWin(afcConnection, path, ref buffer, ref length);
        }

        /// <summary>
        /// key and value are forwarded by reference on each call, so the pointers written by the
        /// native read reach the caller for that entry.
        /// </summary>
        public static int AFCKeyValueRead(IntPtr dictionary, ref IntPtr key, ref IntPtr value)
        {
            if (isMac)
            {
                return AFCKeyValueReadMac(dictionary, ref key, ref value);
            }
            return AFCKeyValueReadWin(dictionary, ref key, ref value);
        }

        public static int AFCKeyValueClose(IntPtr dictionary)
        {
            if (isMac)
            {
                return AFCKeyValueCloseMac(dictionary);
            }
            return AFCKeyValueCloseWin(dictionary);
        }

        public static IntPtr AMRecoveryModeDeviceCopyAuthInstallPreflightOptions(IntPtr recoveryDevice, IntPtr options, IntPtr extra)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceCopyAuthInstallPreflightOptionsMac(recoveryDevice, options, extra);
            }
            return AMRecoveryModeDeviceCopyAuthInstallPreflightOptionsWin(recoveryDevice, options, extra);
        }

        public static IntPtr AMRecoveryModeDeviceCopyIMEI(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceCopyIMEIMac(recoveryDevice);
            }
            return AMRecoveryModeDeviceCopyIMEIWin(recoveryDevice);
        }

        public static IntPtr AMRecoveryModeDeviceCopySerialNumber(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceCopySerialNumberMac(recoveryDevice);
            }
            return AMRecoveryModeDeviceCopySerialNumberWin(recoveryDevice);
        }

        public static int AMRecoveryModeDeviceGetLocationID(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceGetLocationIDMac(recoveryDevice);
            }
            return AMRecoveryModeDeviceGetLocationIDWin(recoveryDevice);
        }

        public static int AMRecoveryModeDeviceGetProductID(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceGetProductIDMac(recoveryDevice);
            }
            return AMRecoveryModeDeviceGetProductIDWin(recoveryDevice);
        }

        public static int AMRecoveryModeDeviceGetProductType(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceGetProductTypeMac(recoveryDevice);
            }
            return AMRecoveryModeDeviceGetProductTypeWin(recoveryDevice);
        }

        public static int AMRecoveryModeDeviceGetProgress(IntPtr recoveryDevice, IntPtr progress, IntPtr status)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceGetProgressMac(recoveryDevice, progress, status);
            }
            return AMRecoveryModeDeviceGetProgressWin(recoveryDevice, progress, status);
        }

        public static int AMRecoveryModeDeviceGetTypeID(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceGetTypeIDMac(recoveryDevice);
            }
            return AMRecoveryModeDeviceGetTypeIDWin(recoveryDevice);
        }

        public static int AMRecoveryModeDeviceReboot(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceRebootMac(recoveryDevice);
            }
            return AMRecoveryModeDeviceRebootWin(recoveryDevice);
        }

        /// <summary>
        /// autoBoot is forwarded as a single byte in both branches.
        /// </summary>
        public static int AMRecoveryModeDeviceSetAutoBoot(IntPtr recoveryDevice, byte autoBoot)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceSetAutoBootMac(recoveryDevice, autoBoot);
            }
            return AMRecoveryModeDeviceSetAutoBootWin(recoveryDevice, autoBoot);
        }

        public static int AMRecoveryModeGetSoftwareBuildVersion(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return AMRecoveryModeGetSoftwareBuildVersionMac(recoveryDevice);
            }
            return AMRecoveryModeGetSoftwareBuildVersionWin(recoveryDevice);
        }

        public static long AMRecoveryModeDeviceGetECID(IntPtr recoveryDevice)
        {
            if (isMac)
            {
                return AMRecoveryModeDeviceGetECIDMac(recoveryDevice);
            }
            return AMRecoveryModeDeviceGetECIDWin(recoveryDevice);
        }

        public static IntPtr AMRestoreModeDeviceCopySerialNumber(IntPtr restoreDevice)
        {
            if (isMac)
            {
                return AMRestoreModeDeviceCopySerialNumberMac(restoreDevice);
            }
            return AMRestoreModeDeviceCopySerialNumberWin(restoreDevice);
        }

        public static IntPtr AMDFUModeDeviceCopyAuthInstallPreflightOptions(IntPtr dfuDevice, IntPtr options, IntPtr extra)
        {
            if (isMac)
            {
                return AMDFUModeDeviceCopyAuthInstallPreflightOptionsMac(dfuDevice, options, extra);
            }
            return AMDFUModeDeviceCopyAuthInstallPreflightOptionsWin(dfuDevice, options, extra);
        }

        public static int AMDFUModeDeviceGetLocationID(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return AMDFUModeDeviceGetLocationIDMac(dfuDevice);
            }
            return AMDFUModeDeviceGetLocationIDWin(dfuDevice);
        }

        public static int AMDFUModeDeviceGetProductID(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return AMDFUModeDeviceGetProductIDMac(dfuDevice);
            }
            return AMDFUModeDeviceGetProductIDWin(dfuDevice);
        }

        public static int AMDFUModeDeviceGetProductType(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return AMDFUModeDeviceGetProductTypeMac(dfuDevice);
            }
            return AMDFUModeDeviceGetProductTypeWin(dfuDevice);
        }

        public static int AMDFUModeDeviceGetProgress(IntPtr dfuDevice, IntPtr progress, IntPtr status)
        {
            if (isMac)
            {
                return AMDFUModeDeviceGetProgressMac(dfuDevice, progress, status);
            }
            return AMDFUModeDeviceGetProgressWin(dfuDevice, progress, status);
        }

        public static int AMDFUModeDeviceGetTypeID(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return AMDFUModeDeviceGetTypeIDMac(dfuDevice);
            }
            return AMDFUModeDeviceGetTypeIDWin(dfuDevice);
        }

        public static long AMDFUModeDeviceGetECID(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return AMDFUModeDeviceGetECIDMac(dfuDevice);
            }
            return AMDFUModeDeviceGetECIDWin(dfuDevice);
        }

        public static long AMDFUModeDeviceGetChipID(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return AMDFUModeDeviceGetChipIDMac(dfuDevice);
            }
            return AMDFUModeDeviceGetChipIDWin(dfuDevice);
        }

        public static long AMDFUModeDeviceGetBoardID(IntPtr dfuDevice)
        {
            if (isMac)
            {
                return AMDFUModeDeviceGetBoardIDMac(dfuDevice);
            }
            return AMDFUModeDeviceGetBoardIDWin(dfuDevice);
        }

        /// <summary>
        /// The Windows counterparts bind by DLL name rather than path, so the system's DLL search
        /// order decides which file loads, and only on the first call through a dispatcher while
        /// isMac is false. Each dispatcher's two imports share one signature, so arguments are
        /// forwarded without change.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceNotificationSubscribe", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationSubscribeWin(DeviceNotificationCallback callback, uint reserved0, uint reserved1, uint userData, ref IntPtr subscription);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceNotificationUnsubscribe", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceNotificationUnsubscribeWin(IntPtr subscription);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRestoreRegisterForDeviceNotifications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRestoreRegisterForDeviceNotificationsWin(DFUNotificationCallback dfuConnectedCallback, RecoveryNotificationCallback recoveryConnectedCallback, DFUNotificationCallback dfuDisconnectedCallback, RecoveryNotificationCallback recoveryDisconnectedCallback, uint flags, ref IntPtr registration);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceIsPaired", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceIsPairedWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDevicePair", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDevicePairWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDevicePairWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDevicePairWithOptionsWin(IntPtr device, IntPtr pairRecord);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceUnpair", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceUnpairWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceValidatePairing", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceValidatePairingWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceReleaseWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMSInitialize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMSInitializeWin(IntPtr options);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceConnectWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceDisconnectWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRetain", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AMDeviceRetainWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartServiceWin(IntPtr device, IntPtr serviceName, ref int port, IntPtr checkinConnection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureStartService", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureStartServiceWin(IntPtr device, IntPtr serviceName, IntPtr options, ref IntPtr servConnectionOut);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartServiceWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartServiceWithOptionsWin(IntPtr device, IntPtr serviceName, IntPtr options, ref int port);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionGetSocket", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionGetSocketWin(IntPtr serviceConnection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionGetSecureIOContext", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDServiceConnectionGetSecureIOContextWin(IntPtr serviceConnection);

        /// <summary>
        /// Paired overloads again: ref uint for one 32-bit value and IntPtr for caller-owned
        /// memory, both bound to the same symbol.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionSendWin(IntPtr serviceConnection, ref uint data, int length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionSend", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionSendWin(IntPtr serviceConnection, IntPtr buffer, int length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionReceiveWin(IntPtr serviceConnection, ref uint data, int length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionReceive", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionReceiveWin(IntPtr serviceConnection, IntPtr buffer, int length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionSendMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionSendMessageWin(IntPtr serviceConnection, IntPtr message, quameVik.Device.CFPropertyListFormat format);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionReceiveMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDServiceConnectionReceiveMessageWin(IntPtr serviceConnection, ref IntPtr message, quameVik.Device.CFPropertyListFormat format);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionSetSecureContext", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionSetSecureContextWin(IntPtr afcConnection, IntPtr secureContext);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartSession", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStartSessionWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStopSession", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceStopSessionWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRestoreModeDeviceCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRestoreModeDeviceCreateWin(uint reserved, int connectionId, uint options);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceTransferApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceTransferApplicationWin(IntPtr serviceConnection, IntPtr path, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceInstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceInstallApplicationWin(int socket, IntPtr path, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceUninstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceUninstallApplicationWin(int socket, IntPtr bundleId, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceLookupApplications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceLookupApplicationsWin(IntPtr device, IntPtr options, ref IntPtr result);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyDeviceIdentifier", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyDeviceIdentifierWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDPostNotification", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDPostNotificationWin(int socket, IntPtr notification, uint userInfo);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDObserveNotification", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDObserveNotificationWin(int socket, IntPtr notification);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDListenForNotifications", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDListenForNotificationsWin(int socket, AMDNotificationCallback callback, IntPtr refcon);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyValueWin(IntPtr device, IntPtr domain, IntPtr key);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSetValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSetValueWin(IntPtr device, IntPtr domain, IntPtr key, IntPtr value);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRemoveValue", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceRemoveValueWin(IntPtr device, IntPtr domain, IntPtr key);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceEnterRecovery", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceEnterRecoveryWin(IntPtr device);

        /// <summary>
        /// Private like its framework twin, since only the private wakeup dispatcher calls it.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceWakeupOperationCreateWithToken", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AMDeviceWakeupOperationCreateWithTokenWin(IntPtr allocator, IntPtr token, IntPtr options);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceWakeupOperationSchedule", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceWakeupOperationScheduleWin(IntPtr operation, IntPtr runLoop, IntPtr runLoopMode);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceGetInterfaceType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceGetInterfaceTypeWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDeviceGetECIDWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceGetConnectionID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceGetConnectionIDWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "USBMuxConnectByPort", CallingConvention = CallingConvention.Cdecl)]
        public static extern int USBMuxConnectByPortWin(int connectionId, int port, ref int socket);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureTransferPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureTransferPathWin(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, IntPtr callback, int context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMSBackupWithOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMSBackupWithOptionsWin(IntPtr targetId, IntPtr targetName, IntPtr sourceId, IntPtr options, AMSBackupCallback callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureInstallApplicationBundle", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureInstallApplicationBundleWin(IntPtr device, IntPtr url, IntPtr options, AMDeviceProgressCallback callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureTransferPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureTransferPathWin(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, AMDeviceProgressCallback callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureInstallApplication", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceSecureInstallApplicationWin(IntPtr reserved, IntPtr device, IntPtr url, IntPtr options, AMDeviceProgressCallback callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyProvisioningProfiles", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDeviceCopyProvisioningProfilesWin(IntPtr device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceRemoveProvisioningProfile", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDeviceRemoveProvisioningProfileWin(IntPtr device, IntPtr profileUuid);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProfileCreateDataRepresentation", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProfileCreateDataRepresentationWin(IntPtr profileData);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProfileCreateWithData", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProfileCreateWithDataWin(IntPtr profileData, IntPtr profileError);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProfileCreateWithFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProfileCreateWithFileWin(IntPtr profilePath, IntPtr profileError);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetCreationDate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetCreationDateWin(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetDeveloperCertificates", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetDeveloperCertificatesWin(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetExpirationDate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetExpirationDateWin(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetName", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetNameWin(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetProvisionedDevices", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetProvisionedDevicesWin(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetUUID", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MISProvisioningProfileGetUUIDWin(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "MISProvisioningProfileGetVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MISProvisioningProfileGetVersionWin(IntPtr profile);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionOpenWin(int socket, uint ioTimeout, ref IntPtr afcConnection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCConnectionCloseWin(IntPtr afcConnection);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDeviceInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDeviceInfoOpenWin(IntPtr afcConnection, ref IntPtr dictionary);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryOpenWin(IntPtr afcConnection, IntPtr path, ref IntPtr directory);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryCloseWin(IntPtr afcConnection, IntPtr directory);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryCreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryCreateWin(IntPtr afcConnection, IntPtr path);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCDirectoryReadWin(IntPtr afcConnection, IntPtr directory, ref IntPtr entry);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRemovePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCRemovePathWin(IntPtr afcConnection, IntPtr path);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRenamePath", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCRenamePathWin(IntPtr afcConnection, IntPtr oldPath, IntPtr newPath);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileInfoOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileInfoOpenWin(IntPtr afcConnection, IntPtr path, ref IntPtr dictionary);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefOpenWin(IntPtr afcConnection, IntPtr path, int mode, int reserved, ref long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefOpen", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefOpenWin(IntPtr afcConnection, IntPtr path, long mode, ref long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AFCFileRefCloseWin(IntPtr afcConnection, long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefReadWin(IntPtr afcConnection, long fileRef, byte[] buffer, ref uint length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefWrite", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefWriteWin(IntPtr afcConnection, long fileRef, byte[] buffer, uint length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefLock", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefLockWin(IntPtr afcConnection, long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefUnlock", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefUnlockWin(IntPtr afcConnection, long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefTell", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefTellWin(IntPtr afcConnection, long fileRef, ref long position);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFlushData", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFlushDataWin(IntPtr afcConnection, long fileRef);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSeek", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSeekWin(IntPtr afcConnection, long fileRef, long offset, uint whence);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileRefSetFileSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCFileRefSetFileSizeWin(IntPtr afcConnection, long fileRef, uint size);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCGetFileInfoWin(IntPtr afcConnection, IntPtr path, ref IntPtr buffer, ref uint length);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCKeyValueRead", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueReadWin(IntPtr dictionary, ref IntPtr key, ref IntPtr value);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCKeyValueClose", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AFCKeyValueCloseWin(IntPtr dictionary);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceCopyAuthlnstallPreflightOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMRecoveryModeDeviceCopyAuthInstallPreflightOptionsWin(IntPtr recoveryDevice, IntPtr options, IntPtr extra);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceCopyIMEI", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMRecoveryModeDeviceCopyIMEIWin(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceCopySerialNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMRecoveryModeDeviceCopySerialNumberWin(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetLocationID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetLocationIDWin(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetProductID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetProductIDWin(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetProductType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetProductTypeWin(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetProgress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetProgressWin(IntPtr recoveryDevice, IntPtr progress, IntPtr status);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceGetTypeIDWin(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceReboot", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceRebootWin(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceSetAutoBoot", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeDeviceSetAutoBootWin(IntPtr recoveryDevice, byte autoBoot);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeGetSoftwareBuildVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMRecoveryModeGetSoftwareBuildVersionWin(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRecoveryModeDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMRecoveryModeDeviceGetECIDWin(IntPtr recoveryDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMRestoreModeDeviceCopySerialNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMRestoreModeDeviceCopySerialNumberWin(IntPtr restoreDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceCopyAuthlnstallPreflightOptions", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AMDFUModeDeviceCopyAuthInstallPreflightOptionsWin(IntPtr dfuDevice, IntPtr options, IntPtr extra);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetLocationID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetLocationIDWin(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetProductID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetProductIDWin(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetProductType", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetProductTypeWin(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetProgress", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetProgressWin(IntPtr dfuDevice, IntPtr progress, IntPtr status);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetTypeID", CallingConvention = CallingConvention.Cdecl)]
        public static extern int AMDFUModeDeviceGetTypeIDWin(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetECID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDFUModeDeviceGetECIDWin(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetChipID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDFUModeDeviceGetChipIDWin(IntPtr dfuDevice);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDFUModeDeviceGetBoardID", CallingConvention = CallingConvention.Cdecl)]
        public static extern long AMDFUModeDeviceGetBoardIDWin(IntPtr dfuDevice);

        /// <summary>
        /// The socket imports bind to libSystem by path and have no Windows counterpart or isMac
        /// test. shutdown is kept private; the public one-argument ShutdownSocket below fixes its
        /// how argument.
        /// </summary>
        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "shutdown", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ShutdownSocket(int socket, int how);

        /// <summary>
        /// send and recv each have a ref uint overload for one 32-bit value and an IntPtr overload
        /// for a caller-owned buffer. flags are passed through, and the int result follows POSIX:
        /// the number of bytes transferred, or -1 on error.
        /// </summary>
        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "send", CallingConvention = CallingConvention.Cdecl)]
        public static extern int send(int socket, ref uint buffer, int length, int flags);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "send", CallingConvention = CallingConvention.Cdecl)]
        public static extern int send(int socket, IntPtr buffer, int length, int flags);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "recv", CallingConvention = CallingConvention.Cdecl)]
        public static extern int recv(int socket, ref uint buffer, int length, int flags);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "recv", CallingConvention = CallingConvention.Cdecl)]
        public static extern int recv(int socket, IntPtr buffer, int length, int flags);

        /// <summary>
        /// Byte-order helpers. htonl and htons turn host order into network (big-endian) order, and
        /// ntohl and ntohs turn it back. On a little-endian host, htonl(0x00000102) yields
        /// 0x02010000 and htons(0x0102) yields 0x0201; on a big-endian host all four return their
        /// input unchanged.
        /// </summary>
        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "htonl", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint htonl(uint value);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "ntohl", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint ntohl(uint value);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "htons", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort htons(ushort value);

        [DllImport("/usr/lib/libSystem.B.dylib", EntryPoint = "ntohs", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort ntohs(ushort value);

        /// <summary>
        /// Passes 2 as how, the POSIX SHUT_RDWR value, so both sending and receiving stop on the
        /// socket. The descriptor itself is not closed by this call.
        /// </summary>
        public static int ShutdownSocket(int socket)
        {
            return ShutdownSocket(socket, 2);
        }

        /// <summary>
        /// The AirTrafficHost imports bind by framework path only, with no Windows counterpart or
        /// isMac test. The private ones are reached through the managed helpers at the end of the
        /// class, which turn strings into CF references first.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATCFMessageCreate", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ATCFMessageCreate(int sessionNumber, IntPtr name, IntPtr parameters);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATProcessLinkSendMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ATProcessLinkSendMessage(IntPtr link, IntPtr message);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostMessageLinkSendMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ATHostMessageLinkSendMessage(IntPtr link, IntPtr message);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionCreateWithLibrary", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATHostConnectionCreateWithLibrary(IntPtr library);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendPowerAssertion", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendPowerAssertion(IntPtr hostConnection, IntPtr assertion);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendHostInfo", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendHostInfo(IntPtr hostConnection, IntPtr hostInfo);

        /// <summary>
        /// Returns a message handle; ATCFMessageGetName and ATCFMessageGetPara read from such a
        /// handle.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionReadMessage", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATHostConnectionReadMessage(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendAssetMetricsRequest", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendAssetMetricsRequest(IntPtr hostConnection, IntPtr dataclass);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendSyncRequest", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendSyncRequest(IntPtr hostConnection, IntPtr dataclasses, IntPtr anchors, IntPtr hostInfo);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendMetadataSyncFinished", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionSendMetadataSyncFinished(IntPtr hostConnection, IntPtr syncTypes, IntPtr anchors);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionGetCurrentSessionNumber", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionGetCurrentSessionNumber(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionGetGrappaSessionId", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionGetGrappaSessionId(IntPtr hostConnection);

        /// <summary>
        /// Retain returns an int, while the matching ATHostConnectionRelease further down returns
        /// an IntPtr.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionRetain", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ATHostConnectionRetain(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendFileError", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ATHostConnectionSendFileError(IntPtr hostConnection, IntPtr dataclass, IntPtr assetId, int errorCode);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendAssetCompleted", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ATHostConnectionSendAssetCompleted(IntPtr hostConnection, IntPtr dataclass, IntPtr assetId, IntPtr path);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATCFMessageGetName", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATCFMessageGetName(IntPtr message);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATCFMessageGetPara", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATCFMessageGetPara(IntPtr message, IntPtr name);

        /// <summary>
        /// progress and overall progress each arrive as two int halves. The managed overload of the
        /// same name builds them from doubles.
        /// </summary>
        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionSendFileProgress", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ATHostConnectionSendFileProgress(IntPtr hostConnection, IntPtr dataclass, IntPtr assetId, int progressLow, int progressHigh, int overallLow, int overallHigh);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATHostConnectionRelease(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionInvalidate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ATHostConnectionInvalidate(IntPtr hostConnection);

        [DllImport("/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost", EntryPoint = "ATHostConnectionCreateWithLibrary", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ATHostConnectionCreateWithLibrary(IntPtr libraryId, IntPtr deviceId, IntPtr options);

        /// <summary>
        /// Creates a host connection from two strings. Both are wrapped as CF strings, passed with
        /// zero options to the three-argument import, and released once the call returns. The
        /// handle is written to the console as its decimal value and then returned to the caller.
        /// </summary>
        public static IntPtr ATHostConnectionCreateWithLibrary(string libraryId, string deviceId)
        {
            IntPtr type = quameVik.Device.CoreFoundation.StringToCFString(libraryId);
            IntPtr url = quameVik.Device.CoreFoundation.StringToCFString(deviceId);
            IntPtr data = ATHostConnectionCreateWithLibrary(type, url, IntPtr.Zero);
            quameVik.Device.CoreFoundation.CFRelease(url);
            quameVik.Device.CoreFoundation.CFRelease(type);
            System.Console.WriteLine(E105d9JKAEsmmWyC4Rh.CrGpTlJlartlwwB39SD.hjZBvPduTcf(136528) + data.ToString());
            return data;
        }

        /// <summary>
        /// Wraps dataclass and assetId, sends the error code, then releases both wraps and returns
        /// the native result. The strings go through Encoding.UTF8.GetBytes, so a null dataclass
        /// throws ArgumentNullException before any native call is made.
        /// </summary>
        public static int ATHostConnectionSendFileError(IntPtr hostConnection, string dataclass, string assetId, int errorCode)
        {
            IntPtr dataclassRef = quameVik.Device.CoreFoundation.__CFStringMakeConstantString(Encoding.UTF8.GetBytes(dataclass));
            IntPtr assetIdRef = quameVik.Device.CoreFoundation.__CFStringMakeConstantString(Encoding.UTF8.GetBytes(assetId));
            int result = ATHostConnectionSendFileError(hostConnection, dataclassRef, assetIdRef, errorCode);
            quameVik.Device.CoreFoundation.CFRelease(dataclassRef);
            quameVik.Device.CoreFoundation.CFRelease(assetIdRef);
            return result;
        }

        /// <summary>
        /// Same pattern with three strings. The three CF references are released after the send, in
        /// the order they were created, and the native result is returned unchanged.
        /// </summary>
        public static int ATHostConnectionSendAssetCompleted(IntPtr hostConnection, string dataclass, string assetId, string path)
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
        /// Sends progress values as doubles split into 32-bit halves. BitConverter.GetBytes gives
        /// the eight bytes in machine order, and ToInt32 at offsets 0 and 4 reads the low and high
        /// halves on a little-endian machine. For 0.5, whose bits are 0x3FE0000000000000, the low
        /// half is 0 and the high half is 0x3FE00000, which is 1071644672. For 1.0 the halves are 0
        /// and 1072693248.
        /// </summary>
        public static int ATHostConnectionSendFileProgress(IntPtr hostConnection, string dataclass, string assetId, double progress, double overallProgress)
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
        /// Builds a message. The name becomes a CF string and the dictionary is converted with
        /// CFTypeFromManagedType; both are released right after creation. The returned message
        /// handle goes to the caller, for example for ATHostMessageLinkSendMessage.
        /// </summary>
        public static IntPtr ATCFMessageCreate(int sessionNumber, string name, Dictionary<object, object> parameters)
        {
            IntPtr nameRef = quameVik.Device.CoreFoundation.StringToCFString(name);
            IntPtr parametersRef = quameVik.Device.CoreFoundation.CFTypeFromManagedType(parameters);
            IntPtr message = ATCFMessageCreate(sessionNumber, nameRef, parametersRef);
            quameVik.Device.CoreFoundation.CFRelease(nameRef);
            quameVik.Device.CoreFoundation.CFRelease(parametersRef);
            return message;
        }

        /// <summary>
        /// Returns what the static constructor found. It is false if the library did not load, the
        /// symbol was missing or the probe threw.
        /// </summary>
        public static bool IsProcFound()
        {
            return procFound;
        }

        /// <summary>
        /// Written only by the static constructor. It defaults to false, which is also its value
        /// after any failed probe.
        /// </summary>
        static bool procFound;
    }
}
