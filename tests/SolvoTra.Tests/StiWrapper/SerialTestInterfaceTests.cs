/*
 * Exercises IWiredCommunication end to end over TCP. The base constructor starts a fresh
 * SimulatedMaster and points the module at it, and Dispose disconnects if needed and stops the
 * master. Each test calls Connect or Operate first, then issues module calls and checks their
 * effect through the master's hooks. The master works asynchronously, so anything that only shows
 * up after a later cycle is awaited with Until, which fails after five seconds. Values read
 * straight after a call are expected to be in place at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.Simulation;
using SolvoTra.STIWrapper;
using Xunit;

namespace SolvoTra.Tests.StiWrapper
{
    /// <summary>
    /// The communication module as the app drives it, against the simulated master. Ports are one
    /// based here and zero based in the master's test hooks.
    /// </summary>
    public class SerialTestInterfaceTests : SimulatedMasterTest
    {
        /// <summary>
        /// Fails the test unless the status call succeeds; the second out value is discarded.
        /// </summary>
        PortStatus_t Status(byte port)
        {
            Assert.Equal(Result_t.SuccessResult, _sti.GetPortStatus(port, out var status, out _));
            return status;
        }

        /// <summary>
        /// Connects and brings the device on the port to operate, in autostart unless a
        /// configuration is given.
        /// </summary>
        void Operate(byte port, AbstractPortConfiguration_t configuration = null)
        {
            Connect();
            Assert.Equal(Result_t.SuccessResult, _sti.SetPortConfiguration(port, configuration ?? new AutostartPortConfiguration_t()));
            // Waits for PortWithDevice, because the device reaches operate only after some master
            // cycles. Later calls that need a running device rely on this wait.
            Until(() => Status(port).PortStatus == StatusInfo.PortWithDevice);
        }

        [Fact]
        public void ConnectIdentifiesTheMasterAndDisconnects()
        {
            var identification = Connect();
            Assert.True(_sti.IsConnected);
            Assert.Equal(_master.VendorId, identification.VendorId);
            Assert.Equal(_master.MasterId, identification.MasterId);
            Assert.Equal(SimulatedMaster.NumberOfPorts, identification.NumberOfPorts);
            Assert.Equal(_master.ProductName, identification.MasterName);
            Assert.Equal(SimulatedMaster.NumberOfPorts, identification.PortCapabilities.Count);
            // The module keeps the identification it got on connect and hands out that same
            // instance; after disconnect it returns null.
            Assert.Same(identification, _sti.GetMasterIdentification());

            Assert.Equal(Result_t.SuccessResult, _sti.Disconnect());
            Assert.False(_sti.IsConnected);
            Assert.Null(_sti.GetMasterIdentification());
        }

        [Fact]
        public void PortConfigurationIsSetAndReadBackInEachMode()
        {
            Connect();
            // Device(1) is the device the master serves on port 2, the port configured below.
            var device = _master.Device(1);
            var manual = new ManualPortModeConfiguration_t(device.VendorId, device.DeviceId,
                ValidationAndBackupMode.TypeCompatibleV11WithBackupAndRestore, 5000, Pin2Configuration.Pin2ConfigurationNa);
            var manualV10 = new ManualPortModeConfiguration_t(device.VendorId, device.DeviceId,
                ValidationAndBackupMode.TypeCompatibleV10, 5000, Pin2Configuration.Pin2ConfigurationNa);
            // Each configuration is applied in turn, and the mode read back must match. Both
            // manual entries map to PortModeIOLink and differ only in ValidationAndBackup, which
            // is checked separately.
            var modes = new (AbstractPortConfiguration_t Set, PortMode Expected)[]
            {
                (new DigitalInputPortConfiguration_t(), PortMode.PortModeDI),
                (new DigitalOutputPortConfiguration_t(), PortMode.PortModeDO),
                (new AutostartPortConfiguration_t(), PortMode.PortModeIOLinkAutostart),
                (manual, PortMode.PortModeIOLink),
                (manualV10, PortMode.PortModeIOLink),
                (new DeactivatedPortConfiguration_t(), PortMode.PortModeInactive),
            };
            // The entries run in sequence on the same port with no reset, so each one starts from
            // the state the previous one left.
            foreach (var (set, expected) in modes)
            {
                Assert.Equal(Result_t.SuccessResult, _sti.SetPortConfiguration(2, set));
                Assert.Equal(Result_t.SuccessResult, _sti.GetPortConfiguration(2, out var read));
                Assert.Equal(expected, read.PortMode);
                if (set is ManualPortModeConfiguration_t manualSet)
                    Assert.Equal(manualSet.ValidationAndBackup, read.ValidationAndBackup);
                // Reference comparison picks only the V11 manual entry, the one whose IDs and
                // cycle time are checked.
                if (set == manual)
                {
                    Assert.Equal(device.VendorId, read.VendorId);
                    Assert.Equal(device.DeviceId, read.DeviceId);
                    // 5000 is the cycle time passed to the manual constructor.
                    Assert.Equal(5000u, read.CycleTime);
                    // The port operated in autostart: the status reads back the second configuration's cycle time.
                    Until(() => _sti.GetPortStatus(2, out var status, out _) == Result_t.SuccessResult && status.MasterCycleTime == 5000);
                }
            }
        }

        [Fact]
        public void PortStatusReportsTheOperatingDevice()
        {
            Connect();
            _sti.SetPortConfiguration(3, new DeactivatedPortConfiguration_t());
            // Deactivated and digital input states are read straight after the set call, with no
            // wait.
            Assert.Equal(StatusInfo.STATUS_DEACTIVATED, Status(3).PortStatus);
            _sti.SetPortConfiguration(3, new DigitalInputPortConfiguration_t());
            Assert.Equal(StatusInfo.STATUS_DIGITAL_INPUT, Status(3).PortStatus);
            // Operate connects again, so the module is disconnected first.
            _sti.Disconnect();
            Operate(3);
            var status = Status(3);
            // Port 3 on the module is hook index 2 on the master.
            var device = _master.Device(2);
            Assert.Equal(device.VendorId, status.VendorId);
            Assert.Equal(device.DeviceId, status.DeviceId);
            Assert.Equal(IOLinkRevision.IOLinkRevision_1_1, status.Revision);
            Assert.Equal(device.PdInLength, status.ProcessDataInputLength);
            Assert.Equal(device.PdOutLength, status.ProcessDataOutputLength);
        }

        [Fact]
        public void AParameterRefusalCarriesItsErrorCode()
        {
            Operate(1);
            // The call itself succeeds; the device's refusal arrives only in errorCode.
            Assert.Equal(Result_t.SuccessResult, _sti.WriteParameter(1, 0x40, 0, new byte[] { 0x7F, 0xFF }, out var errorCode));
            Assert.Equal(SimulatedDevice_t.ValueOutOfRange, errorCode);
        }

        [Fact]
        public void ProcessDataInputIsReadAndOutputIsSet()
        {
            Operate(2);
            // Hook index 1 is module port 2.
            _master.SetPdIn(1, new byte[] { 0x12, 0x34 });
            // Input shows up only after a later exchange. It is compared null-conditionally, so a
            // result that isn't filled yet counts as not there.
            Until(() => _sti.GetProcessData(2, out var input, out _) == Result_t.SuccessResult
                        && input?.Data.SequenceEqual(new byte[] { 0x12, 0x34 }) == true);

            // The last argument is the validity flag. With true, both the bytes and PdOutValid
            // must reach the master.
            Assert.Equal(Result_t.SuccessResult, _sti.SetProcessDataOutput(2, new byte[] { 0xAB, 0xCD }, true));
            Until(() => _master.PdOut(1).SequenceEqual(new byte[] { 0xAB, 0xCD }) && _master.PdOutValid(1));
            _sti.GetProcessData(2, out _, out var output);
            Assert.Equal(new byte[] { 0xAB, 0xCD }, output.Data);
            Assert.True(output.Validity);

            // Sending the same bytes with the flag cleared must drop PdOutValid on the master.
            Assert.Equal(Result_t.SuccessResult, _sti.SetProcessDataOutput(2, new byte[] { 0xAB, 0xCD }, false));
            Until(() => !_master.PdOutValid(1));
        }

        [Fact]
        public void EventsTheMasterRaisesAreReturnedOnceAndAcknowledged()
        {
            Operate(1);
            var raised = new List<Event_t>();
            // The handler is subscribed before the event is raised, so its notification can't be
            // missed.
            _sti.EventOccurred += (port, e) => raised.Add(e);
            _master.RaiseEvent(0, 0x8C10, type: 3, mode: 3);

            var events = new List<Event_t>();
            Until(() =>
            {
                // A status poll precedes each fetch, as in the app's cycle. Events are accumulated
                // because each GetEvents call returns only what is new.
                Status(1);
                Assert.Equal(Result_t.SuccessResult, _sti.GetEvents(1, out var got));
                events.AddRange(got);
                return events.Count > 0;
            });
            var e = Assert.Single(events);
            Assert.Equal(0x8C10, e.Code);
            Assert.Equal(EventType.Error, e.Type);
            Assert.Equal(EventMode.AppearedEvent, e.Mode);
            // The handler must have received exactly once the same Event_t instance that GetEvents
            // returned.
            Assert.Same(e, Assert.Single(raised));
            // Acknowledgement reaches the master asynchronously, so it is awaited.
            Until(() => _master.UnacknowledgedEvents(0) == 0);
            // A fetch after acknowledgement returns nothing, since each event is delivered once.
            _sti.GetEvents(1, out events);
            Assert.Empty(events);
        }

        [Fact]
        public void CQAndIQInputsAndOutputsFollowThePortMode()
        {
            Connect();
            _sti.SetPortConfiguration(1, new DigitalInputPortConfiguration_t());
            // In digital input mode, reading the CQ output is refused with
            // OperationInWrongDeviceMode instead of returning a value.
            Assert.Equal(ServiceResult.OperationInWrongDeviceMode, _sti.GetCQOutput(1, out _).ServiceResult);
            // Setting the master's input byte for hook index 0 to 1 must eventually make
            // GetCQInput report on.
            _master.SetPdIn(0, new byte[] { 1 });
            Until(() => _sti.GetCQInput(1, out var on) == Result_t.SuccessResult && on);

            _sti.SetPortConfiguration(1, new DigitalOutputPortConfiguration_t());
            Assert.Equal(Result_t.SuccessResult, _sti.SetCQOutput(1, true));
            // The CQ output lands as the first byte of the master's PdOut for that port.
            Until(() => _master.PdOut(0).FirstOrDefault() == 1);
            Assert.Equal(Result_t.SuccessResult, _sti.GetCQOutput(1, out var state));
            Assert.True(state);

            // Pin 2 is set with an IO-Link configuration.
            _sti.SetPortConfiguration(1, new AutostartPortConfiguration_t { Pin2Configuration = Pin2Configuration.DigitalInput });
            // IQ input is read only once a pin 2 digital input configuration is in force.
            _master.SetIqIn(0, 1);
            Until(() => _sti.GetIQInput(1, out var iq) == Result_t.SuccessResult && iq?.FirstOrDefault() == 1);
            // Switching pin 2 to output lets SetIQOutput drive the master's IqOut.
            _sti.SetPortConfiguration(1, new AutostartPortConfiguration_t { Pin2Configuration = Pin2Configuration.DigitalOutput });
            Assert.Equal(Result_t.SuccessResult, _sti.SetIQOutput(1, new byte[] { 1 }));
            Until(() => _master.IqOut(0) == 1);
            Assert.Equal(Result_t.SuccessResult, _sti.GetIQOutput(1, out var iqOut));
            Assert.Equal(1, iqOut[0]);
        }

        [Fact]
        public void PortPowerIsSwitchedAndItsStateRead()
        {
            Connect();
            Assert.Equal(Result_t.SuccessResult, _sti.SetPowerMode(4, false));
            // Port 4 is hook index 3. Power changes are checked right after the call, without
            // Until.
            Assert.False(_master.PortPower(3));
            Assert.Equal(Result_t.SuccessResult, _sti.GetPowerState(4, out var on));
            Assert.False(on);

            Assert.Equal(Result_t.SuccessResult, _sti.SetPowerMode(4, true));
            Assert.True(_master.PortPower(3));
            _sti.GetPowerState(4, out on);
            Assert.True(on);
        }

        [Fact]
        public void DataStorageIsUploadedFromTheDevice()
        {
            var device = _master.Device(1);
            // A manual configuration with this device's own IDs, cycle time 0 and pin 2 not
            // supported.
            Operate(2, new ManualPortModeConfiguration_t(device.VendorId, device.DeviceId,
                ValidationAndBackupMode.TypeCompatibleV11WithBackupAndRestore, 0, Pin2Configuration.NotSupported));
            // GetDataStorage waits for the upload, so it runs on a task while this thread keeps
            // polling. A failed call yields the default tuple, which the NotNull check then
            // catches.
            var upload = Task.Run(() => _sti.GetDataStorage(2, out var header, out var data) == Result_t.SuccessResult ? (header, data) : default);
            // The upload arrives with a status poll, as the app's cycle makes them.
            Until(() => { Status(2); return upload.IsCompleted; });
            var (header, data) = upload.Result;
            Assert.NotNull(data);
            Assert.Equal(_master.Device(1).VendorId, header.VendorId);
            // The uploaded bytes must equal the device's stored content exactly.
            Assert.Equal(_master.Device(1).DataStorageContent(), data);
        }

        [Fact]
        public void AWrongPortOrAnEmptyAddressIsRefused()
        {
            Connect();
            // Port 9 is refused with InvalidPortNumber in the service result, not with a failed
            // parameter read.
            Assert.Equal(ServiceResult.InvalidPortNumber, _sti.ReadParameter(9, 16, 0, out _, out _).ServiceResult);
            _sti.Disconnect();

            // A second module is created the same way, but its saved string has the connection
            // type and no address.
            var empty = (IWiredCommunication)Activator.CreateInstance(typeof(SerialTestInterface_t));
            empty.ConnectionConfiguration.Deserialize("TCPIP;");
            Assert.False(empty.ConnectionConfiguration.Validate(out _));
            // Connect on the invalid configuration fails and leaves identification null.
            Assert.NotEqual(Result_t.SuccessResult, empty.Connect(out var identification));
            Assert.Null(identification);
        }
    }
}
