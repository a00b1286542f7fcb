/*
 * Loads a firmware image from a .bin or .hex file into a fixed 512 KB buffer and records its
 * sections in a twelve-slot int array: slot 1 counts sections, and from slot 2 onward pairs of
 * slots hold an address or mode followed by a length. The constructor picks the parser by file
 * extension and keeps its return as ExecutableCodeLength; any other extension leaves that at 0 and
 * the buffer all zeros. The .bin path checks a signature, walks length-prefixed records and
 * verifies a trailing word sum before copying the whole file into the buffer. The .hex path
 * decodes Intel HEX records and packs their data bytes from offset 4. Failures are reported
 * through the optional message manager and signalled by a zero or negative return.
 */
using System;
using System.IO;
using System.Windows;

namespace BlasterPlus
{
    /// <summary>
    /// Class that loads a firmware file and holds its image and section information.
    /// </summary>
    public class CyFirmwareFile
    {
        /// <summary>
        /// Binary file length representing maximum size of firmware image.
        /// </summary>
        private const int MEM_SIZE = 512 * 1024;

        /// <summary>
        /// Not referenced by any member of this class.
        /// </summary>
        private const int ROM_LEN = 8 * 1024;

        /// <summary>
        /// Sizes the section array: slot 0, slot 1, and five address-or-mode and length pairs in
        /// slots 2 to 11.
        /// </summary>
        private const int SIGNATURE_SIZE = 12;

        /// <summary>
        /// Local copy of firmware file name.
        /// </summary>
        private string m_firmwareFileName;

        /// <summary>
        /// Length of the loaded image.
        /// </summary>
        private long m_imageLength;

        /// <summary>
        /// size of firmware image.
        /// </summary>
        private int m_executableCodeLength;

        /// <summary>
        /// Slot 0 holds the byte sum of .hex data, slot 1 the section count, and each pair from
        /// slot 2 an address or mode followed by a byte length; the constructor allocates the array
        /// again.
        /// </summary>
        private int[] m_info = new int[SIGNATURE_SIZE];

        /// <summary>
        /// Always 512 KB long; ImageLength, not the array length, tells how much of it holds file
        /// data.
        /// </summary>
        private byte[] m_imageBuffer = new byte[MEM_SIZE];

        /// <summary>
        /// Set only by a .bin parse that passes its checksum, or by the CheckSum setter.
        /// </summary>
        private uint m_checkSum;
        
        private CyMessageManager m_messageManager;
        
        /// <summary>
        /// Filled only by the .bin parser, from one byte of the section whose mode is 0x20000000;
        /// it stays 0 otherwise.
        /// </summary>
        private int m_version;

