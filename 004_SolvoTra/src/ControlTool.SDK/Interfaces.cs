using System.Collections.Generic;
using System.Threading.Tasks;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Types;

namespace SolvoTra.ControlTool.SDK.Interfaces
{
    /// <summary>
    /// The services of one port; each call goes to the master with this port's number.
    /// </summary>
    public interface IPortHandler
    {
        ushort PortNumber { get; }

        Result_t GetCQInput(out bool state);

        Result_t GetCQOutput(out bool state);

        Result_t SetCQOutput(bool state);

        Result_t GetIQInput(out byte[] data);

        Result_t GetIQOutput(out byte[] data);

        Result_t SetIQOutput(byte[] data);

        Result_t GetDataStorage(out DataStorageHeader_t dataStorageHeader, out byte[] data);

        Result_t SetDataStorage(DataStorageHeader_t dataStorageHeader, byte[] data);

        Result_t GetEvents(out List<Event_t> events);

        MasterIdentification_t GetMasterIdentification();

        Result_t GetPortConfiguration(out PortConfiguration_t portConfiguration);

        Result_t SetPortConfiguration(AbstractPortConfiguration_t portConfiguration);

        Result_t GetPortStatus(out PortStatus_t portStatus, out List<Event_t> diagEntries);

        Result_t GetPowerState(out bool isPowerOn);

        Result_t SetPowerMode(bool powerOn);

        Result_t GetProcessData(out ProcessDataInput_t processDataInput, out ProcessData_t processDataOutput);

        Result_t SetProcessDataOutput(byte[] data, bool validity);

        Result_t GetSupportedServices(out List<Service> supportedServices);

        Result_t ReadParameter(ushort index, byte subindex, out byte[] data, out ushort errorCode);

        Result_t WriteParameter(ushort index, byte subindex, byte[] data, out ushort errorCode);

        Result_t ReadBatch(List<Index_t> indexList, out List<ReadBatchObject_t> batchObjects);

        Result_t WriteBatch(List<WriteBatchObject_t> batchObjects);

        Result_t TransferData(byte[] send, out byte[] received);
    }

    /// <summary>
    /// An ISDU read or write of one parameter.
    /// </summary>
    public interface IIsduRequest
    {
        ushort Index { get; }

        byte Subindex { get; }

        /// <summary>
        /// The element of the view the request was made for, if any.
        /// </summary>
        object OriginalElement { get; }
    }

    /// <summary>
    /// The answer to an ISDU request. ErrorCode and AdditionalErrorCode hold a negative answer
    /// of the device.
    /// </summary>
    public interface IIsduResponse
    {
        IIsduRequest IsduRequest { get; }

        bool IsRequestFinished { get; }

        bool IsSuccess { get; }

        byte[] Data { get; }

        byte ErrorCode { get; }

        byte AdditionalErrorCode { get; }

        string ErrorMessage { get; }
    }

    /// <summary>
    /// Issues ISDU requests to the device of a port.
    /// </summary>
    public interface IIsduHandler
    {
        IIsduResponse IssueRequest(IIsduRequest request);

        Task<IIsduResponse> IssueRequestAsync(IIsduRequest request);
    }

    /// <summary>
    /// A port as the app shows it.
    /// </summary>
    public interface IPortDescriptor
    {
        ushort PortNumber { get; }

        string PortName { get; }

        string MasterName { get; }

        string DeviceName { get; }

        bool DeviceSelected { get; }

        IIsduHandler IsduHandler { get; }
    }

    /// <summary>
    /// The masters a master plugin is for; a null MasterId means every master of the vendor.
    /// </summary>
    public interface IMasterPluginType
    {
        ushort VendorId { get; }

        uint? MasterId { get; }
    }

    /// <summary>
    /// The app's log as plugins write to it.
    /// </summary>
    public interface ILogger
    {
        void LogError(string message);
    }
}
