using System;
using SolvoTra.ControlTool.SDK.Enumerations;

namespace SolvoTra.ControlTool.SDK.Types
{
    /// <summary>
    /// An event of a port: its qualifier parts and its code.
    /// </summary>
    [Serializable]
    public class Event_t
    {
        public Event_t(EventMode mode, EventType type, EventInstance instance, EventSource source, ushort code)
        {
            Mode = mode;
            Type = type;
            Instance = instance;
            Source = source;
            Code = code;
        }

        public EventMode Mode { get; }

        public EventType Type { get; }

        public EventInstance Instance { get; }

        public EventSource Source { get; }

        public ushort Code { get; }
    }

    /// <summary>
    /// Process data of a port and whether it is valid.
    /// </summary>
    [Serializable]
    public class ProcessData_t
    {
        public ProcessData_t(byte[] data, bool validity)
        {
            Data = data;
            Validity = validity;
        }

        public byte[] Data { get; }

        public bool Validity { get; }
    }

    /// <summary>
    /// Process data input of a port.
    /// </summary>
    [Serializable]
    public class ProcessDataInput_t : ProcessData_t
    {
        public ProcessDataInput_t(byte[] data, bool validity) : base(data, validity)
        {
        }
    }

    /// <summary>
    /// The header of a device's data storage: whose data it is.
    /// </summary>
    [Serializable]
    public class DataStorageHeader_t
    {
        public DataStorageHeader_t(ushort vendorId, uint deviceId, ushort functionId, uint parameterChecksum)
        {
            VendorId = vendorId;
            DeviceId = deviceId;
            FunctionId = functionId;
            ParameterChecksum = parameterChecksum;
        }

        public ushort VendorId { get; }

        public uint DeviceId { get; }

        public ushort FunctionId { get; }

        public uint ParameterChecksum { get; }
    }

    /// <summary>
    /// The address of a device parameter.
    /// </summary>
    [Serializable]
    public class Index_t
    {
        public Index_t(ushort index, byte subindex)
        {
            Index = index;
            Subindex = subindex;
        }

        public ushort Index { get; }

        public byte Subindex { get; }
    }

    /// <summary>
    /// A parameter read in a batch, with its data.
    /// </summary>
    [Serializable]
    public class ReadBatchObject_t : Index_t
    {
        public ReadBatchObject_t(ushort index, byte subindex, byte[] data) : base(index, subindex)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    /// <summary>
    /// A parameter to write in a batch.
    /// </summary>
    [Serializable]
    public class WriteBatchObject_t : Index_t
    {
        public WriteBatchObject_t(ushort index, byte subindex, byte[] data) : base(index, subindex)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    /// <summary>
    /// A log message a communication module raises.
    /// </summary>
    [Serializable]
    public class LogItem_t
    {
        public LogItem_t(MessageType type, string message)
        {
            Type = type;
            Message = message;
        }

        public MessageType Type { get; }

        public string Message { get; }
    }
}
