/*
 * Checks the eFuse reader and the CyCommonLib bit helpers. The reader reads a hub's fuses through
 * the library and the settings file's EFUSE table to tell the package, PID and DID. The helpers
 * work on fields written as msb:lsb or as a single bit.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace BlasterPlus.Tests
{
    /// <summary>
    /// The rules that the device panel rests on: reading the fuses, and the bit-field arithmetic.
    /// </summary>
    public class HubReadingTests
    {
        /// <summary>
        /// Loaded once, from the settings file beside the test assembly.
        /// </summary>
        private static readonly XElement s_efuseTable =
            XElement.Load(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "BlasterPlusSettings.xml")).Element("EFUSE");

        [Theory]
        [InlineData(0, true, 0x6500, 0x5012)]
        [InlineData(1, false, 0x6504, 0x5001)]
        public void ValidFusesGiveThePackagePidAndDid(int hub, bool is68Pin, int pid, int did)
        {
            CyHX3EFUSEReader reader = new CyHX3EFUSEReader(Hub.Lib(hub), s_efuseTable, null);

            Assert.True(reader.CyHxReadEFUSE());
            Assert.True(reader.EFUSE_VALID);
            Assert.Equal(is68Pin, reader.Is68PinDevice);
            Assert.Equal(!is68Pin, reader.Is88PinDevice);
            Assert.Equal(pid, reader.PID);
            Assert.Equal(did, reader.DID);
        }

        [Fact]
        public void FusesNotMarkedValidReadAsAn88PinPartWithDefaultIds()
        {
            // Fuse 1 is clear on the simulated hubs, so a table that takes its bit 0 as the valid
            // flag finds the fuses not valid.
            XElement table = new XElement("EFUSE", new XElement("Setting",
                new XAttribute("name", "EFUSE_VALID"), new XAttribute("offset", "1"), new XAttribute("bits", "0"), new XAttribute("access", "S")));
            // Hub 0 is the 68-pin part, yet fuses that fail the valid check read as 88-pin with
            // the default PID and DID.
            CyHX3EFUSEReader reader = new CyHX3EFUSEReader(Hub.Lib(0), table, null);

            Assert.False(reader.CyHxReadEFUSE());
            Assert.False(reader.Is68PinDevice);
            Assert.True(reader.Is88PinDevice);
            Assert.Equal(0x6506, reader.PID);
            Assert.Equal(0x5000, reader.DID);

            // A library with no device chosen cannot read the fuses at all.
            Assert.False(new CyHX3EFUSEReader(new CyHX3Lib(null), s_efuseTable, null).CyHxReadEFUSE());
        }

        [Fact]
        public void BitHelpersWorkOnMsbLsbFields()
        {
            Assert.Equal(4, CyCommonLib.BitCount("7:4"));
            Assert.Equal(1, CyCommonLib.BitCount("3"));
            Assert.Equal(0, CyCommonLib.BitCount(""));
            Assert.Equal(0xF0, CyCommonLib.MakeMask("7:4"));
            Assert.Equal(0x08, CyCommonLib.MakeMask("3"));
            Assert.Equal(15, CyCommonLib.MaxValue("7:4"));
            Assert.Equal(1, CyCommonLib.MaxValue("3"));
            Assert.Equal(0xA, CyCommonLib.ExtractNumber(0xA5, "7:4"));
            // Bit 31 set makes the int negative, yet the field comes out as 8, so the sign does
            // not spread into it.
            Assert.Equal(0x8, CyCommonLib.ExtractNumber(unchecked((int)0x80000000), "31:28"));
            // The value moves up to the field's low bit, so 5 << 4 = 0x50. The last case shows
            // that a value too wide is cut to the field's mask, 0x1F to 0x0F.
            Assert.Equal(0x50, CyCommonLib.MakeNumber(5, 1, "6:4"));
            Assert.Equal(0xFFFF, CyCommonLib.MakeNumber(0xFFFF, 2, "15:0"));
            Assert.Equal(0x0F, CyCommonLib.MakeNumber(0x1F, 1, "3:0"));
        }
    }
}
