using System;
using System.Collections.Generic;
using SolvoTra.ControlTool.SDK.Enumerations;

namespace SolvoTra.ControlTool.SDK.Types
{
    /// <summary>
    /// What a master tells of itself when a communication module connects to it.
    /// </summary>
    [Serializable]
    public class MasterIdentification_t
    {
        public MasterIdentification_t(ushort vendorId, uint masterId, byte numberOfPorts, MasterType masterType)
        {
            VendorId = vendorId;
            MasterId = masterId;
            NumberOfPorts = numberOfPorts;
            MasterType = masterType;
        }

        public ushort VendorId { get; }

        public uint MasterId { get; }

        public byte NumberOfPorts { get; }

        public MasterType MasterType { get; }

        public string MasterName { get; set; }

        public string VendorName { get; set; }

        public string AdditionalInformation { get; set; }

        public bool BatchRead { get; set; }

        public bool BatchWrite { get; set; }

        public bool PortPowerOnOff { get; set; }

        /// <summary>
        /// Which Modbus item set the gateway settings read: 0 the private list only, 1 and 2 one of
        /// the two fieldbus lists as well.
        /// </summary>
        public int ModelCheckEnabled { get; set; }

        /// <summary>
        /// One entry per port, in port order.
        /// </summary>
        public List<PortCapability_t> PortCapabilities { get; } = new List<PortCapability_t>();
    }

    /// <summary>
    /// What one port of a master can do.
    /// </summary>
    [Serializable]
    public class PortCapability_t
    {
        public PortType PortType { get; set; }
    }

    /// <summary>
    /// A four part version number.
    /// </summary>
    [Serializable]
    public class VersionInfo_t
    {
        public VersionInfo_t(int major, int minor, int build, int revision)
        {
            Major = major;
            Minor = minor;
            Build = build;
            Revision = revision;
        }

        public int Major { get; }

        public int Minor { get; }

        public int Build { get; }

        public int Revision { get; }

        public override string ToString() => $"{Major}.{Minor}.{Build}.{Revision}";
    }
}
