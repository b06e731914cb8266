namespace FileParser
{
    /// <summary>
    /// The hash a package stores after every name: the low 16 bits hash the name without regard
    /// to case, the high 16 bits are the low half of a CRC-32 of the name as written.
    /// </summary>
    public static class CRCGenerator
    {
        private static readonly uint[] NoCaseTable = BuildTable(true);
        private static readonly uint[] CaseTable = BuildTable(false);

        // The case-insensitive hash uses the MSB-first table of polynomial 0x04C11DB7, the
        // CRC-32 the reflected table of polynomial 0xEDB88320.
        private static uint[] BuildTable(bool msbFirst)
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint value = msbFirst ? i << 24 : i;
                for (int bit = 0; bit < 8; bit++)
                {
                    if (msbFirst)
                        value = (value & 0x80000000) != 0 ? (value << 1) ^ 0x04C11DB7 : value << 1;
                    else
                        value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320 : value >> 1;
                }
                table[i] = value;
            }
            return table;
        }

        public static uint GenerateHash(string text)
        {
            uint noCase = 0;
            uint crc = 0xFFFFFFFF;
            foreach (char c in text)
            {
                byte upper = (byte)char.ToUpperInvariant(c);
                noCase = ((noCase >> 8) & 0x00FFFFFF) ^ NoCaseTable[(noCase ^ upper) & 0xFF];
                // Each character goes into the CRC as four bytes, low byte first.
                uint wide = c;
                for (int b = 0; b < 4; b++, wide >>= 8)
                {
                    crc = (crc >> 8) ^ CaseTable[(crc ^ wide) & 0xFF];
                }
            }
            crc = ~crc;
            return (noCase & 0xFFFF) | (crc << 16);
        }
    }
}
