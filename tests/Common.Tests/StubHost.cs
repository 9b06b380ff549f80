/*
 * Gives each test its own temporary folder, named by HID_STUB_DIR, that the HID stub reads devices
 * and incoming reports from and writes its call log to. A test lists devices with Plug, feeds
 * reports with Send, uses Settle to wait until they have all been handled, then reads results back
 * through Lines and Posted. The constructor also empties the static MacroNameList collections, so
 * macro data does not carry over from one test to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Common;
using Xunit;

namespace Common.Tests
{
    /// <summary>
    /// One test's folder of the HID stand-in (stubs/hidstub.c): HID_STUB_DIR points at it while the
    /// test runs, and Dispose stops the readers that the test's HIDCommonClass started.
    /// </summary>
    sealed class StubHost : IDisposable
    {
        /// <summary>
        /// Given to Hid as its main window handle, and used again in Posted to pick out the calls
        /// aimed at that window.
        /// </summary>
        public const int MainWindow = 4242;
        public const string KeyboardPath = @"\\?\hid#vid_1a2b&pid_3c4d&mi_01&col06#8&2d5e3f&0&0005#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        public const string Keyboard = "kbd 1a2b 3c4d 0105 " + KeyboardPath;
        public const string KeyboardInUpdate = "kbd 1a2b 3c5e 0100 \\\\?\\hid#vid_1a2b&pid_3c5e#8&11aa22&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        public const string UpdateKeyboard = "kbd 1a2b 3c6f 0100 \\\\?\\hid#vid_1a2b&pid_3c6f&mi_01&col06#8&3e4f5a&0&0005#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        public const string Mouse = "mouse 5e6f 2a 0100 \\\\?\\hid#vid_5e6f&pid_002a&mi_01#7&1c2d3e&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        public const string MouseA = "mouse 5e6f 3b 0100 \\\\?\\hid#vid_5e6f&pid_003b&mi_01#7&4b5c6d&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

        /// <summary>
        /// A fresh GUID per instance keeps parallel or repeated tests from sharing a folder.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "hidstub-" + Guid.NewGuid().ToString("N"));
        public readonly HIDCommonClass Hid = new HIDCommonClass();

        public StubHost(params string[] devices)
        {
            Directory.CreateDirectory(Dir);
            // The variable is set before any device file is written or any reader starts, so the
            // stub finds the right folder.
            Environment.SetEnvironmentVariable("HID_STUB_DIR", Dir);
            Plug(devices);
            Hid.frmMainHandle = new IntPtr(MainWindow);
            MacroNameList.myMacroData.Clear();
            MacroNameList.myMacroName.Clear();
            MacroNameList.myInfoData.Clear();
            MacroNameList.myMouseMacroData.Clear();
            MacroNameList.myMouseMacroName.Clear();
        }

        public void Plug(params string[] devices)
        {
            // Rewrites the whole list, one device per line, so a call replaces earlier devices
            // rather than adding to them.
            File.WriteAllLines(Path.Combine(Dir, "devices"), devices);
        }

        /// <summary>Appends reports, written as hex, to what the device sends.</summary>
        public void Send(string device, params string[] reports)
        {
            File.AppendAllLines(Path.Combine(Dir, device + ".in"), reports);
        }

        public string[] Lines(string file)
        {
            string path = Path.Combine(Dir, file);
            // A file not yet written reads as no lines instead of throwing.
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        public string[] Posted()
        {
            // For example, the log line "PostMessage 4242 1125 x y" yields "x y".
            string prefix = "PostMessage " + MainWindow + " 1125 ";
            return Lines("calls").Where(l => l.StartsWith(prefix)).Select(l => l.Substring(prefix.Length)).ToArray();
        }

        /// <summary>Count zero bytes in hex, as the stand-in writes a report's padding.</summary>
        public static string Zeros(int count)
        {
            return string.Join(" ", Enumerable.Repeat("00", count));
        }

        /// <summary>Sends a last report whose effect is seen, so that all before it were handled.</summary>
        public void Settle(string device)
        {
            // Each call uses a new size, so an earlier settle's value can never satisfy this wait;
            // the first call sends "7e 01".
            int size = ++settles;
            Send(device, (device == "kbd" ? "06 05 " : "00 05 ") + (size >> 8).ToString("x2") + " " + (size & 0xff).ToString("x2"));
            // Reports are handled in order, so once this size is seen, everything sent before it
            // has been processed.
            WaitFor(() => (device == "kbd" ? Hid.FLASHSize : Hid.MouseFLASHSize) == size);
        }

        int settles = 0x7e00;

        public static void WaitFor(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < deadline) Thread.Sleep(20);
            // Checks one last time after the deadline, so a timeout fails the test.
            Assert.True(condition());
        }

        /// <summary>A macro name report's bytes 5 to 36: the name as big-endian UTF-16 in 30 bytes, then the size.</summary>
        public static string NameAndSize(string name, int size)
        {
            byte[] bytes = new byte[32];
            Encoding.BigEndianUnicode.GetBytes(name).CopyTo(bytes, 0);
            // Size 300 gives bytes 30 and 31 as 01 2C; a name longer than 15 characters makes
            // CopyTo throw.
            bytes[30] = (byte)(size >> 8);
            bytes[31] = (byte)size;
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }

        public void Dispose()
        {
            // Both flags are set before either Join, so neither wait starts before both readers
            // have been told to stop.
            Hid.endthread = true;
            Hid.endthreadMouse = true;
            if (Hid.myThread != null) Hid.myThread.Join();
            if (Hid.myMouseThread != null) Hid.myMouseThread.Join();
            Directory.Delete(Dir, true);
        }
    }
}
