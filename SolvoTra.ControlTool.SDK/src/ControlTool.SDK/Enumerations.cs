// The enumerations of the control tool SDK. The app and the communication module (STIWrapper)
// name some members differently; where two names mean the same thing they share one value, so a
// value set by one side compares equal to the name the other side uses.
namespace SolvoTra.ControlTool.SDK.Enumerations
{
    /// <summary>
    /// The outcome of a service call.
    /// </summary>
    public enum ServiceResult
    {
        Success = 0,
        SuccessResult = Success,
        ServiceNotSupported,
        CommunicationError,
        InvalidPortNumber,
        InvalidArgument,
        InvalidConnectionConfiguration,
        DeviceNotPresent,
        IncorrectPortConfig,
        OperationInWrongDeviceMode,
        Timeout,
        OtherError,
        Unknown,
        UnknownError = Unknown
    }

    /// <summary>
    /// The state of a port, numbered as the IO-Link port status info.
    /// </summary>
    public enum StatusInfo : byte
    {
        STATUS_NO_DEVICE = 0,
        PortWithoutDevice = STATUS_NO_DEVICE,
        STATUS_DEACTIVATED = 1,
        PortInDeactivatedMode = STATUS_DEACTIVATED,
        /// <summary>
        /// A port fault: the port reports its diagnosis instead of the device.
        /// </summary>
        STATUS_PORT_DIAGNOSIS = 2,
        ByPass = STATUS_PORT_DIAGNOSIS,
        STATUS_PREOPERATE = 3,
        STATUS_OPERATE = 4,
        PortWithDevice = STATUS_OPERATE,
        STATUS_DIGITAL_INPUT = 5,
        PortInDi = STATUS_DIGITAL_INPUT,
        STATUS_DIGITAL_OUTPUT = 6,
        PortInDo = STATUS_DIGITAL_OUTPUT,
        /// <summary>
        /// The status in which the C/Q output is switched (DIDOUserControl).
        /// </summary>
        PortDI = STATUS_DIGITAL_OUTPUT,
        STATUS_PORT_POWER_OFF = 0xFE,
        STATUS_NOT_AVAILABLE = 0xFF
    }

    /// <summary>
    /// The port class a master reports for each port.
    /// </summary>
    public enum PortType
    {
        ClassA,
        ClassAWithPowerSwitching,
        ClassB,
        FunctionalSafetyPortA,
        FunctionalSafetyPortAWithOssde,
        FunctionalSafetyPortB,
        WirelessMasterPort
    }

    /// <summary>
    /// The operating mode of a port.
    /// </summary>
    public enum PortMode
    {
        Deactivated = 0,
        PortModeInactive = Deactivated,
        Manual = 1,
        PortModeIOLink = Manual,
        IoLinkAutostart = 2,
        PortModeIOLinkAutostart = IoLinkAutostart,
        DigitalInput = 3,
        PortModeDI = DigitalInput,
        DigitalOutput = 4,
        PortModeDO = DigitalOutput
    }

    /// <summary>
    /// The use of pin 2 (I/Q) of a port. Not applicable means that no pin 2 mode is requested.
    /// </summary>
    public enum Pin2Configuration
    {
        NotSupported = 0,
        NOT_SUPPORTED = NotSupported,
        Pin2ConfigurationNa = NotSupported,
        DigitalInput = 1,
        INPUT = DigitalInput,
        DigitalOutput = 2,
        OUTPUT = DigitalOutput,
        Power2 = 3,
        UNAUTHORIZED_DEVICE_NUMBER = 4
    }

    /// <summary>
    /// Device validation and data storage of a port in manual IO-Link mode. The app chooses
    /// device pairing for a restoring data storage and inspection only for backup and restore, so
    /// these names share the values of the modes with restore and with backup and restore.
    /// </summary>
    public enum ValidationAndBackupMode
    {
        NoDeviceCheck = 0,
        TypeCompatibleV10 = 1,
        CompatibleDevice = TypeCompatibleV10,
        TypeCompatibleV11 = 2,
        TypeCompatibleV11WithBackupAndRestore = 3,
        TypeCompatibleV11DeviceInspectionOnly = TypeCompatibleV11WithBackupAndRestore,
        TypeCompatibleV11WithRestore = 4,
        TypeCompatibleV11DevicePairing = TypeCompatibleV11WithRestore
    }

    /// <summary>
    /// The services a communication module offers. Setting the I/O on the Q lines covers the C/Q
    /// and the I/Q output.
    /// </summary>
    public enum Service
    {
        GetMasterIdentification,
        GetPortConfiguration,
        GetSupportedServices,
        SetPortConfiguration,
        GetProcessData,
        SetProcessDataOutput,
        GetDataStorage,
        GetIoq,
        SetIoq,
        SetCQOutput = SetIoq,
        SetIQOutput = SetIoq,
        GetPortMasterEvent,
        GetPortStatus,
        ReadIndex,
        WriteIndex,
        ReadBatch,
        WriteBatch,
        SetPortPowerMode,
        GetPortPowerState
    }

    /// <summary>
    /// The mode of an event, numbered as the master reports it.
    /// </summary>
    public enum EventMode : byte
    {
        SingleShotEvent = 1,
        DisappearedEvent = 2,
        AppearedEvent = 3
    }

    /// <summary>
    /// The seriousness of an event, numbered as the master reports it.
    /// </summary>
    public enum EventType : byte
    {
        Notification = 1,
        Warning = 2,
        Error = 3,
        ErrorCode = Error
    }

    /// <summary>
    /// Where an event arose, numbered as the master reports it.
    /// </summary>
    public enum EventInstance : byte
    {
        Unknown = 0,
        Application = 0x04
    }

    /// <summary>
    /// Who sent an event, numbered as the master reports it.
    /// </summary>
    public enum EventSource : byte
    {
        Device = 0,
        Master = 1
    }

    /// <summary>
    /// The IO-Link revision, valued as the device's revision id.
    /// </summary>
    public enum IOLinkRevision : byte
    {
        Revision10 = 0x10,
        IOLinkRevision_1_0 = Revision10,
        Revision11 = 0x11,
        IOLinkRevision_1_1 = Revision11
    }

    /// <summary>
    /// The IO-Link transmission rate of a port.
    /// </summary>
    public enum TransmissionRate
    {
        COM1 = 1,
        COM2 = 2,
        COM3 = 3
    }

    /// <summary>
    /// The kind of master, as a communication module identifies it.
    /// </summary>
    public enum MasterType
    {
        MasterWithIolVersion10
    }

    /// <summary>
    /// The kind of a log message a communication module raises.
    /// </summary>
    public enum MessageType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The kind of an entry in the app's log.
    /// </summary>
    public enum LogType
    {
        Info,
        Warning,
        Error
    }
}
