using System.Collections.Generic;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Types;

namespace SolvoTra.ControlTool.SDK.Communication
{
    /// <summary>
    /// Raised when the communication with the master is lost.
    /// </summary>
    public delegate void OnCommunicationLost();

    /// <summary>
    /// Raised when a communication module has something to log.
    /// </summary>
    public delegate void OnLogRequired(LogItem_t logItem);

    /// <summary>
    /// Raised when a port reports an event; the port number is one based.
    /// </summary>
    public delegate void OnEventOccured(ushort port, Event_t eventItem);

    /// <summary>
    /// The settings a communication module connects with, kept by the app as one string.
    /// </summary>
    public interface IConnectionConfiguration
    {
        void Deserialize(string connectionConfiguration);

        string Serialize();

        bool Validate(out string message);
    }

    /// <summary>
    /// A module specific command for TransferData.
    /// </summary>
    public interface ICommand
    {
    }

    /// <summary>
    /// The answer to a module specific command.
    /// </summary>
    public interface IAnswer
    {
    }

    /// <summary>
    /// Gives the settings view of a communication module.
    /// </summary>
    public interface IConnectionPropertiesUserControl
    {
        ConnectionPropertiesControl_t ConnectionPropertiesControl { get; }
    }

    /// <summary>
    /// The services of a communication module with a master. Ports are numbered from 1.
    /// </summary>
    public interface IUnifiedCommunication
    {
        event OnCommunicationLost CommunicationLost;

        event OnLogRequired LogMessage;

        event OnEventOccured EventOccurred;

        IConnectionConfiguration ConnectionConfiguration { get; set; }

        bool IsConnected { get; }

        Result_t Connect(out MasterIdentification_t masterIdentification);

        Result_t Disconnect();

        MasterIdentification_t GetMasterIdentification();

        Result_t GetSupportedServices(out List<Service> supportedServices);

        Result_t GetProcessData(byte port, out ProcessDataInput_t processDataInput, out ProcessData_t processDataOutput);

        Result_t SetProcessDataOutput(byte port, byte[] data, bool validity);

        Result_t GetEvents(byte port, out List<Event_t> events);

        Result_t GetDataStorage(byte port, out DataStorageHeader_t dataStorageHeader, out byte[] data);

        Result_t SetDataStorage(byte port, DataStorageHeader_t dataStorageHeader, byte[] data);

        Result_t ReadParameter(byte port, ushort index, byte subindex, out byte[] data, out ushort errorCode);

        Result_t WriteParameter(byte port, ushort index, byte subindex, byte[] data, out ushort errorCode);

        Result_t ReadBatch(byte port, List<Index_t> indexList, out List<ReadBatchObject_t> batchObjects);

        Result_t WriteBatch(byte port, List<WriteBatchObject_t> batchObjects);

        Result_t TransferData(byte[] send, out byte[] received);

        Result_t TransferData(ICommand command, out IAnswer answer);
    }

    /// <summary>
    /// The services of a master with wired ports.
    /// </summary>
    public interface IWiredCommunication : IUnifiedCommunication
    {
        Result_t GetPortConfiguration(byte port, out PortConfiguration_t portConfiguration);

        Result_t SetPortConfiguration(byte port, AbstractPortConfiguration_t portConfiguration);

        Result_t GetPortStatus(byte port, out PortStatus_t portStatus, out List<Event_t> diagEntries);

        Result_t GetCQInput(byte port, out bool state);

        Result_t GetCQOutput(byte port, out bool state);

        Result_t SetCQOutput(byte port, bool state);

        Result_t GetIQInput(byte port, out byte[] data);

        Result_t GetIQOutput(byte port, out byte[] data);

        Result_t SetIQOutput(byte port, byte[] data);

        Result_t GetPowerState(byte port, out bool isPowerOn);

        Result_t SetPowerMode(byte port, bool powerOn);
    }

    /// <summary>
    /// The services of a wireless master.
    /// </summary>
    public interface IWirelessCommunication : IUnifiedCommunication
    {
    }
}
