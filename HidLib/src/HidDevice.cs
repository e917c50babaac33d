/*
 * Wraps one HID device for discovery and raw report I/O on Windows and Linux, choosing the native
 * path at run time from Environment.OSVersion.Platform. Enumerate walks the SetupAPI interface
 * list on Windows, or the hidraw entries under /sys/class/hidraw on Unix. Each match is parsed
 * into an immutable HidDevice holding VID, PID, serial, path and probed read/write access. Open
 * turns that path into one FileStream on Windows or two on Unix; Write, Read and Close then share
 * those streams, and Open and Close raise Opened and Closed. Reads and writes move fixed 64-byte
 * buffers, and other platforms get empty lists and failed opens.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Globalization;

namespace HidLib
{
    public class HidDevice : IDisposable
    {
        #region Classes

        /*
         * ###################################################################
         * 
         *  Contains all the Windows Setup API calls needed to retrieve a
         *  list of HID Devices connected to the system.
         *
         * ###################################################################
         */

        internal class SetupApi
        {
            #region Fields               
            /// <summary>
            /// Enumerate ORs these two flags into SetupDiGetClassDevs, asking for devices that are
            /// present and for a list of device interfaces rather than device classes.
            /// </summary>
            internal const int DIGCF_PRESENT = 2;
            internal const int DIGCF_DEVICEINTERFACE = 16;
            #endregion

            #region Structures            
            /// <summary>
            /// Filled by SetupDiEnumDeviceInterfaces, which needs Size set to the marshaled size
            /// before the call, so instances are built through Create.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct DeviceInterfaceData
            {
                // ulong = unsigned long 
                public int Size;
                public Guid InterfaceClassGuid; // GUID = 16 bytes
                public int Flags;
                public IntPtr Reserved;

                public static int NativeSize
                {
                    get { return Marshal.SizeOf(typeof(DeviceInterfaceData)); }
                }

                public static DeviceInterfaceData Create()
                {
                    var data = new DeviceInterfaceData();
                    data.Size = DeviceInterfaceData.NativeSize;
                    return data;
                }
            }

            /// <summary>
            /// Receives the device path from the second SetupDiGetDeviceInterfaceDetail call in
            /// Enumerate. cbSize must give the size of the fixed header, not of the whole marshaled
            /// struct, so NativeSize is not Marshal.SizeOf.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct DeviceInterfaceDetailData
            {
                // DevicePath is actually an ANSI string (byte array) but by specifiying
                // ByValTStr, the marshaler takes care of the conversion for us
                public int cbSize;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string DevicePath; // Size=256 per SetupApi.h        

                /// <summary>
                /// On 32-bit processes the value is the DWORD size plus the marshaled size of one
                /// char.
                /// </summary>
                public static int NativeSize
                {
                    get
                    {
                        // On 64-bit, DWORD cbSize is padded to pointer size, so sizeof() yields 8
                        // This is hacky, but unsafe code is not permitted               

                        if(Environment.Is64BitProcess)
                            return IntPtr.Size; // 8 on x64
                        else
                            return Marshal.SizeOf(typeof(uint)) + Marshal.SizeOf(typeof(char));
                    }
                }

                public static DeviceInterfaceDetailData Create()
                {
                    var data = new DeviceInterfaceDetailData();
                    data.cbSize = DeviceInterfaceDetailData.NativeSize;
                    return data;
                }
            }

            /// <summary>
            /// Passed to the second detail call to receive device information; only cbSize is set
            /// beforehand.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct DeviceInfoData
            {
                public uint cbSize; // Should be sizeof(SP_DEVINFO_DATA) which is 28
                public Guid ClassGuid;
                public uint DevInst;
                public IntPtr Reserved;

                public static int NativeSize
                {
                    get
                    {
                        return Marshal.SizeOf(typeof(DeviceInfoData));
                    }
                }

                public static DeviceInfoData Create()
                {
                    var data = new DeviceInfoData();
                    data.cbSize = (uint)DeviceInfoData.NativeSize;
                    return data;
                }
            }
            #endregion

            #region API Functions

            // SetupDiGetClassDevs = gets a list of devices based on GUID/Enumerator/Flags            
            [DllImport("setupapi.dll", SetLastError = true)]
            internal static extern IntPtr SetupDiGetClassDevs(ref Guid gClass, [MarshalAs(UnmanagedType.LPStr)] string strEnumerator, IntPtr hParent, uint nFlags);

            /// <summary>
            /// Returns the interface at position nIndex, and returns false once nIndex runs past
            /// the last interface, which ends the loop in Enumerate.
            /// </summary>
            [DllImport("setupapi.dll", SetLastError = true)]
            internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr lpDeviceInfoSet, IntPtr nDeviceInfoData, ref Guid gClass, uint nIndex, ref DeviceInterfaceData oInterfaceData);

            /// <summary>
            /// This overload takes a null buffer and size 0, so the call only reports the needed
            /// size through nRequiredSize.
            /// </summary>
            [DllImport("setupapi.dll", SetLastError = true)]
            internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr lpDeviceInfoSet, ref DeviceInterfaceData oInterfaceData, IntPtr lpDeviceInterfaceDetailData, uint nDeviceInterfaceDetailDataSize, ref uint nRequiredSize, IntPtr lpDeviceInfoData);

            /// <summary>
            /// This overload writes the path into oDetailData and device information into idata.
            /// </summary>
            [DllImport("setupapi.dll", SetLastError = true)]
            internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr lpDeviceInfoSet, ref DeviceInterfaceData oInterfaceData, ref DeviceInterfaceDetailData oDetailData, uint nDeviceInterfaceDetailDataSize, ref uint nRequiredSize, ref DeviceInfoData idata);

            /// <summary>
            /// Enumerate calls this in a finally block, so the list from SetupDiGetClassDevs is
            /// released even when the walk throws.
            /// </summary>
            [DllImport("setupapi.dll", SetLastError = true)]
            internal static extern int SetupDiDestroyDeviceInfoList(IntPtr lpInfoSet);
            #endregion
        }

        /*
         * ###################################################################
         * 
         *  Windows HID API calls
         *   
         * ###################################################################
         */

        internal class Hid
        {
            /// <summary>
            /// Used as the FileStream buffer size, as the padded length of every write and as the
            /// exact byte count a read must return.
            /// </summary>
            internal const int BufferSize = 64;  // Size of the Input/Output buffers not counting the reportID.             

            /// <summary>
            /// Enumerate passes the GUID returned here to both SetupDiGetClassDevs and
            /// SetupDiEnumDeviceInterfaces.
            /// </summary>
            [DllImport("hid.dll", SetLastError = true)]
            internal static extern void HidD_GetHidGuid(out Guid gHid);

            [DllImport("hid.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern bool HidD_GetSerialNumberString(IntPtr hDevice, StringBuilder buffer, int bufferLength);
        }

        /*
         * ###################################################################
         * 
         *  Windows API calls
         *   
         * ###################################################################       
         */
        internal class Kernel32
        {
            #region Fields
            internal const uint GENERIC_READ = 0x80000000;
            internal const uint GENERIC_WRITE = 0x40000000;
            /// <summary>
            /// Has the same value as GENERIC_WRITE but goes into the flags argument, not the access
            /// mask; Open pairs handles opened with it with an isAsync FileStream.
            /// </summary>
            internal const uint FILE_FLAG_OVERLAPPED = 0x40000000;
            /// <summary>
            /// Handles are compared through ToInt64, so -1 matches on both 32-bit and 64-bit
            /// processes.
            /// </summary>
            internal const long INVALID_HANDLE_VALUE = -1;
            #endregion

            #region API Functions

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern int CloseHandle(IntPtr hFile);
            #endregion
        }


        /*
         * ###################################################################
         * 
         *  LibC API calls (Unix only)
         *   
         * ###################################################################       
         */
        internal class LibC
        {
            #region Fields

            /// <summary>
            /// Capacity of the buffer realpath writes the resolved path into.
            /// </summary>
            internal const int PATH_MAX = 4096;
            internal const int O_RDONLY = 0;
            internal const int O_WRONLY = 1;
            internal const int O_RDWR = 2;
            internal const int O_NONBLOCK = 4;
            internal const short POLLIN = 1;
            /// <summary>
            /// Milliseconds each poll in Read waits. The Unix read loop therefore rechecks whether
            /// the device was closed about once a second while no data arrives.
            /// </summary>
            internal const int TIMEOUT = 1000;

            #endregion
            #region Structures            
            /// <summary>
            /// Mirrors the native pollfd layout (int descriptor, requested events, returned events)
            /// for a single-descriptor poll.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct PollFd
            {
                public int fd;
                public short events;
                public short revents;

                public static int NativeSize
                {
                    get { return Marshal.SizeOf(typeof(PollFd)); }
                }

                public static PollFd Create(IntPtr handle)
                {
                    var data = new PollFd();
                    // The descriptor comes from the stream's handle. POLLIN asks poll to return
                    // once data can be read, and revents starts at zero for the kernel to fill.
                    data.fd = handle.ToInt32();
                    data.events = POLLIN;
                    data.revents = 0;
                    return data;
                }
            }

            #endregion

            #region API Functions
            /// <summary>
            /// Returns a non-zero pointer on success and writes the fully resolved path, with
            /// symbolic links followed, into resolved_path.
            /// </summary>
            [DllImport("libc", CharSet=CharSet.Ansi)]
            internal static extern IntPtr realpath(string path, StringBuilder resolved_path);

            [DllImport("libc", CharSet=CharSet.Ansi)]
            internal static extern int open(string path, int flags);

            [DllImport("libc")]
            internal static extern int close(int fd);

            [DllImport("libc")]
            internal static extern int poll(ref PollFd fds, int nfds, int timeout);

            #endregion
        }

        #endregion
        /// <summary>
        /// Exceptions from Close are swallowed. On a device that is not open, Close only returns
        /// false, so Dispose has no effect.
        /// </summary>
        public void Dispose() { try { Close(); } catch { } }        
        #region Properties and Events

        // Immutable device details        
        public readonly ushort VID;
        public readonly ushort PID;
        public readonly string Serialnumber;
        public readonly string Path;
        /// <summary>
        /// The six-argument constructor sets these from access probing during enumeration; the
        /// four-argument constructor assumes both are true.
        /// </summary>
        public readonly bool CanRead;
        public readonly bool CanWrite;

        // Input stream
        private FileStream MajorStream;

        // Output stream for Linux 
        private FileStream MinorStream;

        /// <summary>
        /// A non-null MajorStream is the open marker every I/O method checks, and Close resets it
        /// to null.
        /// </summary>
        public bool IsOpen { get { return MajorStream != null; } }

        // Sources can add handlers to these events to be notified
        // whenever the device is opened or closed        

        private object HandlerMutex;

        /// <summary>
        /// Both events are raised on the thread that calls Open or Close, or calls Read when a read
        /// IOException closes the device.
        /// </summary>
        public event EventHandler Opened;
        public event EventHandler Closed;

        #endregion

        #region Constructors
        // Can't create a HidDevice outside the library (internal only)
        internal HidDevice(ushort vid, ushort pid, string serialnumber, string path)
        {
            this.VID = vid;
            this.PID = pid;
            this.Serialnumber = serialnumber;
            this.Path = path;
            this.CanRead = true;
            this.CanWrite = true;
            this.MajorStream = null;
            this.MinorStream = null;
            this.HandlerMutex = new object();
        }
        /// <summary>
        /// The path parsers use this constructor, passing the read and write access they probed.
        /// </summary>
        internal HidDevice(ushort vid, ushort pid, string serialnumber, string path, bool read, bool write)
        {
            this.VID = vid;
            this.PID = pid;
            this.Serialnumber = serialnumber;
            this.Path = path;
            this.CanRead = read;
            this.CanWrite = write;
            this.MajorStream = null;
            this.MinorStream = null;
            this.HandlerMutex = new object();
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            // Equals compares against this value, so the path doubles as the device's identity.
            return this.Path;
        }

        // Compare a test dataset against this device
        public override bool Equals(object obj)
        {
            // Compares obj.ToString() with Path using culture-sensitive CompareTo. Another
            // HidDevice with the same Path, or a plain string equal to the path, counts as equal,
            // and List.Contains in the observer depends on this. A null obj throws.
            return obj.ToString().CompareTo(this.Path) == 0;
        }

        public override int GetHashCode()
        {
            // Uses the CurrentCulture comparer, matching the culture-sensitive comparison in
            // Equals, so equal paths hash alike; a null Path hashes to 0.
            return this.Path == null ? 0 : StringComparer.CurrentCulture.GetHashCode(this.Path);
        }
        #endregion

        #region Events management

        // Fires the Opened event handler safely
        protected virtual void OnDeviceOpened()
        {
            // Reads the delegate under the lock, then calls each listener separately with its own
            // exception handling, so one failing subscriber does not stop the rest.
            EventHandler evt;
            lock(this.HandlerMutex)
            {
                evt = this.Opened;
            }

            if(evt != null)
            {
                try
                {
                    Delegate[] listeners = evt . GetInvocationList();
                    foreach(var listener in listeners)
                    {
                        try
                        {
                            EventHandler subscriber = listener as EventHandler;
                            if(subscriber != null)
                            {
                                subscriber(this, new EventArgs());
                            }
                        }
                        catch { } // Subscriber failed - notify other subscribers                       
                    }
                }
                catch { } // Enumeration failed - no subscribers, new subscriber, etc.
            }
        }

        // Fires the Closed event handler safely
        protected virtual void OnDeviceClosed()
        {
            // Same snapshot-then-invoke pattern as OnDeviceOpened, for Closed.
            EventHandler evt;
            lock(this.HandlerMutex)
            {
                evt = this.Closed;
            }

            if(evt != null)
            {
                try
                {
                    Delegate[] listeners = evt.GetInvocationList();
                    foreach(var listener in listeners)
                    {
                        try
                        {
                            EventHandler subscriber = listener as EventHandler;
                            if(subscriber != null)
                            {
                                subscriber(this, new EventArgs());
                            }
                        }
                        catch { } // Subscriber failed - notify other subscribers                       
                    }
                }
                catch { } // Enumeration failed - no subscribers, new subscriber, etc.
            }
        }
        #endregion

        #region IO

        /// <summary>
        /// Returns false when already open, when no handle is obtained, or when any step throws. On
        /// Windows the FileStream owns the handle. On Unix two non-owning, synchronous streams (as
        /// open gives a blocking descriptor) share one descriptor, read-only and write-only, and
        /// Close releases the descriptor itself.
        /// </summary>
        public bool Open(){
            if(this.MajorStream == null){
                try{
                    // OpenHandle returns IntPtr.Zero on failure on both platforms, so a zero
                    // handle leads to false with no stream created.
                    IntPtr handle = OpenHandle(this.Path);
                    if(handle != IntPtr.Zero){
                        if(Environment.OSVersion.Platform == PlatformID.Win32NT){
                            // ownsHandle is true, so closing this stream also closes the Windows
                            // handle. isAsync is true to match the overlapped flag OpenHandle
                            // passes to CreateFile.
                            this.MajorStream = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, true), FileAccess.ReadWrite, HidDevice.Hid.BufferSize, true);
                            
                            if(this.MajorStream != null){
                                OnDeviceOpened();
                                return true;
                            }
                        }else if(Environment.OSVersion.Platform == PlatformID.Unix){
                            this.MajorStream = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read, HidDevice.Hid.BufferSize, false);
                            if(this.MajorStream != null){
                                // The write side is a second wrapper around the same descriptor.
                                // Write uses it because MajorStream is read-only on Unix.
                                this.MinorStream = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Write, HidDevice.Hid.BufferSize, false);
                                if(this.MinorStream != null){
                                    OnDeviceOpened();
                                    return true;
                                }
                            }
                        }
                    }
                }catch{}
            }
            return false;
        }

        /// <summary>
        /// An empty path returns IntPtr.Zero without any system call; a null path throws on Length.
        /// </summary>
        public static IntPtr OpenHandle(string path, bool share = true){
            if(path.Length > 0){
                if(Environment.OSVersion.Platform == PlatformID.Win32NT){
                    // Opens for read and write with the overlapped flag. With share false, the
                    // share mode is 0, which gives exclusive access.
                    IntPtr handle = Kernel32.CreateFile(path, 
                            Kernel32.GENERIC_READ | Kernel32.GENERIC_WRITE, 
                            share? 3: 0, IntPtr.Zero, 3, (int)Kernel32.FILE_FLAG_OVERLAPPED, 0);
                    if(handle.ToInt64() != Kernel32.INVALID_HANDLE_VALUE){
                        return handle;
                    }
                }else if(Environment.OSVersion.Platform == PlatformID.Unix){
                    // Passing only O_RDWR gives a blocking descriptor. Only a positive result is
                    // returned; anything else falls through to IntPtr.Zero.
                    int fd = LibC.open(path, LibC.O_RDWR);
                    if(fd > 0){
                        return new IntPtr(fd);
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns true and raises Closed only when a stream was open and the platform branch
        /// completed; anything else returns false without an event.
        /// </summary>
        public bool Close(){
            try
            {
                if(this.MajorStream != null){
                    if(Environment.OSVersion.Platform == PlatformID.Win32NT){
                        this.MajorStream.Close();
                        this.MajorStream = null;
                        this.MinorStream = null;
                        OnDeviceClosed();
                        return true;
                    }else if(Environment.OSVersion.Platform == PlatformID.Unix){
                        // The raw descriptor is read before the streams close, because the
                        // non-owning wrappers leave it open and only CloseHandle below releases
                        // it.
                        IntPtr handle = this.MajorStream.SafeFileHandle.DangerousGetHandle();
                        this.MajorStream.Close();                        
                        this.MinorStream.Close();
                        try{
                            // A failure to close the descriptor is ignored, so the fields are
                            // still reset and Closed still fires.
                            CloseHandle(handle);
                        }catch{}
                        this.MajorStream = null;
                        this.MinorStream = null;
                        OnDeviceClosed();
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// A zero handle returns false. Windows CloseHandle reports success as non-zero, while libc
        /// close reports success as 0.
        /// </summary>
        public static bool CloseHandle(IntPtr handle){
            if(handle != IntPtr.Zero){
                if(Environment.OSVersion.Platform == PlatformID.Win32NT){
                    int result = Kernel32.CloseHandle(handle);
                    if(result != 0){
                        return true;
                    }
                }else if(Environment.OSVersion.Platform == PlatformID.Unix){
                    int result = LibC.close(handle.ToInt32());
                    if(result == 0){
                        return true;
                    }
                }
            }
            return false;
        }

        // Write data asynchronously to the connected device
        public bool Write(byte[] data)
        {                                   
            // Returns false when the device is not open, when neither stream can write, or when
            // the write throws.
            if(this.MajorStream != null)
            {
                // Byte Array to be sent over the USB       
                var buff = new byte[HidDevice.Hid.BufferSize];
                // The buffer is zero-padded to the full report size. For example, 3 bytes of data
                // are sent as those 3 bytes followed by 61 zeros, and 100 bytes are cut to the
                // first 64.
                Array.Clear(buff, 0, buff.Length);

                if(data.Length > HidDevice.Hid.BufferSize)
                {
                    // Truncate data which is too big to fit into the buffer
                    Array.Copy(data, buff, HidDevice.Hid.BufferSize);
                }
                else
                {
                    // Copy each byte in dataToSend into the buffer starting at index 0
                    Array.Copy(data, buff, data.Length);
                }

                try
                {                    
                    // Send the buffer to the device
                    if(this.MajorStream.CanWrite){
                        // On Windows, MajorStream is read/write, so this branch is taken. On Unix
                        // it is read-only, so control moves to MinorStream.
                        this.MajorStream.Write(buff, 0, buff.Length);                            
                        try{
                            // A flush failure is ignored; the write itself already succeeded, so
                            // true is still returned.
                            this.MajorStream.Flush();
                        }catch{}
                        return true;
                    }else if(this.MinorStream != null && this.MinorStream.CanWrite){
                        this.MinorStream.Write(buff, 0, buff.Length);                            
                        try{
                            this.MinorStream.Flush();
                        }catch{}
                        // The write stream is rewound only when it reports CanSeek, and a failed
                        // seek is ignored.
                        if(this.MinorStream.CanSeek){
                            try{
                                this.MinorStream.Seek(0, SeekOrigin.Begin);
                            }catch{}
                        }
                        return true;
                    }           
                }
                catch { }  
            }
            return false;
        }

        // Read data asynchronously from the connected device 
        public byte[] Read()
        {
            // Returns one full 64-byte report, or null when the device is not open or not
            // readable, the read is short, or the read fails.
            if(this.MajorStream != null && this.MajorStream.CanRead)
            {
                try
                {   
                    var buff = new byte[HidDevice.Hid.BufferSize];
                    if(Environment.OSVersion.Platform == PlatformID.Win32NT){
                        // A single read on Windows; any byte count other than 64 returns null.
                        int result = this.MajorStream.Read(buff, 0, buff.Length);
                        if(result == HidDevice.Hid.BufferSize){
                            return buff;                                             
                        }
                    }else if(Environment.OSVersion.Platform == PlatformID.Unix){
                        // The loop ends only when a full 64-byte report is read, when Close on
                        // another thread sets MajorStream to null, or when an exception is thrown.
                        // Poll timeouts and short reads simply repeat the loop.
                        while(this.MajorStream != null){
                            // The poll structure is rebuilt each round from the current stream's
                            // descriptor.
                            var pollfd = LibC.PollFd.Create(this.MajorStream.SafeFileHandle.DangerousGetHandle());
                            int result = LibC.poll(ref pollfd, 1, LibC.TIMEOUT);
                            if(result > 0){
                                result = this.MajorStream.Read(buff, 0, buff.Length);
                                if(result == HidDevice.Hid.BufferSize){
                                    return buff;                                             
                                }
                            }
                        }
                    }
                }                
                catch(Exception ex)
                {                    
                    // Only an IOException closes the device, which raises Closed; other exceptions
                    // return null and leave the device open.
                    if(ex is IOException){
                        // Failed to read               
                        this.Close();
                    }
                }
            }
            return null;
        }
        #endregion
        #region Static utility functions

        /// <summary>
        /// Reads serial numbers during enumeration and returns the first device whose serial
        /// compares equal under culture-sensitive CompareTo, or null when none matches.
        /// </summary>
        public static HidDevice Find(ushort vid, ushort pid, string serialnumber)
        {
            var list = HidDevice . Enumerate(vid, pid);
            foreach(var device in list)
            {
                if(device.Serialnumber.CompareTo(serialnumber) == 0)
                    return device;
            }
            return null;
        }

        // Returns a list of all the connected devices        
        public static List<HidDevice> Enumerate(bool skipSerialNumber = false)
        {
            // A VID or PID of 0 works as a wildcard in both path parsers, so this overload lists
            // every HID device found.
            return Enumerate(0, 0, skipSerialNumber);
        }

        public static List<HidDevice> Enumerate(ushort vid, bool skipSerialNumber = false){
            return Enumerate(vid, 0, skipSerialNumber);
        }

        /// <summary>
        /// Platforms other than Windows and Unix get an empty list. A device that fails to parse is
        /// skipped rather than failing the whole call.
        /// </summary>
        public static List<HidDevice> Enumerate(ushort vid, ushort pid, bool skipSerialNumber = false)
        {
            // Build a list of connected HID devices
            var devices = new List<HidDevice>();
            
            if(Environment.OSVersion.Platform == PlatformID.Win32NT){
                // Get HID GUID
                Guid hidGuid;
                Hid.HidD_GetHidGuid(out hidGuid);

                // Get info for all devices
                var diSet = SetupApi.SetupDiGetClassDevs(ref hidGuid, null, IntPtr.Zero, SetupApi.DIGCF_PRESENT | SetupApi.DIGCF_DEVICEINTERFACE);
                // A zero list handle yields an empty result.
                if(diSet != IntPtr.Zero)
                {
                    try
                    {
                        // Get info for each device
                        var did = SetupApi.DeviceInterfaceData.Create();
                        // nIndex advances after every interface, even one whose details fail, so
                        // one bad entry does not stop the walk.
                        uint nIndex = 0;
                        uint reqLen = 0;

                        while(SetupApi.SetupDiEnumDeviceInterfaces(diSet, IntPtr.Zero, ref hidGuid, nIndex, ref did))
                        {
                            // Any exception for one interface, such as a malformed VID in the
                            // path, is swallowed here, so only that interface is skipped.
                            try
                            {
                                // Get the buffer size
                                if(!SetupApi.SetupDiGetDeviceInterfaceDetail(diSet, ref did, IntPtr.Zero, 0, ref reqLen, IntPtr.Zero))
                                {
                                    // Get Device Info
                                    var detail = SetupApi.DeviceInterfaceDetailData.Create();
                                    // The first detail call, with no buffer, is expected to fail
                                    // and fill reqLen. These structs are then created with cbSize
                                    // set, and the second call fills DevicePath and devdatad.
                                    var devdatad = SetupApi.DeviceInfoData.Create();

                                    // Get VID/PID string
                                    if(SetupApi.SetupDiGetDeviceInterfaceDetail(diSet, ref did, ref detail, reqLen, ref reqLen, ref devdatad))
                                    {
                                        if(detail.DevicePath.Length > 0)
                                        {
                                            // VID/PID filtering happens in the parser, which
                                            // returns null when the device does not match.
                                            var hiddev = ParseWindowsPath(vid, pid, detail.DevicePath, skipSerialNumber);
                                            if(hiddev != null)
                                            {
                                                devices.Add(hiddev);
                                            }
                                        }
                                    }
                                }
                            }catch{}  
                            nIndex += 1;
                        }
                    }
                    finally
                    {
                        // Cleanup
                        SetupApi.SetupDiDestroyDeviceInfoList(diSet);
                    }
                }
            }else if(Environment.OSVersion.Platform == PlatformID.Unix){
                // Errors are swallowed here. Parsing starts only after listing finishes, so a
                // failed listing, for example a missing hidraw directory, returns an empty list.
                try{
                    var list = new List<string>();
                    // Entries in /sys/class/hidraw are symbolic links, which .NET reports with the
                    // ReparsePoint attribute; only the top level is scanned.
                    foreach (string path in Directory.EnumerateDirectories("/sys/class/hidraw", "*", SearchOption.TopDirectoryOnly))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(path);            
                        // The name test ignores case, and only the entry name, such as hidraw0, is
                        // kept for the parser.
                        if(dirInfo.Attributes.HasFlag (FileAttributes.ReparsePoint) && dirInfo.Name.ToLower().StartsWith("hidraw")){
                            list.Add(dirInfo.Name);
                        }
                    }
                    foreach(string device in list){
                        var hiddev = ParseUnixUevent(vid, pid, device, skipSerialNumber);
                        if(hiddev != null){
                            devices.Add(hiddev);
                        }
                    }
                }catch{}
            }
            return devices;
        }

        #endregion

        #region Path parsing functions

        /// <summary>
        /// Parses a Windows device interface path. For example, a lowercased path of
        /// \\?\hid#vid_04d8&amp;pid_003f#7&amp;1a2b&amp;0&amp;0000#{guid} splits on '#' into four
        /// tokens. The second token, vid_04d8&amp;pid_003f, gives VID 0x04D8 and PID 0x003F.
        /// </summary>
        private static HidDevice ParseWindowsPath(ushort vid, ushort pid, string path, bool skipSerialNumber = false)
        {
            // Convert path to lowercase
            string sPath = path.ToLowerInvariant();

            if(sPath.Length > 0 && sPath.Contains("#"))
            {
                // Split at # delimiter 
                string[] tokens = sPath.Split('#');
                // At least four '#'-separated tokens are required, with the first containing "hid"
                // and the second containing '&'; any other shape returns null.
                if(tokens.Length > 3 && tokens[0].Contains("hid") && tokens[1].Contains("&"))
                {
                    // Split the second element at the & delimiter
                    var sub = tokens[1].Split('&');
                    if(sub.Length >= 2)
                    {
                        // Convert VID and PID to HEX strings               
                        ushort fileVid = UInt16.Parse(sub[0].Replace("vid_", ""), System.Globalization.NumberStyles.HexNumber);
                        ushort filePid = UInt16.Parse(sub[1].Replace("pid_", ""), System.Globalization.NumberStyles.HexNumber);

                        // A requested VID or PID of 0 matches any value.
                        if((vid == 0 || fileVid == vid) && (pid == 0 || filePid == pid))
                        {
                            string serial = String.Empty;
                            bool canRead = false;
                            bool canWrite = false;

                            try{
                                // This handle only probes access. If the shared read/write open
                                // fails, both flags stay false and no serial is read, but the
                                // device is still returned.
                                var handle = HidDevice.Kernel32.CreateFile(path, HidDevice.Kernel32.GENERIC_READ | HidDevice.Kernel32.GENERIC_WRITE, 3, IntPtr.Zero, 3, (int)HidDevice.Kernel32.FILE_FLAG_OVERLAPPED, 0);
                                if(handle.ToInt64() != HidDevice.Kernel32.INVALID_HANDLE_VALUE){
                                    canRead = true;
                                    canWrite = true;
                                    if(!skipSerialNumber){
                                        var sb = new StringBuilder(128);
                                        // Reads the serial into a 128-character buffer; if the
                                        // call fails, the serial stays empty.
                                        if(Hid.HidD_GetSerialNumberString(handle, sb, sb.Capacity))
                                        {
                                            serial = sb.ToString();
                                        }
                                    }
                                    // The probe handle is closed before the HidDevice is built;
                                    // Open later creates its own handle.
                                    HidDevice.Kernel32.CloseHandle(handle);
                                }
                            }catch{}
                               
                            // Stores the original-case path, not the lowercased copy used for
                            // parsing.
                            return new HidDevice(fileVid, filePid, serial, path, canRead, canWrite);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Any exception anywhere in this method returns null, so one unreadable hidraw entry only
        /// drops that device.
        /// </summary>
        private static HidDevice ParseUnixUevent(ushort vid, ushort pid, string device, bool skipSerialNumber = false)
        {   
            try{     
                // Reads the uevent file of the device behind the hidraw node, one KEY=VALUE per
                // line.
                FileInfo ueventInfo = new FileInfo("/sys/class/hidraw/" + device + "/device/uevent");
                if(ueventInfo.Exists){
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    foreach(var line in File.ReadAllLines(ueventInfo.FullName)){
                        // Lines without '=' are skipped. A value that itself contains '=' keeps
                        // only the text up to the next '='.
                        var entry = line.Split(new char[]{'='});
                        if(entry.Length >= 2){
                            // A repeated key makes Add throw, and the outer catch turns that into
                            // null.
                            values.Add(entry[0], entry[1]);
                        }
                    }
                    // Only devices bound to the hid-generic driver are considered in this branch.
                    if(values.ContainsKey("DRIVER") && values["DRIVER"] == "hid-generic"){
                        uint fileVid = 0, filePid = 0;
                        string serial = string.Empty;
                        // The device node for a hidraw name is /dev/<name>, for example
                        // /dev/hidraw0.
                        string path = string.Format("/dev/{0}", device);
                        
                        if(values.ContainsKey("HID_ID")){
                            string[] vidPid = values["HID_ID"].Split(new char[]{':'});
                            // HID_ID has three colon-separated hex fields. For example,
                            // 0003:000004D8:0000003F gives VID 0x4D8 and PID 0x3F; a field that
                            // fails to parse leaves 0.
                            if(vidPid.Length == 3){
                                uint.TryParse(vidPid[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out fileVid);
                                uint.TryParse(vidPid[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out filePid);                            
                            }
                        }

                        // The uint values are cast to ushort, which keeps only their low 16 bits,
                        // before comparing with the requested filter.
                        if((vid == 0 || vid == ((ushort)fileVid)) && (pid == 0 || pid == ((ushort)filePid))){
                            if(!skipSerialNumber && values.ContainsKey("HID_UNIQ")){
                                serial = values["HID_UNIQ"];
                            }

                            FileInfo devInfo = new FileInfo(path);
                            // No HidDevice is created unless the /dev node exists.
                            if (devInfo.Exists)
                            {
                                bool canRead = false, canWrite = false;
                                // Read and write access are probed by separate opens. A failed
                                // open leaves that flag false without dropping the device.
                                try{
                                    using(FileStream readStream = devInfo.OpenRead()){
                                        canRead = readStream.CanRead;
                                    }
                                }catch{}
                                try{
                                    using(FileStream writeStream = devInfo.OpenWrite()){
                                        canWrite = writeStream.CanWrite;
                                    }
                                }catch{}
                                return new HidDevice((ushort)fileVid, (ushort)filePid, serial, path, canRead, canWrite);
                            }
                        }                        
                    }    
                }else{
                    // Seek Parent uevent for the given hidraw device
                    try{                        
                        // Without a uevent file, the sysfs entry's real path is resolved and
                        // walked upward to the nearest directory that has an idVendor file.
                        StringBuilder resolved_path = new StringBuilder(LibC.PATH_MAX);
                        if(LibC.realpath("/sys/class/hidraw/" + device, resolved_path) != IntPtr.Zero){
                            string parent = resolved_path.ToString();
                            // The walk ends when the path becomes empty. For example, "/sys" has
                            // its last '/' at index 0, Substring(0, 0) gives "", and the loop
                            // stops.
                            while(parent.Length > 0){
                                if(File.Exists(parent + "/idVendor")){
                                    uint fileVid = 0, filePid = 0;
                                    string serial = string.Empty;
                                    string path = string.Format("/dev/{0}", device);

                                    // NumberStyles.HexNumber allows trailing whitespace, so the
                                    // newline at the end of the sysfs file does not break parsing;
                                    // a failed parse leaves 0.
                                    uint.TryParse(File.ReadAllText(parent + "/idVendor"), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out fileVid);
                                    if(File.Exists(parent + "/idProduct")){
                                        uint.TryParse(File.ReadAllText(parent + "/idProduct"), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out filePid);
                                    }
                                    if(!skipSerialNumber && File.Exists(parent + "/serial")){
                                        // Sysfs values end with a newline, which is trimmed here
                                        // so the serial compares cleanly in Find.
                                        serial = File.ReadAllText(parent + "/serial").TrimEnd(new char[]{'\r','\n'});
                                    }
                                    
                                    FileInfo devInfo = new FileInfo(path);
                                    if (!devInfo.Exists)
                                    {
                                        // A missing /dev node ends the walk, and the method
                                        // returns null.
                                        break;
                                    }

                                    bool canRead = false, canWrite = false;
                                    try{
                                        using(FileStream readStream = devInfo.OpenRead()){
                                            canRead = readStream.CanRead;
                                        }
                                    }catch{}
                                    try{
                                        using(FileStream writeStream = devInfo.OpenWrite()){
                                            canWrite = writeStream.CanWrite;
                                        }
                                    }catch{}
                                    return new HidDevice((ushort)fileVid, (ushort)filePid, serial, path, canRead, canWrite);
                                }
                                // Drops the last path segment to move up one directory.
                                parent = parent.Substring(0, parent.LastIndexOf('/'));
                            }
                        }
                    }catch{}
                }
            }catch{}
            return null;
        }
        #endregion
    }
}
