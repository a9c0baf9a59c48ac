/*
 * Serializes a parsed hex image into the flat big-endian byte layout that the update control sends
 * to the device. The layout is one firmware-type byte, Crc cast to one byte, Size as 4 bytes and
 * the row count as 4 bytes, then for each row its 4-byte Address, 2-byte Length and its data
 * bytes. A null image yields an empty array.
 */
using System.Collections.Generic;
using SolvoTra.Common.FirmwareDownload;


namespace SolvoTra.Plugins.MasterFrimwareUpdate.Models
{
  static class HexImageConverter
  {
    #region Methods

    /// <summary>
    /// For Size 0x00012345 the size bytes are 00 01 23 45, and an image with no rows yields only
    /// the 10-byte header.
    /// </summary>
    public static byte[] Convert(HexParser image)
    {
      var result = new List<byte>();

      if(image != null)
      {
        result.Add((byte)image.FirmwareType);
        result.Add((byte)image.Crc);
        result.Add((byte)(image.Size >> 24));
        result.Add((byte)(image.Size >> 16));
        result.Add((byte)(image.Size >> 8));
        result.Add((byte)(image.Size >> 0));

        result.Add((byte)(image.DataRows.Count >> 24));
        result.Add((byte)(image.DataRows.Count >> 16));
        result.Add((byte)(image.DataRows.Count >> 8));
        result.Add((byte)(image.DataRows.Count >> 0));

        foreach (var row in image.DataRows)
        {
          result.Add((byte)(row.Address >> 24));
          result.Add((byte)(row.Address >> 16));
          result.Add((byte)(row.Address >> 8));
          result.Add((byte)(row.Address >> 0));

          // Length is written as two bytes, and the bytes that follow are all of Databytes,
          // counted separately from Length.
          result.Add((byte)(row.Length >> 8));
          result.Add((byte)(row.Length));


          for (var i = 0; i < row.Databytes.Length; i++)
          {
            result.Add(row.Databytes[i]);
          }
        }
      }

      return result.ToArray();
    }

    #endregion
  }
}
