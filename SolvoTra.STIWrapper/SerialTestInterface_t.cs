using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.CommunicationInterfaceWrapper;
using SolvoTra.SerialInterface;
using SolvoTra.SerialInterfaceWrapper;
using SolvoTra.STIWrapper.Models;
using Event = SolvoTra.SerialInterfaceWrapper.Event;
using Event_t = SolvoTra.ControlTool.SDK.Types.Event_t;
using PortStatus_t = SolvoTra.ControlTool.SDK.Types.PortStatus_t;
using Index = SolvoTra.ControlTool.SDK.Types.Index_t;
using StandardSystemCommands = SolvoTra.IOLink.IODD.Types.StandardSystemCommands;

namespace SolvoTra.STIWrapper
{
    public class SerialTestInterface_t :
        IWiredCommunication,
        IUnifiedCommunication
    {
        #region Private members

        /// <summary>
        /// The serial port configuration.
        /// </summary>
        private StiConnectionConfiguration_t _connectionConfiguration;

        /// <summary>
        /// Flags if the connection is established or no.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        ///     The wrapper's communication class library .
        /// </summary>
        private readonly CIW _communicationInterface = new CIW();

        /// <summary>
        ///     Complete device information.
        /// </summary>
        private Complete_device_info[] _completeDeviceInfos;

        /// <summary>
        ///     The received events of the port
        /// </summary>
        private readonly List<List<Event_t>> _portEvents = new List<List<Event_t>>();

        private EventWaitHandle[] _dsWaitHandles;

        private readonly object _lock = new object();

        /// <summary>
        ///     The master identification
        /// </summary>
        private MasterIdentification_t _masterIdentification;

        private readonly List<byte[]> _dataStorageDatas = new List<byte[]>();

        /// <summary>
        ///     The validity of the last written output data of the ports.
        /// </summary>
        private List<bool> _pdOutState = new List<bool>();

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of SerialTestInterface_t
        /// </summary>
        public SerialTestInterface_t()
        {
            _connectionConfiguration = new StiConnectionConfiguration_t();
        }

        #endregion

        #region Events

        /// <summary>
        ///     Occurs when the communication with the master is lost.
        /// </summary>
        public event OnCommunicationLost CommunicationLost;

        /// <summary>
        ///     Occurs when a log message is required.
        /// </summary>
        public event OnLogRequired LogMessage;

        /// <summary>
        ///     Occurs when a device event is received.
        /// </summary>
        public event OnEventOccured EventOccurred;

        #endregion

        /// <summary>
        ///     The connection configuration.
        /// </summary>
        public IConnectionConfiguration ConnectionConfiguration
        {
            get { return _connectionConfiguration; }
            // A configuration of another type becomes null here, and Connect then fails on it.
            set { _connectionConfiguration = value as StiConnectionConfiguration_t; }
        }

        /// <summary>
        ///     Starts the communication with the master.
        /// </summary>
        /// <param name="masterIdentification">Represents the identification information of the master.</param>
        /// <returns>Indicates the result of the action.</returns>
        public SolvoTra.ControlTool.SDK.Types.Result_t Connect(out SolvoTra.ControlTool.SDK.Types.MasterIdentification_t masterIdentification)
        {
            masterIdentification = null;
            Master_info masterInfo = null;

            if (_connectionConfiguration.ConnectionType == CIW.E_CIW_CONNECTION_TYPE.SERIAL)
            {
                // A serial connection is refused early if the COM port name is not among the ports
                // the OS lists, and this check is an exact, case-sensitive match.
                if (!SerialPort.GetPortNames().ToList().Exists(port => port.Equals(_connectionConfiguration.ConnectionString)))
                {
                    return new Result_t(ServiceResult.CommunicationError,
                        "The selected COM port: " + _connectionConfiguration.ConnectionString + " does not exist.");
                }
            }

            var ret = _communicationInterface.Communication_start(_connectionConfiguration.ConnectionType,
                _connectionConfiguration.ConnectionString, _connectionConfiguration.CycleTime, ref masterInfo, null);
            if (ret == CIW.E_CIW_RET.OK)
            {
                #region Custom code

                // The connection-lost callback is registered only after a successful start. Only
                // this slot is used; the other callbacks are left null.
                _communicationInterface.Callback_config(null, null, null, ConnectionLostCallback, null);

                // A missing vendor ID falls back to a fixed default, and a missing master ID
                // becomes 0.
                _masterIdentification = new MasterIdentification_t(masterInfo.VendorId ?? Constants.SolvoTraVendorId,
                    masterInfo.MasterId.GetValueOrDefault(),
                    (byte)masterInfo.num_of_ports,
                    MasterType.MasterWithIolVersion10)
                {
                    MasterName = masterInfo.product_name,
                    VendorName = masterInfo.vendor_name,
                    AdditionalInformation =
                        "Serial number: " + masterInfo.serial_number + ", SW revision: " + masterInfo.sw_revision + ", HW revision: " + masterInfo.hw_revision + ", Description: " + masterInfo.description,
                    BatchRead = false,
                    BatchWrite = false,
                    PortPowerOnOff = true
                };

                masterIdentification = _masterIdentification;

                // Port types are taken from the master when it reports them. Otherwise every port
                // is assumed to be class A with power switching. A type with no case below keeps
                // the PortCapability_t default.
                if (masterInfo.PortTypes is not null && masterInfo.PortTypes.Length > 0)
                {
                    foreach (var portType in masterInfo.PortTypes)
                    {
                        var portCapability = new PortCapability_t();
                        switch (portType)
                        {
                            case E_PORT_TYPE_t.CLASS_A:
                                portCapability.PortType = PortType.ClassA;
                                break;
                            case E_PORT_TYPE_t.CLASS_A_WITH_POWER_SWITCHING:
                                portCapability.PortType = PortType.ClassAWithPowerSwitching;
                                break;
                            case E_PORT_TYPE_t.CLASS_B:
                                portCapability.PortType = PortType.ClassB;
                                break;
                            case E_PORT_TYPE_t.FUNCTIONAL_SAFETY_PORT_A_WITHOUT_OSSDE:
                                portCapability.PortType = PortType.FunctionalSafetyPortA;
                                break;
                            case E_PORT_TYPE_t.FUNCTIONAL_SAFETY_PORT_A_WITH_OSSDE:
                                portCapability.PortType = PortType.FunctionalSafetyPortAWithOssde;
                                break;
                            case E_PORT_TYPE_t.FUNCTIONAL_SAFETY_PORT_B:
                                portCapability.PortType = PortType.FunctionalSafetyPortB;
                                break;
                            case E_PORT_TYPE_t.WIRELESS_MASTER:
                                portCapability.PortType = PortType.WirelessMasterPort;
                                break;
                        }

                        masterIdentification.PortCapabilities.Add(portCapability);
                    }
                }
                else
                {
                    for (var p = 0; p < masterInfo.num_of_ports; p++)
                    {
                        var portCapability = new PortCapability_t
                        {
                            PortType = PortType.ClassAWithPowerSwitching
                        };

                        masterIdentification.PortCapabilities.Add(portCapability);
                    }
                }

                var pdConfiguration = new Process_data_configuration
                {
                    e_pd_stream_config = IOL_enumerations.E_PDSTREAMCONFIG_MODE.AUTOMATIC
                };
                // Process data streaming is set to automatic right after connecting.
                _communicationInterface.PD_configuration_set(pdConfiguration);

                // All per-port collections are rebuilt to the reported port count and indexed by
                // port minus one. Calls with port 0 or above the count throw from these lookups
                // instead of returning an error.
                _completeDeviceInfos = new Complete_device_info[masterInfo.num_of_ports];
                _isConnected = true;

                _pdOutState.Clear();
                for (var p = 0; p < masterInfo.num_of_ports; p++)
                {
                    _pdOutState.Add(false);
                }

                _portEvents.Clear();
                for (var p = 0; p < masterInfo.num_of_ports; p++)
                {
                    _portEvents.Add(new List<Event_t>());
                }

                _dataStorageDatas.Clear();
                for (var p = 0; p < masterInfo.num_of_ports; p++)
                {
                    _dataStorageDatas.Add(new byte[0]);
                }

                // The handles are manual-reset, so a signal stays set until GetDataStorage resets
                // it before its next wait.
                _dsWaitHandles = new EventWaitHandle[masterInfo.num_of_ports];
                for (var p = 0; p < masterInfo.num_of_ports; p++)
                {
                    _dsWaitHandles[p] = new EventWaitHandle(false, EventResetMode.ManualReset);
                }

                return Result_t.SuccessResult;
                #endregion
            }
            return ret.Map();
        }

        /// <summary>
        ///     Returns the identification information of the master.
        /// </summary>
        /// <returns>The identification information</returns>
        public MasterIdentification_t GetMasterIdentification()
        {
            if (IsConnected)
            {
                return _masterIdentification;
            }

            return null;
        }

        /// <summary>
        ///     Indicates if the current instance is connected to the master successfully.
        /// </summary>
        public bool IsConnected => _isConnected;

        /// <summary>
        ///     Reads the input data.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="data">The output data array.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetIQInput(byte port, out byte[] data)
        {
            data = default;
            // Public methods take one-based ports and the library uses zero-based ones. Port 0
            // wraps to 65535 in the ushort cast.
            var ret = _communicationInterface.IQ_in_get((ushort)(port - 1), ref data);
            return ret.Map();
        }

        /// <summary>
        ///     Reads the output data.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="data">The output data array.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetIQOutput(byte port, out byte[] data)
        {
            data = new byte[1];
            var ret = _communicationInterface.IQ_out_get((ushort)(port - 1), ref data);
            return ret.Map();
        }

        /// <summary>
        ///     Writes the output data.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="data">The output data array.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t SetIQOutput(byte port, byte[] data)
        {
            var ret = _communicationInterface.IQ_out_set((ushort)(port - 1), data);
            return ret.Map();
        }

        /// <summary>
        ///     Writes the output data.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="state">The true value represents ON state, the false value represents OFF state. </param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t SetCQOutput(byte port, bool state)
        {
            // CQ output is written as a single process data byte, 1 for on and 0 for off, and is
            // always marked valid.
            var data = new byte[] { state == true ? (byte)1 : (byte)0 };
            var ret = _communicationInterface.PD_out_set((ushort)(port - 1), true, data);
            return ret.Map();
        }

        /// <summary>
        ///     Reads the process input and output data.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="processDataInput">Indicates the cyclic input data</param>
        /// <param name="processDataOutput">Indicates the cyclic output data</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetProcessData(byte port, out ProcessDataInput_t processDataInput, out ProcessData_t processDataOutput)
        {
            processDataInput = null;
            processDataOutput = null;
            byte[] inData = null;
            byte[] outData = null;
            var validity = false;
            var ret = _communicationInterface.PD_in_get((ushort)(port - 1), ref validity, ref inData);
            if (ret == CIW.E_CIW_RET.OK && inData is not null && inData.Length > 0)
            {
                processDataInput = new ProcessDataInput_t(inData, validity);
            }
            ret = _communicationInterface.PD_out_get((ushort)(port - 1), ref outData);
            if (ret == CIW.E_CIW_RET.OK && outData is not null && outData.Length > 0)
            {
                // The output validity is the one recorded at the last successful
                // SetProcessDataOutput, not a value read from the master.
                processDataOutput = new ProcessData_t(outData, _pdOutState[port - 1]);
            }
            // Only the output read decides the result. A failed input read just leaves the input
            // null.
            return ret.Map();
        }

        /// <summary>
        ///     Reads the CQ output state of the port.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="state">The true value represents ON state, the false value represents OFF state. </param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetCQOutput(byte port, out bool state)
        {
            state = default(bool);
            byte[] outData = null;
            var mode = IOL_enumerations.E_OPERATING_MODE.INACTIVE;
            var ret = _communicationInterface.Operatingmode_get((ushort)(port - 1), ref mode);
            if (ret == CIW.E_CIW_RET.OK)
            {
                if (mode == IOL_enumerations.E_OPERATING_MODE.DO)
                {
                    ret = _communicationInterface.PD_out_get((ushort)(port - 1), ref outData);
                    // A successful read with null data throws here. Only the first byte is
                    // compared against zero.
                    if (ret == CIW.E_CIW_RET.OK && outData.Length > 0)
                    {
                        state = outData[0] > 0;
                        return Result_t.SuccessResult;
                    }

                    return ret.Map();
                }

                return new Result_t(ServiceResult.OperationInWrongDeviceMode,
                    "The port is not configured into Digital Output mode.");
            }
            return ret.Map();
        }

        /// <summary>
        ///     Reads the CQ input state of the port.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="state">The true value represents ON state, the false value represents OFF state. </param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetCQInput(byte port, out bool state)
        {
            state = default(bool);
            bool valid = false;
            byte[] inData = null;
            var mode = IOL_enumerations.E_OPERATING_MODE.INACTIVE;
            var ret = _communicationInterface.Operatingmode_get((ushort)(port - 1), ref mode);
            if (ret == CIW.E_CIW_RET.OK)
            {
                if (mode == IOL_enumerations.E_OPERATING_MODE.DI)
                {
                    ret = _communicationInterface.PD_in_get((ushort)(port - 1), ref valid, ref inData);
                    if (ret == CIW.E_CIW_RET.OK && inData.Length > 0)
                    {
                        state = inData[0] > 0;
                        return Result_t.SuccessResult;
                    }

                    return ret.Map();
                }

                return new Result_t(ServiceResult.OperationInWrongDeviceMode,
                    "The port is not configured into Digital Input mode.");
            }
            return ret.Map();
        }

        /// <summary>
        ///     Reads the stored data.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="dataStorageHeader">The header information</param>
        /// <param name="data">Indicates the data. The format and the data types depend on the target device.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetDataStorage(byte port, out DataStorageHeader_t dataStorageHeader, out byte[] data)
        {
            dataStorageHeader = null;
            data = null;

            // Set the Data storage command in the index list.
            byte downloadStore = (byte)StandardSystemCommands.ParameterDownloadStore;
            ushort errorCode = 0;
            var state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR;
            var ret = _communicationInterface.Parameter_write((ushort)(port - 1), SystemCommandWriteRequest_t.SystemCommandIndex, 0x00, new[] { downloadStore }, ref state, ref errorCode);
            if (ret == CIW.E_CIW_RET.OK)
            {
                if (state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS && errorCode == 0x0000)
                {
                    // Wait for the event
                    _dsWaitHandles[port - 1].Reset();
                    // Waits up to 30 seconds; the upload of a full parameter set can be slow.
                    if (_dsWaitHandles[port - 1].WaitOne(30000))
                    {
                        // This dereferences the cached device info, which is filled only by
                        // GetPortStatus and cleared by SetPortConfiguration and while the port
                        // does not operate, so at least one status poll with the device operating
                        // must come after configuring the port.
                        dataStorageHeader = new DataStorageHeader_t(_completeDeviceInfos[port - 1].vendorID,
                            _completeDeviceInfos[port - 1].deviceID,
                            _completeDeviceInfos[port - 1].functionID, 0);
                        data = _dataStorageDatas[port - 1];
                        return Result_t.SuccessResult;
                    }
                    return new Result_t(ServiceResult.Timeout, "The requested service timed out, reading the data storage may take more time.");
                }

                return new Result_t(ServiceResult.Unknown, $"Triggering the data storage by the 'ParamDownloadStore' command failed with the error code: 0x{errorCode:X}.");
            }

            // Every failure of the transport call is reported as a timeout, whatever the library
            // returned.
            return new Result_t(ServiceResult.Timeout, "The requested service timed out.");
        }

        /// <summary>
        ///     Returns the status of the port.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="portStatus">Describes the port status.</param>
        /// <param name="diagEntries">Indicates the remained error and warning events.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetPortStatus(byte port, out PortStatus_t portStatus, out List<Event_t> diagEntries)
        {
            portStatus = null;
            diagEntries = new List<Event_t>();
            byte eventsCount = 0;
            var hasDsContent = false;
            var portState = IOL_enumerations.E_PORTFAULT.NOFAULT;
            var readyToOperate = false;
            var operating = false;
            var ret = _communicationInterface.Status_get((ushort)(port - 1), ref eventsCount, ref hasDsContent,
                ref portState, ref readyToOperate, ref operating);
            if (ret == CIW.E_CIW_RET.OK)
            {
                portStatus = new PortStatus_t();
                // The cached device info is dropped while the port does not operate, so a port
                // the master restarts with a new configuration is read again once it is back.
                if (!operating)
                {
                    _completeDeviceInfos[port - 1] = null;
                }

                if (eventsCount > 0)
                {
                    // Events are fetched, stored and acknowledged as a side effect of a status
                    // poll. No other shown path reads them from the master.
                    ReadAppearedEvents((ushort)(port - 1), eventsCount);
                }

                if (hasDsContent == true)
                {
                    ushort dataLength = 0;
                    var isValid = false;
                    byte[] data = null;

                    // Storing the data before setting the handle ensures that the waiting
                    // GetDataStorage reads the new buffer rather than the previous one.
                    if (_communicationInterface.Datastorage_get((ushort)(port - 1), ref data, ref dataLength, ref isValid) == CIW.E_CIW_RET.OK)
                    {
                        // Indicate the end of the data storage
                        _dataStorageDatas[port - 1] = data;
                        _dsWaitHandles[port - 1].Set();
                    }
                }
                // A port fault takes priority over the ready-to-operate and operating flags, and the
                // result is returned without reading the operating mode.
                if (portState != IOL_enumerations.E_PORTFAULT.NOFAULT)
                {
                    portStatus.PortStatus = StatusInfo.ByPass;
                    switch (portState)
                    {
                        // Each fault is reported as a device error event with a fixed code. The
                        // compatibility fault adds two such events.
                        case IOL_enumerations.E_PORTFAULT.COMLOST:
                            diagEntries.Add(new Event_t(EventMode.AppearedEvent,
                                EventType.ErrorCode,
                                EventInstance.Application,
                                EventSource.Device,
                                0xFF22));
                            break;
                        case IOL_enumerations.E_PORTFAULT.REVISION:
                            diagEntries.Add(new Event_t(EventMode.AppearedEvent,
                                EventType.ErrorCode,
                                EventInstance.Application,
                                EventSource.Device,
                                0x6001));
                            break;
                        case IOL_enumerations.E_PORTFAULT.COMPATIBILITY:
                            diagEntries.Add(new Event_t(EventMode.AppearedEvent,
                                EventType.ErrorCode,
                                EventInstance.Application,
                                EventSource.Device,
                                0x1802));
                            diagEntries.Add(new Event_t(EventMode.AppearedEvent,
                                EventType.ErrorCode,
                                EventInstance.Application,
                                EventSource.Device,
                                0x1803));
                            break;
                    }
                }
                else
                {
                    // This flag is the master's ready-to-operate bit: the device is starting up.
                    if (readyToOperate == true)
                    {
                        portStatus.PortStatus = StatusInfo.STATUS_PREOPERATE;
                    }
                    else
                    {
                        // An operating port has a device attached, and its identity is reported.
                        if (operating == true)
                        {
                            portStatus.PortStatus = StatusInfo.PortWithDevice;
                            // Device info is read from the master once the port operates and then
                            // cached until the next configuration or until the port stops
                            // operating.
                            if (_completeDeviceInfos[port - 1] is not null)
                            {
                                portStatus.DeviceId = _completeDeviceInfos[port - 1].deviceID;
                                portStatus.VendorId = _completeDeviceInfos[port - 1].vendorID;
                                // Only revision 0x11 maps to 1.1; any other value is reported as
                                // 1.0.
                                portStatus.Revision = _completeDeviceInfos[port - 1].revisionID ==0x11 ? 
                                    IOLinkRevision.Revision11 :
                                    IOLinkRevision.Revision10;
                                portStatus.Bitrate = TransmissionRate.COM3;
                                // The cycle time and process data lengths are decoded from the
                                // device's encoded fields by the extension helpers, and the
                                // lengths are narrowed to a byte.
                                portStatus.MasterCycleTime = _completeDeviceInfos[port - 1].cycleTime.CalculateCycleTime();
                                portStatus.ProcessDataInputLength = (byte)_completeDeviceInfos[port - 1].processDataIn.CalculateProcessDataLength();
                                portStatus.ProcessDataOutputLength = (byte)_completeDeviceInfos[port - 1].processDataOut.CalculateProcessDataLength();
                            }
                            else
                            {
                                var deviceinfo = new Complete_device_info();
                                ret = _communicationInterface.Connecteddevice_getinfo((ushort)(port - 1),
                                    ref deviceinfo);
                                if (ret == CIW.E_CIW_RET.OK)
                                {
                                    portStatus.DeviceId = deviceinfo.deviceID;
                                    portStatus.VendorId = deviceinfo.vendorID;
                                    portStatus.Revision = deviceinfo.revisionID == 0x11 ? IOLinkRevision.Revision11 : IOLinkRevision.Revision10;
                                    portStatus.Bitrate = TransmissionRate.COM3;
                                    portStatus.MasterCycleTime = deviceinfo.cycleTime.CalculateCycleTime();
                                    portStatus.ProcessDataInputLength = (byte)deviceinfo.processDataIn.CalculateProcessDataLength();
                                    portStatus.ProcessDataOutputLength = (byte)deviceinfo.processDataOut.CalculateProcessDataLength();

                                    _completeDeviceInfos[port - 1] = deviceinfo;
                                    IOLink_configuration iolinkConfiguration = new IOLink_configuration();
                                    // The master's port configuration is rewritten with the
                                    // process data lengths the device reports, so that later
                                    // process data exchanges use the device's real sizes.
                                    if (_communicationInterface.IOL_configuration_get((ushort)(port - 1), ref iolinkConfiguration) == CIW.E_CIW_RET.OK)
                                    {

                                        iolinkConfiguration.pd_in_length =
                                            (byte)deviceinfo.processDataIn.CalculateProcessDataLength();
                                        iolinkConfiguration.pd_out_length =
                                            (byte)deviceinfo.processDataOut.CalculateProcessDataLength();
                                        ret = _communicationInterface.IOL_configuration_set((ushort)(port - 1), iolinkConfiguration);
                                    }

                                }
                            }

                            // The result reflects the last library call made in this branch, so a
                            // failed configuration write surfaces here even though the status has
                            // already been filled in.
                            return ret.Map();
                        }

                        var mode = IOL_enumerations.E_OPERATING_MODE.INACTIVE;
                        ret = _communicationInterface.Operatingmode_get((ushort)(port - 1), ref mode);
                        if (ret == CIW.E_CIW_RET.OK)
                        {
                            if (mode == IOL_enumerations.E_OPERATING_MODE.DI)
                            {
                                portStatus.PortStatus = StatusInfo.PortInDi;
                            }
                            else if (mode == IOL_enumerations.E_OPERATING_MODE.DO)
                            {
                                portStatus.PortStatus = StatusInfo.PortInDo;
                            }
                            else if (mode == IOL_enumerations.E_OPERATING_MODE.INACTIVE)
                            {
                                portStatus.PortStatus = StatusInfo.PortInDeactivatedMode;
                            }
                            else
                            {
                                portStatus.PortStatus = StatusInfo.PortWithoutDevice;
                            }
                        }

                        return ret.Map();
                    }
                }
            }


            return ret.Map();
        }

        /// <summary>
        ///     Returns the events of the port.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="events">Indicates the event details</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetEvents(byte port, out List<Event_t> events)
        {
            // Hands over the events the status polls stored since the last call, so each event
            // reaches the caller once.
            lock (_lock)
            {
                events = new List<Event_t>(_portEvents[port - 1]);
                _portEvents[port - 1].Clear();
            }

            return Result_t.SuccessResult;
        }

        /// <summary>
        ///     Configures the port.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="portConfiguration">The port configuration.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t SetPortConfiguration(byte port, AbstractPortConfiguration_t portConfiguration)
        {
            if (portConfiguration == null)
            {
                throw new ArgumentNullException("portConfiguration");
            }

            // Clear the events to avoid receiving non-actual events from the master
            lock (_lock)
            {
                _portEvents[port - 1].Clear();

                _pdOutState[port - 1] = false;
            }


            var ret = CIW.E_CIW_RET.OK;
            var configuration = new IOLink_configuration();

            // Configure Pin2 first
            PortSIOConfiguration_t cqConfiguration = null;
            PortSIOConfiguration_t iqConfiguration = null;

            // Pin 2 (I/Q) behaviour is only set when the master reports SIO support. Otherwise it
            // stays at the default of a new configuration object. A requested mode the port lacks
            // ends the call before any operating mode changes.
            if (_communicationInterface.SIOConfiguration_Get((ushort)(port - 1), ref cqConfiguration, ref iqConfiguration) == CIW.E_CIW_RET.OK)
            {
                if (iqConfiguration != null)
                {
                    if (!iqConfiguration.Equals(PortSIOConfiguration_t.NotApplicable))
                    {
                        switch (portConfiguration.Pin2Configuration)
                        {
                            case Pin2Configuration.DigitalInput:
                                if (iqConfiguration.DigitalInputMode == E_DI_MODE_t.NOT_APPLICABLE)
                                {
                                    return new Result_t(ServiceResult.OperationInWrongDeviceMode, "The I/Q can not be configured to Digital Input mode.");
                                }
                                // The I/Q behaviour is only sent to the master as part of the
                                // IO-Link configuration write below, so it takes effect for the
                                // autostart and manual modes alone.
                                configuration.iq_behavior = E_IQBEHAVIOR_t.DIGITAL_INPUT;
                                break;
                            case Pin2Configuration.DigitalOutput:
                                if (iqConfiguration.DigitalOutputMode == E_DO_MODE_t.NOT_APPLICABLE)
                                {
                                    return new Result_t(ServiceResult.OperationInWrongDeviceMode, "The I/Q can not be configured to Digital Output mode.");
                                }
                                configuration.iq_behavior = E_IQBEHAVIOR_t.DIGITAL_OUTPUT;
                                break;
                            case Pin2Configuration.Power2:
                                configuration.iq_behavior = E_IQBEHAVIOR_t.POWER2;
                                break;
                        }
                    }
                }
            }

            if (portConfiguration is DeactivatedPortConfiguration_t)
            {
                ret = _communicationInterface.Operatingmode_set((ushort)(port - 1), IOL_enumerations.E_OPERATING_MODE.INACTIVE, false);
            }
            else if (portConfiguration is DigitalInputPortConfiguration_t)
            {
                ret = _communicationInterface.Operatingmode_set((ushort)(port - 1), IOL_enumerations.E_OPERATING_MODE.DI, false);
            }
            else if (portConfiguration is DigitalOutputPortConfiguration_t)
            {
                ret = _communicationInterface.Operatingmode_set((ushort)(port - 1), IOL_enumerations.E_OPERATING_MODE.DO, false);
            }
            else if (portConfiguration is AutostartPortConfiguration_t autoStartConfiguration)
            {
                // Clearing the cached device info forces the next status poll to read the device
                // again and to resize the process data.
                _completeDeviceInfos[port - 1] = null;
                configuration.e_target_mode = IOL_enumerations.E_TARGET_MODE.SCAN;
                configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.DISABLE;
                // Autostart scans for any device, with backup disabled, and assumes revision 1.1.
                configuration.revision_id = 0x11;
                configuration.vendor_id = autoStartConfiguration.VendorId;
                configuration.device_id = autoStartConfiguration.DeviceId;
                configuration.cycle_time = autoStartConfiguration.CycleTime; ;
                configuration.serial_number = "-";
                // The configuration must be written before switching to IO-Link mode, so that the
                // port starts up with the new settings.
                ret = _communicationInterface.IOL_configuration_set((ushort)(port - 1), configuration);
                if (ret == CIW.E_CIW_RET.OK)
                {
                    ret = _communicationInterface.Operatingmode_set((ushort)(port - 1), IOL_enumerations.E_OPERATING_MODE.IOLINK, false);
                }
            }
            else if (portConfiguration is ManualPortModeConfiguration_t manualPortModeConfiguration)
            {
                _completeDeviceInfos[port - 1] = null;
                configuration.e_target_mode = IOL_enumerations.E_TARGET_MODE.FIXED_TYPE_COMP;
                configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.DISABLE;
                if (manualPortModeConfiguration.ValidationAndBackup == ValidationAndBackupMode.TypeCompatibleV11WithBackupAndRestore)
                {
                    configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.BACKUP_RESTORE;
                    configuration.revision_id = 0x11;
                }
                else if (manualPortModeConfiguration.ValidationAndBackup == ValidationAndBackupMode.TypeCompatibleV11WithRestore)
                {
                    configuration.e_backup_level = IOL_enumerations.E_BACKUP_LEVEL.RESTORE;
                    configuration.revision_id = 0x11;
                }
                else if (manualPortModeConfiguration.ValidationAndBackup == ValidationAndBackupMode.TypeCompatibleV11)
                {
                    configuration.revision_id = 0x11;
                }
                else if (manualPortModeConfiguration.ValidationAndBackup == ValidationAndBackupMode.TypeCompatibleV10)
                {
                    configuration.revision_id = 0x10;
                }
                else
                {
                    configuration.revision_id = 0x11;
                }

                configuration.vendor_id = manualPortModeConfiguration.VendorId;
                configuration.device_id = manualPortModeConfiguration.DeviceId;
                configuration.cycle_time = manualPortModeConfiguration.CycleTime; ;
                configuration.serial_number = "-";
                ret = _communicationInterface.IOL_configuration_set((ushort)(port - 1), configuration);
                if (ret == CIW.E_CIW_RET.OK)
                {
                    ret = _communicationInterface.Operatingmode_set((ushort)(port - 1), IOL_enumerations.E_OPERATING_MODE.IOLINK, false);
                }
            }

            return ret.Map();
        }

        /// <summary>
        ///     Returns the configuration to the port.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="portConfiguration">Indicates the configuration.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetPortConfiguration(byte port, out PortConfiguration_t portConfiguration)
        {
            portConfiguration = null;
            IOLink_configuration iolConfig = null;
            var mode = IOL_enumerations.E_OPERATING_MODE.INACTIVE;

            var ret = _communicationInterface.IOL_configuration_get((ushort)(port - 1), ref iolConfig);
            if (ret == CIW.E_CIW_RET.OK)
            {
                ret = _communicationInterface.Operatingmode_get((ushort)(port - 1), ref mode);
                if (ret == CIW.E_CIW_RET.OK)
                {
                    portConfiguration = new PortConfiguration_t
                    {
                        VendorId = iolConfig.vendor_id,
                        DeviceId = iolConfig.device_id,
                        CycleTime = iolConfig.cycle_time
                    };

                    if (mode == IOL_enumerations.E_OPERATING_MODE.DI)
                    {
                        portConfiguration.PortMode = PortMode.DigitalInput;
                    }
                    else if (mode == IOL_enumerations.E_OPERATING_MODE.DO)
                    {
                        portConfiguration.PortMode = PortMode.DigitalOutput;
                    }
                    else if (mode == IOL_enumerations.E_OPERATING_MODE.INACTIVE)
                    {
                        portConfiguration.PortMode = PortMode.Deactivated;
                    }
                    else if (iolConfig.e_target_mode == IOL_enumerations.E_TARGET_MODE.SCAN)
                    {
                        portConfiguration.PortMode = PortMode.IoLinkAutostart;
                        portConfiguration.ValidationAndBackup = ValidationAndBackupMode.NoDeviceCheck;
                    }
                    else if (iolConfig.e_target_mode == IOL_enumerations.E_TARGET_MODE.FIXED_TYPE_COMP)
                    {
                        portConfiguration.PortMode = PortMode.Manual;
                        if (iolConfig.e_backup_level == IOL_enumerations.E_BACKUP_LEVEL.BACKUP_RESTORE)
                        {
                            portConfiguration.ValidationAndBackup = ValidationAndBackupMode.TypeCompatibleV11WithBackupAndRestore;
                        }
                        else if (iolConfig.e_backup_level == IOL_enumerations.E_BACKUP_LEVEL.RESTORE)
                        {
                            portConfiguration.ValidationAndBackup = ValidationAndBackupMode.TypeCompatibleV11WithRestore;
                        }
                        else if (iolConfig.revision_id == 0x10)
                        {
                            portConfiguration.ValidationAndBackup = ValidationAndBackupMode.TypeCompatibleV10;
                        }
                        else
                        {
                            // TypeCompatibleV11 is written as NoDeviceCheck is, revision 1.1
                            // without backup, so both read back as NoDeviceCheck.
                            portConfiguration.ValidationAndBackup = ValidationAndBackupMode.NoDeviceCheck;
                        }
                    }

                    switch (iolConfig.iq_behavior)
                    {
                        // When the master reports no I/Q behaviour, this read also writes a
                        // behaviour to the master, preferring digital input over digital output. A
                        // configuration read can therefore change the port.
                        case E_IQBEHAVIOR_t.NOTSUPPORTED:
                            PortSIOConfiguration_t cqConfiguration = null;
                            PortSIOConfiguration_t iqConfiguration = null;
                            if (_communicationInterface.SIOConfiguration_Get((ushort)(port - 1), ref cqConfiguration, ref iqConfiguration) == CIW.E_CIW_RET.OK)
                            {
                                if (iqConfiguration is not null && !iqConfiguration.Equals(PortSIOConfiguration_t.NotApplicable))
                                {
                                    // Pin2 works as digital input in this state
                                    if (iqConfiguration.DigitalInputMode != E_DI_MODE_t.NOT_APPLICABLE)
                                    {
                                        // The return value of the write is ignored, so the
                                        // reported pin mode may not match the master if the write
                                        // fails.
                                        portConfiguration.Pin2Configuration = Pin2Configuration.DigitalInput;
                                        _communicationInterface.IqBehavior_set((ushort)(port - 1), E_IQBEHAVIOR_t.DIGITAL_INPUT);
                                    }
                                    else if (iqConfiguration.DigitalOutputMode != E_DO_MODE_t.NOT_APPLICABLE)
                                    {
                                        portConfiguration.Pin2Configuration = Pin2Configuration.DigitalOutput;
                                        _communicationInterface.IqBehavior_set((ushort)(port - 1), E_IQBEHAVIOR_t.DIGITAL_OUTPUT);
                                    }
                                    else
                                    {
                                        portConfiguration.Pin2Configuration = Pin2Configuration.NotSupported;
                                    }
                                }
                                else
                                {
                                    portConfiguration.Pin2Configuration = Pin2Configuration.NotSupported;
                                }
                            }
                            else
                            {
                                portConfiguration.Pin2Configuration = Pin2Configuration.NotSupported;
                            }

                            break;
                        case E_IQBEHAVIOR_t.DIGITAL_INPUT:
                            portConfiguration.Pin2Configuration = Pin2Configuration.DigitalInput;
                            break;
                        case E_IQBEHAVIOR_t.DIGITAL_OUTPUT:
                            portConfiguration.Pin2Configuration = Pin2Configuration.DigitalOutput;
                            break;
                        case E_IQBEHAVIOR_t.POWER2:
                            portConfiguration.Pin2Configuration = Pin2Configuration.Power2;
                            break;
                        default:
                            portConfiguration.Pin2Configuration = Pin2Configuration.NotSupported;
                            break;
                    }
                    return Result_t.SuccessResult;
                }
            }

            return ret.Map();
        }

        /// <summary>
        ///     Returns the supported services of the communication driver.
        /// </summary>
        /// <param name="supportedServices">Indicates the supported services</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetSupportedServices(out List<Service> supportedServices)
        {
            supportedServices = new List<Service>
            {
                Service.GetMasterIdentification,
                Service.GetPortConfiguration,
                Service.GetSupportedServices,
                Service.SetPortConfiguration,
                Service.GetProcessData,
                Service.SetProcessDataOutput,
                Service.GetDataStorage,
                Service.GetIoq,
                Service.GetPortMasterEvent,
                Service.GetPortStatus,
                Service.ReadIndex,
                Service.WriteIndex,
                Service.ReadBatch,
                Service.WriteBatch,
                Service.SetPortPowerMode,
                Service.GetPortPowerState,
                Service.SetIoq
            };

            return Result_t.SuccessResult;
        }

        /// <summary>
        ///     Stops the communication.
        /// </summary>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t Disconnect()
        {
            var ret = _communicationInterface.Communication_stop().Map();
            // The connected flag is cleared only when the library reports a clean stop.
            if (ret == Result_t.SuccessResult)
            {
                _isConnected = false;
            }
            return ret;
        }

        /// <summary>
        ///     Reads the actual port power state.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="isPowerOn">Indicates if the port power is on (true) or off (false).</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t GetPowerState(byte port, out bool isPowerOn)
        {
            isPowerOn = default(bool);
            // The supported services name this one, and the master's port status holds the power.
            var status = new SolvoTra.SerialInterfaceWrapper.PortStatus_t();
            var ret = _communicationInterface.PortStatus_get((ushort)(port - 1), ref status);
            if (ret == CIW.E_CIW_RET.OK)
            {
                isPowerOn = status.PowerOn;
            }
            return ret.Map();
        }

        /// <summary>
        ///     Writes data into the storage.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="dataStorageHeader">Indicates the header</param>
        /// <param name="data">Indicates the data. The format and the data types depend on the target device.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t SetDataStorage(byte port, DataStorageHeader_t dataStorageHeader, byte[] data)
        {
            return new Result_t(ServiceResult.ServiceNotSupported);
        }

        /// <summary>
        ///     Writes the output data.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="data">The output data to write.</param>
        /// <param name="validity">The true value indicates valid data, while the false value indicates invalid data.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t SetProcessDataOutput(byte port, byte[] data, bool validity)
        {
            var ret = _communicationInterface.PD_out_set((ushort)(port - 1), validity, data);
            if (ret == CIW.E_CIW_RET.OK)
            {
                // Validity is recorded only once the write succeeds, so GetProcessData reports
                // what the master actually accepted.
                _pdOutState[port - 1] = validity;
            }
            return ret.Map();
        }

        /// <summary>
        ///     Device/port specific services to read data. The format and the data types depend on the target device.
        /// </summary>
        /// <param name="send">The data to send.</param>
        /// <param name="received">The data to be received.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t TransferData(byte[] send, out byte[] received)
        {
            received = new byte[] { };
            try
            {
                if (send is not null)
                {
                    if (send.Length > 4)
                    {
                        // Get the instruction
                        var instruction = (Instruction)(send[0] << 24 | send[1] << 16 | send[2] << 8 | send[3]);
                        byte[] data = new byte[send.Length - 4];
                        Array.Copy(send, 4, data, 0, data.Length);
                        if (instruction == Instruction.FirmwareUpdate)
                        {
                            // The firmware payload after the 4-byte instruction is: the firmware
                            // type, the CRC, a big-endian 32-bit image size and a big-endian 32-bit
                            // row count, as the firmware update plugin packs it, so rows start at
                            // offset 10.
                            // Fewer than 10 payload bytes throw here and are reported through the
                            // catch block as an Unknown result.
                            byte firmwareType = data[0];
                            byte crc = data[1];
                            uint imageSize = (uint)((data[2] << 24) | (data[3] << 16) | (data[4] << 8) | data[5]);
                            uint rowCount = (uint)((data[6] << 24) | (data[7] << 16) | (data[8] << 8) | data[9]);

                            var rows = new List<SolvoTra.CommunicationInterfaceWrapper.Firmware_upgrade_Master.Master_firmware_data_row>();
                            for (int offset = 10; offset < data.Length; offset++)
                            {
                                // Each row is a big-endian 32-bit address and a big-endian 16-bit
                                // length followed by that many data bytes. For example, the bytes
                                // 00 00 10 00 00 02 AA BB give address 0x1000 and length 2 with
                                // data AA BB. A row that runs past the end of the buffer throws
                                // and ends up in the catch block.
                                var address = (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3]);
                                var length = (ushort)((data[offset + 4] << 8) | data[offset + 5]);
                                offset += 6;

                                var rowData = new byte[length];
                                Array.Copy(data, offset, rowData, 0, rowData.Length);
                                rows.Add(new SolvoTra.CommunicationInterfaceWrapper.Firmware_upgrade_Master.Master_firmware_data_row(address, length, rowData));

                                // The minus one offsets the loop's own increment, so the next row
                                // starts right after this row's data. Removing it would skip the
                                // first byte of every following row.
                                offset += rowData.Length - 1;
                            }

                            // A successful upgrade leaves the master out of the current session,
                            // so the connection is marked lost and subscribers are told, as if the
                            // link had dropped.
                            if (_communicationInterface.FirmwareUpdateModule.UpgradeWithoutCallback(firmwareType, rows, crc, imageSize, 0x10, out string message))
                            {
                                _isConnected = false;
                                CommunicationLost?.Invoke();
                                return new Result_t(ServiceResult.Success, message);
                            }
                            return new Result_t(ServiceResult.Unknown, message);
                        }
                        else if (instruction == Instruction.SupportedSIOConfigurationsGet)
                        {
                            SupportedSIOOptions_t cqOptions = null;
                            SupportedSIOOptions_t iqOptions = null;
                            // Get the port index
                            var port = (ushort)(data[0] << 8 | data[1]);
                            var ret = _communicationInterface.SupportedSIOConfigurations_Get(port, ref cqOptions, ref iqOptions);
                            if (ret == CIW.E_CIW_RET.OK)
                            {
                                // Each option list is written as a count byte followed by one byte
                                // per option, C/Q lists first and then, only if present, the
                                // I/Q lists. The reader has to walk the counts to find each
                                // list, and counts above 255 are truncated by the byte cast.
                                var receive = new List<byte>() { (byte)cqOptions.DigitalInputModeOptions.Count };
                                foreach (var option in cqOptions.DigitalInputModeOptions)
                                {
                                    receive.Add((byte)option);
                                }
                                receive.Add((byte)cqOptions.DigitalInputCurrentStrengthOptions.Count);
                                foreach (var option in cqOptions.DigitalInputCurrentStrengthOptions)
                                {
                                    receive.Add((byte)option);
                                }
                                receive.Add((byte)cqOptions.DigitalInputThresholdOptions.Count);
                                foreach (var option in cqOptions.DigitalInputThresholdOptions)
                                {
                                    receive.Add((byte)option);
                                }
                                receive.Add((byte)cqOptions.DigitalOutputModeOptions.Count);
                                foreach (var option in cqOptions.DigitalOutputModeOptions)
                                {
                                    receive.Add((byte)option);
                                }
                                receive.Add((byte)cqOptions.DigitalOutputSlopeOptions.Count);
                                foreach (var option in cqOptions.DigitalOutputSlopeOptions)
                                {
                                    receive.Add((byte)option);
                                }

                                if (iqOptions is not null)
                                {
                                    receive.Add((byte)iqOptions.DigitalInputModeOptions.Count);
                                    foreach (var option in iqOptions.DigitalInputModeOptions)
                                    {
                                        receive.Add((byte)option);
                                    }
                                    receive.Add((byte)iqOptions.DigitalInputCurrentStrengthOptions.Count);
                                    foreach (var option in iqOptions.DigitalInputCurrentStrengthOptions)
                                    {
                                        receive.Add((byte)option);
                                    }
                                    receive.Add((byte)iqOptions.DigitalInputThresholdOptions.Count);
                                    foreach (var option in iqOptions.DigitalInputThresholdOptions)
                                    {
                                        receive.Add((byte)option);
                                    }
                                    receive.Add((byte)iqOptions.DigitalOutputModeOptions.Count);
                                    foreach (var option in iqOptions.DigitalOutputModeOptions)
                                    {
                                        receive.Add((byte)option);
                                    }
                                    receive.Add((byte)iqOptions.DigitalOutputSlopeOptions.Count);
                                    foreach (var option in iqOptions.DigitalOutputSlopeOptions)
                                    {
                                        receive.Add((byte)option);
                                    }
                                }
                                received = receive.ToArray();
                                return Result_t.SuccessResult;
                            }
                            return new Result_t(ServiceResult.Unknown, $"The `SupportedSIOConfigurations_Get` service result message is: {ret}.");
                        }
                        else if (instruction == Instruction.SIOConfigurationGet)
                        {
                            PortSIOConfiguration_t cqConfiguration = null;
                            PortSIOConfiguration_t iqConfiguration = null;
                            // Get the port index
                            var port = (ushort)(data[0] << 8 | data[1]);
                            var ret = _communicationInterface.SIOConfiguration_Get(port, ref cqConfiguration, ref iqConfiguration);
                            if (ret == CIW.E_CIW_RET.OK)
                            {
                                // Each half is a presence flag (1 or 0) optionally followed by
                                // five bytes in the fixed order: input mode, input threshold,
                                // input current strength, output mode, output slope.
                                var receive = new List<byte>() { (byte)(cqConfiguration is not null ? 0x01 : 0x00) };
                                if (cqConfiguration is not null)
                                {
                                    receive.Add((byte)cqConfiguration.DigitalInputMode);
                                    receive.Add((byte)cqConfiguration.DigitalInputThreshold);
                                    receive.Add((byte)cqConfiguration.DigitalInputCurrentStrength);
                                    receive.Add((byte)cqConfiguration.DigitalOutputMode);
                                    receive.Add((byte)cqConfiguration.DigitalOutputSlope);
                                }
                                receive.Add((byte)(iqConfiguration is not null ? 0x01 : 0x00));
                                if(iqConfiguration is not null)
                                {
                                    receive.Add((byte)iqConfiguration.DigitalInputMode);
                                    receive.Add((byte)iqConfiguration.DigitalInputThreshold);
                                    receive.Add((byte)iqConfiguration.DigitalInputCurrentStrength);
                                    receive.Add((byte)iqConfiguration.DigitalOutputMode);
                                    receive.Add((byte)iqConfiguration.DigitalOutputSlope);
                                }
                                received = receive.ToArray();
                                return Result_t.SuccessResult;
                            }
                            return new Result_t(ServiceResult.Unknown, $"The `SIOConfiguration_get` service result message is: {ret}.");
                        }

                        else if (instruction == Instruction.SIOConfigurationSet)
                        {
                            // Get the port index
                            var port = (ushort)(data[0] << 8 | data[1]);
                            Utility.TelegramToSIOConfiguration(data, out PortSIOConfiguration_t cqConfiguration, out PortSIOConfiguration_t iqConfiguration);
                            E_SIO_CONFIGURATION_STATUS_t cqStatus, iqStatus;
                            var ret = _communicationInterface.SIOConfiguration_Set(port, cqConfiguration, iqConfiguration, out cqStatus, out iqStatus);
                            if (ret == CIW.E_CIW_RET.OK)
                            {
                                received = new[] { (byte)cqStatus, (byte)iqStatus };
                                return Result_t.SuccessResult;
                            }
                            else if (ret == CIW.E_CIW_RET.INVALID_PORT)
                            {
                                return new Result_t(ServiceResult.InvalidPortNumber, "Invalid port, can't set the configuration.");
                            }
                            else if (ret == CIW.E_CIW_RET.MASTER_NOT_CONNECTED)
                            {
                                return new Result_t(ServiceResult.CommunicationError, "The master is not connected, can't set the configuration.");
                            }
                            else if (ret == CIW.E_CIW_RET.GENERAL_ERROR)
                            {
                                // A general error is still answered with success, so the caller
                                // gets the per-part status bytes and judges the outcome from
                                // those.
                                received = new[] { (byte)cqStatus, (byte)iqStatus };
                                return Result_t.SuccessResult;
                            }
                            return new Result_t(ServiceResult.Unknown, $"The internal request result is: {ret}.");
                        }
                    }
                }
                return new Result_t(ServiceResult.ServiceNotSupported);

            }
            catch (Exception ex)
            {
                return new Result_t(ServiceResult.Unknown, ex.ToString());
            }
        }

