using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyUSB;

namespace BlasterPlus.Tests
{
    /// <summary>
    /// What the tests share: the two simulated hubs (hub 0 a 68-pin part, hub 1 an 88-pin part),
    /// the main window opened on one of them, firmware files, and reading the EEPROM back.
    /// </summary>
    internal static class Hub
    {
        internal const uint CODE_ADDRESS = 0x40003000;

        static Hub()
        {
            Environment.SetEnvironmentVariable("CYUSB_SIMULATED_HUBS", "2");
        }

        internal static CyHX3Lib Lib(int hub)
        {
            CyHX3Lib lib = new CyHX3Lib(null);
            lib.Device = new USBDeviceList()[hub];
            return lib;
        }

        /// <summary>
        /// The main window, shown, with the hub chosen in its device list.
        /// </summary>
        internal static MainFrm OpenMainFrm(int hub)
        {
            MainFrm frm = new MainFrm();
            frm.Show();
            frm.m_deviceList.SelectedIndex = hub;
            return frm;
        }

        /// <summary>
        /// The text of the status bar panel after the caption, or of the message panel.
        /// </summary>
        internal static string Panel(MainFrm frm, string caption = null)
        {
            List<ToolStripItem> items = frm.m_statusStrip.Items.Cast<ToolStripItem>().ToList();
            return (caption == null) ? items[0].Text : items[items.FindIndex(item => item.Text == caption) + 1].Text;
        }

        internal static byte[] ReadEEPROM(int hub, long length)
        {
            byte[] data = new byte[length];
            Xunit.Assert.True(Lib(hub).I2CRead(ref data, ref length, MainFrm.I2C_PAGE_SIZE, MainFrm.I2C_CONFIGURATION) == CyHX3Lib.SUCCESS);
            return data;
        }

        /// <summary>
        /// A B0 firmware image: "CY", a control byte and the type code 0xB0, one section of the
        /// given words at CODE_ADDRESS, the zero-length end record with the entry address, then
        /// the sum of the section's words.
        /// </summary>
        internal static byte[] Firmware(params uint[] words)
        {
            List<byte> image = new List<byte> { (byte)'C', (byte)'Y', 0x1C, 0xB0 };
            image.AddRange(BitConverter.GetBytes(words.Length));
            image.AddRange(BitConverter.GetBytes(CODE_ADDRESS));
            uint sum = 0;
            foreach (uint word in words)
            {
                image.AddRange(BitConverter.GetBytes(word));
                sum += word;
            }
            image.AddRange(BitConverter.GetBytes(0));
            image.AddRange(BitConverter.GetBytes(CODE_ADDRESS));
            image.AddRange(BitConverter.GetBytes(sum));
            return image.ToArray();
        }

        internal static string WriteFile(string extension, byte[] contents)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
            File.WriteAllBytes(path, contents);
            return path;
        }
    }
}
