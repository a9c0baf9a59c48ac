using System;
using System.IO;
using System.Linq;
using System.Text;
using SolvoTra.Common.FirmwareDownload;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.Plugins.MasterFrimwareUpdate.Models;
using Xunit;

namespace SolvoTra.Tests.Plugins
{
    /// <summary>
    /// The firmware update plugin's calls, in the order FirmwareUpdateControl makes them (open:
    /// parse in checking mode; update: only a valid image, packed behind FF FF 00 00, one
    /// TransferData), against the simulated master.
    /// </summary>
    public class MasterFirmwareUpdateTests : SimulatedMasterTest
    {
        public MasterFirmwareUpdateTests() => Connect();

        Result_t Update(string hex, out HexParser image)
        {
            image = new HexParser();
            image.ParseHexFile(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(hex))), false);

            var firmwareData = HexImageConverter.Convert(image);
            var binaryData = new byte[firmwareData.Length + 4];
            binaryData[0] = 0xFF; binaryData[1] = 0xFF;
            Array.Copy(firmwareData, 0, binaryData, 4, firmwareData.Length);
            return _sti.TransferData(binaryData, out _);
        }

        [Fact]
        public void UpdateSendsTheImageAndTheMasterRestarts()
        {
            Assert.Equal(Result_t.SuccessResult, Update(TestHex.MasterImage(), out var image));
            Assert.Equal(image.DataRows.SelectMany(r => r.Databytes).ToArray(), _master.FirmwareImage);
            Assert.Equal(1, _master.Restarts);
            Assert.False(_sti.IsConnected);
        }
    }
}
