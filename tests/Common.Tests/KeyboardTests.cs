using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace Common.Tests
{
    public class KeyboardTests
    {
        [Fact]
        public void FindsTheKeyboardByItsNormalId()
        {
            using (var stub = new StubHost(StubHost.Mouse, StubHost.Keyboard))
            {
                Assert.True(stub.Hid.ExitfindMyDevice());
                Assert.Equal(HIDCommonClass.DeviceType.GK1100, stub.Hid._deviceType);
                Assert.False(stub.Hid.IsKeyboardinUpdateMode);
                Assert.Equal(105, stub.Hid.MouseVersion);
                Assert.Equal(StubHost.KeyboardPath, stub.Hid.myDevicePathName);
                // After a find, the end flag is clear and the keyboard reader is running.
                Assert.False(stub.Hid.endthread);
                Assert.True(stub.Hid.myThread.IsAlive);
            }
        }

        [Fact]
        public void KeyboardProbeRules()
        {
            // The normal ID wins over an update ID, which counts as no device.
            using (var stub = new StubHost(StubHost.UpdateKeyboard, StubHost.Keyboard))
            {
                Assert.True(stub.Hid.ExitfindMyDevice());
                Assert.Equal(HIDCommonClass.DeviceType.GK1100, stub.Hid._deviceType);
            }
            // With only an update ID the search still returns true, but with no device type and
            // the end flag clear.
            using (var stub = new StubHost(StubHost.UpdateKeyboard))
            {
                Assert.True(stub.Hid.ExitfindMyDevice());
                Assert.Equal(HIDCommonClass.DeviceType.无设备, stub.Hid._deviceType);
                Assert.False(stub.Hid.endthread);
            }
            // An update ID without the keyboard's interfaces marks the update state, and nothing is found.
            using (var stub = new StubHost(StubHost.KeyboardInUpdate))
            {
                Assert.False(stub.Hid.ExitfindMyDevice());
                Assert.True(stub.Hid.IsKeyboardinUpdateMode);
                // When nothing is found the end flag is set.
                Assert.True(stub.Hid.endthread);
            }
            using (var stub = new StubHost())
            {
                Assert.False(stub.Hid.ExitfindMyDevice());
                Assert.False(stub.Hid.IsKeyboardinUpdateMode);
                Assert.True(stub.Hid.endthread);
            }
        }

        /// <summary>Probes for the keyboard in an application domain of its own settings.</summary>
        public class ProbeWithSettings : MarshalByRefObject
        {
            /// <summary>
            /// Runs in the other domain through a proxy, since the class derives from
            /// MarshalByRefObject.
            /// </summary>
            public bool FindKeyboard()
            {
                return new HIDCommonClass().ExitfindMyDevice();
            }
        }

        [Fact]
        public void AMissingIdSettingFindsNothing()
        {
            // A copy of the test configuration without the NEWUPDATEPID key is given to a new
            // domain, which reads its settings from that file.
            string config = Path.GetTempFileName();
            XDocument settings = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            settings.Descendants("add").Single(a => (string)a.Attribute("key") == "NEWUPDATEPID").Remove();
            settings.Save(config);
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("settings", null, setup);
            try
            {
                using (var stub = new StubHost(StubHost.UpdateKeyboard))
                {
                    var probe = (ProbeWithSettings)domain.CreateInstanceAndUnwrap(typeof(ProbeWithSettings).Assembly.FullName, typeof(ProbeWithSettings).FullName);
                    // Without that key, a keyboard showing only the update ID is not found.
                    Assert.False(probe.FindKeyboard());
                }
            }
            finally
            {
                // The domain is unloaded and the copy deleted even when an assertion fails.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        [Fact]
        public void ReadsMacrosNamesAndInfo()
        {
            using (var stub = new StubHost(StubHost.Keyboard))
            {
                int macroEnds = 0, reads = 0;
                stub.Hid.ReadMacro_event += () => macroEnds++;
                stub.Hid.KeyRead_event += () => reads++;
                stub.Hid.isKeyboardManage = true;
                Assert.True(stub.Hid.ExitfindMyDevice());

                // Byte 4 counts the data bytes that follow, so 03 keeps aa bb cc; a count of 0
                // ends the macro read.
                stub.Send("kbd", "06 07 01 00 03 aa bb cc", "06 07 01 00 00");
                StubHost.WaitFor(() => macroEnds == 1);
                Assert.Equal(new byte[] { 0xaa, 0xbb, 0xcc }, MacroNameList.myMacroData);

                // Each name report carries the macro ID in byte 3 and the power type in byte 4,
                // then the name and its size; 06 07 02 00 ends the list.
                stub.Send("kbd", "06 07 02 05 01 " + StubHost.NameAndSize("Copy", 0x0123), "06 07 02 09 02 " + StubHost.NameAndSize("Paste", 7), "06 07 02 00");
                StubHost.WaitFor(() => stub.Lines("kbd.out").Length == 1);
                // The library then writes 06 07 03 padded with 61 zeros to 64 bytes.
                Assert.Equal("06 07 03 " + StubHost.Zeros(61), stub.Lines("kbd.out")[0]);
                MacroNameStruct first = MacroNameList.myMacroName[0];
                Assert.Equal(new object[] { "Copy", 5, 1, 0x0123 }, new object[] { first.Name, first.MacroID, first.PowerType, first.Size });
                Assert.Equal("Paste", MacroNameList.myMacroName[1].Name);

                // Only an end marker whose byte 3 is 3 ends the read.
                stub.Send("kbd", "06 07 03 00 02 11 22", "06 07 03 01 00");
                stub.Settle("kbd");
                Assert.Equal(0, reads);
                stub.Send("kbd", "06 07 03 03 00");
                StubHost.WaitFor(() => reads == 1);
                Assert.Equal(new byte[] { 0x11, 0x22 }, MacroNameList.myInfoData);
                // MacroSend is clear once the read has ended.
                Assert.False(stub.Hid.MacroSend);
            }
        }

        [Fact]
        public void ReportsFlashAndMode()
        {
            using (var stub = new StubHost(StubHost.Keyboard))
            {
                int powers = 0, downs = 0, sizes = 0, modes = 0;
                stub.Hid.Power_event += () => powers++;
                stub.Hid.down_event += () => downs++;
                stub.Hid.SIZERead_event += () => sizes++;
                Assert.True(stub.Hid.ExitfindMyDevice());

                // The second power report leaves DataAccess at 0xffff, and 01 2c sets LastAccess
                // to 0x012c = 300.
                stub.Send("kbd", "06 01 00 00 01 2c", "06 01 00 00 ff ff", "06 02 00 01 2c 00", "06 03 00", "06 03 01", "06 05 02 00", "06 06 02 00 01");
                StubHost.WaitFor(() => stub.Posted().Contains("1099 2"));
                Assert.Equal(new[] { "1020 0", "2100 0", "1099 2" }, stub.Posted());
                Assert.Equal(new object[] { 0xffff, 2, 300, 512, 1, 2 }, new object[] { stub.Hid.DataAccess, powers, stub.Hid.LastAccess, stub.Hid.FLASHSize, sizes, stub.Hid.KeyBoardMode });
                // One reply is written: 06 05 padded to 64 bytes.
                Assert.Equal(new[] { "06 05 " + StubHost.Zeros(62) }, stub.Lines("kbd.out"));

                // Once End is set the position raises down_event; a mode with byte 4 zero raises Mode_event.
                stub.Hid.End = true;
                stub.Hid.Mode_event += () => modes++;
                // 00 05 sets LastAccess to 5; neither report posts a message, so three stay
                // posted.
                stub.Send("kbd", "06 02 00 00 05 00", "06 06 01 00 00");
                StubHost.WaitFor(() => modes == 1);
                Assert.Equal(new object[] { 1, 5, 1, 3 }, new object[] { downs, stub.Hid.LastAccess, stub.Hid.KeyBoardMode, stub.Posted().Length });
            }
        }

        [Fact]
        public void HotKeysSendKeysAndStartTheControlPanel()
        {
            using (var stub = new StubHost(StubHost.Keyboard))
            {
                Assert.True(stub.Hid.ExitfindMyDevice());
                // Six hot key reports give 36 keybd_event calls and one posted message.
                stub.Send("kbd", "06 04 00 00 fa 01 03", "06 04 00 00 fa 02 03", "06 04 00 00 fa 04 03", "06 04 00 00 fa 05 03", "06 04 00 00 fa 01 02", "06 04 00 00 c0 07 03");
                StubHost.WaitFor(() => stub.Posted().Length == 1);
                Assert.Equal("3192 7", stub.Posted()[0]);
                string[] keys = stub.Lines("calls").Where(l => l.StartsWith("keybd_event")).ToArray();
                Assert.Equal(36, keys.Length);
                // The first hot key presses its three keys with flag 1, then releases each with
                // flag 3 and again with scan code 0 and flag 2.
                Assert.Equal(new[] {
                    "keybd_event 18 56 1 0", "keybd_event 32 57 1 0", "keybd_event 88 45 1 0",
                    "keybd_event 18 56 3 0", "keybd_event 18 0 2 0", "keybd_event 32 57 3 0",
                    "keybd_event 32 0 2 0", "keybd_event 88 45 3 0", "keybd_event 88 0 2 0" }, keys.Take(9));
                // Reads the first key of later sequences from the log.
                Assert.Equal(new[] { 18, 32, 78, 91, 17, 68, 91, 17, 115 }, new[] { 9, 10, 11, 18, 19, 20, 27, 28, 29 }.Select(i => int.Parse(keys[i].Split(' ')[1])));

                // The control panel is started by hot key 3; the reader goes on after it.
                stub.Send("kbd", "06 04 00 00 fa 03 03");
                stub.Settle("kbd");
                StubHost.WaitFor(() => stub.Lines("calls").Contains("control.exe"));
            }
        }

        [Fact]
        public void ReadsLightingAndFn()
        {
            using (var stub = new StubHost(StubHost.Keyboard))
            {
                var hid = stub.Hid;
                Assert.True(hid.ExitfindMyDevice());
                stub.Send("kbd", "06 0b 03 02 01 03 0a 0b 0c", "06 0b 02 05 04 02 07", "06 0b 02 01 04 02 08");
                StubHost.WaitFor(() => stub.Posted().Length == 2);
                Assert.Equal(new[] { "2211 5", "2211 1" }, stub.Posted());
                Assert.Equal(new[] { 1, 4, 2, 8, 7, 0x0c }, new[] { hid.KeyboardlightType, hid.KeyboardlightLV, hid.KeyboardlightSpeed, hid.KeyboardlightMode1Color, hid.KeyboardlightMode5Color, hid.KeyboardlightMode6Color });

                // A chunk with index 0 starts each colour list anew.
                stub.Send("kbd", "06 0b 05 00 01 02 03", "06 0b 05 01 04 05 06", "06 0b 06 00 09 09 09", "06 0b 05 00 10 20 30", "06 0b 06 01 0a 0b 0c");
                stub.Send("kbd", "06 0d 01 01", "06 0d 01 05", "06 0f 00 11 22 33", "06 64 c0 04");
                StubHost.WaitFor(() => stub.Posted().Length == 3);
                // The later chunk with index 0 drops 01 02 03 and 04 05 06, leaving 10 20 30.
                Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, hid.MyRGBColorList.Cast<byte>());
                // The lock key list restarts at 09 09 09 and then gains 0a 0b 0c.
                Assert.Equal(new byte[] { 9, 9, 9, 0x0a, 0x0b, 0x0c }, hid.LockKeyColorList.Cast<byte>());
                // 06 0d 01 01 and 06 0d 01 05 leave IsFKNPable clear; 06 0d 01 00 sets it.
                Assert.False(hid.IsFKNPable);
                // 06 0f carries the wave colour in bytes 3 to 5.
                Assert.Equal(new[] { 0x11, 0x22, 0x33 }, new[] { hid.WaveColorR, hid.WaveColorG, hid.WaveColorB });
                Assert.Equal("2192 4", stub.Posted()[2]);
                stub.Send("kbd", "06 0d 01 00");
                StubHost.WaitFor(() => hid.IsFKNPable);
            }
        }

        [Fact]
        public void SendsReportsToTheKeyboardOrTheMouse()
        {
            using (var stub = new StubHost(StubHost.Keyboard, StubHost.Mouse))
            {
                // Nothing is sent before a device has been found.
                Assert.False(stub.Hid.SendToDevice64(new byte[] { 6, 1 }, false, 0));
                Assert.True(stub.Hid.ExitfindMyDevice());
                Assert.True(stub.Hid.ExitfindMyDeviceMouse());
                Assert.True(stub.Hid.SendToDevice64(new byte[] { 6, 0x0a, 0xff }, false, 0));
                // The last argument picks the device: 0 the keyboard, 1 the mouse, any other value
                // none; only the given bytes reach the device.
                Assert.True(stub.Hid.SendToDevice64(new byte[] { 0, 0x0b }, false, 1));
                Assert.False(stub.Hid.SendToDevice64(new byte[] { 0, 0x0c }, false, 2));
                Assert.Equal(new[] { "06 0a ff" }, stub.Lines("kbd.out"));
                Assert.Equal(new[] { "00 0b" }, stub.Lines("mouse.out"));
            }
        }

        /// <summary>
        /// Builds a DEV_BROADCAST_DEVICEINTERFACE: size at offset 0, device type 5 at 4, and the
        /// name at 28, after three 4-byte fields and the 16-byte class GUID. A 60-character path
        /// takes 122 bytes with its terminator, so the block is 150.
        /// </summary>
        static Message DeviceChange(int change, string path)
        {
            IntPtr broadcast = IntPtr.Zero;
            if (path != null)
            {
                byte[] name = Encoding.Unicode.GetBytes(path + "\0");
                broadcast = Marshal.AllocHGlobal(28 + name.Length);
                Marshal.WriteInt32(broadcast, 28 + name.Length);
                Marshal.WriteInt32(broadcast, 4, 5);
                Marshal.Copy(name, 0, new IntPtr(broadcast.ToInt64() + 28), name.Length);
            }
            // 0x8000 is a device arrival and 0x8004 a completed removal.
            return Message.Create(new IntPtr(StubHost.MainWindow), 0x0219, new IntPtr(change), broadcast);
        }

        [Fact]
        public void HotPlugFollowsTheKeyboard()
        {
            using (var stub = new StubHost())
            {
                Assert.False(stub.Hid.ExitfindMyDevice());
                stub.Plug(StubHost.Keyboard);
                // An arrival without a broadcast block makes the library search again.
                stub.Hid.OnDeviceChange(DeviceChange(0x8000, null));
                Assert.True(stub.Hid.myDeviceDetected);
                Assert.Equal(new[] { "1 0" }, stub.Posted());

                // Removing another device's path leaves the keyboard reader running.
                stub.Hid.OnDeviceChange(DeviceChange(0x8004, StubHost.KeyboardPath.Replace("3c4d", "3c4e")));
                Assert.True(stub.Hid.myThread.IsAlive);
                // The path matches without regard to case, and the reader ends within two seconds.
                stub.Hid.OnDeviceChange(DeviceChange(0x8004, StubHost.KeyboardPath.ToUpperInvariant()));
                Assert.True(stub.Hid.myThread.Join(2000));
                Assert.Equal(new[] { "1 0", "1 1" }, stub.Posted());

                // A new arrival starts a fresh reader.
                stub.Hid.OnDeviceChange(DeviceChange(0x8000, null));
                Assert.True(stub.Hid.myThread.IsAlive);
            }
        }
    }
}
