/*
 * Reads the first 32 E-FUSE locations of an HX3 hub over USB vendor requests and decodes named
 * settings from them. For each address, CyHxReadEFUSE writes a read-start command word to a GCTL
 * register, reads the register back once, requires the valid bit, then writes the valid-bit form
 * of the command. Settings are looked up in an XML tree of "Setting" elements, each giving a name,
 * byte offset, bit field and access code. EFUSE_VALID, DID, PID and the pin-count properties read
 * the array that CyHxReadEFUSE fills, so they see zeros until it has run.
 */
using System.Xml.Linq;
using System.Linq;
using System;
using System.Collections.Generic;

namespace BlasterPlus
{
    public class CyHX3EFUSEReader
    {
        #region Constants

        // GCTL registers to write E-FUSE address.
        private const uint cCY_HX3_GCTL_EFUSE_RD = 0x400300C0;
        private const uint cCY_HX3_GCTL_EFUSE_WR = 0x400300C4;

        private const uint cGCTL_WR_ADDRESS_POS   =    23;
        private const uint cGCTL_WR_ADDRESS_BYTE_POS   =  26;
        private const uint cGCTL_WR_PROGRAM_POS   =    19;
        private const uint cGCTL_WR_PROGRAM       =     (1<<(int)cGCTL_WR_PROGRAM_POS);
        private const uint cGCTL_PGM_PULSE_WIDTH_OVERRIDE    =   (0x600);

        /// <summary>
        /// A read command word holds an enable flag in bit 31, the fuse address from bit 16 upward,
        /// and the start flag (bit 8) or valid flag (bit 9).
        /// </summary>
        private const uint cGCTL_ENABLE         =     (0x80000000);
        private const uint cGCTL_RD_START       =     (1<<8);
        private const uint cGCTL_RD_VALID       =     (1<<9);
        private const uint cGCTL_RD_ADDRESS_POS =     16;

        /// <summary>
        /// These access codes are compared with a setting's "access" attribute. GetEFUSEValue
        /// reports "SC" when a lookup fails, and IsEFUSESetField and IsEFUSEClearField test for "S"
        /// and "C".
        /// </summary>
        private const string SET_CLEAR_FIELD = "SC";
        private const string SET_FIELD = "S";
        private const string CLEAR_FIELD = "C";

        #endregion Constants

        CyHX3Lib m_hx3lib;
        CyMessageManager m_messageManager;
        /// <summary>
        /// Has 256 entries, but only indexes 0 to 31 are ever written. Each written entry ends up
        /// holding the whole 32-bit register readback, so readers mask it with 0xFF.
        /// </summary>
        uint[] m_efuseData;
        XElement m_efuseSettings;

        #region Public API

        /// <summary>
        /// Returns 256 bytes, each the low 8 bits of one entry. Only the first 32 bytes can be
        /// non-zero.
        /// </summary>
        public byte[] EFUSEData
        {
            get 
            {
                byte[] data = new byte[m_efuseData.Length];
                for (int i = 0; i < m_efuseData.Length; i++)
                {
                    data[i] = (byte)(m_efuseData[i] & 0xFF);
                }
                return data;
            }
        }

        /// <summary>
        /// Does no device I/O. The fuse buffer starts zeroed, so EFUSE_VALID is false until a
        /// successful read.
        /// </summary>
        public CyHX3EFUSEReader(CyHX3Lib hx3lib, XElement efuseSettings, 
                                    CyMessageManager messageManager)
        {
            this.m_hx3lib = hx3lib;
            this.m_messageManager = messageManager;
            this.m_efuseData = new uint[256];
            this.m_efuseSettings = efuseSettings;
        }

        /// <summary>
        /// Builds a read-start command word. For example, address 14 gives 0x80000000 | 0x000E0000
        /// | 0x100 = 0x800E0100.
        /// </summary>
        private uint mEFUSE_RD_ADD(uint i)
        {
            return (cGCTL_ENABLE | (i << (int)cGCTL_RD_ADDRESS_POS) | cGCTL_RD_START);
        }
        
        /// <summary>
        /// Same layout as the read-start word, but with bit 9 in place of bit 8. Address 14 gives
        /// 0x800E0200.
        /// </summary>
        private uint mEFUSE_RD_VLD(uint i)
        {
            return (cGCTL_ENABLE | (i << (int)cGCTL_RD_ADDRESS_POS) | cGCTL_RD_VALID);
        }

        private uint mEFUSE_WR_ADD(uint i)
        {
            return (cGCTL_ENABLE | (i << (int)cGCTL_WR_ADDRESS_POS) | cGCTL_WR_PROGRAM |
                    0x511);
        }



