/*
 * Finds a USB HID device by vendor and product ID and exposes it as an asynchronous FileStream
 * through platform calls. Open asks SetupAPI for every present device with the HID interface class
 * and collects each device path. It then opens the paths in turn with CreateFile and reads their
 * attributes until one matches. For that device it reads the report lengths from its capabilities
 * and wraps the handle in HidStream. The nested classes hold the imported functions, flags and
 * structures whose layouts these calls need.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace TELNOVO.PaymentTransactionEngine
{
internal class Win32UsbHid : IDisposable
{

    private SafeFileHandle _HIDHandle;
    /// <summary>
    /// InputReportByteLength and OutputReportByteLength are filled by Open from the matching
    /// device's capabilities and stay zero until a device is found.
    /// </summary>
    public int InputReportByteLength;
    public int OutputReportByteLength;
    /// <summary>
    /// Null until Open matches a device. It is opened for asynchronous use to match the overlapped
    /// handle.
    /// </summary>
    public FileStream HidStream = null;

    public void
    Dispose()
    {
        if (_HIDHandle != null) _HIDHandle.Dispose();
    }

    public Boolean
    Open
           (
            int vendorID,
            int productID
           )
    {
        List<string> PathsList = new List<string>();

        Guid hidguid = Guid.Empty;
        // Fills the GUID of the HID device interface class, which selects the devices enumerated
        // below.
        Win32HidDll.HidD_GetHidGuid(ref hidguid);


        // The flags limit the set to devices that are currently present and expose this interface
        // class.
        IntPtr hardwareDeviceInfo = Win32SetupApiDll.SetupDiGetClassDevs(ref hidguid, IntPtr.Zero, IntPtr.Zero,
                             Win32SetupApiDll.DigcfPresent | Win32SetupApiDll.DigcfDeviceinterface);
                                    

        Win32SetupApiDll.SPDeviceInterfaceData deviceInterfaceData;
        deviceInterfaceData = new Win32SetupApiDll.SPDeviceInterfaceData();

        // SetupAPI rejects the structure unless cbSize holds its own size, so it is set once and
        // reused for every index.
        deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);

        // Enumerate all HID devices, and get the Windows HID path for each...

        int memberIndex = 0;

        while (true)
        {
            bool result = Win32SetupApiDll.SetupDiEnumDeviceInterfaces(
                          hardwareDeviceInfo, System.IntPtr.Zero, ref hidguid, memberIndex, ref deviceInterfaceData);

            // Enumeration ends at the first index for which no interface is returned.
            if (result == false) { break; }


            // The first call passes no buffer, so it fails on purpose and only writes the required
            // size into requiredSize.
            int requiredSize = 0;
            //first call SetupDiGetDeviceInterfaceDetail to get the structure size
            Win32SetupApiDll.SetupDiGetDeviceInterfaceDetail(hardwareDeviceInfo, ref deviceInterfaceData,
                                                      IntPtr.Zero, 0, ref requiredSize, IntPtr.Zero);
            IntPtr deviceInterfaceDetailData = Marshal.AllocHGlobal(requiredSize);

            // The detail structure's first field is its cbSize, which must match the native layout
            // rather than the allocated size. On a 32-bit process this is 4 plus the character
            // size, for example 4 + 2 = 6 for Unicode; on a 64-bit process it is 8 because of
            // padding.
            Marshal.WriteInt32(deviceInterfaceDetailData, IntPtr.Size == 4 ? 4 + Marshal.SystemDefaultCharSize : 8);

            //now call  SetupDiGetDeviceInterfaceDetail, deviceInterfaceDetailData is populated with the path
            result = Win32SetupApiDll.SetupDiGetDeviceInterfaceDetail(hardwareDeviceInfo, ref deviceInterfaceData,
                                                      deviceInterfaceDetailData, requiredSize, ref requiredSize, IntPtr.Zero);

            // The device path text starts right after the 4-byte cbSize field. PtrToStringAuto
            // reads it up to its terminator with the same character width as the CharSet.Auto
            // imports.
            IntPtr pDevicePathName = new IntPtr(deviceInterfaceDetailData.ToInt64() + 4);
            PathsList.Add(Marshal.PtrToStringAuto(pDevicePathName));
            // The path is already copied into a managed string, so the unmanaged block is freed
            // before the next index.
            Marshal.FreeHGlobal(deviceInterfaceDetailData);

            memberIndex = memberIndex + 1;
        }

        foreach (string path in PathsList)
        {
            // Each path is opened for shared read and write with the overlapped flag, which the
            // asynchronous FileStream created below requires.
            _HIDHandle = Win32Kernel32Dll.CreateFile(path, Win32Kernel32Dll.GenericRead | Win32Kernel32Dll.GenericWrite, 
                                        Win32Kernel32Dll.FileShareRead | Win32Kernel32Dll.FileShareWrite, (IntPtr)0, 
                                        Win32Kernel32Dll.OpenExisting, Win32Kernel32Dll.OVERLAPPED, 0);
            
            if (!_HIDHandle.IsInvalid) {

                Win32HidDll.HidDAttributes attributes;
                attributes = new Win32HidDll.HidDAttributes();
                attributes.Size = Marshal.SizeOf(attributes);

                bool success = Win32HidDll.HidD_GetAttributes(_HIDHandle, ref attributes);

                if(success)
                {
                    // Both IDs must match. The first matching path wins, and later paths are not
                    // tried.
                    if ((attributes.VendorID == vendorID) && (attributes.ProductID == productID))
                    {
                        IntPtr PreparsedDataPointer = IntPtr.Zero;
                        success = Win32HidDll.HidD_GetPreparsedData(_HIDHandle, ref PreparsedDataPointer);

                        Win32HidDll.HidPCaps capabilities;
                        capabilities = new Win32HidDll.HidPCaps();

                        // The capabilities give the report sizes in bytes, and the input size
                        // becomes the stream's buffer size.
                        int result = Win32HidDll.HidP_GetCaps(PreparsedDataPointer, ref capabilities);
                        Win32HidDll.HidD_FreePreparsedData(PreparsedDataPointer); // Must be called to free the buffer allocated by HidD_GetPreparsedData.

                        InputReportByteLength  = capabilities.InputReportByteLength;
                        OutputReportByteLength = capabilities.OutputReportByteLength;

                        this.HidStream         = new System.IO.FileStream(_HIDHandle, System.IO.FileAccess.ReadWrite,
                                                                         capabilities.InputReportByteLength, true);
                        // On success the handle stays open, and HidStream uses it.
                        return true;
                    }
                }
                else
                {
                    // A handle whose attributes cannot be read is closed before the next path is
                    // tried.
                    _HIDHandle.Close();
                }
            }
        }

        // When no path matches, the handle from the last path tried is closed before returning
        // false.
        if (_HIDHandle != null) _HIDHandle.Close();

        return false;  
    }


    public void
    Close()
    {
        // The null checks let Close run when Open never ran or found no device.
        if (this._HIDHandle  != null) _HIDHandle.Close();
        if (this.HidStream  != null) HidStream.Close();
    }


    //
    // Win32 SetupApi functions, enum's, structs required to support HID USB device comms...
    //

    class Win32SetupApiDll
    {
        /// <summary>
        /// These are the present-only and device-interface flags combined in Open's
        /// SetupDiGetClassDevs call.
        /// </summary>
        public const int DigcfPresent = 0x2;
        public const int DigcfDeviceinterface = 0x10;

        /// <summary>
        /// CharSet.Auto selects the wide-character entry points on Windows, which is why the path
        /// is read with PtrToStringAuto.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator,
                                                                      IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData,
                                                         ref Guid interfaceClassGuid, int memberIndex,
                                                         ref SPDeviceInterfaceData deviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet,
                                                                ref SPDeviceInterfaceData deviceInterfaceData,
                                                                IntPtr deviceInterfaceDetailData,
                                                                int deviceInterfaceDetailDataSize,
                                                                ref int requiredSize, IntPtr deviceInfoData);


        /// <summary>
        /// Field order and sizes follow the native interface data layout, because structs marshal
        /// sequentially by default.
        /// </summary>
        internal struct SPDeviceInterfaceData
        {
            internal Int32 cbSize;
            internal System.Guid InterfaceClassGuid;
            internal Int32 Flags;
            internal IntPtr Reserved;
        }
    }


    //
    // Win32 Kernel32.dll functions, enum's, structs required to support HID USB device comms...
    //

    class Win32Kernel32Dll
    {
        public const int FileShareRead = 0x00000001;
        public const int FileShareWrite = 0x00000002;
        /// <summary>
        /// Declared uint because 0x80000000 does not fit in int; CreateFile takes the access mask
        /// as uint.
        /// </summary>
        public const uint GenericRead = 0x80000000;
        public const int GenericWrite = 0x40000000;
        public const int InvalidHandleValue = -1;
        public const int OpenExisting = 3;

        /// <summary>
        /// Passed as CreateFile's flags so the handle supports overlapped, asynchronous I/O.
        /// </summary>
        public const int OVERLAPPED = 0x40000000;
     
        /// <summary>
        /// Returns a SafeFileHandle whose IsInvalid is true when the open fails, which Open tests
        /// before using it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess,
            int dwShareMode, IntPtr lpSecurityAttributes, int dwCreationDisposition,
            int dwFlagsAndAttributes, int hTemplateFile);
    }


    //
    // Win32 Hid.dll functions, enum's, structs required to support HID USB device comms...
    //

    static class Win32HidDll
    {
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern void HidD_GetHidGuid(ref System.Guid hidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetAttributes(SafeFileHandle hidDeviceObject, ref HidDAttributes attributes);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetPreparsedData(SafeFileHandle hidDeviceObject,
                                                          ref IntPtr preparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_FreePreparsedData(IntPtr preparsedData);


        [DllImport("hid.dll", SetLastError = true)]
        internal static extern int HidP_GetCaps(IntPtr preparsedData, ref HidPCaps capabilities);


        internal struct HidDAttributes
        {
            /// <summary>
            /// Must be set to the structure size before HidD_GetAttributes is called.
            /// </summary>
            internal int Size;
            internal UInt16 VendorID;
            internal UInt16 ProductID;
            internal UInt16 VersionNumber;
        }



        /// <summary>
        /// Mirrors the native capabilities layout field by field. The 17 reserved values are
        /// marshalled inline so the later counts land at the right offsets.
        /// </summary>
        internal struct HidPCaps
        {
            internal Int16 Usage;
            internal Int16 UsagePage;
            internal Int16 InputReportByteLength;
            internal Int16 OutputReportByteLength;
            internal Int16 FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            internal Int16[] Reserved;
            internal Int16 NumberLinkCollectionNodes;
            internal Int16 NumberInputButtonCaps;
            internal Int16 NumberInputValueCaps;
            internal Int16 NumberInputDataIndices;
            internal Int16 NumberOutputButtonCaps;
            internal Int16 NumberOutputValueCaps;
            internal Int16 NumberOutputDataIndices;
            internal Int16 NumberFeatureButtonCaps;
            internal Int16 NumberFeatureValueCaps;
            internal Int16 NumberFeatureDataIndices;
        }
    }


}
}
