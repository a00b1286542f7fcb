/*
 * Checks how CyFirmwareFile loads .bin and .hex images. It checks which images are refused, with
 * ExecutableCodeLength set to a negative code or zero, and how sections are recorded in
 * Information: slot 0 the byte sum, slot 1 the section count, then address and length pairs. It
 * also checks that the library's downloads turn away an image of the wrong type and leave the
 * EEPROM blank.
 */
using System.IO;
using System.Text;
using Xunit;

namespace BlasterPlus.Tests
{
    /// <summary>
    /// The rules that programming firmware rests on: CyFirmwareFile's checks and sections, and
    /// the downloads' refusal of an image of the other kind.
    /// </summary>
    public class FirmwareFileTests
    {
        [Fact]
        public void BinFileIsCheckedForSignatureChecksumAndSize()
        {
            // Three words give a 36-byte image: 4 header bytes, an 8-byte section header, 12 bytes
            // of code, an 8-byte end record and the 4-byte sum 1+2+3 = 6.
            byte[] image = Hub.Firmware(1, 2, 3);
            CyFirmwareFile good = new CyFirmwareFile(Hub.WriteFile(".bin", image), null);
            Assert.Equal(image.Length, good.ImageLength);
            Assert.Equal(12, good.ExecutableCodeLength);
            Assert.Equal(6u, good.CheckSum);
            Assert.Equal((int)Hub.CODE_ADDRESS, good.Information[2]);
            Assert.False(good.ConfigSectionPresent);

            // Another program holding the file open does not stop it loading.
            string held = Hub.WriteFile(".bin", image);
            // The file stays open for reading and writing with shared access, so the load works
            // only if the loader opens it with matching sharing.
            using (new FileStream(held, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                Assert.Equal(12, new CyFirmwareFile(held, null).ExecutableCodeLength);
            }

            byte[] badSignature = (byte[])image.Clone();
            badSignature[1] = (byte)'X';
            CyFirmwareFile unsigned = new CyFirmwareFile(Hub.WriteFile(".bin", badSignature), null);
            Assert.Equal(-2, unsigned.ExecutableCodeLength);
            Assert.Equal(0, unsigned.ImageLength);

            byte[] badChecksum = (byte[])image.Clone();
            badChecksum[badChecksum.Length - 4] = 7;
            CyFirmwareFile corrupt = new CyFirmwareFile(Hub.WriteFile(".bin", badChecksum), null);
            Assert.Equal(0, corrupt.ExecutableCodeLength);
            Assert.Equal(0, corrupt.ImageLength);

            // A zeroed array has no signature either, yet gives -1 rather than -2, so the size
            // limit is checked before the signature.
            CyFirmwareFile tooLarge = new CyFirmwareFile(Hub.WriteFile(".bin", new byte[512 * 1024 + 1]), null);
            Assert.Equal(-1, tooLarge.ExecutableCodeLength);
        }

        [Fact]
        public void HexFileSectionsAreRead()
        {
            // The type 04 records set the upper address half, so the two data records land at
            // 0x20003C00 and 0x40003000.
            string hex = ":020000042000DA\n" +
                         ":083C0000112233445566778800\n" +
                         ":0400000440003000\n" +
                         ":04300000AABBCCDD00\n" +
                         ":00000001FF\n";
            CyFirmwareFile file = new CyFirmwareFile(Hub.WriteFile(".hex", Encoding.ASCII.GetBytes(hex)), null);

            Assert.Equal(12, file.ExecutableCodeLength);
            Assert.Equal(2, file.Information[1]);
            Assert.Equal(new[] { 0x20003C00, 8, 0x40003000, 4 }, new[] { file.Information[2], file.Information[3], file.Information[4], file.Information[5] });
            Assert.True(file.ConfigSectionPresent);
            // Data bytes start at offset 4, and the second section's bytes follow the first
            // section's eight at offset 12.
            Assert.Equal(0x11, file.valueAt(4));
            Assert.Equal(0xAA, file.valueAt(12));
            // Slot 0 sums every data byte.
            Assert.Equal(0x264 + 0x30E, file.Information[0]);

            string started = ":0400000440003000\n:04300000AABBCCDD00\n:0400000540003004FF\n:00000001FF\n";
            // With one section, slot 4 follows its address and length and takes the start address
            // from the type 05 record.
            Assert.Equal(0x40003004, new CyFirmwareFile(Hub.WriteFile(".hex", Encoding.ASCII.GetBytes(started)), null).Information[4]);

            string badDigit = ":020000042000DA\n:043C0000112G334400\n:00000001FF\n";
            Assert.Equal(-1, new CyFirmwareFile(Hub.WriteFile(".hex", Encoding.ASCII.GetBytes(badDigit)), null).ExecutableCodeLength);

            CyFirmwareFile unterminated = new CyFirmwareFile(Hub.WriteFile(".hex", Encoding.ASCII.GetBytes(":020000042000DA\n")), null);
            Assert.Equal(-1, unterminated.ExecutableCodeLength);
        }

        [Fact]
        public void DownloadsRefuseAnImageOfTheOtherKind()
        {
            CyHX3Lib lib = Hub.Lib(1);
            byte[] firmware = Hub.Firmware(1);
            byte[] configuration = new byte[45];
            configuration[3] = CyHX3Lib.CONFIG;
            long firmwareLength = firmware.Length;
            long configurationLength = 5;

            Assert.Equal(CyHX3Lib.INVALID_B0_FORMAT, lib.DownloadB0Format(ref configuration, ref configurationLength, 64, MainFrm.I2C_CONFIGURATION));
            Assert.Equal(CyHX3Lib.INVALID_D4_FORMAT, lib.DownloadD4Format(ref firmware, ref firmwareLength, 64, MainFrm.I2C_CONFIGURATION));
            // A combined download refuses on the first bad image. Configuration in both places
            // fails the B0 check, while firmware in both places passes it and fails the D4 check.
            Assert.Equal(CyHX3Lib.INVALID_B0_FORMAT, lib.DownloadB0D4Format(ref configuration, ref configuration, ref configurationLength, ref configurationLength, 64, MainFrm.I2C_CONFIGURATION, 68));
            Assert.Equal(CyHX3Lib.INVALID_D4_FORMAT, lib.DownloadB0D4Format(ref firmware, ref firmware, ref firmwareLength, ref firmwareLength, 64, MainFrm.I2C_CONFIGURATION, 68));
            // None of the refused downloads wrote anything.
            Assert.True(lib.IsBlankEEPROM(MainFrm.I2C_CONFIGURATION));
        }
    }
}
