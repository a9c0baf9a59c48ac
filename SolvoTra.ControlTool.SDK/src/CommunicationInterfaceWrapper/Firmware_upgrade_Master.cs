using System;
using System.Collections.Generic;

namespace SolvoTra.CommunicationInterfaceWrapper
{
    /// <summary>
    /// Upgrades the master's firmware over the serial interface that CIW links to it: enter
    /// firmware mode, write the flash rows, check the image and restart the master.
    /// </summary>
    public class Firmware_upgrade_Master
    {
        public SolvoTra.SerialInterface.SI SI { get; set; }

        public class Master_firmware_data_row
        {
            public Master_firmware_data_row(uint address, ushort length, byte[] data)
            {
                Address = address;
                Length = length;
                Data = data;
            }

            public uint Address { get; }
            public ushort Length { get; }
            public byte[] Data { get; }
        }

        /// <summary>
        /// Rows longer than maxBytesPerTelegram are written in pieces of at most that size.
        /// On success the master restarts and cyclic sending stays paused.
        /// </summary>
        public bool UpgradeWithoutCallback(byte firmwareType, List<Master_firmware_data_row> rows, byte crc, uint imageSize, int maxBytesPerTelegram, out string message)
        {
            if (SI == null || !SI.IsConnected)
            {
                message = "Master not connected";
                return false;
            }
            if (!SI.FirmwareUpgradeMode_Set(firmwareType))
            {
                SI.FirmwareUpgradeMode_Clear(true);
                message = "Firmware upgrade mode could not be set";
                return false;
            }
            foreach (var row in rows)
            {
                for (int offset = 0; offset < row.Length; offset += maxBytesPerTelegram)
                {
                    var length = (ushort)Math.Min(maxBytesPerTelegram, row.Length - offset);
                    var data = new byte[length];
                    Array.Copy(row.Data, offset, data, 0, length);
                    if (!SI.FirmwareUpgradeMode_WriteFlash(row.Address + (uint)offset, data, length))
                    {
                        SI.FirmwareUpgradeMode_Clear(true);
                        message = string.Format("Writing flash at 0x{0:X8} failed", row.Address + (uint)offset);
                        return false;
                    }
                }
            }
            if (!SI.FirmwareUpgradeMode_CheckFlashWrite(imageSize, crc))
            {
                SI.FirmwareUpgradeMode_Clear(true);
                message = "Firmware check failed";
                return false;
            }
            if (!SI.FirmwareUpgradeMode_Restart())
            {
                SI.FirmwareUpgradeMode_Clear(true);
                message = "Master restart failed";
                return false;
            }
            SI.FirmwareUpgradeMode_Clear(false);
            message = "Firmware upgrade finished, the master restarts";
            return true;
        }
    }
}
