/*
 * Computes a 32-bit table-driven checksum over a byte list, building the 256-entry lookup table on
 * the first call and reusing it afterwards.
 */
using System.Collections.Generic;

namespace SolvoTra.Common.FirmwareDownload
{
	/// <summary>
	/// Table driven CRC-32 calculation.
	/// </summary>
	public static class CRC
	{
		static uint[] _crcTable;
		static bool _isInitialized = false;
		static int TableSize = 256;
		static uint Polynomial = 0xEB31D82E;
		static uint Seed = 0x00000001;

		private static void InitializeTable()
		{
			_crcTable = new uint[TableSize];

			// 256 values representing ASCII character codes. 
			for (uint i = 0; i < TableSize; i++)
			{
				uint crc32 = i;
				// Each table entry is its index run through eight right shifts, XORing in the
				// polynomial whenever the bit shifted out was 1.
				for (int j = 8; j > 0; --j)
				{
					if ((crc32 & 1) == 1)
						crc32 = (crc32 >> 1) ^ Polynomial;
					else
						crc32 >>= 1;
				}
				_crcTable[i] = crc32;
			}

			_isInitialized = true;
		}

		public static uint CalculateCRC(List<byte> data)
		{
			if (!_isInitialized)
			{
				InitializeTable();
			}

			// The register starts as the complemented seed and is complemented again at the end,
			// so an empty list returns the seed itself, 1.
			uint crc32 = ~Seed;
			int len = data.Count;
			int offset = 0;

			while (len-- > 0)
			{
				crc32 = (crc32 >> 8) ^ _crcTable[(crc32 & 0xFF) ^ data[offset++]];
			}

			uint crcValueReturn = ~crc32;
			return crcValueReturn;
		}
	}
}
