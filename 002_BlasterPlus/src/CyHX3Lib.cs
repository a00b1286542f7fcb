/*
 * Drives an HX3 hub through vendor requests on a CyUSB control endpoint and builds EEPROM
 * operations on top of them. These are page-wise I2C writes with read-back compare, page-wise
 * reads, erasing, header-based format detection and image downloads. Device must be assigned
 * first, because without it SendVendorCommand returns false and every operation built on it fails.
 * Problems are reported through the optional message manager, and most operations return SUCCESS
 * (1) or 0. DownloadB0D4Format merges a firmware image and a configuration image into one image
 * with a recomputed trailer word before writing it.
 */
using System;
using System.Text;
using CyUSB;

namespace BlasterPlus
{
    public class CyHX3Lib
    {

        #region DLL Declaration

        const int CY_TIMEOUT = 1000;        // 1 second timeout

        /// <summary>
        /// ROM, RAM and MMIO accesses share request code 0xA0. Callers here choose the target only
        /// through wValue and wIndex.
        /// </summary>
        public const int VND_CMD_ROM_ACCESS = 0xA0;
        public const int VND_CMD_RAM_ACCESS = 0xA0;
        public const int VND_CMD_MMIO_ACCESS = 0xA0;
        public const int VND_CMD_I2C_ACCESS = 0xA9;
        /// <summary>
        /// FIRMWARE and CONFIG are compared with byte 3 of an image or of the EEPROM header to tell
        /// the formats apart.
        /// </summary>
        public const int FIRMWARE = 0xB0;
        public const int CONFIG = 0xD4;
        public const int FIRMWARE_WITH_CONFIG = 0xB1;
        public const int FW_CONFIG_SECTION = 0x20003C00;
        /// <summary>
        /// Returned by GetEEPROMContentFormat when byte 3 matches neither FIRMWARE nor CONFIG.
        /// </summary>
        public const int BLANK_EEPROM = 2;
        public const int SUCCESS = 1;
        public const int FAIL = 0;
        /// <summary>
        /// A bad B0 (firmware) image gives INVALID_B0_FORMAT and a bad D4 (configuration) image
        /// gives INVALID_D4_FORMAT.
        /// </summary>
        public const int INVALID_B0_FORMAT = -1;
        public const int INVALID_D4_FORMAT = -2;

        /// <summary>
        /// Compared with the deviceType argument of DownloadB0D4Format.
        /// </summary>
        private const int DEVICE_88 = 0x58;
        private const int DEVICE_68 = 0x44;

        /// <summary>
        /// Fetched again from the device on every request, so it never refers to a previously
        /// assigned device.
        /// </summary>
        private CyControlEndPoint m_controlEndpt;
        private CyUSBDevice m_device;
        private CyMessageManager m_messageManager;

        #endregion DLL Declaration

        #region Public Methods

        public CyHX3Lib(CyMessageManager messageManager)
        {
            m_messageManager = messageManager;
        }

