namespace SolvoTra.IOLink.IODD.Types
{
    using System.ComponentModel;

    /// <summary>
    /// Version of a device description. The two spellings callers use name the same versions.
    /// </summary>
    public enum IODDVersion
    {
        IODD_V10 = 0,
        Version_1_0 = 0,
        IODD_V11 = 1,
        Version_1_1 = 1
    }

    /// <summary>
    /// Transmission rate of the physical layer: COM1 4.8, COM2 38.4, COM3 230.4 kbit/s.
    /// </summary>
    public enum Bitrate
    {
        COM1,
        COM2,
        COM3
    }

    /// <summary>
    /// Kind of ISDU answer handed to SetIsduAnswer. PositiveResponse confirms a write whose
    /// value the model already holds.
    /// </summary>
    public enum IsduResponse
    {
        PositiveResponse,
        Read,
        ReadError,
        Write,
        WriteError
    }

    /// <summary>
    /// Access rights of a variable or record item (IODD "ro", "wo", "rw").
    /// </summary>
    public enum Access
    {
        None,
        ReadOnly,
        WriteOnly,
        ReadWrite
    }

    /// <summary>
    /// The three IODD role menu sets. Guest, Service, Admin, Engineering and Owner are the
    /// names other parts of the program use for the same three roles.
    /// </summary>
    public enum UserRole
    {
        [Description("Observer")]
        Observer = 0,
        [Description("Observer")]
        Guest = 0,
        [Description("Maintenance")]
        Maintenance = 1,
        [Description("Maintenance")]
        Service = 1,
        [Description("Specialist")]
        Specialist = 2,
        [Description("Specialist")]
        Admin = 2,
        [Description("Specialist")]
        Engineering = 2,
        [Description("Specialist")]
        Owner = 2
    }

    /// <summary>
    /// System commands written to V_SystemCommand (index 2) around block parametrization.
    /// </summary>
    public enum StandardSystemCommands : byte
    {
        ParameterUploadStart = 0x01,
        ParameterUploadEnd = 0x02,
        ParameterDownloadStart = 0x03,
        ParameterDownloadEnd = 0x04,
        ParameterDownloadStore = 0x05,
        ParameterBreak = 0x06
    }

    /// <summary>
    /// Text language asked for when a text collection is read; en and English are one.
    /// </summary>
    public enum Languages
    {
        en = 0,
        English = 0
    }

    /// <summary>
    /// Connector of a wired device (IODD Connection xsi:type).
    /// </summary>
    public enum ConnectionTypes
    {
        M5,
        M8,
        M12_4pin,
        M12_5pin,
        Cable,
        Other
    }

    public enum WireName
    {
        [Description("Wire 1 (L+)")]
        Wire1,
        [Description("Wire 2 (I/Q)")]
        Wire2,
        [Description("Wire 3 (L-)")]
        Wire3,
        [Description("Wire 4 (C/Q)")]
        Wire4,
        [Description("Wire 5")]
        Wire5
    }

    public enum WireFunction
    {
        [Description("Standard")]
        Standard,
        [Description("Not connected")]
        NC,
        [Description("P24 (Class B)")]
        P24,
        [Description("N24 (Class B)")]
        N24,
        [Description("Other")]
        Other
    }

    public enum WireColor
    {
        [Description("Brown")]
        BN,
        [Description("White")]
        WH,
        [Description("Blue")]
        BU,
        [Description("Black")]
        BK,
        [Description("Grey")]
        GY,
        [Description("Other")]
        Other
    }
}
