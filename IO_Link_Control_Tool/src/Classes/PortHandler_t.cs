using System;
using System.Collections.Generic;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.Classes;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// Wraps one port and forwards every call with that port's number. Wired-only services return
    /// ServiceNotSupportedResult when the communication interface is not an IWiredCommunication.
    /// </summary>
    [Serializable]
    public class PortHandler_t : IPortHandler
    {
        #region Private members

        // Reference to the port.
        private readonly PortBase_t _port;

        // Reference to the backend communication module.
        private readonly IUnifiedCommunication _communicationInterface;

        #endregion

        /// <inheritdoc />
        /// <summary>
        /// The number of the port.
        /// </summary>
        public ushort PortNumber => _port.PortNumber;

        /// <inheritdoc />
        /// <summary>
        /// Gets the state of the digital input of the dedicated port.
        /// </summary>
        public Result_t GetCQInput(out bool state)
        {
            // The out value is set first so callers get false even when the service is not
            // supported.
            state = false;
            return _communicationInterface is IWiredCommunication wiredCommunication ? wiredCommunication.GetCQInput(_port.PortNumber, out state) : Result_t.ServiceNotSupportedResult;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the state of the digital output of the dedicated port.
        /// </summary>
        public Result_t GetCQOutput(out bool state)
        {
            state = false;
            return _communicationInterface is IWiredCommunication wiredCommunication ? wiredCommunication.GetCQOutput(_port.PortNumber, out state) : Result_t.ServiceNotSupportedResult;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the data storage from the master.
        /// </summary>
        public Result_t GetDataStorage(out DataStorageHeader_t dataStorageHeader, out byte[] data)
        {
            try
            {
                // The port UI is disabled while data storage is read, and the finally block
                // re-enables it even if the call throws.
                _port.UIEnabled = false;

                return _communicationInterface.GetDataStorage(_port.PortNumber, out dataStorageHeader, out data);
            }
            finally
            {
                _port.UIEnabled = true;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the events of the port.
        /// </summary>
        public Result_t GetEvents(out List<Event_t> events)
        {
            return _communicationInterface.GetEvents(_port.PortNumber, out events);
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the state of the digital input of the dedicated port.
        /// </summary>
        public Result_t GetIQInput(out byte[] data)
        {
            // Data is null, not an empty array, when the service is not supported.
            data = null;
            return _communicationInterface is IWiredCommunication wiredCommunication ? wiredCommunication.GetIQInput(_port.PortNumber, out data) : Result_t.ServiceNotSupportedResult;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the state of the digital output of the dedicated port.
        /// </summary>
        public Result_t GetIQOutput(out byte[] data)
        {
            data = null;
            return _communicationInterface is IWiredCommunication wiredCommunication ? wiredCommunication.GetIQOutput(_port.PortNumber, out data) : Result_t.ServiceNotSupportedResult;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the master identification.
        /// </summary>
        public MasterIdentification_t GetMasterIdentification()
        {
            return _communicationInterface.GetMasterIdentification();
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the port configuration of the dedicated port.
        /// </summary>
        public Result_t GetPortConfiguration(out PortConfiguration_t portConfiguration)
        {
            portConfiguration = null;
            var result = Result_t.ServiceNotSupportedResult;

            // Both conditions must hold: a wired interface and a concrete Port_t, otherwise the
            // result stays ServiceNotSupportedResult.
            if (_communicationInterface is IWiredCommunication wiredCommunication && _port is Port_t port)
            {
                // Exceptions are logged and swallowed; the caller then receives
                // ServiceNotSupportedResult, not an error result.
                try
                {
                    if (_port.MasterConnection.ConnectionState == ConnectionState.Connected)
                    {
                        // This call goes through the port's own interface rather than the
                        // handler's field.
                        return port.CommunicationInterface.GetPortConfiguration(port.PortNumber, out portConfiguration);
                    }

                    // Reached only when the master is not connected.
                    result = Result_t.MasterNotConnectedResult;
                }
                catch (Exception ex)
                {
                    MessageLogger.Instance.LogError($"The service call 'GetPortConfiguration' on the Port: { port.PortNumber } failed. Error message: { ex }.");
                }
            }

            return result;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the current port status of the port.
        /// </summary>
        public Result_t GetPortStatus(out PortStatus_t portStatus, out List<Event_t> diagEntries)
        {
            portStatus = null;
            // Diagnostic entries start as an empty list so callers can enumerate them even on
            // failure.
            diagEntries = new List<Event_t>();
            var result = Result_t.ServiceNotSupportedResult;

            if (_communicationInterface is IWiredCommunication wiredCommunication && _port is Port_t port)
            {
                try
                {
                    if (_port.MasterConnection.ConnectionState == ConnectionState.Connected)
                    {
                        // A cached status on the port is returned without contacting the master;
                        // only when it is null is the service called.
                        if (port.CurrentStatus != null)
                        {
                            portStatus = port.CurrentStatus;

                            // We need a Event_t object. The GetEvents service delivers Event_t objects. This is a workaround.
                            foreach (var eventModelEntry in port.PendingEvents)
                            {
                                // Pending events are converted into their Event_t objects so the
                                // result matches what the events service delivers.
                                diagEntries.Add(eventModelEntry.EventObject);
                            }

                            return Result_t.SuccessResult;
                        }

                        // On this path diagEntries is replaced by whatever the service returns.
                        return wiredCommunication.GetPortStatus(port.PortNumber, out portStatus, out diagEntries);
                    }

                    result = Result_t.MasterNotConnectedResult;
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so the caller sees
                    // ServiceNotSupportedResult.
                    MessageLogger.Instance.LogError($"The service call 'GetPortStatus' on the Port: { _port.PortNumber } failed. Error message: { ex }.");
                }
            }

            return result;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the state of the power state of the dedicated port.
        /// </summary>
        public Result_t GetPowerState(out bool isPowerOn)
        {
            isPowerOn = false;
            return _communicationInterface is IWiredCommunication wiredCommunication ? wiredCommunication.GetPowerState(_port.PortNumber, out isPowerOn) : Result_t.ServiceNotSupportedResult;
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the process data input and output of the port.
        /// </summary>
        public Result_t GetProcessData(out ProcessDataInput_t processDataInput, out ProcessData_t processDataOutput)
        {
            return _communicationInterface.GetProcessData(_port.PortNumber, out processDataInput, out processDataOutput);
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the supported services of the master.
        /// </summary>
        public Result_t GetSupportedServices(out List<Service> supportedServices)
        {
            return _communicationInterface.GetSupportedServices(out supportedServices);
        }

        /// <inheritdoc />
        /// <summary>
        /// Reads a indexList of data from the device.
        /// </summary>
        public Result_t ReadBatch(List<Index_t> indexList, out List<ReadBatchObject_t> batchObjects)
        {
            return _communicationInterface.ReadBatch(_port.PortNumber, indexList, out batchObjects);
        }

        /// <inheritdoc />
        /// <summary>
        /// Reads data from the device at the given address.
        /// </summary>
        public Result_t ReadParameter(ushort index, byte subindex, out byte[] data, out ushort errorCode)
        {
            return _communicationInterface.ReadParameter(_port.PortNumber, index, subindex, out data, out errorCode);
        }

        /// <inheritdoc />
        /// <summary>
        /// Sets the state of the digital output of the dedicated port.
        /// </summary>
        public Result_t SetCQOutput(bool state)
        {
            return _communicationInterface is IWiredCommunication wiredCommunication ? wiredCommunication.SetCQOutput(_port.PortNumber, state) : Result_t.ServiceNotSupportedResult;
        }

        /// <inheritdoc />
        /// <summary>
        /// Sets the data storage of the master.
        /// </summary>
        public Result_t SetDataStorage(DataStorageHeader_t dataStorageHeader, byte[] data)
        {
            return _communicationInterface.SetDataStorage(_port.PortNumber, dataStorageHeader, data);
        }

        /// <inheritdoc />
        /// <summary>
        /// Sets the IQ output of the dedicated port.
        /// </summary>
        public Result_t SetIQOutput(byte[] data)
        {
            return _communicationInterface is IWiredCommunication wiredCommunication ? wiredCommunication.SetIQOutput(_port.PortNumber, data) : Result_t.ServiceNotSupportedResult;
        }

        /// <inheritdoc />
        /// <summary>
        /// Sets the port configuration of the dedicated port.
        /// </summary>
        public Result_t SetPortConfiguration(AbstractPortConfiguration_t portConfiguration)
        {
            return _communicationInterface is IWiredCommunication wiredCommunication ? wiredCommunication.SetPortConfiguration(_port.PortNumber, portConfiguration) : Result_t.ServiceNotSupportedResult;
        }

        /// <inheritdoc />
        /// <summary>
        /// Sets the power mode of the dedicated port.
        /// </summary>
        public Result_t SetPowerMode(bool powerOn)
        {
            return _communicationInterface is IWiredCommunication wiredCommunication ? wiredCommunication.SetPowerMode(_port.PortNumber, powerOn) : Result_t.ServiceNotSupportedResult;
        }

        /// <inheritdoc />
        /// <summary>
        /// Sets the process data output of the port.
        /// </summary>
        public Result_t SetProcessDataOutput(byte[] data, bool validity)
        {
            return _communicationInterface.SetProcessDataOutput(_port.PortNumber, data, validity);
        }

        /// <inheritdoc />
        /// <summary>
        /// Sends and receives almost raw data directly to the connected device.
        /// </summary>
        public Result_t TransferData(byte[] send, out byte[] received)
        {
            // Unlike the other services, no port number is passed; the transfer is not tied to
            // this port.
            return _communicationInterface.TransferData(send, out received);
        }

        /// <inheritdoc />
        /// <summary>
        /// Writes the given batchObjects to the dedicated device.
        /// </summary>
        public Result_t WriteBatch(List<WriteBatchObject_t> batchObjects)
        {
            return _communicationInterface.WriteBatch(_port.PortNumber, batchObjects);
        }

        /// <inheritdoc />
        /// <summary>
        /// Writes data to the device at the given address.
        /// </summary>
        public Result_t WriteParameter(ushort index, byte subindex, byte[] data, out ushort errorCode)
        {
            return _communicationInterface.WriteParameter(_port.PortNumber, index, subindex, data, out errorCode);
        }

        #region Constructor

        ///<summary>
        /// Creation of the port handler.
        /// </summary>
        /// <param name="port">Reference to the port.</param>
        /// <param name="communicationInterface">Reference to the communication interface.</param>
        /// <exception cref="ArgumentNullException">Thrown if the given port is null.</exception>
        public PortHandler_t(PortBase_t port, IUnifiedCommunication communicationInterface)
        {
            // A null port is rejected, but a null communication interface is accepted; calls then
            // fail on first use.
            _port = port ?? throw new ArgumentNullException(nameof(port));
            _communicationInterface = communicationInterface;
        }

        #endregion
    }
}