        /// <summary>
        ///     Read multiple objects.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="indexList">Indicates the objects to read.</param>
        /// <param name="batchObjects">Indicates the read objects and their data.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t ReadBatch(byte port, List<Index> indexList, out List<ReadBatchObject_t> batchObjects)
        {
            batchObjects = new List<ReadBatchObject_t>();
            return new Result_t(ServiceResult.ServiceNotSupported);
        }

        /// <summary>
        ///     Writes multiple objects.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="batchObjects">Indicates the objects to write and their data.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t WriteBatch(byte port, List<WriteBatchObject_t> batchObjects)
        {
            return new Result_t(ServiceResult.ServiceNotSupported);
        }

        /// <summary>
        ///     Changes the port power state.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="powerOn">Indicates if the port power has to be on (true) or off (false).</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t SetPowerMode(byte port, bool powerOn)
        {
            if (powerOn)
            {
                return _communicationInterface.LPvoltage_on((ushort)(port - 1)).Map();
            }
            else
            {
                return _communicationInterface.LPvoltage_off((ushort)(port - 1)).Map();
            }
        }

        /// <summary>
        ///     Sends ISDU read request.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="index">Indicates the index.</param>
        /// <param name="subindex">Indicates the subindex.</param>
        /// <param name="data">Returns the data.</param>
        /// <param name="errorCode">If the service returns negative confirm indicates the error code.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t ReadParameter(byte port, ushort index, byte subindex, out byte[] data, out ushort errorCode)
        {
            errorCode = 0;
            data = null;
            var state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS;
            var ret = _communicationInterface.Parameter_read((ushort)(port - 1), index, subindex, ref data,
                ref state, ref errorCode);
            if (ret == CIW.E_CIW_RET.OK)
            {
                // Both finished states count as success. A device refusal is carried in errorCode,
                // and the caller must check it.
                if (state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS ||
                    state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR)
                {
                    return Result_t.SuccessResult;
                }

                return new Result_t(ServiceResult.Timeout, "The ISDU request timed out in the communication library.");
            }
            return ret.Map();
        }

