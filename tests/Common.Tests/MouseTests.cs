using System;
using System.Linq;
using Xunit;

namespace Common.Tests
{
    public class MouseTests
    {
        [Fact]
        public void FindsTheMouseAndPostsItsModel()
        {
            using (var stub = new StubHost(StubHost.Keyboard, StubHost.Mouse))
            {
                Assert.True(stub.Hid.ExitfindMyDeviceMouse());
                Assert.Equal(HIDCommonClass.MouseType.MG400, stub.Hid.mouseType);
                Assert.False(stub.Hid.endthreadMouse);
                Assert.True(stub.Hid.myMouseThread.IsAlive);
                Assert.Equal(new[] { "4000 0" }, stub.Posted());
            }
        }

        [Fact]
        public void MouseProbeRules()
        {
            using (var stub = new StubHost(StubHost.MouseA))
            {
                Assert.True(stub.Hid.ExitfindMyDeviceMouse());
                Assert.Equal(HIDCommonClass.MouseType.MG400A, stub.Hid.mouseType);
                Assert.Equal(new[] { "4001 0" }, stub.Posted());
            }
            using (var stub = new StubHost(StubHost.Keyboard))
            {
                Assert.False(stub.Hid.ExitfindMyDeviceMouse());
                Assert.Equal(HIDCommonClass.MouseType.NoDecive, stub.Hid.mouseType);
                Assert.True(stub.Hid.endthreadMouse);
                Assert.Empty(stub.Posted());
            }
        }

        [Fact]
        public void ReadsMouseMacrosAndNames()
        {
            using (var stub = new StubHost(StubHost.Mouse))
            {
                int macroEnds = 0;
                stub.Hid.MouseReadMacro_event += () => macroEnds++;
                Assert.True(stub.Hid.ExitfindMyDeviceMouse());

                stub.Send("mouse", "00 07 01 00 02 aa bb", "00 07 01 00 00", "00 07 02 03 02 " + StubHost.NameAndSize("Fire", 0x0456), "00 07 02 00");
                StubHost.WaitFor(() => stub.Lines("mouse.out").Length == 1);
                Assert.Equal(1, macroEnds);
                Assert.Equal(new byte[] { 0xaa, 0xbb }, MacroNameList.myMouseMacroData);
                MacroNameStruct name = MacroNameList.myMouseMacroName.Single();
                Assert.Equal(new object[] { "Fire", 3, 2, 0x0456 }, new object[] { name.Name, name.MacroID, name.PowerType, name.Size });
                // Closing the name list sends a single 0x0b request, two bytes plus 63 zeros (65
                // in all).
                Assert.Equal("00 0b " + StubHost.Zeros(63), stub.Lines("mouse.out")[0]);

                stub.Send("mouse", "00 07 03 01 02", "00 07 03 04");
                StubHost.WaitFor(() => stub.Hid._showCmdList.Count == 2);
                // The show list holds each report as decimal bytes, zero-padded past what was
                // sent.
                Assert.StartsWith("0 7 3 1 2 0 ", (string)stub.Hid._showCmdList[0]);
                Assert.StartsWith("0 7 3 4 0 ", (string)stub.Hid._showCmdList[1]);
            }
        }

