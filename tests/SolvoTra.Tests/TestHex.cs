using System;
using System.Collections.Generic;
using System.Text;
using SolvoTra.Common.FirmwareDownload;

namespace SolvoTra.Tests
{
    /// <summary>
    /// Builds Intel HEX text for the tests: a small master firmware image that HexParser accepts
    /// in checking mode (header marker, start/end words, XOR of all words 0xFFFFFFFF).
    /// </summary>
    public static class TestHex
    {
        public static string Line(ushort address, byte type, byte[] data)
        {
            var sb = new StringBuilder(":");
            int sum = data.Length + (address >> 8) + (address & 0xFF) + type;
            sb.Append(data.Length.ToString("X2")).Append(address.ToString("X4")).Append(type.ToString("X2"));
            foreach (var b in data) { sb.Append(b.ToString("X2")); sum += b; }
            sb.Append(((256 - (sum & 0xFF)) & 0xFF).ToString("X2"));
            return sb.ToString();
        }

        /// <summary>Four 16-byte rows at 0x00..0x30: header, image bounds, revision text "V1.0".</summary>
        public static string MasterImage()
        {
            var rows = new List<byte[]> { new byte[16], new byte[16], new byte[16], new byte[16] };
            rows[0][0] = (byte)'1'; rows[0][1] = (byte)'2'; rows[0][2] = (byte)'3';
            rows[0][4] = (byte)HexParser.E_FIRMWARETYPE_t.E_IOL4PMASTER;
            rows[0][8] = 0xEF; rows[0][9] = 0xBE; rows[0][10] = 0xAD; rows[0][11] = 0xDE;
            BitConverter.GetBytes(0u).CopyTo(rows[1], 0);
            BitConverter.GetBytes(0x3Cu).CopyTo(rows[1], 4);
            Encoding.ASCII.GetBytes("V1.0").CopyTo(rows[2], 0);
            uint xor = 0;
            for (int r = 0; r < 4; r++)
                for (int w = 0; w < 4; w++)
                    if (!(r == 1 && w == 3)) xor ^= BitConverter.ToUInt32(rows[r], w * 4);
            BitConverter.GetBytes(xor ^ 0xFFFFFFFF).CopyTo(rows[3], 12);
            var sb = new StringBuilder();
            for (int r = 0; r < 4; r++) sb.AppendLine(Line((ushort)(r * 16), 0, rows[r]));
            sb.AppendLine(Line(0, 5, new byte[] { 0, 0, 0, 0 }));
            sb.AppendLine(":00000001FF");
            return sb.ToString();
        }
    }
}