        /// <summary>
        ///     Sends ISDU write request.
        /// </summary>
        /// <param name="port">The 1 based port index starting from 1.</param>
        /// <param name="index">Indicates the index.</param>
        /// <param name="subindex">Indicates the subindex.</param>
        /// <param name="data">Indicates the data.</param>
        /// <param name="errorCode">If the service returns negative confirm indicates the error code.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t WriteParameter(byte port, ushort index, byte subindex, byte[] data, out ushort errorCode)
        {
            errorCode = 0;
            var state = IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS;
            var ret = _communicationInterface.Parameter_write((ushort)(port - 1), index, subindex, data, ref state,
                ref errorCode);
            if (ret == CIW.E_CIW_RET.OK)
            {
                // Same rule as ReadParameter: check errorCode for the device's refusal.
                if (state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_SUCCESS ||
                    state == IOL_enumerations.E_PARAM_REQUEST_STATE.FINISHED_ERROR)
                {
                    return Result_t.SuccessResult;
                }

                return new Result_t(ServiceResult.Timeout, "The ISDU request timed out in the communication library.");
            }

            return ret.Map();
        }

        #region Private methods

        /// <summary>
        ///     Handles the loss of the communication with the master.
        /// </summary>
        private void ConnectionLostCallback()
        {
            // Raised from the library's thread when the master stops answering. Subscribers must
            // not assume it runs on the UI thread.
            _isConnected = false;
            CommunicationLost?.Invoke();
            LogMessage?.Invoke(new LogItem_t(MessageType.Error,
                "7 consecutive request was unanswered by the IO-Link Master."));
        }

