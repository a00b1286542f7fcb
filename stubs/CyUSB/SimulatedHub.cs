// Part of the stand-in for the vendor's USB library: simulated hub controllers that live as long
// as the process, each with its fuses, its memory-mapped registers and an I2C EEPROM.
using System;
using System.Collections.Generic;

namespace CyUSB
{
    internal class SimulatedHub
    {
        internal const ushort VENDOR_ID = 0x1209;

        private const byte REQUEST_MEMORY = 0xA0;
        private const byte REQUEST_I2C = 0xA9;
        private const uint EFUSE_READ_REGISTER = 0x400300C0;
        private const uint EFUSE_READ_START = 1 << 8;
        private const uint EFUSE_READ_VALID = 1 << 9;
        private const uint VERSION_REGISTER = 0x00000020;
        private const uint PACKAGE_REGISTER = 0x40030018;
        private const uint HUB_LEVEL_REGISTER = 0x40018088;
        private const int EEPROM_I2C_ADDRESS = 0x50;
        private const int EEPROM_SIZE = 64 * 1024;

        private static readonly List<SimulatedHub> s_hubs = new List<SimulatedHub>();

        private readonly byte[] m_fuses = new byte[32];
        private readonly Dictionary<uint, byte> m_memory = new Dictionary<uint, byte>();
        private readonly byte[] m_eeprom = new byte[EEPROM_SIZE];
        private bool m_eepromSelected;

        /// <summary>
        /// Even-numbered hubs are 68-pin parts and odd-numbered ones 88-pin parts; each has its own
        /// version and hub level. Fuse 0 bit 0 marks the fuses valid, fuses 2 and 3 hold the base
        /// product ID, and fuse 14 the package (bit 3 set on 68-pin parts) and the device ID.
        /// </summary>
        private SimulatedHub(int number)
        {
            Number = number;
            bool is68Pin = (number % 2) == 0;
            ProductID = (ushort)(is68Pin ? 0x6500 : 0x6504);

            m_fuses[0] = 0x01;
            m_fuses[2] = 0x00;
            m_fuses[3] = 0x65;
            m_fuses[14] = (byte)(is68Pin ? 0x0A : 0x01);

            WriteMemory(VERSION_REGISTER, new byte[] { 1, 0, (byte)(number % 2), (byte)(12 + number) }, 4);
            WriteMemory(PACKAGE_REGISTER, new byte[] { (byte)(is68Pin ? 68 : 88), 0, 0, 0 }, 4);
            WriteMemory(HUB_LEVEL_REGISTER, new byte[] { (byte)(1 + number), 0, 0, 0 }, 4);

            // A blank EEPROM reads as all ones.
            for (int i = 0; i < m_eeprom.Length; i++)
            {
                m_eeprom[i] = 0xFF;
            }
        }

        internal int Number { get; private set; }

        internal ushort ProductID { get; private set; }

        internal static List<SimulatedHub> Attached()
        {
            int count;
            if (!int.TryParse(Environment.GetEnvironmentVariable("CYUSB_SIMULATED_HUBS"), out count))
            {
                count = 1;
            }
            lock (s_hubs)
            {
                while (s_hubs.Count < count)
                {
                    s_hubs.Add(new SimulatedHub(s_hubs.Count));
                }
                return s_hubs.GetRange(0, Math.Max(0, count));
            }
        }

        /// <summary>
        /// 0xA0 reads or writes memory at the address wIndex:wValue. 0xA9 with no data selects the
        /// EEPROM when wValue's high byte is its I2C address; with data it writes or reads the
        /// EEPROM at the address wValue.
        /// </summary>
        internal bool VendorRequest(bool isInput, byte request, ushort value, ushort index, byte[] buf, int length)
        {
            lock (this)
            {
                if (request == REQUEST_MEMORY)
                {
                    uint address = ((uint)index << 16) | value;
                    if (isInput)
                    {
                        for (int i = 0; i < length; i++)
                        {
                            byte data;
                            m_memory.TryGetValue(address + (uint)i, out data);
                            buf[i] = data;
                        }
                    }
                    else
                    {
                        WriteMemory(address, buf, length);
                    }
                    return true;
                }

                if (request == REQUEST_I2C)
                {
                    if (length == 0)
                    {
                        m_eepromSelected = !isInput && (value >> 8) == EEPROM_I2C_ADDRESS;
                        return m_eepromSelected;
                    }
                    if (!m_eepromSelected)
                    {
                        return false;
                    }
                    for (int i = 0; i < length; i++)
                    {
                        int address = (value + i) % EEPROM_SIZE;
                        if (isInput)
                        {
                            buf[i] = m_eeprom[address];
                        }
                        else
                        {
                            m_eeprom[address] = buf[i];
                        }
                    }
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// A write to the fuse read register that starts a read leaves in it the valid bit and the
        /// addressed fuse's byte, in place of the start bit and the low byte.
        /// </summary>
        private void WriteMemory(uint address, byte[] data, int length)
        {
            if (address == EFUSE_READ_REGISTER && length >= 4)
            {
                uint register = BitConverter.ToUInt32(data, 0);
                if ((register & EFUSE_READ_START) != 0)
                {
                    register = (register & ~(EFUSE_READ_START | 0xFF)) | EFUSE_READ_VALID | m_fuses[(register >> 16) & 0x1F];
                }
                data = BitConverter.GetBytes(register);
                length = 4;
            }
            for (int i = 0; i < length; i++)
            {
                m_memory[address + (uint)i] = data[i];
            }
        }
    }
}
