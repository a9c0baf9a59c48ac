using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SolvoTra.CommunicationInterfaceWrapper;
using SolvoTra.SerialInterfaceWrapper;
using SolvoTra.Simulation;
using Xunit;

namespace SolvoTra.Tests.Ciw
{
    /// <summary>The communication core through CIW against the simulated master, as SerialTestInterface_t drives CIW.</summary>
    public class CiwTests : IDisposable
    {
        readonly SimulatedMaster _master = new SimulatedMaster(0);
        readonly CIW _ciw = new CIW();

        public CiwTests() => _master.Start();

        public void Dispose()
        {
            _ciw.Communication_stop();
            _master.Dispose();
        }

        /// <summary>
        /// The connection string is "host:port" and the connection type selects TCP/IP; info is
        /// filled by reference.
        /// </summary>
        CIW.E_CIW_RET Start(int port, out Master_info info)
        {
            info = new Master_info();
            return _ciw.Communication_start(CIW.E_CIW_CONNECTION_TYPE.TCPIP, "127.0.0.1:" + port, 10, ref info, null);
        }

        [Fact]
        public void ConnectWhereNothingListensFailsQuickly()
        {
            // The listener binds an ephemeral loopback port and then releases it, which gives a
            // port number where nothing listens.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var watch = Stopwatch.StartNew();
            Assert.NotEqual(CIW.E_CIW_RET.OK, Start(port, out _));
            // The failure must come within ten seconds, so a refused connection may not wait out
            // long retries.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void DeviceFirmwareUpgradeWritesTheImage()
        {
            Assert.Equal(CIW.E_CIW_RET.OK, Start(_master.Port, out _));
            // Port 0 is put into IO-Link mode first, because the upgrade targets the device on
            // port 0.
            Assert.Equal(CIW.E_CIW_RET.OK, _ciw.Operatingmode_set(0, IOL_enumerations.E_OPERATING_MODE.IOLINK));
            // There are 300 bytes of i*7 truncated to a byte; for example i=37 gives 259, stored
            // as 3. This way the bytes are not all alike.
            var image = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
            string dir = Directory.CreateTempSubdirectory("ciw").FullName, archive = Path.Combine(dir, "sim.iolfw");
            try
            {
                using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
                {
                    // sim.xml's Blob names sim.bin, the entry written next, which holds the image.
                    using (var w = new StreamWriter(zip.CreateEntry("sim.xml").Open(), Encoding.UTF8))
                        w.Write("<IOLFirmware crc=\"0\"><MetaInfo vendorId=\"4660\" fwRevision=\"2.0\"><HardwareIdKeyCollection>"
                            + "<HardwareIdKey idPattern=\"SIM-HW-1\"/></HardwareIdKeyCollection></MetaInfo><Blob fileName=\"sim.bin\"/></IOLFirmware>");
                    using (var s = zip.CreateEntry("sim.bin").Open()) s.Write(image);
                }
                Assert.Equal(CIW.E_CIW_RET.OK, _ciw.Device_Firmware_upgrade(0, archive));
                // The device on the master's port 0 must now hold the image byte for byte.
                Assert.Equal(image, _master.Device(0).Firmware);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