        [Fact]
        public void ReadsMouseSettings()
        {
            using (var stub = new StubHost(StubHost.Mouse))
            {
                var hid = stub.Hid;
                int powers = 0, sizes = 0, downs = 0;
                hid.MousePower_event += () => powers++;
                hid.MouseSIZERead_event += () => sizes++;
                hid.Mousedown_event += () => downs++;
                hid.SettingHegHandle = new IntPtr(777);
                Assert.True(hid.ExitfindMyDeviceMouse());

                stub.Send("mouse", "00 01 00 00 ff ff", "00 02 00 00 07", "00 03 01", "00 05 01 00", "00 06 04", "00 09 01 07", "00 09 03 01");
                // IsDPIaction must be seen true before "00 09 03 00" clears it again.
                StubHost.WaitFor(() => hid.IsDPIaction);
                stub.Send("mouse", "00 09 02 05 10 20", "00 09 03 00", "00 0a 03", "00 0d 02 01", "00 0e 05 01 02 03 04", "00 0e 06 05 06", "00 0e 07", "00 0e 04", "00 0f 02");
                StubHost.WaitFor(() => stub.Posted().Contains("1099 2"));
                Assert.Equal(new[] { "4000 0", "1020 0", "1006 4", "1094 7", "1009 5", "1093 0", "1010 3", "1013 1", "1099 2" }, stub.Posted());
                Assert.Contains("PostMessage 777 1125 1 1", stub.Lines("calls"));
                Assert.Equal(new[] { "00 05 " + StubHost.Zeros(63) }, stub.Lines("mouse.out"));
                // "00 05 01 00" reads as 0x0100 = 256 flash bytes, and "00 09 02 05 10 20" gives
                // DPI 0x10 = 16 and 0x20 = 32.
                Assert.Equal(new object[] { 0xffff, 1, 7, 0, 256, 1, false, 16, 32, 3, 2, 1 },
                    new object[] { hid.DataAccessMouse, powers, hid.LastAccessMouse, downs, hid.MouseFLASHSize, sizes, hid.IsDPIaction, hid.DPIvalueX, hid.DPIvalueY, hid.MousRPdata, hid.USBState, hid.RFState });
                Assert.Equal(new[] { 5, 6, 3, 4 }, new[] { hid.MouseMinheightH, hid.MouseMinheightL, hid.MouseAutoheightH, hid.MouseAutoheightL });
                Assert.True(hid.CanSet400Ahegiht);

                // Once MouseEnd is set, a 0x02 report raises Mousedown_event. Its bytes 01 00 read
                // as 256.
                hid.MouseEnd = true;
                stub.Send("mouse", "00 02 00 01 00");
                StubHost.WaitFor(() => downs == 1);
                Assert.Equal(256, hid.LastAccessMouse);
            }
        }

        static string Chunk(int index, int last)
        {
            return string.Format("00 0b 02 {0:x2} {1:x2} 32 ", index, last) + string.Join(" ", Enumerable.Repeat(index.ToString("x2"), 50));
        }

        [Fact]
        public void RelationTableCompletesAtExactly750Bytes()
        {
            using (var stub = new StubHost(StubHost.Mouse))
            {
                Assert.True(stub.Hid.ExitfindMyDeviceMouse());
                string header = "00 0b 01 00 00 00 00 00 00 00 00 00 00 00 00 00 0f 2e";
                stub.Send("mouse", header);
                // Fourteen chunks of 50 payload bytes (0x32) each, indices 0 to 13, all naming 14
                // as the last index.
                stub.Send("mouse", Enumerable.Range(0, 14).Select(i => Chunk(i, 14)).ToArray());
                // 750 bytes whose last chunk does not close the transfer post nothing.
                stub.Send("mouse", Chunk(14, 15));
                // Nothing is posted here, so the test can only wait for the reader to drain.
                stub.Settle("mouse");
                Assert.Equal(750, stub.Hid.RelationDataList.Count);
                Assert.Equal(new[] { "4000 0", "1011 15" }, stub.Posted());

                // A header starts the table anew.
                stub.Send("mouse", header);
                stub.Send("mouse", Enumerable.Range(0, 15).Select(i => Chunk(i, 14)).ToArray());
                StubHost.WaitFor(() => stub.Posted().Length == 4);
                // Skip the find post and the first header's "1011 15".
                Assert.Equal(new[] { "1011 15", "1012 14" }, stub.Posted().Skip(2));
                // Byte 17 of the header, 0x2e, is kept at the same offset.
                Assert.Equal(0x2e, stub.Hid.GlobalDataBuffer[17]);
                // Index 699 is the last byte of chunk 13 (bytes 650 to 699), which is filled with
                // 13.
                Assert.Equal((byte)13, stub.Hid.RelationDataList[699]);

                // A fifth chunk past 750 grows the list to 800 but posts nothing, so completion
                // fires only at exactly 750.
                stub.Send("mouse", Chunk(14, 14));
                stub.Settle("mouse");
                Assert.Equal(800, stub.Hid.RelationDataList.Count);
                Assert.Equal(4, stub.Posted().Length);
            }
        }
    }
}
