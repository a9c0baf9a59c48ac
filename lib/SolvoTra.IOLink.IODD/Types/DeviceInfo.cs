/*
 * Plain holders for what a device description declares: document info, identity with its variants,
 * basic info in a wired and a wireless kind, features, and the comm network profile with its
 * physical or bridge layer. Nearly all setters are internal, so the loader in this assembly fills
 * the objects and other code reads them. The list and layer properties are created empty and have
 * no setter, so they are filled in place and are never null. The wired and wireless profiles share
 * GenericCommNetworkProfile_t and differ only in the transport layers they carry.
 */
namespace SolvoTra.IOLink.IODD.Types
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    [Serializable]
    public sealed class DocumentInfo_t
    {
        /// <summary>
        /// Defaults to an empty string, and the loader also stores an empty string when the
        /// attribute is absent, so readers need no null check.
        /// </summary>
        public string Version { get; internal set; } = string.Empty;
        public DateTime? ReleaseDate { get; internal set; }
        public string CopyRight { get; internal set; } = string.Empty;

        /// <summary>
        /// The invariant culture keeps the output independent of the current culture. Without a
        /// release date the result is an empty string.
        /// </summary>
        public string ReleaseDateToString() => ReleaseDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;
    }

    [Serializable]
    public sealed class DeviceVariant_t
    {
        public string ProductId { get; internal set; } = string.Empty;
        /// <summary>
        /// Unlike ProductId, the symbol and icon file names stay null when the description omits
        /// them.
        /// </summary>
        public string DeviceSymbol { get; internal set; }
        public string DeviceIcon { get; internal set; }
        public TextRef_t Name { get; internal set; }
        public TextRef_t Description { get; internal set; }
    }

    [Serializable]
    public sealed class DeviceIdentity_t
    {
        public ushort VendorId { get; internal set; }
        /// <summary>
        /// The loader fills these fields from the DeviceIdentity attributes, casting the parsed
        /// numbers to these widths.
        /// </summary>
        public string VendorName { get; internal set; } = string.Empty;
        public uint DeviceId { get; internal set; }
        public TextRef_t VendorUrl { get; internal set; }
        public string VendorLogo { get; internal set; }
        public TextRef_t DeviceName { get; internal set; }
        public List<DeviceVariant_t> DeviceVariants { get; } = new List<DeviceVariant_t>();
    }

    /// <summary>
    /// The facts of a device the program reads without going through the variables; wired
    /// and wireless descriptions have their own kind.
    /// </summary>
    [Serializable]
    public abstract class DeviceBasicInfoBase_t
    {
        /// <summary>
        /// The loader sets this from the document's ProfileRevision, not from the comm network
        /// profile's iolinkRevision.
        /// </summary>
        public IODDVersion IoddVersion { get; internal set; }
        public ushort VendorId { get; internal set; }
        public uint DeviceId { get; internal set; }

        /// <summary>
        /// Minimum cycle time in microseconds.
        /// </summary>
        public uint MinCycleTime { get; internal set; }

        /// <summary>
        /// Process data lengths in octets, the largest over all process data layouts.
        /// </summary>
        public ushort ProcessDataInLength { get; internal set; }
        /// <summary>
        /// Computed in the same way as ProcessDataInLength, from the output sides of the layouts.
        /// </summary>
        public ushort ProcessDataOutLength { get; internal set; }
        /// <summary>
        /// Copied from the Features element's flags.
        /// </summary>
        public bool DataStorageSupported { get; internal set; }
        public bool BlockParameter { get; internal set; }
        /// <summary>
        /// For a wired device this is bit 0 of MSequenceCapability. The loader sets it to true for
        /// every wireless device.
        /// </summary>
        public bool IsduSupported { get; internal set; }
    }

    [Serializable]
    public sealed class DeviceBasicInfo_t : DeviceBasicInfoBase_t
    {
        /// <summary>
        /// A copy of the physical layer's flag, so callers need not walk the comm network profile.
        /// </summary>
        public bool SioSupported { get; internal set; }

        /// <summary>
        /// Bit 0 ISDU, bits 1-3 OPERATE and bits 4-5 PREOPERATE M-sequence types.
        /// </summary>
        public byte MSequenceCapability { get; internal set; }
    }

    [Serializable]
    public sealed class DeviceBasicInfoWireless_t : DeviceBasicInfoBase_t
    {
        /// <summary>
        /// The loader sets this when the description has a BridgeLayer, or when the physical layer
        /// declares isBridge.
        /// </summary>
        public bool IsBridge { get; internal set; }
        public bool DoubleSlot { get; internal set; }
    }

    [Serializable]
    public sealed class SupportedAccessLocks_t
    {
        /// <summary>
        /// These setters are public, unlike the rest of these types. The loader fills them through
        /// an object initializer.
        /// </summary>
        public bool Parameter { get; set; }
        public bool DataStorage { get; set; }
        public bool LocalParametrization { get; set; }
        public bool LocalUserInterface { get; set; }
    }

    [Serializable]
    public sealed class Features_t
    {
        public bool BlockParameter { get; internal set; }
        public bool DataStorage { get; internal set; }

        /// <summary>
        /// Profile ids the device declares, e.g. 48 (BLOB transfer) and 49 (firmware update).
        /// </summary>
        public List<ushort> ProfileCharacteristic { get; } = new List<ushort>();

        /// <summary>
        /// Null when the description declares no access locks.
        /// </summary>
        public SupportedAccessLocks_t SupportedAccessLocks { get; internal set; }

        /// <summary>
        /// Tells a description that lists no locks apart from one that lists all four locks as
        /// false.
        /// </summary>
        public bool SupportedAccessLocksDefined() => SupportedAccessLocks != null;
    }

    [Serializable]
    public abstract class GenericCommNetworkProfile_t
    {
        /// <summary>
        /// Set to V1.1 only when the iolinkRevision attribute is exactly "V1.1", and to V1.0
        /// otherwise.
        /// </summary>
        public IODDVersion IoLinkRevision { get; internal set; }

        /// <summary>
        /// True when the device declares compatibility with an earlier IO-Link revision.
        /// </summary>
        public bool CompatibleWith { get; internal set; }
    }

    [Serializable]
    public sealed class CommNetworkProfile_t : GenericCommNetworkProfile_t
    {
        public TransportLayers_t TransportLayers { get; } = new TransportLayers_t();
    }

    [Serializable]
    public sealed class TransportLayers_t
    {
        public PhysicalLayer_t PhysicalLayer { get; } = new PhysicalLayer_t();
    }

    [Serializable]
    public sealed class PhysicalLayer_t
    {
        /// <summary>
        /// The loader falls back to COM2 when the bitrate attribute cannot be parsed. Without a
        /// physical layer the enum default, COM1, remains.
        /// </summary>
        public Bitrate Bitrate { get; internal set; }
        /// <summary>
        /// Holds the same minCycleTime attribute that is copied to
        /// DeviceBasicInfoBase_t.MinCycleTime.
        /// </summary>
        public uint MinCycleTime { get; internal set; }
        public bool SioSupported { get; internal set; }
        public byte MSequenceCapability { get; internal set; }
        /// <summary>
        /// The loader fills one entry per Connection element of the physical layer, in document
        /// order.
        /// </summary>
        public List<Connection_t> Connections { get; } = new List<Connection_t>();
    }

    [Serializable]
    public sealed class Connection_t
    {
        /// <summary>
        /// Chosen from the prefix of the element's xsi:type. A prefix the loader does not recognise
        /// gives Other.
        /// </summary>
        public ConnectionTypes ConnectionType { get; internal set; }
        public string ConnectionSymbol { get; internal set; }

        /// <summary>
        /// Product ids of the variants using this connection; empty means all variants.
        /// </summary>
        public List<string> ProductRefs { get; } = new List<string>();
        public List<Wire_t> Wires { get; } = new List<Wire_t>();
    }

    [Serializable]
    public sealed class Wire_t
    {
        /// <summary>
        /// Parsed from the element name, Wire1 to Wire5.
        /// </summary>
        public WireName WireName { get; internal set; }
        /// <summary>
        /// The loader uses Standard when the function attribute is missing or unknown, and Other
        /// for an unknown color.
        /// </summary>
        public WireFunction Function { get; internal set; }
        public WireColor Color { get; internal set; }
        public TextRef_t Name { get; internal set; }
    }

    [Serializable]
    public sealed class WirelessCommNetworkProfile_t : GenericCommNetworkProfile_t
    {
        public WirelessTransportLayers_t TransportLayers { get; } = new WirelessTransportLayers_t();
    }

    [Serializable]
    public sealed class WirelessTransportLayers_t
    {
        /// <summary>
        /// Null unless the device bridges to a wired device.
        /// </summary>
        public BridgeLayer_t BridgeLayer { get; internal set; }
    }

    [Serializable]
    public sealed class BridgeLayer_t
    {
        /// <summary>
        /// The loader stores an empty string when the attribute is absent, so readers need no null
        /// check.
        /// </summary>
        public string DeviceFileName { get; internal set; } = string.Empty;
        public string BridgeFileName { get; internal set; } = string.Empty;
        /// <summary>
        /// Null when the BridgeLayer element has no MergerTool child.
        /// </summary>
        public MergerTool_t MergerTool { get; internal set; }
    }

    [Serializable]
    public sealed class MergerTool_t
    {
        public string VendorName { get; internal set; } = string.Empty;
        public string Name { get; internal set; } = string.Empty;
        public string Version { get; internal set; } = string.Empty;
    }
}