        /// <summary>
        /// Issues a device-to-host request with code 0xA0, carrying the low 16 address bits in
        /// wValue and the high 16 bits in wIndex. For 0x400300C0 that is wValue 0x00C0 and wIndex
        /// 0x4003. The four returned bytes are assembled little-endian.
        /// </summary>
        private UInt32 CyHxReadMem(UInt32 addr)
        {
            int value = 0;

            int length = 4;
            byte[] data = new byte[4]; 
            m_hx3lib.SendVendorCommand(false,  CyHX3Lib.VND_CMD_ROM_ACCESS, 
                                       (ushort)addr, (ushort)(addr >> 16), 
                                       ref length, ref data); 
            value = data[0];
            value |= (data[1] << 8);
            value |= (data[2] << 16);
            value |= (data[3] << 24);
            return (UInt32)value ;
        }


        /// <summary>
        /// Sends the value as four little-endian bytes with the same address split as CyHxReadMem.
        /// 0x800E0100 is negative as an int, but the uint mask widens the value to long, so the top
        /// byte still comes out as 0x80.
        /// </summary>
        private bool CyHxWriteMem(UInt32 addr, ref int value)
        {
            int length = 4;
            byte[] data = new byte[4];
            data[0] = (byte)(value & 0xFF);
            data[1] = (byte)((value & 0xFF00) >> 8);
            data[2] = (byte)((value & 0xFF0000) >> 16);
            data[3] = (byte)((value & 0xFF000000) >> 24);
            return m_hx3lib.SendVendorCommand(true, CyHX3Lib.VND_CMD_ROM_ACCESS, 
                                        (ushort)addr, (ushort)(addr >> 16), ref length, ref data); 

        }