        /// <summary>
        /// Constructor for CyFirmwareFile.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="messageManager"></param>
        public CyFirmwareFile(string fileName, CyMessageManager messageManager)
        {
            SetMessageManager(messageManager);
            m_info = new int[SIGNATURE_SIZE];
            m_imageBuffer = new byte[MEM_SIZE];
            m_firmwareFileName = fileName;

            // The extension match ignores case, so ".BIN" or ".HEX" is parsed too.
            if (m_firmwareFileName.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
            {
                // ParseBinFile returns the total section bytes on success, -1 for an oversize
                // file, -2 for a bad signature, and 0 for a checksum mismatch or any exception.
                m_executableCodeLength = ParseBinFile();
            }

            if (m_firmwareFileName.EndsWith(".hex", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Only FormatException, raised by HexStringToInt, is caught here; an exception
                    // from opening or reading the file propagates out of the constructor.
                    m_executableCodeLength = ParseHexFile();
                }
                catch (FormatException)
                {
                    if (m_messageManager != null)
                    {
                        m_messageManager.ShowStatusMessage("Invalid hex file.");
                    }
                    // -1 marks a hex field that failed to parse, the same value ParseHexFile
                    // returns for a malformed line.
                    m_executableCodeLength = -1;
                }
            }
        }

        /// <summary>
        /// Convert HexString To Int
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private Int32 HexStringToInt(String str)
        {
            Int32 retValue;
            try
            {
                retValue = Convert.ToInt32(str, 16);
            }
            catch (Exception)
            {
                // A bad hex field resets the stored image length and fails the parse, so the
                // caller sees no image.
                m_imageLength = 0;
                // Wrapping every conversion error as FormatException is what lets the
                // constructor's single catch handle any bad field.
                throw new FormatException("Invalid hex field: " + str);
            }
            return retValue;
        }

        /// <summary>
        /// Method for processing binary file.
        /// </summary>
        /// <returns></returns>
        public int ParseBinFile()
        {
            int len = 0,
                idx = 0,
                status = 0,
                i = 0,
                j = 0,
                mode = 0;

            FileStream fs = null;
            m_version = 0; // - unknown at this point

            // Clearing both arrays lets a repeat call start from zeros instead of mixing in an
            // earlier parse.
            for (i = 0; i < SIGNATURE_SIZE; ++i)
            {
                m_info[i] = 0;
            }

            for (i = 0; i < m_imageBuffer.Length; ++i)
            {
                m_imageBuffer[i] = 0;
            }

            try
            {
                fs = File.Open(m_firmwareFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // A file longer than the 512 KB buffer is rejected before anything is read; a file
                // of exactly 512 KB is allowed.
                if (fs.Length > MEM_SIZE)
                {
                    fs.Close();
                    if (m_messageManager != null)
                    {
                        m_messageManager.ShowStatusMessage(
                          "Invalid binary file size. Could not open the file for processing.");
                    }
                    return -1;
                }
                using (BinaryReader sr = new BinaryReader(fs))
                {
                    // Only the first two bytes are tested; a file shorter than two bytes throws on
                    // the index and ends in the catch, returning 0.
                    byte[] signature = sr.ReadBytes(4);
                    if (signature[0] != 'C' || signature[1] != 'Y')
                    {
                        fs.Close();
                        if (m_messageManager != null)
                        {
                            m_messageManager.ShowStatusMessage("File contents are invalid. File signature is invalid.");
                        }
                        return -2;
                    }

                    idx = 2;
                    mode = 0;
                    int ni = 0;

                    // These four bytes are overwritten anyway when the whole file is copied in
                    // after the checksum passes.
                    for (ni = 0; ni < 4; ++ni)
                    {
                        m_imageBuffer[ni] = signature[ni];
                    }

                    UInt32 sum = 0;

                    while (true)
                    {
                        // The count rises once per record, including the zero-length terminator,
                        // so two sections leave slot 1 at 3.
                        ++m_info[1];
                        len = sr.ReadInt32();
                        mode = sr.ReadInt32();
                        // Each record takes two slots starting at 2; a sixth record, counting the
                        // terminator, indexes past slot 11 and ends in the catch with 0.
                        m_info[idx++] = mode;
                        // The header length counts 32-bit words; shifting left by 2 turns it into
                        // bytes, so 0x100 words become 1024 bytes.
                        len = len << 2;
                        m_info[idx++] = len;
                        if (len == 0)
                        {
                            break;
                        }
                        // status sums the byte lengths of all sections and is the value returned
                        // on success.
                        status = status + len;

                        byte[] data = sr.ReadBytes(len);

                        // UDDT
                        if (mode == 0x20000000)
                        {
                            // The version comes from byte 32 of that section's data; a section
                            // shorter than 33 bytes throws and ends in the catch.
                            m_version = data[32];
                        }

                        // The checksum adds each 4-byte word of the data in machine byte order;
                        // words 1, 2 and 3 give 6.
                        for (j = 0; j < len; j += 4)
                        {
                            sum = sum + (uint)BitConverter.ToInt32(data, j);
                        }
                    }

                    // The stored checksum is the uint that directly follows the zero-length
                    // terminating record.
                    uint rdSum = sr.ReadUInt32();
                    if (sum != rdSum)
                    {
                        fs.Close();
                        if (m_messageManager != null)
                        {
                            m_messageManager.ShowStatusMessage("Failed to load file due to checksum error.");
                        }
                        // A mismatch returns 0 without updating ImageLength or CheckSum.
                        return 0;
                    }

                    sr.BaseStream.Seek(0, SeekOrigin.Begin);
                    // The entire file, headers and checksum included, is copied from offset 0, so
                    // Image mirrors the file's bytes.
                    sr.BaseStream.Read(m_imageBuffer, 0, (int)sr.BaseStream.Length);

                    m_checkSum = rdSum;
                    // ImageLength is the full file length, not just the section bytes returned in
                    // status.
                    m_imageLength = sr.BaseStream.Length;
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // The catch covers reading past the end of a truncated file as well as index
                // errors, and closes the stream before reporting.
                if (fs != null)
                {
                    fs.Close();
                }
                if (m_messageManager != null)
                {
                    m_messageManager.ShowStatusMessage("Error during parsing firmware file.");
                    m_messageManager.MakeLogEntry("EXCEPTION:", ex.ToString());
                }
                return 0;
            }

            return status;
        }
        
        /// <summary>
        /// Method for processing hex file.
        /// </summary>
        /// <returns></returns>
        private int ParseHexFile()
        {
            int i;
            Int32 status = 0;
            int row = 0;
            int totalLength = 0;
            // Data bytes are packed from offset 4, leaving the first four buffer bytes zero, so
            // ImageLength ends 4 above the data total.
            int dataLength = 4;
            for (i = 0; i < SIGNATURE_SIZE; i++)
            {
                m_info[i] = 0;
            }
            int address, lineLength, recType, idx;
            String lineStr = String.Empty;

            using (StreamReader residentFile = new StreamReader(m_firmwareFileName))
            {
                // status becomes 1 after an address record, 2 once a data record has set the
                // section start, and 3 at the end-of-file record, which ends the loop; a file that
                // runs out of lines first fails with -1.
                while (status != 3)
                {
                    lineStr = residentFile.ReadLine();
                    // Nine characters cover the colon, byte count, address and record type.
                    if (lineStr == null || lineStr.Length < 9 || lineStr[0] != ':')
                    {
                        if (m_messageManager != null)
                        {
                            m_messageManager.ShowStatusMessage("Invalid hex file.");
                        }
                        return -1;
                    }

                    // The byte count comes from characters 1-2 and the 16-bit address from
                    // characters 3-6.
                    lineLength = HexStringToInt(lineStr.Substring(1, 2));
                    address = HexStringToInt(lineStr.Substring(3, 4));
                    // Only the low digit of the two-digit type field at characters 7-8 is read, so
                    // type 04 is seen as 4.
                    recType = HexStringToInt(lineStr.Substring(8, 1));

                    // Start of new processing group
                    if (recType == 4)
                    {
                        // Row advances by 2, so it must be at most 8 for both the new address slot
                        // and its length slot to fit; the four address digits need thirteen
                        // characters.
                        if (row + 3 >= SIGNATURE_SIZE || lineStr.Length < 13)
                        {
                            if (m_messageManager != null)
                            {
                                m_messageManager.ShowStatusMessage("Invalid hex file.");
                            }
                            return -1;
                        }

                        // New processing group
                        row += 2;
                        // The four data digits form the upper 16 bits of later addresses, so 0001
                        // becomes 0x00010000.
                        m_info[row] = HexStringToInt(lineStr.Substring(9, 4));
                        m_info[row] = m_info[row] << 16;
                        status = 1;
                        continue;
                    }

                    if (recType == 0)
                    {
                        if (lineStr.Length < 9 + lineLength * 2)
                        {
                            if (m_messageManager != null)
                            {
                                m_messageManager.ShowStatusMessage("Invalid hex file.");
                            }
                            return -1;
                        }

                        // Opens the first pair at slot 2, so this section is counted and its start
                        // address is recorded.
                        if (row == 0)
                        {
                            // Data before any extended address record lies in the first 64 KB.
                            row = 2;
                            status = 1;
                        }

                        if (status == 1)
                        {
                            // Only the first data record of a group adds its 16-bit address, so
                            // after 0001 and a record at 2000 the section starts at 0x00012000;
                            // later records add only to the length, and their bytes are appended
                            // in file order whatever their address.
                            m_info[row] += address;
                            status = 2;
                            ++m_info[1];
                        }
                        m_info[row + 1] += lineLength;

                        // Rejects a section over 512 KB, any record length whose low two bits are
                        // both set (3, 7, 11 and so on), and data that would run past the buffer.
                        if (m_info[row + 1] > MEM_SIZE || ((lineLength & 0x03) == 3) ||
                            dataLength + lineLength > m_imageBuffer.Length)
                        {
                            if (m_messageManager != null)
                            {
                                m_messageManager.ShowStatusMessage("Invalid hex file length. File could not be opened.");
                            }
                            return -2;
                        }

                        idx = dataLength;
                        for (i = 0; i < lineLength; i++)
                        {
                            // Each pair of hex characters after the type field becomes one byte;
                            // with count 02 and data 1A2B, the buffer gets 0x1A then 0x2B.
                            m_imageBuffer[dataLength++] = (byte)((HexStringToInt(lineStr.Substring(9 + i * 2, 2))) & 0xFF);
                        }

                        i = 0;
                        // Adds every byte of the record into slot 0.
                        while (i < lineLength)
                        {
                            // Byte values add as ints, so 0x1A and 0x2B add 69 to slot 0.
                            m_info[0] += m_imageBuffer[idx];
                            ++i;
                            ++idx;
                        }
                        // totalLength counts only data bytes and is what a successful parse
                        // returns.
                        totalLength += lineLength;
                        continue;
                    }

                    // End of processing group
                    if (recType == 5)
                    {
                        // The record's four data bytes are the 32-bit start address.
                        if (row + 2 >= SIGNATURE_SIZE || lineStr.Length < 17)
                        {
                            if (m_messageManager != null)
                            {
                                m_messageManager.ShowStatusMessage("Invalid hex file.");
                            }
                            return -1;
                        }

                        // The start address takes a new pair whose length slot stays 0; the guard
                        // keeps the new slot within slot 11.
                        row = row + 2;
                        // The eight data digits give the full 32-bit address, so 00003000 gives
                        // 0x3000.
                        m_info[row] = HexStringToInt(lineStr.Substring(9, 8));
                        ++m_info[1];
                        continue;
                    }

                    // EOF
                    if (recType == 1)
                    {
                        // Setting status to 3 ends the loop after this record, so any lines after
                        // it are not read.
                        status = 3;
                        continue;
                    }

                    if (m_messageManager != null)
                    {
                        m_messageManager.ShowStatusMessage("Unexpected hex file record type encountered");
                    }

                    // Any other record type, such as 2 or 3, stops the parse with -3.
                    return -3;
                }
            }
            // ImageLength counts the 4-byte lead plus every data byte.
            m_imageLength = dataLength;
            return totalLength;
        }

        /// <summary>
        /// Gets image of CyFirmwareFile.
        /// </summary>
        public byte[] Image
        {
            get
            {
                // Returns the buffer itself, so changes made through it alter this object's image;
                // its length is always 512 KB.
                return m_imageBuffer;
            }
        }

        /// <summary>
        /// Gets image length of CyFirmwareFile.
        /// </summary>
        public long ImageLength
        {
            get
            {
                return m_imageLength;
            }
        }

        /// <summary>
        /// Gets the code length that parsing found: the section bytes of a .bin file or the data
        /// bytes of a .hex file; 0 or less when the file failed its checks.
        /// </summary>
        public int ExecutableCodeLength
        {
            get
            {
                return m_executableCodeLength;
            }
        }

        /// <summary>
        /// Gets information of CyFirmwareFile.
        /// </summary>
        public int[] Information
        {
            get
            {
                // Returns the live section array, not a copy.
                return m_info;
            }
        }

        /// <summary>
        /// Gets or sets checksum of CyFirmwareFile.
        /// </summary>
        public uint CheckSum
        {
            set
            {
                // Overwrites the checksum read from the file.
                m_checkSum = value;
            }
            get
            {
                return m_checkSum;
            }
        }

        /// <summary>
        /// Gets version of CyFirmwareFile.
        /// </summary>
        public int Version
        {
            get
            {
                return m_version;
            }
        }
        
        /// <summary>
        /// Gets value at location or maps the location values to 
        /// the firmware image variable. Equivalent to [].
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public byte valueAt(int location)
        {
            // Reads straight from the buffer; a location outside 0 to 524287 throws
            // IndexOutOfRangeException.
            return Image[location];
        }

        internal void SetMessageManager(CyMessageManager messageManager)
        {
            // A null manager is allowed, since every message call checks for null first.
            m_messageManager = messageManager;
        }
        
        public bool ConfigSectionPresent
        {
            get
            {
                // Every slot is compared, including slot 0, the count in slot 1 and the length
                // slots, not just the address-or-mode slots.
                for (int i = 0; i < m_info.Length; ++i)
                {
                    if (m_info[i] == CyHX3Lib.FW_CONFIG_SECTION)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
