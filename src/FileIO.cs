using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// The kernel32 and user32 calls through which HIDCommonClass opens, reads and writes the
    /// devices' HID interfaces, posts messages to its windows and sends key strokes.
    /// </summary>
    public sealed class FileIO
    {
        public const Int32 FILE_SHARE_READ = 1;
        public const Int32 FILE_SHARE_WRITE = 2;
        /// <summary>
        /// The access flags have their top bits set, so they are unsigned.
        /// </summary>
        public const UInt32 GENERIC_READ = 0x80000000;
        public const UInt32 GENERIC_WRITE = 0x40000000;
        public const Int32 OPEN_EXISTING = 3;
        public const Int32 WAIT_OBJECT_0 = 0;
        /// <summary>
        /// WaitForSingleObject returns WAIT_OBJECT_0 when the event is signalled and WAIT_TIMEOUT
        /// when the wait runs out first.
        /// </summary>
        public const Int32 WAIT_TIMEOUT = 0x102;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean CancelIo(SafeFileHandle hFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, Boolean bManualReset, Boolean bInitialState, String lpName);

        /// <summary>
        /// hTemplateFile is passed as a plain integer; zero means no template.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(String lpFileName, UInt32 dwDesiredAccess, Int32 dwShareMode, IntPtr lpSecurityAttributes, Int32 dwCreationDisposition, Int32 dwFlagsAndAttributes, Int32 hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean GetOverlappedResult(SafeFileHandle hFile, IntPtr lpOverlapped, ref Int32 lpNumberOfBytesTransferred, Boolean bWait);

        /// <summary>
        /// With an OVERLAPPED pointer the read may finish later, so the buffer and the OVERLAPPED
        /// block must stay allocated until GetOverlappedResult or CancelIo ends it.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean ReadFile(SafeFileHandle hFile, IntPtr lpBuffer, Int32 nNumberOfBytesToRead, ref Int32 lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Int32 WaitForSingleObject(IntPtr hHandle, Int32 dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern Boolean WriteFile(SafeFileHandle hFile, Byte[] lpBuffer, Int32 nNumberOfBytesToWrite, ref Int32 lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// PostMessage queues the message and returns without waiting for the window to handle it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern Boolean PostMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);

        [DllImport("user32.dll")]
        public static extern void keybd_event(Byte bVk, Byte bScan, Int32 dwFlags, Int32 dwExtraInfo);

        /// <summary>
        /// With uMapType 0 the virtual key is mapped to its scan code, which keybd_event takes as
        /// a byte.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern Byte MapVirtualKey(UInt32 uCode, UInt32 uMapType);
    }
}
