/*
 * Runs the hub programmer's window. On load it lists each attached USB device. Choosing one makes
 * it the CyHX3Lib device that every later call goes to, and fills the package, firmware, EEPROM
 * and hub-level readouts. The configuration editors are built once, at start-up, from the settings
 * XML. Their values are read back into a D4 image whenever configuration is programmed. A firmware
 * image opened from file is kept until another replaces it. The program menu writes the firmware,
 * the configuration, or both to the EEPROM, then reports the result and re-reads the EEPROM's
 * format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using CyUSB;

namespace BlasterPlus
{
    /// <summary>
    /// The main window: lists the attached hubs, shows the chosen hub's package, firmware version,
    /// EEPROM status and hub level, edits the hub's configuration, and programs firmware and
    /// configuration images into the hub's EEPROM.
    /// </summary>
    public partial class MainFrm : Form
    {
        /// <summary>
        /// The settings data file shipped beside the program.
        /// </summary>
        private const string SETTINGS_FILE = "BlasterPlusSettings.xml";

        /// <summary>
        /// The EEPROM's I2C configuration for every EEPROM call: its I2C address in the high byte.
        /// </summary>
        internal const ushort I2C_CONFIGURATION = 0x5000;

        /// <summary>
        /// Bytes written to the EEPROM in one transfer.
        /// </summary>
        internal const int I2C_PAGE_SIZE = 64;

        /// <summary>
        /// A D4 image is at least this long, as DownloadB0D4Format reads its bytes up to 44.
        /// </summary>
        private const int D4_IMAGE_SIZE = 45;

        private CyMessageManager m_messageManager;
        private CyHX3Lib m_hx3Lib;
        /// <summary>
        /// The EFUSE element of the settings file, handed to each new fuse reader.
        /// </summary>
        private XElement m_efuseSettings;
        /// <summary>
        /// Made anew on each device choice; the combined download takes the package size from it.
        /// </summary>
        private CyHX3EFUSEReader m_efuseReader;
        /// <summary>
        /// The last image opened; null until a file is opened.
        /// </summary>
        private CyFirmwareFile m_firmware;
        /// <summary>
        /// Kept in the same order as the list box's items, so the selected index picks the matching
        /// device.
        /// </summary>
        private List<CyHX3Device> m_devices = new List<CyHX3Device>();

        /// <summary>
        /// The configuration settings that the panel edits, and the editor of each by setting name:
        /// a CyMaskedEditBox, a CyDropDownComboBox or a TextBoxArray.
        /// </summary>
        internal List<CyHX3Setting> m_configSettings = new List<CyHX3Setting>();
        /// <summary>
        /// Keyed by Settingname; EditorValue tells the kinds of editor apart by their type.
        /// </summary>
        internal Dictionary<string, object> m_configEditors = new Dictionary<string, object>();

        public MainFrm()
        {
            // InitializeComponent must run first: the message manager takes the status strip it
            // creates, and the editor builder adds to the panel and the tool tip it creates.
            InitializeComponent();
            m_messageManager = new CyMessageManager(m_statusStrip);
            m_hx3Lib = new CyHX3Lib(m_messageManager);

            // A missing or malformed settings file throws here, and then the window is not made.
            XElement settings = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SETTINGS_FILE));
            m_efuseSettings = settings.Element("EFUSE");
            BuildConfigurationEditors(settings.Element("Configuration"));
        }

        private void MainFrm_Load(object sender, EventArgs e)
        {
            USBDeviceList devices = new USBDeviceList();
            for (int i = 0; i < devices.Count; i++)
            {
                m_devices.Add(new CyHX3Device(devices[i], devices[i].Path));
                // The library's device is set only long enough to read the name. It is reset to
                // null after the loop, so DeviceChosen refuses every operation until a device is
                // picked.
                m_hx3Lib.Device = devices[i];
                m_deviceList.Items.Add(m_hx3Lib.DeviceName);
            }
            m_hx3Lib.Device = null;
            m_messageManager.ShowDeviceCount(m_devices.Count.ToString());
        }

        /// <summary>
        /// Makes the chosen hub the one that every call goes to, reads its fuses and fills the
        /// status panels.
        /// </summary>
        private void m_deviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared.
            if (m_deviceList.SelectedIndex < 0)
            {
                return;
            }
            m_hx3Lib.Device = m_devices[m_deviceList.SelectedIndex].Device;

            // A new reader for each choice, so the package it reports belongs to the hub now
            // chosen.
            m_efuseReader = new CyHX3EFUSEReader(m_hx3Lib, m_efuseSettings, m_messageManager);
            m_efuseReader.CyHxReadEFUSE();
            m_messageManager.ShowPackageInfo(m_efuseReader.Is68PinDevice ? "68 PIN" : "88 PIN");

            byte[] version = new byte[4];
            if (m_hx3Lib.GetVersion(ref version, I2C_CONFIGURATION) == CyHX3Lib.SUCCESS)
            {
                // The four version bytes are joined with dots: {1, 2, 0, 5} gives 1.2.0.5. When
                // the call fails, ShowFirmwareVersion is not called.
                m_messageManager.ShowFirmwareVersion(string.Join(".", version));
            }

            RefreshEEPROMStatus();

            int hubLevel = 0;
            m_hx3Lib.GetHubLevel(ref hubLevel);
            m_messageManager.ShowSSHubLevel(hubLevel.ToString());
        }

        private void RefreshEEPROMStatus()
        {
            byte format = 0;
            // The result picks the status. BLANK_EEPROM shows blank. SUCCESS lets the format byte
            // tell firmware from configuration. Any other code shows as not connected.
            int result = m_hx3Lib.GetEEPROMContentFormat(ref format, I2C_CONFIGURATION);
            if (result == CyHX3Lib.BLANK_EEPROM)
            {
                m_messageManager.ShowEEPROMStatus("BLANK");
            }
            else if (result == CyHX3Lib.SUCCESS)
            {
                m_messageManager.ShowEEPROMStatus((format == CyHX3Lib.FIRMWARE) ? "FIRMWARE" : "CONFIGURATION");
            }
            else
            {
                m_messageManager.ShowEEPROMStatus("NOT CONNECTED");
            }
        }

        private void m_showLogMenuItem_Click(object sender, EventArgs e)
        {
            // Any exception from opening the log is passed to ShowError, so it does not end the
            // program.
            try
            {
                m_messageManager.ShowLogFile();
            }
            catch (Exception ex)
            {
                m_messageManager.ShowError("The log file could not be opened.\r\n" + ex.Message);
            }
        }

        private void m_exitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Firmware

        private void m_openFirmwareMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Firmware images (*.bin;*.hex)|*.bin;*.hex";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    LoadFirmware(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Loads a .bin or .hex image and tells its length and sections. A file that fails its
        /// checks keeps the message that CyFirmwareFile showed, and leaves no image to program.
        /// </summary>
        internal void LoadFirmware(string fileName)
        {
            m_firmware = new CyFirmwareFile(fileName, m_messageManager);
            if (m_firmware.ExecutableCodeLength <= 0)
            {
                return;
            }

            List<string> sections = new List<string>();
            int[] information = m_firmware.Information;
            // From slot 2 on, Information is read in pairs: an address, then a length. Only pairs
            // with a positive length are listed, so address 0x1000 with 256 bytes gives
            // "0x00001000 (256 bytes)". The bound slot + 1 < Length leaves out a last slot that
            // has no partner.
            for (int slot = 2; slot + 1 < information.Length; slot += 2)
            {
                if (information[slot + 1] > 0)
                {
                    sections.Add(string.Format("0x{0:X8} ({1} bytes)", information[slot], information[slot + 1]));
                }
            }
            m_messageManager.ShowStatusMessage(string.Format("Loaded {0}: image length {1} bytes, sections {2}; {3}.",
                Path.GetFileName(fileName), m_firmware.ImageLength, string.Join(", ", sections),
                m_firmware.ConfigSectionPresent ? "it carries a configuration section" : "no configuration section"));
        }

        private void m_programFirmwareMenuItem_Click(object sender, EventArgs e)
        {
            if (!DeviceChosen() || !FirmwareLoaded())
            {
                return;
            }
            // The image and its length go through locals because a property cannot be passed by
            // ref.
            byte[] image = m_firmware.Image;
            long length = m_firmware.ImageLength;
            ShowResult("Firmware", m_hx3Lib.DownloadB0Format(ref image, ref length, I2C_PAGE_SIZE, I2C_CONFIGURATION));
        }

        private void m_eraseEEPROMMenuItem_Click(object sender, EventArgs e)
        {
            if (!DeviceChosen())
            {
                return;
            }
            if (m_hx3Lib.EEPROMErase(I2C_CONFIGURATION) == CyHX3Lib.SUCCESS)
            {
                m_messageManager.ShowStatusMessage("EEPROM erased.");
            }
            else
            {
                m_messageManager.ShowStatusMessage("Erasing the EEPROM failed.");
            }
            // The status is re-read whether or not the erase succeeded.
            RefreshEEPROMStatus();
        }

        private bool DeviceChosen()
        {
            if (m_hx3Lib.Device == null)
            {
                m_messageManager.ShowStatusMessage("Choose a device first.");
                return false;
            }
            return true;
        }

        private bool FirmwareLoaded()
        {
            // Both an image never opened and one whose length is zero are refused.
            if (m_firmware == null || m_firmware.ImageLength == 0)
            {
                m_messageManager.ShowStatusMessage("No firmware image to program: open a .bin firmware image first.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tells the result of a download in the status bar and shows what the EEPROM now holds.
        /// </summary>
        private void ShowResult(string what, int result)
        {
            // Any code other than the three named here, including unknown ones, is reported as a
            // write failure.
            if (result == CyHX3Lib.SUCCESS)
            {
                m_messageManager.ShowStatusMessage(what + " programmed.");
            }
            else if (result == CyHX3Lib.INVALID_B0_FORMAT)
            {
                m_messageManager.ShowStatusMessage(what + " not programmed: the image is not a firmware (B0) image.");
            }
            else if (result == CyHX3Lib.INVALID_D4_FORMAT)
            {
                m_messageManager.ShowStatusMessage(what + " not programmed: the image is not a configuration (D4) image.");
            }
            else
            {
                m_messageManager.ShowStatusMessage(what + " not programmed: writing the EEPROM failed.");
            }
            RefreshEEPROMStatus();
        }

        #endregion Firmware

        #region Configuration

        /// <summary>
        /// Puts a caption and an editor for each available setting on the configuration panel,
        /// each editor at the setting's default value.
        /// </summary>
        private void BuildConfigurationEditors(XElement configuration)
        {
            // Rows are 28 pixels apart, starting at 8; captions sit 3 pixels lower to line up with
            // the editors' text.
            int top = 8;
            foreach (XElement element in configuration.Elements("Setting"))
            {
                CyHX3Setting setting = new CyHX3Setting(element);
                // An unavailable setting gets no editor and is not added to m_configSettings, so
                // it never reaches the configuration image.
                if (setting.Available != "true")
                {
                    continue;
                }

                Label caption = new Label();
                caption.Text = setting.Displaycaption;
                caption.SetBounds(8, top + 3, 220, 18);
                m_toolTip.SetToolTip(caption, setting.Info);
                m_configurationPanel.Controls.Add(caption);

                int defaultValue = ParseValue(setting.Defaultvalue, setting.Inputtype);
                // Three digits per byte for decimal, since a byte reaches 255, and two otherwise:
                // a two-byte hex setting gets 4.
                int digits = setting.Size * ((setting.Inputtype == "decimal") ? 3 : 2);
                if (setting.Elementtype == "dropdown")
                {
                    CyDropDownComboBox.EntryType entryType = (setting.Inputtype == "hex") ?
                        CyDropDownComboBox.EntryType.HexaDecimal : CyDropDownComboBox.EntryType.Decimal;
                    CyDropDownComboBox comboBox = new CyDropDownComboBox(digits, entryType);
                    List<CyComboBoxItem> items = new List<CyComboBoxItem>();
                    // One item for each value from 0 up to the most the field's bits can hold. Hex
                    // text is zero-padded to the digit count, so 10 with 2 digits reads 0A, and
                    // the same text is also the item's value.
                    for (int value = 0; value <= CyCommonLib.MaxValue(setting.Bits); value++)
                    {
                        string text = (entryType == CyDropDownComboBox.EntryType.HexaDecimal) ?
                            value.ToString("X" + digits) : value.ToString();
                        items.Add(new CyComboBoxItem(text, text));
                    }
                    comboBox.Location = new System.Drawing.Point(236, top);
                    m_configurationPanel.Controls.Add(comboBox);
                    comboBox.DisplayMember = "Text";
                    comboBox.ValueMember = "Value";
                    // The items are bound after the display and value members are named, and the
                    // default is set only once the items are bound.
                    comboBox.DataSource = items;
                    comboBox.DataValue = defaultValue;
                    m_toolTip.SetToolTip(comboBox, setting.Info);
                    m_configEditors[setting.Settingname] = comboBox;
                }
                else if (setting.Elementtype == "bitmask")
                {
                    Panel host = new Panel();
                    host.SetBounds(236, top, 200, 22);
                    m_configurationPanel.Controls.Add(host);
                    TextBoxArray bits = new TextBoxArray(host, m_messageManager);
                    int count = CyCommonLib.BitCount(setting.Bits);
                    for (int i = 0; i < count; i++)
                    {
                        // The boxes stand from the field's highest bit down to its lowest.
                        CyMaskedEditBox box = bits.AddNewTextBox();
                        box.SetBounds(i * 24, 0, 20, 20);
                        // Box i takes bit count-1-i, so count 3 and default 5 (binary 101) give
                        // the boxes 1, 0, 1.
                        box.DataValue = (defaultValue >> (count - 1 - i)) & 1;
                        m_toolTip.SetToolTip(box, setting.Info);
                    }
                    m_configEditors[setting.Settingname] = bits;
                }
                else
                {
                    // The setting's bits go to the box along with the digit count, and
                    // EditBoxEntryType picks its entry type.
                    CyMaskedEditBox editBox = new CyMaskedEditBox(digits, setting.Bits, EditBoxEntryType(setting.Inputtype));
                    editBox.Location = new System.Drawing.Point(236, top);
                    m_configurationPanel.Controls.Add(editBox);
                    editBox.DataValue = defaultValue;
                    m_toolTip.SetToolTip(editBox, setting.Info);
                    m_configEditors[setting.Settingname] = editBox;
                }
                m_configSettings.Add(setting);
                top += 28;
            }
        }

        /// <summary>
        /// Any input type not listed here becomes Decimal.
        /// </summary>
        private static CyMaskedEditBox.EntryType EditBoxEntryType(string input)
        {
            switch (input)
            {
                case "hex":
                    return CyMaskedEditBox.EntryType.HexaDecimal;
                case "bcd":
                    return CyMaskedEditBox.EntryType.BCD;
                case "binary":
                    return CyMaskedEditBox.EntryType.Binary;
                default:
                    return CyMaskedEditBox.EntryType.Decimal;
            }
        }

        /// <summary>
        /// Reads a value written as its input type says; BCD digits are read as hex digits, as
        /// CyMaskedEditBox does.
        /// </summary>
        private static int ParseValue(string text, string input)
        {
            if (input == "hex" || input == "bcd")
            {
                // Convert.ToInt32 throws FormatException on text that is not in that base. BCD
                // "25" is read as 0x25, which is 37.
                return Convert.ToInt32(text, 16);
            }
            if (input == "binary")
            {
                return Convert.ToInt32(text, 2);
            }
            // Any other input type, decimal included, goes through int.Parse, which also throws on
            // bad text.
            return int.Parse(text);
        }

        /// <summary>
        /// The value that a setting's editor holds; the boxes of a bit mask give its bits from the
        /// highest down.
        /// </summary>
        internal int EditorValue(string settingName)
        {
            // An unknown setting name throws KeyNotFoundException; an editor that is not a bit
            // mask is read through CyIValueReflector.
            TextBoxArray bits = m_configEditors[settingName] as TextBoxArray;
            if (bits == null)
            {
                return ((CyIValueReflector)m_configEditors[settingName]).DataValue;
            }
            int value = 0;
            for (int i = 0; i < bits.Count; i++)
            {
                // Each box shifts in one bit, highest first: boxes 1, 0, 1 give 1, then 2, then 5.
                value = (value << 1) | bits[i].DataValue;
            }
            return value;
        }

        /// <summary>
        /// Builds the D4 image from the editors: "CY", the type code CONFIG at byte 3, the number
        /// of configuration bytes at byte 4, then from byte 5 each value at its offset under its
        /// bits, low byte first.
        /// </summary>
        internal byte[] BuildConfigurationImage(out long configurationBytes)
        {
            // end starts at 5, the length of the header, and grows to the furthest byte any
            // setting reaches. Settings at offset 5 with size 2 and at offset 9 with size 1 give
            // end 10.
            int end = 5;
            foreach (CyHX3Setting setting in m_configSettings)
            {
                end = Math.Max(end, int.Parse(setting.Offset) + setting.Size);
            }

            // The array is at least D4_IMAGE_SIZE long even when fewer bytes are used, and byte 2
            // stays 0.
            byte[] image = new byte[Math.Max(D4_IMAGE_SIZE, end)];
            image[0] = (byte)'C';
            image[1] = (byte)'Y';
            image[3] = CyHX3Lib.CONFIG;
            // In the example above, end 10 gives 5 configuration bytes.
            image[4] = (byte)(end - 5);
            foreach (CyHX3Setting setting in m_configSettings)
            {
                int number = CyCommonLib.MakeNumber(EditorValue(setting.Settingname), setting.Size, setting.Bits);
                for (int i = 0; i < setting.Size; i++)
                {
                    // Bytes are ORed in, so settings that share a byte under different bits
                    // combine. The low byte comes first: 0x1234 with size 2 writes 0x34, then
                    // 0x12.
                    image[int.Parse(setting.Offset) + i] |= (byte)(number >> (8 * i));
                }
            }
            configurationBytes = end - 5;
            return image;
        }

        private void m_programConfigurationMenuItem_Click(object sender, EventArgs e)
        {
            if (!DeviceChosen())
            {
                return;
            }
            long configurationBytes;
            byte[] image = BuildConfigurationImage(out configurationBytes);
            // The length passed is the header plus the data, 10 in the example, not the padded
            // length of the array.
            long length = configurationBytes + 5;
            ShowResult("Configuration", m_hx3Lib.DownloadD4Format(ref image, ref length, I2C_PAGE_SIZE, I2C_CONFIGURATION));
        }

        private void m_programFirmwareAndConfigurationMenuItem_Click(object sender, EventArgs e)
        {
            if (!DeviceChosen() || !FirmwareLoaded())
            {
                return;
            }
            // A firmware image that already has its own configuration section is not combined with
            // the editors' image.
            if (m_firmware.ConfigSectionPresent)
            {
                m_messageManager.ShowStatusMessage("The firmware image already carries a configuration section; nothing was written.");
                return;
            }
            long configurationBytes;
            byte[] d4Image = BuildConfigurationImage(out configurationBytes);
            byte[] b0Image = m_firmware.Image;
            long b0Length = m_firmware.ImageLength;
            // m_efuseReader is set here: DeviceChosen passed, and a device is only set where a
            // reader is made for it.
            int deviceType = m_efuseReader.Is68PinDevice ? 68 : 88;
            // Unlike the configuration-only download, the D4 length passed here is the count of
            // configuration bytes, without the 5-byte header.
            ShowResult("Firmware + configuration", m_hx3Lib.DownloadB0D4Format(ref b0Image, ref d4Image,
                ref b0Length, ref configurationBytes, I2C_PAGE_SIZE, I2C_CONFIGURATION, deviceType));
        }

        #endregion Configuration
    }
}
