/*
 * Drives the main window against the simulated hubs the way a user would: choosing a hub from the
 * device list, loading firmware and clicking menu items. Each test then reads the status bar
 * panels and the EEPROM back. Tests run one at a time because they share the CYUSB_SIMULATED_HUBS
 * variable and each hub's EEPROM.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlasterPlus.Tests
{
    /// <summary>
    /// The main window's jobs on the simulated hubs.
    /// </summary>
    public class MainFrmTests
    {
        [Fact]
        public void ListsTheHubsAndShowsTheChosenHubsPackageVersionEEPROMAndHubLevel()
        {
            using (MainFrm frm = Hub.OpenMainFrm(1))
            {
                Assert.Equal(2, frm.m_deviceList.Items.Count);
                // Each entry is the device's name with its VID and PID in hex.
                Assert.Equal("Simulated hub controller 2 [VID&PID : 1209&6504]", frm.m_deviceList.Items[1]);
                Assert.Equal("2", Hub.Panel(frm, "No. of devices connected:"));
                Assert.Equal("88 PIN", Hub.Panel(frm, "Package:"));
                Assert.Equal("1.0.1.13", Hub.Panel(frm, "HX3 F/W version:"));
                Assert.Equal("BLANK", Hub.Panel(frm, "EEPROM Status:"));
                Assert.Equal("2", Hub.Panel(frm, "SS Hub Level:"));

                // Choosing another hub refreshes the package and hub level panels.
                frm.m_deviceList.SelectedIndex = 0;
                Assert.Equal("68 PIN", Hub.Panel(frm, "Package:"));
                Assert.Equal("1", Hub.Panel(frm, "SS Hub Level:"));
            }

            // The next device list sees no hubs. The finally block puts back the two hubs the
            // other tests expect, since Hub sets the variable only once.
            Environment.SetEnvironmentVariable("CYUSB_SIMULATED_HUBS", "0");
            try
            {
                using (MainFrm frm = new MainFrm())
                {
                    frm.Show();
                    Assert.Equal("0", Hub.Panel(frm, "No. of devices connected:"));
                    Assert.Equal("NONE", Hub.Panel(frm, "Package:"));
                    Assert.Equal("NOT CONNECTED", Hub.Panel(frm, "EEPROM Status:"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYUSB_SIMULATED_HUBS", "2");
            }
        }

        [Fact]
        public void ProgramsAFirmwareImageThenErasesTheEEPROM()
        {
            byte[] firmware = Hub.Firmware(0x11223344, 0x55667788, 0x99AABBCC);
            using (MainFrm frm = Hub.OpenMainFrm(0))
            {
                frm.LoadFirmware(Hub.WriteFile(".bin", firmware));
                // Three words give a 36-byte image whose one section holds 12 bytes.
                Assert.Contains("image length 36 bytes, sections 0x40003000 (12 bytes); no configuration section", Hub.Panel(frm));

                frm.m_programFirmwareMenuItem.PerformClick();
                Assert.Equal("Firmware programmed.", Hub.Panel(frm));
                Assert.Equal("FIRMWARE", Hub.Panel(frm, "EEPROM Status:"));
                // The image is written to the EEPROM byte for byte.
                Assert.Equal(firmware, Hub.ReadEEPROM(0, firmware.Length));

                frm.m_eraseEEPROMMenuItem.PerformClick();
                Assert.Equal("BLANK", Hub.Panel(frm, "EEPROM Status:"));
                Assert.True(Hub.Lib(0).IsBlankEEPROM(MainFrm.I2C_CONFIGURATION));
            }
        }

        [Fact]
        public void ProgramsTheEditedConfigurationAloneAndJoinedToTheFirmware()
        {
            using (MainFrm frm = Hub.OpenMainFrm(0))
            {
                ((CyMaskedEditBox)frm.m_configEditors["VID"]).DataValue = 0xABCD;
                ((CyMaskedEditBox)frm.m_configEditors["PID"]).DataValue = 0x1234;
                ((TextBoxArray)frm.m_configEditors["REMOVABLE_PORTS"])[1].DataValue = 0;

                // Programming the configuration alone writes the header C, Y, 0, 0xD4 and the
                // count 9, then the nine bytes. These are the VID and PID little-endian, the
                // release, 4 ports, 50, and the removable mask 0xF with the second port's bit
                // cleared, giving 0x0B.
                frm.m_programConfigurationMenuItem.PerformClick();
                Assert.Equal("CONFIGURATION", Hub.Panel(frm, "EEPROM Status:"));
                Assert.Equal(new byte[] { (byte)'C', (byte)'Y', 0, 0xD4, 9, 0xCD, 0xAB, 0x34, 0x12, 0x00, 0x01, 4, 50, 0x0B },
                             Hub.ReadEEPROM(0, 14));

                byte[] firmware = Hub.Firmware(0x11223344, 0x55667788);
                frm.LoadFirmware(Hub.WriteFile(".bin", firmware));
                frm.m_programFirmwareAndConfigurationMenuItem.PerformClick();
                Assert.Equal("Firmware + configuration programmed.", Hub.Panel(frm));
                Assert.Equal("FIRMWARE", Hub.Panel(frm, "EEPROM Status:"));

                // The firmware's section, then a 40-byte configuration section, then the end record.
                byte[] joined = Hub.ReadEEPROM(0, firmware.Length + 48);
                // Two words give a 32-byte firmware image. Joining adds an 8-byte section header
                // and 40 bytes of configuration, 48 bytes in all.
                CyFirmwareFile parsed = new CyFirmwareFile(Hub.WriteFile(".bin", joined), null);
                Assert.Equal(8 + 40, parsed.ExecutableCodeLength);
                Assert.True(parsed.ConfigSectionPresent);
                // The configuration section's header takes the place of the end record at offset
                // 20. Its data therefore starts at offset 28, four bytes before the firmware's
                // length, and opens with the VID and PID bytes.
                Assert.Equal(new byte[] { 0xCD, 0xAB, 0x34, 0x12 }, joined.Skip(firmware.Length - 4).Take(4));

                // An image that carries a configuration section already is not joined again.
                frm.LoadFirmware(Hub.WriteFile(".bin", joined));
                // Erasing first means the BLANK status after the refusal shows that nothing was
                // written.
                frm.m_eraseEEPROMMenuItem.PerformClick();
                frm.m_programFirmwareAndConfigurationMenuItem.PerformClick();
                Assert.Equal("The firmware image already carries a configuration section; nothing was written.", Hub.Panel(frm));
                Assert.Equal("BLANK", Hub.Panel(frm, "EEPROM Status:"));
            }
        }

        [Fact]
        public void ActionsNeedADeviceAndAnImageThatPassedItsChecks()
        {
            using (MainFrm frm = new MainFrm())
            {
                frm.Show();
                frm.m_eraseEEPROMMenuItem.PerformClick();
                Assert.Equal("Choose a device first.", Hub.Panel(frm));
                frm.m_programConfigurationMenuItem.PerformClick();
                Assert.Equal("Choose a device first.", Hub.Panel(frm));

                // With a device chosen but no image loaded, firmware programming stops before
                // writing.
                frm.m_deviceList.SelectedIndex = 0;
                frm.m_programFirmwareMenuItem.PerformClick();
                Assert.Equal("No firmware image to program: open a .bin firmware image first.", Hub.Panel(frm));

                byte[] badChecksum = Hub.Firmware(0x11223344);
                // Flipping the sum's top byte fails the checksum, so the image is not kept and the
                // next program click finds none.
                badChecksum[badChecksum.Length - 1] ^= 0xFF;
                frm.LoadFirmware(Hub.WriteFile(".bin", badChecksum));
                Assert.Equal("Failed to load file due to checksum error.", Hub.Panel(frm));
                frm.m_programFirmwareAndConfigurationMenuItem.PerformClick();
                Assert.Equal("No firmware image to program: open a .bin firmware image first.", Hub.Panel(frm));
            }
        }
    }
}
