namespace SolvoTra.IOLink.IODD.Helper
{
    /// <summary>
    /// Bit access as IO-Link packs data: big-endian octets, bit offset 0 is the least significant
    /// bit of the last octet.
    /// </summary>
    public static class BitHelper
    {
        public static int ByteLength(int bitLength) => (bitLength + 7) / 8;

        static bool GetBit(byte[] data, int bit)
        {
            int index = data.Length - 1 - bit / 8;
            return index >= 0 && index < data.Length && (data[index] >> (bit % 8) & 1) != 0;
        }

        static void SetBit(byte[] data, int bit, bool value)
        {
            int index = data.Length - 1 - bit / 8;
            if (index < 0 || index >= data.Length) return;
            if (value) data[index] |= (byte)(1 << (bit % 8));
            else data[index] &= (byte)~(1 << (bit % 8));
        }

        /// <summary>
        /// Returns bitLength bits starting at bitOffset, right-aligned in ByteLength(bitLength)
        /// octets.
        /// </summary>
        public static byte[] Extract(byte[] data, int bitOffset, int bitLength)
        {
            var result = new byte[ByteLength(bitLength)];
            for (int i = 0; i < bitLength; i++) SetBit(result, i, GetBit(data, bitOffset + i));
            return result;
        }

        /// <summary>
        /// Writes the low bitLength bits of the right-aligned value into data at bitOffset.
        /// </summary>
        public static void Insert(byte[] data, int bitOffset, int bitLength, byte[] value)
        {
            for (int i = 0; i < bitLength; i++) SetBit(data, bitOffset + i, GetBit(value, i));
        }
    }
}