        /// <summary>
        /// Uses the trimmed friendly name. When that is empty, it falls back to the path text from
        /// "usb" up to, but not including, "{". It then appends VID and PID as four uppercase hex
        /// digits, e.g. " [VID&amp;PID : 1234&amp;5678]". No device, or a path lacking those
        /// markers (Substring then throws), gives "".
        /// </summary>
        public string DeviceName
        {
            get
            {
                try
                {
                    if (m_device == null)
                    {
                        return "";
                    }

                    string name = m_device.FriendlyName.Trim();

                    if (name == "")
                    {
                        int spos = m_device.Path.IndexOf("usb");
                        name = m_device.Path.Substring(spos, (m_device.Path.IndexOf("{") - spos));
                    }

                    name += " [VID&PID : " + m_device.VendorID.ToString("X4") + "&" +
                            m_device.ProductID.ToString("X4") +"]";

                    return name;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// The setter does not validate. Assigning null stops all transfers.
        /// </summary>
        public CyUSBDevice Device
        {
            get { return m_device; }
            set { m_device = value; }
        }

        /// <summary>
        /// Sets up a vendor request to the device with the given direction, request code, wValue
        /// and wIndex, and transfers length bytes to or from buf. length and buf are passed by ref
        /// straight to XferData, so callers see whatever it writes back.
        /// </summary>
        public bool SendVendorCommand(bool IsOutput, byte ReqCode, UInt16 wValue, UInt16 wIndex, ref int length, ref byte[] buf)
        {
            if (m_device != null)
            {
                m_controlEndpt = m_device.ControlEndPt;
                m_controlEndpt.TimeOut = CY_TIMEOUT;

                m_controlEndpt.Target = CyConst.TGT_DEVICE;
                m_controlEndpt.ReqType = CyConst.REQ_VENDOR;
                if (IsOutput == true)
                {
                    m_controlEndpt.Direction = CyConst.DIR_TO_DEVICE;
                }
                else
                {
                    m_controlEndpt.Direction = CyConst.DIR_FROM_DEVICE;
                }

                m_controlEndpt.ReqCode = ReqCode;

                m_controlEndpt.Value = wValue;
                m_controlEndpt.Index = wIndex;

                return m_controlEndpt.XferData(ref buf, ref length);
            }
            return false;
        }

        /// <summary>
        /// Sends a zero-length OUT request 0xA9 with the configuration word as wValue. Every I2C
        /// operation here starts with it, and the error messages show the word's high byte as the
        /// EEPROM's I2C address.
        /// </summary>
        public Boolean I2CInit(UInt16 i2cDevicesetting)
        {
            byte[] buf = new byte[2];
            int length = 0;
            return SendVendorCommand(true, VND_CMD_I2C_ACCESS, i2cDevicesetting, 0, ref length, ref buf);
        }

        /// <summary>
        /// Writes buf in writePageSize chunks, with each chunk's offset in wValue. Each chunk is
        /// read back and compared before the next one. With a length of 100 and a page of 64, pages
        /// go to offsets 0 and 64, and the second page copies 36 bytes. Any failed write, read or
        /// mismatch returns 0 at once.
        /// </summary>
        public int I2CWrite(ref byte[] buf, ref long length, int writePageSize,
                            int readPageSize, UInt16 i2cConfiguration)
        {
            // The read page is clamped to the write page, so a read-back never asks for more than
            // was written. The read buffer is sized after the clamp.
            if (writePageSize < readPageSize)
            {
                readPageSize = writePageSize;
            }
            byte[] I2CWriteData = new byte[writePageSize];
            byte[] I2CReadData = new byte[readPageSize];
            if (I2CInit(i2cConfiguration))
            {
                for (int i = 0; i < length; i += writePageSize)
                {
                    UInt16 address = (UInt16)((i) & (0xFFFF));

                    for (int j = 0; j < writePageSize && (address + j) < length; j++)
                    {
                        I2CWriteData[j] = buf[address + j];
                    }

                    if (!SendVendorCommand(true, VND_CMD_I2C_ACCESS, address, 0,
                                            ref writePageSize, ref I2CWriteData))
                    {
                        if (m_messageManager != null)
                            m_messageManager.ShowStatusMessage("Failed access EEPROM at I2C address provided. " +
                                                                "Check if EEPROM is connected at  0x" + 
                                                                (i2cConfiguration >>8).ToString("X2") + ".");
                        return 0;
                    }

                    if (!SendVendorCommand(false, VND_CMD_I2C_ACCESS, address, 0,
                                                            ref readPageSize, ref I2CReadData))
                    {
                        if (m_messageManager != null)
                            m_messageManager.ShowStatusMessage("Failed to read from EEPROM. Check if EEPROM is connected at  0x" +
                                                                (i2cConfiguration >> 8).ToString("X2") + ".");
                        return 0;
                    }

                    // Only the first readPageSize bytes of each page are compared. With a write
                    // page of 64 and a read page of 8, 8 of every 64 bytes are checked.
                    for (int j = 0; j < readPageSize && (address + j) < length; j++)
                    {
                        if (I2CWriteData[j] !=  I2CReadData[j])
                        {
                            if (m_messageManager != null)
                                m_messageManager.ShowStatusMessage("Failed to read and compare from EEPROM. Check if EEPROM is connected at  0x" +
                                                                    (i2cConfiguration >> 8).ToString("X2") + ".");
                            return 0;
                        }
                    }
                }
            }
            else
            {
                if (m_messageManager != null)
                    m_messageManager.ShowStatusMessage("Failed to communicate with EEPROM.");
                return 0;
            }

            return SUCCESS;
        }

        /// <summary>
        /// The device is always asked for a full page. The final copy is cut to the remaining
        /// length, and bytes land at their offset from startAddress, so buf needs at least length
        /// bytes. For length 5 and page 0x40, one 64-byte read copies 5 bytes.
        /// </summary>
        public int I2CRead(ref byte[] buf, ref long length, long startAddress, int pageSize, 
                            ushort i2cConfiguration)
        {
            byte[] I2CData = new byte[pageSize];

            if (I2CInit(i2cConfiguration))
            {
                for (int i = 0; i < length; i += pageSize)
                {
                    UInt16 address = (UInt16)(((startAddress + i) & (0xFFFF)));

                    if (!SendVendorCommand(false, VND_CMD_I2C_ACCESS, address, 0,
                                                            ref pageSize, ref I2CData))
                    {
                        if (m_messageManager != null)
                            m_messageManager.ShowStatusMessage("Failed to read from EEPROM. Check if EEPROM is connected at  0x" +
                                                                (i2cConfiguration >> 8).ToString("X2") + ".");
                        return 0;
                    }

                    if ((length - i) < pageSize)
                    {
                        pageSize = (int)(length - i);
                    }

                    for (int j = 0; j < pageSize; j++)
                    {
                        buf[address + j - startAddress] = I2CData[j];
                    }
                }
            }
            else
            {
                if (m_messageManager != null)
                    m_messageManager.ShowStatusMessage("Failed to communicate with EEPROM.");
                return 0;
            }

            return SUCCESS;
        }

        public int I2CRead(ref byte[] buf, ref long length, int pageSize,
                            ushort i2cConfiguration)
        {
            return I2CRead(ref buf, ref length, 0, pageSize, i2cConfiguration);
        }

        /// <summary>
        /// Writes eight zero bytes at EEPROM offset 0. Byte 3 then reads as 0, so
        /// GetEEPROMContentFormat reports BLANK_EEPROM afterwards.
        /// </summary>
        public int EEPROMErase(ushort i2cConfiguration)
        {
            int length;
            byte[] buf = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            if (I2CInit(i2cConfiguration))
            {
                length = 8;
                if (!SendVendorCommand(true, VND_CMD_I2C_ACCESS, 0, 0, ref length, ref buf))
                {
                    if (m_messageManager != null)
                        m_messageManager.ShowError("Failed to erase EEPROM.");
                    return 0;
                }
            }
            else
            {
                if (m_messageManager != null)
                    m_messageManager.ShowStatusMessage("Failed to communicate with EEPROM.");

                return 0;
            }

            return SUCCESS;
        }

        /// <summary>
        /// Reads version.Length bytes using wValue 0x20 and wIndex 0.
        /// </summary>
        public int GetVersion(ref byte[] version, ushort i2cConfiguration)
        {
            int length = version.Length;
            if (SendVendorCommand(false, VND_CMD_MMIO_ACCESS, 0x20, 0, ref length, ref version))
            {
                return SUCCESS;
            }

            return FAIL;
        }

        /// <summary>
        /// wValue 0x0018 and wIndex 0x4003 address 0x40030018, by the same low/high split used for
        /// memory reads.
        /// </summary>
        internal int GetPackageInfo(ref byte[] packageinfo, ushort i2cConfiguration)
        {
            int length = packageinfo.Length;
            if (SendVendorCommand(false, VND_CMD_MMIO_ACCESS, 0x18, 0x4003, ref length, ref packageinfo))
            {
                return SUCCESS;
            }

            return FAIL;
        }

        public int GetSignature(ref byte[] signature, ushort i2cConfiguration)
        {
            return SUCCESS;
        }

        /// <summary>
        /// Reads the first 5 EEPROM bytes and decides by byte 3. Byte 3 equal to 0xB0 sets format
        /// to FIRMWARE. A blank or failed read leaves format unchanged.
        /// </summary>
        public int GetEEPROMContentFormat(ref byte format, ushort i2cConfiguration)
        {
            long length = 5;
            byte[] readData = new byte[length];

            if (I2CRead(ref readData, ref length, 0x40, i2cConfiguration) == SUCCESS)
            {
                if (readData[3] == FIRMWARE)
                {
                    format = FIRMWARE;
                }
                else if (readData[3] == CONFIG)
                {
                    format = CONFIG;
                }
                else
                {
                    return BLANK_EEPROM;
                }
            }
            else
            {
                return FAIL;
            }

            return SUCCESS;
        }

        /// <summary>
        /// wValue 0x8088 and wIndex 0x4001 address 0x40018088, and the level count is taken from
        /// the first returned byte.
        /// </summary>
        public int GetHubLevel(ref int hubLevels)
        {
            int length = 4;
            byte[] data = new byte[4];
            // When the request fails the result is FAIL and hubLevels keeps its incoming value.
            if (SendVendorCommand(false, VND_CMD_MMIO_ACCESS, 0x8088, 0x4001, ref length, ref data))
            {
                hubLevels = data[0];
                return SUCCESS;
            }
            return FAIL;
        }

        public int I2CMode(ref int mode)
        {
            return SUCCESS;
        }

        /// <summary>
        /// A failed EEPROM read returns FAIL rather than BLANK_EEPROM, so it counts as not blank.
        /// </summary>
        public bool IsBlankEEPROM(ushort i2cConfiguration)
        {
            byte format = FIRMWARE;
            if (GetEEPROMContentFormat(ref format, i2cConfiguration) == BLANK_EEPROM)
                return true;
            return false;
        }

        /// <summary>
        /// The image is written only if its byte 3 is CONFIG. Read-back compares use 8-byte pages,
        /// and the elapsed time is reported in whole seconds.
        /// </summary>
        public int DownloadD4Format(ref byte[] d4image, ref long length, 
            int  i2cPageSize, ushort i2cConfiguration)
        {
            if (d4image[3] != CONFIG)
            {
                // This is not right image.
                return INVALID_D4_FORMAT;
            }

            // Download the image.
            DateTime start = DateTime.Now;
            int status = I2CWrite(ref d4image, ref length, i2cPageSize, 8, i2cConfiguration);
            DateTime end = DateTime.Now;
            if (m_messageManager != null)
                m_messageManager.ShowStatusMessage("Downloaded completed in " + (int)(end - start).TotalSeconds + " seconds.");
            return status;
        }

        /// <summary>
        /// Same as the D4 download, but it requires byte 3 to be FIRMWARE.
        /// </summary>
        public int DownloadB0Format(ref byte[] b0image, ref long length,
            int i2cPageSize, ushort i2cConfiguration)
        {
            if (b0image[3] != FIRMWARE)
            {
                // This is not right image.
                return INVALID_B0_FORMAT;
            }

            // Download the image.
            DateTime start = DateTime.Now;
            int status =  I2CWrite(ref b0image, ref length, i2cPageSize, 8, i2cConfiguration);
            DateTime end = DateTime.Now;
            if (m_messageManager != null)
                m_messageManager.ShowStatusMessage("Downloaded completed in " + (int)(end - start).TotalSeconds + " seconds.");
            return status;
        }

        /// <summary>
        /// Both images need a correct byte 3. The merged image holds the B0 image without its last
        /// three words, then the config word count and section address, then the config bytes, then
        /// the three trailer words. d4image must hold at least 5 + configSize rounded up to 4
        /// bytes, and never fewer than 40.
        /// </summary>
        public int DownloadB0D4Format(ref byte[] b0image, ref byte[] d4image, 
            ref long b0length, ref long d4length, 
            int i2cPageSize, ushort i2cConfiguration, int deviceType)
        {
            if (b0image[3] != FIRMWARE)
            {
                // This is not right image.
                return INVALID_B0_FORMAT;
            }

            if (d4image[3] != CONFIG)
            {
                // This is not right image.
                return INVALID_D4_FORMAT;
            }

            // Puts the low two bits of the configuration word into bits 5:4 of B0 byte 2. Low bits
            // of 2 give 0x20.
            byte i2cPageDev = (byte)((i2cConfiguration & 0x3) << 4);
            b0image[2] = (byte)(b0image[2] & 0xCF);
            b0image[2] |= i2cPageDev;

            long configSize = 0;
            // Config sections shorter than 40 bytes are padded to 40, so the word count is never
            // below 10.
            if(d4length <= 40)
            {
                configSize = 40;
            }
            else
            {
                configSize = d4length;
            }
            // Since Config Section needs to be 32-bit aligned, add the padding.
            long binSize = b0length + configSize + 16;
            byte[] binImage = new byte[binSize];

            // Copy B0 except the checksum value.
            int index;
            for (index = 0; index < (b0length - 12); index++)
            {
                binImage[index] = b0image[index];
            }

            // Copy the checksum metadata from the B0 file
            UInt32 cs_LSB = BitConverter.ToUInt32(b0image, (int)(b0length - 12));
            UInt32 cs_MSB = BitConverter.ToUInt32(b0image, (int)(b0length - 8));
            UInt32 cs_addr = BitConverter.ToUInt32(b0image, (int)(b0length - 4));

            // The count is a long, so eight bytes are written. Their upper four bytes are
            // overwritten by the section address in the next loop.
            byte[] valueWriter = BitConverter.GetBytes((configSize + 3) / 4);
            for (index = 0; index < valueWriter.Length; index++)
            {
                binImage[((b0length - 12) + index)] = valueWriter[index];
            }

            valueWriter = BitConverter.GetBytes(FW_CONFIG_SECTION);
            for (index = 0; index < valueWriter.Length; index++)
            {
                binImage[((b0length - 8) + index)] = valueWriter[index];
            }

            // Config data starts where the last B0 trailer word was, so that word survives only in
            // cs_addr.
            long offset = b0length - 4;

            // Set up the option bytes of the configuration section.
            d4image[37] = 1;
            d4image[38] = (byte)d4length;
            d4image[39] = 22;

            // Both known device types copy byte 7 plus 2 into byte 35 and byte 8 into byte 36. Any
            // other deviceType leaves them alone.
            if (d4length < 40)
            {
                if (deviceType == DEVICE_68)
                {
                    d4image[35] = (byte)(d4image[7] + 2);
                    d4image[36] = d4image[8];
                }

                else if (deviceType == DEVICE_88)
                {
                    d4image[35] = (byte)(d4image[7] + 2);
                    d4image[36] = d4image[8];
                }
            }

            for (index = 0; index < (configSize + 3) / 4 * 4; index++)
            {
                binImage[offset++] = d4image[5 + index];
            }

            valueWriter = BitConverter.GetBytes(cs_LSB);
            for (index = 0; index < valueWriter.Length; index++)
            {
                binImage[offset++] = valueWriter[index];
            }

            valueWriter = BitConverter.GetBytes(cs_MSB);
            for (index = 0; index < valueWriter.Length; index++)
            {
                binImage[offset++] = valueWriter[index];
            }

            // The last trailer word is recomputed as cs_addr plus every little-endian 32-bit word
            // of the copied config bytes, wrapping modulo 2^32. For example, 0x100 plus words 1
            // and 2 gives 0x103.
            UInt32 checksum = cs_addr;
            for (index = 0; index < (configSize + 3) / 4 * 4; index += 4)
            {
                checksum += BitConverter.ToUInt32(d4image, 5 + index);
            }


            valueWriter = BitConverter.GetBytes(checksum);
            for (index = 0; index < valueWriter.Length; index++)
            {
                binImage[offset++] = valueWriter[index];
            }

            // Download the image.
            return I2CWrite(ref binImage, ref offset, i2cPageSize, 8, i2cConfiguration);
        }

        #endregion Public Methods 
    }
}
