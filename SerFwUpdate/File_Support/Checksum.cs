using System;

namespace SerFwUpdate.File_Support
{
    public static class Checksum
    {
        private static readonly UInt32[] _crcTable = MakeCrcTable();

        private static UInt32[] MakeCrcTable()
        {
            UInt32[] table = new UInt32[256];
            for (UInt32 n = 0; n < 256; n++)
            {
                UInt32 c = n;
                for (int k = 0; k < 8; k++)
                    c = ((c & 1) != 0) ? (0xEDB88320 ^ (c >> 1)) : (c >> 1);
                table[n] = c;
            }
            return table;
        }

        /// <summary>
        /// Reflected CRC-32 (polynomial 0xEDB88320) of the first length bytes of buffer, continued
        /// from crc. Starting from 0 and passing each result into the next block gives the CRC-32
        /// of the whole data.
        /// </summary>
        public static UInt32 ComputeCrc32_Reversed(UInt32 crc, byte[] buffer, UInt32 length)
        {
            crc = ~crc;
            for (UInt32 i = 0; i < length; i++)
                crc = _crcTable[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }
    }
}