        /// <summary>
        ///     Reads events after appears actions.
        /// </summary>
        private void ReadAppearedEvents(ushort port, byte appearedEventCount = 0)
        {
            if (appearedEventCount > 0)
            {
                Event[] events = null;
                if (_communicationInterface.Events_get(port, ref events) == CIW.E_CIW_RET.OK)
                {
                    for (var i = 0; i < events.Length; i++)
                    {
                        var mode = (byte)events[i].e_mode;
                        var type = (EventType)((byte)events[i].e_type);
                        var instance = (EventInstance)((byte)events[i].e_instance);
                        var source = (EventSource)((byte)events[i].e_origin);
                        var code = events[i].event_code;
                        var evt = new Event_t((EventMode)mode, type, instance, source, code);
                        lock (_lock)
                        {
                            // The bounds check guards against events arriving for a port outside
                            // the lists built at connect time.
                            if (port < _portEvents.Count)
                            {
                                _portEvents[port].Add(evt);
                            }
                        }
                        // Subscribers receive the port as one-based, matching the public methods.
                        EventOccurred?.Invoke((ushort)(port + 1), evt);
                    }

                    // Events are acknowledged only after all of them are stored and raised. If the
                    // read fails, they stay unacknowledged on the master.
                    _communicationInterface.Events_acknowledge(port);
                }
            }
        }

        #endregion

        /// <summary>
        ///     Device/port specific services. The format and the data types depend on the target device.
        /// </summary>
        /// <param name="command">Indicates a command.</param>
        /// <param name="answer">Indicates a response to the command.</param>
        /// <returns>Indicates the result of the action.</returns>
        public Result_t TransferData(ICommand command, out IAnswer answer)
        {
            answer = null;
            return Result_t.ServiceNotSupportedResult;
        }
    }
}
