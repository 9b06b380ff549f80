using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// The hid.dll calls for one HID interface, and the attributes and capabilities that
    /// HIDCommonClass reads of the interface it is matching.
    /// </summary>
    public sealed class Hid
    {
        public HIDD_ATTRIBUTES DeviceAttributes;
        public HIDP_CAPS Capabilities;

        /// <summary>
        /// Size must hold the struct's marshalled size, 12 bytes with padding, before
        /// HidD_GetAttributes fills in the rest.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HIDD_ATTRIBUTES
        {
            public Int32 Size;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public UInt16 VersionNumber;
        }

        /// <summary>
        /// Field order and widths follow the native layout: 5 words, 17 reserved words and 10
        /// counts make 64 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HIDP_CAPS
        {
            public UInt16 Usage;
            public UInt16 UsagePage;
            public UInt16 InputReportByteLength;
            public UInt16 OutputReportByteLength;
            public UInt16 FeatureReportByteLength;
            /// <summary>
            /// The reserved words keep the counts after them at their native offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public UInt16[] Reserved;
            public UInt16 NumberLinkCollectionNodes;
            public UInt16 NumberInputButtonCaps;
            public UInt16 NumberInputValueCaps;
            public UInt16 NumberInputDataIndices;
            public UInt16 NumberOutputButtonCaps;
            public UInt16 NumberOutputValueCaps;
            public UInt16 NumberOutputDataIndices;
            public UInt16 NumberFeatureButtonCaps;
            public UInt16 NumberFeatureValueCaps;
            public UInt16 NumberFeatureDataIndices;
        }

        [DllImport("kernel32.dll")]
        public static extern Int32 GetLastError();

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern Boolean HidD_FlushQueue(SafeFileHandle HidDeviceObject);

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern Boolean HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern Boolean HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern void HidD_GetHidGuid(ref Guid HidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern Boolean HidD_GetNumInputBuffers(SafeFileHandle HidDeviceObject, ref Int32 NumberBuffers);

        [DllImport("hid.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern Boolean HidD_GetPreparsedData(SafeFileHandle HidDeviceObject, ref IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern Int32 HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

        /// <summary>
        /// Drops the input reports that the driver holds for the handle.
        /// </summary>
        public Boolean FlushQueue(SafeFileHandle hidHandle)
        {
            return HidD_FlushQueue(hidHandle);
        }

        /// <summary>
        /// Reads the interface's capabilities through its preparsed data; the report lengths
        /// include the report ID byte.
        /// </summary>
        public HIDP_CAPS GetDeviceCapabilities(SafeFileHandle hidHandle)
        {
            IntPtr preparsedData = IntPtr.Zero;
            HIDP_CAPS capabilities = new HIDP_CAPS();
            // When no preparsed data is obtained, the capabilities come back all zero with
            // Reserved null; the data is freed only when it was obtained.
            if (HidD_GetPreparsedData(hidHandle, ref preparsedData))
            {
                HidP_GetCaps(preparsedData, ref capabilities);
                HidD_FreePreparsedData(preparsedData);
            }
            return capabilities;
        }

        /// <summary>
        /// Names the top-level collection by its usage page and usage.
        /// </summary>
        public String GetHidUsage(HIDP_CAPS MyCapabilities)
        {
            // Usage page 0x01 with usage 0x06 gives 0x0106; page 0xFF00 with usage 1 gives
            // 0xFF0001, which X4 prints as FF0001, since four digits is only the minimum.
            Int32 usage = MyCapabilities.UsagePage * 256 + MyCapabilities.Usage;
            if (usage == 0x0102) return "mouse";
            if (usage == 0x0106) return "keyboard";
            return usage.ToString("X4");
        }

        public Boolean GetNumberOfInputBuffers(SafeFileHandle hidDeviceObject, ref Int32 numberOfInputBuffers)
        {
            return HidD_GetNumInputBuffers(hidDeviceObject, ref numberOfInputBuffers);
        }
    }
}