        /// <summary>
        /// Returns true only if all 32 addresses read back with the valid bit set and the
        /// EFUSE_VALID setting then decodes to 1. Any failed transfer or clear valid bit reports an
        /// error (when a message manager is present) and returns false. Entries already read stay
        /// filled, and later ones stay zero.
        /// </summary>
        public bool CyHxReadEFUSE()
        {
            UInt32 i;
            UInt32 temp;
            int gctl_config;
            
            temp = 0;

            // Clearing first keeps a failed or device-less call from leaving bytes from an earlier
            // read.
            for (i = 0; i < 32; i++)
            {
                m_efuseData[i] = 0;
            }

            if (m_hx3lib != null && m_hx3lib.Device != null)
            {
                for (i = 0; i < 32; i++)
                {
                    gctl_config = (int)mEFUSE_RD_ADD(i);

                    if (CyHxWriteMem(cCY_HX3_GCTL_EFUSE_RD, ref gctl_config) == false)
                    {
                        if (m_messageManager != null)
                        {
                            m_messageManager.ShowError("Failed while gathering device information...");
                        }
                        return false;
                    }

                    // The register is read only once per address, with no retry. A clear bit 9
                    // aborts the whole read.
                    temp = CyHxReadMem(cCY_HX3_GCTL_EFUSE_RD);

                    if ((temp & cGCTL_RD_VALID) == cGCTL_RD_VALID)
                    {
                        // Valid data...read
                        m_efuseData[i] = (byte)temp;   
                    }
                    else
                    {
                        if (m_messageManager != null)
                        {
                            m_messageManager.ShowError("Failed while gathering device information...");
                        }
                        return false;
                    }

                    // The valid-bit command for the same address is written before moving on to
                    // the next address.
                    gctl_config = (int)mEFUSE_RD_VLD(i);

                    if (CyHxWriteMem(cCY_HX3_GCTL_EFUSE_RD, ref gctl_config) == false)
                    {
                        if (m_messageManager != null)
                        {
                            m_messageManager.ShowError("Failed while gathering device information...");
                        }
                        return false;
                    }
                    // This overwrites the byte stored above with the full readback word, control
                    // bits included.
                    m_efuseData[i] = temp;
                }

                // Check if the E-FUSE content is marked valid...
                if (this.EFUSE_VALID)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Public API

        #region Private API

        /// <summary>
        /// Returns a setting only when exactly one descendant "Setting" element has the given name.
        /// No match or a duplicate name gives null, and so does a matched element that makes the
        /// CyEFUSESetting constructor throw.
        /// </summary>
        private CyEFUSESetting FindSetting(string settingName)
        {
            IEnumerable<XElement> settings = from setting in  
                                                m_efuseSettings.Descendants("Setting")
                                                where (setting.Attribute("name").Value 
                                                        == settingName) 
                                                select setting;

            if (settings.Count() == 1)
            {
                try
                {
                    return new CyEFUSESetting(settings.First());
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// On failure, value is left unchanged and access stays "SC". When CyCommonLib.BitCount of
        /// the bit field exceeds 8, the byte at Offset becomes the low byte and the next byte the
        /// high byte. For example, 0x06 at offset 2 and 0x65 at offset 3 give 0x6506. Otherwise the
        /// bit field is extracted from the single byte at Offset.
        /// </summary>
        public bool GetEFUSEValue(string settingName, ref int value, out string access)
        {
            access = SET_CLEAR_FIELD;
            
            CyEFUSESetting setting = FindSetting(settingName);

            if (setting == null)
            {
                return false;
            }

            if (CyCommonLib.BitCount(setting.Bits) > 8)
            {
                value = CyCommonLib.ExtractNumber((int)m_efuseData[setting.Offset] & 0xFF, "7:0");
                value = value | (CyCommonLib.ExtractNumber((int)m_efuseData[setting.Offset +1]
                                                    & 0xFF, "7:0") << 8);
            }
            else
            {
                value = CyCommonLib.ExtractNumber((int)m_efuseData[setting.Offset] & 0xFF, 
                                                    setting.Bits);
            }

            access = setting.Access;
            return true;
        }

        public bool IsEFUSESetField(string settingName)
        {
            CyEFUSESetting setting = FindSetting(settingName);
            if (setting == null)
            {
                return false;
            }
            return setting.Access.Equals(SET_FIELD);
        }

        public bool IsEFUSEClearField(string settingName)
        {
            CyEFUSESetting setting = FindSetting(settingName);
            if (setting == null)
            {
                return false;
            }

            return setting.Access.Equals(CLEAR_FIELD);
        }

        /// <summary>
        /// Both properties test bit 3 of byte 14. An invalid or unread fuse makes Is88PinDevice
        /// true and Is68PinDevice false, so exactly one of the two is true in every case.
        /// </summary>
        public bool Is68PinDevice
        {
            get { return ((EFUSE_VALID) && ((m_efuseData[14] & 0x08) == 0x08)); }
        }

        public bool Is88PinDevice
        {
            get { return ((EFUSE_VALID == false) || ((m_efuseData[14] & 0x08) == 0x00)); }
        }

        /// <summary>
        /// Searches the XML again on each access. The result is true only when the "EFUSE_VALID"
        /// setting exists and decodes to exactly 1.
        /// </summary>
        public bool EFUSE_VALID
        {
            get
            {
                int value = 0;
                string access;
                if (GetEFUSEValue("EFUSE_VALID", ref value,out access))
                {
                    if(value == 1)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Keeps bits 1:0 of byte 14, moves bit 3 to bit 4, and adds 0x5000. A byte of 0x0A gives
        /// 0x02 | 0x10 = 0x12, so the result is 0x5012.
        /// </summary>
        public int DID
        {
            get 
            {
                if (EFUSE_VALID)
                {
                    int did = (int)(m_efuseData[14] & 0x3);
                    if ((m_efuseData[14] & 0x08) != 0)
                        did = did | 0x10;
                    did += 0x5000;
                    return did;
                }
                return 0x5000;
            }
        }

        /// <summary>
        /// Byte 3 is the high byte and byte 2 the low byte, e.g. 0x65 and 0x06 give 0x6506. 68-pin
        /// parts return that value, and others return it plus 4 (0x650A). An invalid fuse gives the
        /// fixed 0x6506.
        /// </summary>
        public int PID
        {

            get 
            {
                if (EFUSE_VALID)
                {
                    int pid = (int)((m_efuseData[3] & 0xFF) << 8);
                    pid = pid | (int)(m_efuseData[2] & 0xFF);

                    if (Is68PinDevice)
                        return pid;
                    else
                        return (pid + 4);
                }
                return 0x6506;
            }
        }

        /// <summary>
        /// Follows PID's fallback, so it returns 0x6508 when the fuse is invalid.
        /// </summary>
        public int UHCPID
        {
            get { return PID + 2; }
        }

        #endregion Private API

    }

    /// <summary>
    /// Copies four attributes as strings. A missing attribute throws here, and FindSetting turns
    /// that into null.
    /// </summary>
    public class CyEFUSESetting
    {
        private string m_settingName;
        private string m_offset;
        private string m_bits;
        private string m_access;
        public CyEFUSESetting(XElement setting)
        {
            m_settingName = setting.Attribute("name").Value;
            m_offset = setting.Attribute("offset").Value;
            m_bits = setting.Attribute("bits").Value;
            m_access = setting.Attribute("access").Value;
        }

        public string Settingname
        {
            get
            {
                return m_settingName;
            }
        }

        /// <summary>
        /// Parsed with int.Parse on every access, so the attribute must be plain decimal text.
        /// Anything else throws here rather than in the constructor.
        /// </summary>
        public int Offset
        {
            get
            {
                return int.Parse(m_offset);
            }
        }
        public string Bits
        {
            get
            {
                return m_bits;
            }
        }

        public string Access
        {
            get
            {
                return m_access;
            }
        }
    }
}
