/*
 * Static helpers that pack and unpack bit fields inside an int, where a field is given as text:
 * either "msb:lsb" (for example "7:4") or a single bit index (for example "3"). Each method parses
 * that text the same way, splitting once on ':' and dropping empty pieces. MakeNumber and
 * ExtractNumber build their mask through MakeMask, so writing a field and reading it back use the
 * same bit positions.
 */
using System;
using System.Linq;

namespace BlasterPlus
{
    /// <summary>
    /// Utility class having static methods to handle bit level operations
    /// </summary>
    public class CyCommonLib
    {
        public static int BitCount(string bits)
        {
            // With a split limit of 2, "7:4:2" yields "7" and "4:2", and Int32.Parse then throws
            // FormatException on the second piece.
            string[] bitsInfo = bits.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
            int lsb = 0, msb = 0, count = 0;
            // An empty string splits into no pieces, so every helper here returns 0 for it instead
            // of throwing.
            if (bitsInfo == null || bitsInfo.Count() == 0)
            {
                return 0;
            }
            if (bitsInfo.Count() < 2)
            {
                // A single index is one bit wide; it is counted without being parsed, so a
                // non-numeric single piece still gives 1 here.
                count = 1;
            }
            else
            {
                msb = Int32.Parse(bitsInfo[0]);
                lsb = Int32.Parse(bitsInfo[1]);
                // msb must come first: "7:4" gives 7 - 4 + 1 = 4 bits, while "4:7" gives -2.
                count = (msb - lsb) + 1;
            }
            return count;
        }

        public static int MakeMask(string bits)
        {
            int mask = 0;
            string[] bitsInfo = bits.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (bitsInfo == null || bitsInfo.Count() == 0)
            {
                return 0;
            }

            int msb = 0, lsb = 0;
            if (bitsInfo.Count() < 2)
            {
                msb = lsb = Int32.Parse(bitsInfo[0]);
            }
            else
            {
                msb = Int32.Parse(bitsInfo[0]);
                lsb = Int32.Parse(bitsInfo[1]);
            }

            // Sets every bit from lsb up to msb: "7:4" gives 0xF0 and "3" gives 0x08; a reversed
            // range runs zero times and gives 0.
            for (int i = lsb; i <= msb; i++)
            {
                mask |= (1 << i);
            }

            return mask;
        }

        public static int MakeNumber(int value, int length, string bits)
        {
            string[] bitsInfo = bits.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (bitsInfo == null || bitsInfo.Count() == 0)
            {
                return 0;
            }

            int msb = 0, lsb = 0;
            if (bitsInfo.Count() < 2)
            {
                msb = lsb = Int32.Parse(bitsInfo[0]);
            }
            else
            {
                msb = Int32.Parse(bitsInfo[0]);
                lsb = Int32.Parse(bitsInfo[1]);
            }

            // Shifting puts the value at the field's low bit, and the mask then drops whatever
            // overflows the field: value 5 with "7:4" gives 0x50 & 0xF0 = 0x50, while value 0x1F
            // gives 0x1F0 & 0xF0 = 0xF0.
            value = value << lsb;
            return (value) & MakeMask(bits);
        }

        public static int MaxValue(string bits)
        {
            int maxvalue = 0;
            string[] bitsInfo = bits.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (bitsInfo == null || bitsInfo.Count() == 0)
            {
                return 0;
            }

            int msb = 0, lsb = 0;
            if (bitsInfo.Count() < 2)
            {
                msb = lsb = Int32.Parse(bitsInfo[0]);
            }
            else
            {
                msb = Int32.Parse(bitsInfo[0]);
                lsb = Int32.Parse(bitsInfo[1]);
            }

            // The largest value the field's width can hold: "7:4" gives 2^4 - 1 = 15, and a single
            // bit gives 1.
            maxvalue = (int)Math.Pow(2, (msb - lsb + 1)) - 1;
            return maxvalue;
        }

        public static int ExtractNumber(int value, string bits)
        {
            string[] bitsInfo = bits.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (bitsInfo == null || bitsInfo.Count() == 0)
            {
                return 0;
            }

            int msb = 0, lsb = 0;
            if (bitsInfo.Count() < 2)
            {
                msb = lsb = Int32.Parse(bitsInfo[0]);
            }
            else
            {
                msb = Int32.Parse(bitsInfo[0]);
                lsb = Int32.Parse(bitsInfo[1]);
            }
            // For example, value 0xA5 with "7:4" gives mask 0xF0, then 0xA0 >> 4 = 0xA.
            int mask = MakeMask(bits);
            // Masking comes before the shift so bits above msb are cleared and the result starts
            // at bit 0; the shift is unsigned, so a field with bit 31 reads as positive.
            return (int)((uint)(value & mask) >> lsb);
        }
    }
}
