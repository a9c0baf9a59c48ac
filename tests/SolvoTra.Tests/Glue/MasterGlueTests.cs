/*
 * Drives MasterConnection_t and Port_t through the STIWrapper module that
 * CommunicationModuleManager_t finds, against a SimulatedMaster started for each test instance.
 * Master() creates the module's interface by reflection, points it at the simulated master's
 * loopback port, wraps it in a connection and records it. Dispose then takes every recorded
 * connection offline before stopping the master. The static constructor runs once for the class:
 * it resets the shared ApplicationSettings_t instance and parses the standard master event
 * definitions, which the diagnosis test's event names need. The tests wait with Until for states
 * the ports reach after a call has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.IODDCatalogWpf.Models;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.Masters;
using SolvoTra.IO_Link_Control_Tool.ViewModels;
using SolvoTra.Simulation;
using SolvoTra.Tests.Iodd;
using Xunit;
using static SolvoTra.Tests.SimulatedMasterTest;

namespace SolvoTra.Tests.Glue
{
    /// <summary>
    /// The app's masters and ports as the windows drive them, through the STIWrapper module to the
    /// simulated master. Ports are one based in the app and zero based in the master's test hooks.
    /// </summary>
    public class MasterGlueTests : IDisposable
    {
        /// <summary>
        /// This must equal the Name the module manager reports for the module; the Single calls
        /// throw if none or several match.
        /// </summary>
        const string Module = "SolvoTra.STIWrapper";
        readonly SimulatedMaster _master = new SimulatedMaster(0);
        /// <summary>
        /// Every connection is listed here, restored ones too, so that Dispose can take it offline.
        /// </summary>
        readonly List<MasterConnectionBase_t> _connections = new List<MasterConnectionBase_t>();

        static MasterGlueTests()
        {
            // As the first start: the settings list the module beside the program.
            ApplicationSettings_t.Instance.Reset();
            // The path points at the shipped master event definitions; parsing them gives pending
            // events their names, such as "Incorrect DeviceID".
            var events = StandardMasterEventCollection_t.Instance;
            events.StandardMasterEventsPath = Path.Combine(AppContext.BaseDirectory, "Standards", "IODD-MasterEventStandardDefinitions1.1.xml");
            events.ParseStandardMasterEvents();
        }

        public MasterGlueTests() => _master.Start();

        public void Dispose()
        {
            // Connections go offline before the master they talk to stops.
            foreach (var connection in _connections) connection.GoOffline();
            _master.Stop();
        }

        MasterConnection_t Master()
        {
            // The interface type comes from the module the manager found, and is created the way
            // the app creates it.
            var sti = (IWiredCommunication)Activator.CreateInstance(CommunicationModuleManager_t.Instance.Modules.Single(x => x.Name == Module).CommunicationInterfaceType);
            // The string has the form "TCPIP;host:port"; the restore test expects the same string
            // to come back from Serialize.
            sti.ConnectionConfiguration.Deserialize($"TCPIP;127.0.0.1:{_master.Port}");
            // The port count comes from the simulated master. Name and CycleTime are the values
            // the restore test compares.
            var master = new MasterConnection_t(Module, SimulatedMaster.NumberOfPorts, sti) { Name = "Line 1", CycleTime = 20 };
            _connections.Add(master);
            return master;
        }

        [Fact]
        public void ModuleManagerFindsTheStiWrapperAndCreatesItsInterface()
        {
            var module = Assert.Single(CommunicationModuleManager_t.Instance.Modules, x => x.Name == Module);

            Assert.True(module.IsWired);
            Assert.IsAssignableFrom<IWiredCommunication>(Activator.CreateInstance(module.CommunicationInterfaceType));
        }

        [Fact]
        public void MasterSavedOnlineIsRestoredOnlineWithItsConnectionString()
        {
            // GetMastersConfiguration on this view model yields the descriptors that are saved as
            // JSON.
            var saved = new MainWindowViewModel_t();
            var master = Master();
            // Not activated: activating selects the master's first port tab, a WPF control.
            saved.AddMaster(master, activateIfFirst: false);
            // The master goes online before saving, and the restored one is expected to come
            // online at 340 without a GoOnline call.
            Assert.Equal(Result_t.SuccessResult, master.GoOnline());
            var json = JsonConvert.SerializeObject(saved.GetMastersConfiguration());
            // The saved connection is taken offline, so the online state checked later belongs to
            // the restored connection.
            master.GoOffline();

            var restored = new MainWindowViewModel_t();
            restored.LoadConfigurations(JsonConvert.DeserializeObject<List<MasterDescriptor_t>>(json));

            var again = (MasterConnection_t)Assert.Single(restored.PC.Masters);
            // The restored connection is recorded so that Dispose takes it offline too.
            _connections.Add(again);
            Assert.Equal(("Line 1", (ushort)20), (again.Name, again.CycleTime));
            Assert.Equal($"TCPIP;127.0.0.1:{_master.Port}", again.CommunicationInterface.ConnectionConfiguration.Serialize());
            Until(() => again.ConnectionState == ConnectionState.Online);
            Assert.Equal(_master.VendorId, again.MasterInfo.VendorId);
        }

        [Fact]
        public void PortHandlerCallsReachTheDeviceOfItsPort()
        {
            var master = Master();
            Assert.Equal(Result_t.SuccessResult, master.GoOnline());
            // The test pairs master.Ports[2] with the simulated master's Device(2).
            var port = (Port_t)master.Ports[2];

            Assert.Equal(Result_t.SuccessResult, port.ServiceHandler.SetPortConfiguration(new AutostartPortConfiguration_t()));
            // Both conditions must hold: the port is operating and it has received process data.
            Until(() => port.IsOperating && port.ProcessDataInput != null);
            Assert.Equal(_master.Device(2).DeviceId, port.StoredDeviceInfo.DeviceId);

            // This writes two bytes to index 0x40, subindex 0. Read on the simulated device
            // returns 0 and the bytes as stored.
            Assert.Equal(Result_t.SuccessResult, port.ServiceHandler.WriteParameter(0x40, 0, new byte[] { 0x01, 0x2C }, out _));
            Assert.Equal(0, _master.Device(2).Read(0x40, 0, out var written));
            Assert.Equal(new byte[] { 0x01, 0x2C }, written);
            // Port 1 was never configured, so it is not operating; the write went to port 2 only.
            Assert.False(((Port_t)master.Ports[1]).IsOperating);
        }

        [Fact]
        public void DigitalPortsShowTheirCQLineAndTheOutputReachesTheMaster()
        {
            var master = Master();
            Assert.Equal(Result_t.SuccessResult, master.GoOnline());
            var input = (Port_t)master.Ports[1];
            var output = (Port_t)master.Ports[2];
            // Process data input is set before configuring, so the input shows 1 as soon as port 1
            // runs as a digital input.
            _master.SetPdIn(1, new byte[] { 1 });

            Assert.Equal(Result_t.SuccessResult, input.ServiceHandler.SetPortConfiguration(new DigitalInputPortConfiguration_t()));
            Assert.Equal(Result_t.SuccessResult, output.ServiceHandler.SetPortConfiguration(new DigitalOutputPortConfiguration_t()));
            // The input state and the output port's status are awaited together in one wait.
            Until(() => input.DigitalInputState && output.StatusInfo == StatusInfo.PortInDo);
            // Clearing the input must clear DigitalInputState, which shows the state follows the
            // line both ways.
            _master.SetPdIn(1, new byte[] { 0 });
            Until(() => !input.DigitalInputState);

            Assert.Equal(Result_t.SuccessResult, output.ServiceHandler.SetCQOutput(true));
            // The C/Q output reaches the master as first process data output byte 1 of port 2, and
            // the port's own output state follows.
            Until(() => _master.PdOut(2).FirstOrDefault() == 1 && output.DigitalOutputState);

            // Pin 2 as the master holds it when the program goes online: as a digital input it
            // shows its I/Q line.
            Assert.Equal(Result_t.SuccessResult, input.ServiceHandler.SetPortConfiguration(new AutostartPortConfiguration_t { Pin2Configuration = Pin2Configuration.DigitalInput }));
            master.GoOffline();
            Assert.Equal(Result_t.SuccessResult, master.GoOnline());
            // After reconnecting, driving port 1's I/Q line high must show in IQInputState.
            _master.SetIqIn(1, 1);
            Until(() => input.IQInputState);
        }

        [Fact]
        public void ADeviceThatStartsOperatingIsIdentifiedAndItsIoddFoundInTheCatalog()
        {
            // The device on the master's port 2 supplies the ids written into the IODD copy, so
            // that the catalog can match it.
            var device = _master.Device(2);
            var directory = Path.Combine(Path.GetTempPath(), "GlueCatalog-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            // These replacements need deviceId="4660", vendorId="888" and TS-200 to appear
            // literally in the test sensor's IODD; TS-200 becomes the SIM-S2 variant.
            File.WriteAllText(Path.Combine(directory, "Simulated-IODD1.1.xml"), File.ReadAllText(IoddLoadingTests.TestSensorPath)
                .Replace("deviceId=\"4660\"", $"deviceId=\"{device.DeviceId}\"").Replace("vendorId=\"888\"", $"vendorId=\"{device.VendorId}\"").Replace("TS-200", "SIM-S2"));
            var standards = Path.Combine(AppContext.BaseDirectory, "Standards");
            var catalog = new IoddCatalog_t(directory, Path.Combine(standards, "IODD-StandardDefinitions1.1.xml"),
                Path.Combine(standards, "IODD-StandardDefinitions1.0.1.xml"), Path.Combine(standards, "IODD-StandardUnitDefinitions1.1.xml"));
            catalog.Load();
            // The folder is deleted right after Load; the lookups that follow are expected to work
            // from what Load read.
            Directory.Delete(directory, true);

            var master = Master();
            Assert.Equal(Result_t.SuccessResult, master.GoOnline());
            var port = (Port_t)master.Ports[2];
            var started = 0;
            // Each DeviceOperating event is counted, and the test waits for exactly one.
            port.DeviceOperating += () => started++;
            Assert.Equal(Result_t.SuccessResult, port.ServiceHandler.SetPortConfiguration(new AutostartPortConfiguration_t()));
            Until(() => started == 1);

            // The product id the port stored from the device matches the renamed variant, which is
            // how FindIodd can pick it.
            Assert.Equal("SIM-S2", port.StoredDeviceInfo.ProductId);
            var found = port.FindIodd(catalog);
            Assert.Equal("SIM-S2", found.ProductId);
            // A port that has the device's IODD, or settings that don't load IODDs automatically, take none.
            port.IoddInfo = new IoddChangedEventArgs(found.Iodd, found.Variant, null, null, null, null, null);
            Assert.Null(port.FindIodd(catalog));
            port.IoddInfo = null;
            // The setting is on the shared Instance, so finally sets it back to true for the other
            // tests.
            ApplicationSettings_t.Instance.LoadIoddAutomatically = false;
            try
            {
                Assert.Null(port.FindIodd(catalog));
            }
            finally
            {
                ApplicationSettings_t.Instance.LoadIoddAutomatically = true;
            }
        }

        [Fact]
        public void PortDiagnosisFromTheMasterIsListedWithStandardEventNames()
        {
            var master = Master();
            Assert.Equal(Result_t.SuccessResult, master.GoOnline());
            var port = (Port_t)master.Ports[1];

            // The device on the master's port 1 has another device id: the port reports the
            // mismatch instead of operating.
            var configuration = new ManualPortModeConfiguration_t(_master.Device(1).VendorId, 0x4711,
                ValidationAndBackupMode.TypeCompatibleV11, 5000, Pin2Configuration.Pin2ConfigurationNa);
            // The mismatch comes back as the IncorrectPortConfig service result, not as success.
            Assert.Equal(ServiceResult.IncorrectPortConfig, port.ServiceHandler.SetPortConfiguration(configuration).ServiceResult);

            Until(() => port.HasEvent);
            Assert.Equal(StatusInfo.STATUS_PORT_DIAGNOSIS, port.StatusInfo);
            // Code 0x1803 gets its name from the standard event definitions parsed in the static
            // constructor.
            Assert.Contains(port.PendingEvents, e => e.EventObject.Code == 0x1803 && e.Name == "Incorrect DeviceID");
        }
    }
}
