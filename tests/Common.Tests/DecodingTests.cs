using System;
using Xunit;

namespace Common.Tests
{
    public class DecodingTests
    {
        readonly HIDCommonClass hid = new HIDCommonClass();

        [Fact]
        public void GetBitValueCountsFromOne()
        {
            // Bit positions count from 1, so 0x04 has bit 3 set; position 0 reads the same as 1.
            Assert.Equal(1, hid.GetBitValue(0x04, 3));
            Assert.Equal(0, hid.GetBitValue(0x04, 2));
            Assert.Equal(1, hid.GetBitValue(0x81, 8));
            Assert.Equal(hid.GetBitValue(0x01, 1), hid.GetBitValue(0x01, 0));
        }

        [Fact]
        public void ByteTOWoreReadsBigEndianPairsAndSkipsZeroPairs()
        {
            // Each pair is read big-endian; 00 00 pairs are skipped and a trailing odd byte is
            // dropped.
            Assert.Equal("AB", hid.ByteTOWore(new byte[] { 0x00, 0x41, 0x00, 0x00, 0x00, 0x42 }));
            Assert.Equal("宏A", hid.ByteTOWore(new byte[] { 0x5b, 0x8f, 0x00, 0x41, 0x00 }));
        }

        [Fact]
        public void ChangeTheMouseVersionReadsHexDigitsAsDecimal()
        {
            // The hex digits 1 0 5 are read as decimal 105; a digit a cannot be parsed.
            Assert.Equal(105, hid.ChangeTheMouseVersion(0x0105));
            Assert.Throws<FormatException>(() => hid.ChangeTheMouseVersion(0x010a));
        }

        [Fact]
        public void ToConvertListKeepsEachReport()
        {
            hid.toConvertList(new byte[] { 6, 7 });
            hid.toConvertList(new byte[] { 0, 255 });
            Assert.Equal(new object[] { "6 7 ", "0 255 " }, hid._showCmdList.ToArray());
        }
    }
}
