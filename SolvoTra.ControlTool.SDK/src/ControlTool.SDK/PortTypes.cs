using System;
using SolvoTra.ControlTool.SDK.Enumerations;

namespace SolvoTra.ControlTool.SDK.Types
{
    /// <summary>
    /// A port configuration to set; its concrete type gives the port mode.
    /// </summary>
    [Serializable]
    public abstract class AbstractPortConfiguration_t
    {
        public Pin2Configuration Pin2Configuration { get; set; } = Pin2Configuration.NotSupported;
    }

    [Serializable]
    public class DeactivatedPortConfiguration_t : AbstractPortConfiguration_t
    {
    }

    [Serializable]
    public class DigitalInputPortConfiguration_t : AbstractPortConfiguration_t
    {
    }

    [Serializable]
    public class DigitalOutputPortConfiguration_t : AbstractPortConfiguration_t
    {
    }

    /// <summary>
    /// IO-Link mode that accepts any device; the ids and cycle time are 0 unless set.
    /// </summary>
    [Serializable]
    public class AutostartPortConfiguration_t : AbstractPortConfiguration_t
    {
        public ushort VendorId { get; set; }

        public uint DeviceId { get; set; }

        public uint CycleTime { get; set; }
    }

    /// <summary>
    /// IO-Link mode for the given device, validated and backed up as the mode says.
    /// </summary>
    [Serializable]
    public class ManualPortModeConfiguration_t : AbstractPortConfiguration_t
    {
        public ManualPortModeConfiguration_t(ushort vendorId, uint deviceId, ValidationAndBackupMode validationAndBackup,
            uint cycleTime, Pin2Configuration pin2Configuration)
        {
            VendorId = vendorId;
            DeviceId = deviceId;
            ValidationAndBackup = validationAndBackup;
            CycleTime = cycleTime;
            Pin2Configuration = pin2Configuration;
        }

        public ushort VendorId { get; }

        public uint DeviceId { get; }

        public ValidationAndBackupMode ValidationAndBackup { get; }

        public uint CycleTime { get; }
    }

    /// <summary>
    /// A port configuration as read from the master.
    /// </summary>
    [Serializable]
    public class PortConfiguration_t
    {
        public PortMode PortMode { get; set; }

        public ushort VendorId { get; set; }

        public uint DeviceId { get; set; }

        public uint CycleTime { get; set; }

        public ValidationAndBackupMode ValidationAndBackup { get; set; }

        public Pin2Configuration Pin2Configuration { get; set; }
    }

    /// <summary>
    /// The state of a port and, when a device communicates on it, the device's identity.
    /// </summary>
    [Serializable]
    public class PortStatus_t
    {
        public StatusInfo PortStatus { get; set; } = StatusInfo.STATUS_NOT_AVAILABLE;

        public ushort VendorId { get; set; }

        public uint DeviceId { get; set; }

        public IOLinkRevision Revision { get; set; }

        public TransmissionRate Bitrate { get; set; }

        /// <summary>
        /// The cycle time in microseconds.
        /// </summary>
        public uint MasterCycleTime { get; set; }

        public byte ProcessDataInputLength { get; set; }

        public byte ProcessDataOutputLength { get; set; }
    }
}
