/*
 * Declares the enums used by the serial interface layer. They cover port operating and cycle
 * modes, ISDU request states and answers, data storage commands, master and port types, and the
 * byte-sized function IDs carried in telegrams. A member without an explicit value takes the
 * previous value plus one, so gaps appear only where a number is written, such as the jump to 16
 * in E_FNCID_t. Several enums add alias names for existing values, and E_STIFunctionIds copies its
 * values from E_FNCID_t so the two stay numerically identical.
 */
using System;
using System.CodeDom;

namespace SolvoTra.SerialInterface
{
    public enum E_OPERATINGMODE_t
    {
        INACTIVE = 0, DO, DI, FIXEDMODE, SCANMODE
    }

    public enum E_PORTCYCLE_t
    {
        FREERUNNING = 0, FIXEDVALUE, MESSAGESYNC
    }

    public enum E_INSPECTIONLEVEL_t
    {
        NOCHECK = 0, TYPECOMP, IDENTICAL
    }

    public enum E_PDSTREAMCONFIG_MODE_t
    {
        AUTOMATIC = 0, READFROMTHEMASTER, MANUAL
    }

    /// <summary>
    /// Type of the physical layer of a COM port.
    /// </summary>
    public enum E_COMINTERFACE_t
    {
        /// <summary>The PC's own internal serial port.</summary>
        SERIALPORT = 0,
        /// <summary>An ethernet interface.</summary>
        TCPIP,
        /// <summary>A Total Phase USB dongle.</summary>
        AARDVARK,
        USB_CAN_PLUS,
        USB_FTDI_USB_SPI,
        /// <summary>TCP/IP communication separated for DeviceTool console</summary>
        DT_VIRTUAL_PORT,
        PEAK_PCAN_USB
    }

    public enum E_ISDUREQSTAT_t
    {
        IDLE = 0, BUSY, OK, ALERROR, SERVICENOTAVAILABLE
    }

    public enum E_ISDUANSWER_t
    {
        NOREQUEST = 0, WRTIEPOSITIVE, WRITENEGATIVE, READPOSITIVE, READNEGATIVE
    }

    public enum E_ISDUDIRECTION_t
    {
        WRITE = 0, READ
    }

    public enum E_IQBEHAVIOR_t
    {
        NOTSUPPORTED = 0, DIGITAL_INPUT = 1, DIGITAL_OUTPUT = 2, ANALOG_INPUT = 3, ANALOG_OUTPUT = 4, POWER2 = 5
    }

    public enum E_DS_STATE_t
    {
        NOTCHANGED = 0, DOWNLOADING, REFRESHED,
    }

    public enum E_DS_DOWNLOAD_COMMAND_t
    {
        UNKNOWN = 0, GETSIZE, DOWNLOAD, GETVALIDITY
    }

    public enum E_DS_UPLOAD_COMMAND_t
    {
        UNKNOWN = 0, SET_SIZE, UPLOAD, SET_VALIDITY
    }

    public enum E_MASTER_TYPE_t : byte
    {
        /// <summary>
        /// The named values are 0, 1, 2 and 4, so 3 has no name.
        /// </summary>
        NOT_SPECIFIED = 0, RESERVED = 1, MASTER_REVISION11_OR_NEWER = 2, FUNCTIONAL_SAFETY = 4
    }

    public enum E_PORT_TYPE_t : byte
    {
        /// <summary>
        /// No explicit values are given, so CLASS_A is 0 and WIRELESS_MASTER is 6.
        /// </summary>
        CLASS_A, CLASS_A_WITH_POWER_SWITCHING, CLASS_B, FUNCTIONAL_SAFETY_PORT_A_WITHOUT_OSSDE, FUNCTIONAL_SAFETY_PORT_A_WITH_OSSDE, FUNCTIONAL_SAFETY_PORT_B, WIRELESS_MASTER
    }

    public enum E_DSENABLE_t
    {
        DISABLE = 0, ENABLE = 1
    }

    /// <summary>
    /// Communication speed of a port.
    /// </summary>
    public enum E_COMSPEED_t : byte
    {
        NO_DEVICE = 0,
        COM1 = 1,
        COM2 = 2,
        COM3 = 3
    }

    public enum E_ERRORID_t : byte
    {
        E_ERRORID_CANTOPENSERIALPORT = 1, E_ERRORID_CANTCONNECTTOTHEMASTER = 2
    }

    public enum E_DSACTIVATIONSTATE_t
    {
        DSDISABLED = 0, DSENABLED = 1, DSCLEARED = 2
    }

    internal enum E_FNCID_t : byte
    {
        /// <summary>
        /// The members run from 0 to 14 in order, ending with E_FNCID_SWITCHOFF at 13 and
        /// E_FNCID_SWITCHON at 14.
        /// </summary>
        E_FNCID_GETINFO = 0,
        E_FNCID_SETPDI,
        E_FNCID_GETPDI,
        E_FNCID_STAT,
        E_FNCID_SETCNFPAR,
        E_FNCID_GETCNFPAR,
        E_FNCID_SETDSHDR,
        E_FNCID_GETDSHDR,
        E_FNCID_UPLDS,
        E_FNCID_DWNDS,
        E_FNCID_ISDUREQ,
        E_FNCID_ISDURDA,
        E_FNCID_RDEVENT,
        E_FNCID_SWITCHOFF,
        E_FNCID_SWITCHON,
        /// <summary>
        /// The explicit 16 leaves 15 unnamed. The following members continue 17, 18 and so on, up
        /// to E_FNCID_SETLICENCEKEY at 21.
        /// </summary>
        E_FNCID_FIRMWAREUPGRADEMODE = 16,
        E_FNCID_WRITEFLASH,
        E_FNCID_CHECKFLASHWRITE,
        E_FNCID_RESTART,
        E_FNCID_GETUCID,
        E_FNCID_SETLICENCEKEY,
        E_FNCID_MODIFYFWKEY = 22,
        E_FNCID_UPLDS_SHORT = 24,
        E_FNCID_DWNDS_SHORT = 25,
        E_FNCID_GET_PORT_STATUS = 26,
        /// <summary>
        /// This gives 32, then E_FNCID_GETSTIREV at 33 and E_FNCIF_GETSUPPFNCID at 34.
        /// </summary>
        E_FNCID_GETCOMPLETEINFO = 32,
        E_FNCID_GETSTIREV,
        E_FNCIF_GETSUPPFNCID,
        E_FNCID_SIO_CONFIGURATION_SET = 43,
        E_FNCID_SIO_CONFIGURATION_GET,
        E_FNCID_SIO_CONFIGURATION_SUPPORTED_OPTIONS_GET,
        E_FNCID_GETIPINFO = 48, E_FNCID_SETIPINFO,
        /// <summary>
        /// The six members starting here run from 64 to 69, ending with E_FNCID_READEEPROMPAGE.
        /// </summary>
        E_FNCID_SETDEVICEFIRMWAREUPGRADEMODE = 64,
        E_FNCID_CLEARDEVICEFIRMWAREUPGRADEMODE,
        E_FNCID_WRITEFLASHPAGE,
        E_FNCID_READFLASHPAGE,
        E_FNCID_WRITEEEPROMPAGE,
        E_FNCID_READEEPROMPAGE,
        E_FNCID_GETMASTERPHYEVENT = 80,
        E_FNCID_SETSENDORTYPESIO = 81,
        E_FNCID_EMCTESTERMODE = 96,
        E_FNCID_SETPROCESSDATALOOPBACKMODE,
        E_FNCID_GETPROCESSDATALOOPBACKMODE,
        /// <summary>
        /// 103 is listed before 101, so declaration order here does not follow numeric order.
        /// </summary>
        E_FNCID_CONTROLBOOTINFO = 103,
        E_IOLM_GWA_FNCID_CHANGETONONINTERLEAVE = 101,
        E_IOLMA_GWA_FNCID_ERROR = 126,

        // Other names SI and SIW use for the telegrams above.
        DOWNLOAD_DATA_STOCAGE_HEADER = E_FNCID_GETDSHDR,
        DOWNLOAD_DATA_STORAGE = E_FNCID_DWNDS,
        DOWNLOAD_DATA_STORAGE_SHORT = E_FNCID_DWNDS_SHORT,
        FIRMWAREUPGRADE_MODE = E_FNCID_FIRMWAREUPGRADEMODE,
        STI_REV_GET_FNCID = E_FNCID_GETSTIREV,
        E_FNCID_CONCTRL = E_FNCID_GETIPINFO,
        E_FNCID_DSWR = E_FNCID_DWNDS_SHORT,
        E_FNCID_DSWRLONG = E_FNCID_DWNDS,
        GET_PORT_STATUS = E_FNCID_GET_PORT_STATUS
    }

    internal enum E_STIFunctionIds : byte
    {
        /// <summary>
        /// Each value is copied from E_FNCID_t, for example SWITCH_OFF_PORT is 13 and
        /// PORT_SIO_CONFIGURATION_SET is 43.
        /// </summary>
        SWITCH_OFF_PORT = E_FNCID_t.E_FNCID_SWITCHOFF,
        SWITCH_ON_PORT = E_FNCID_t.E_FNCID_SWITCHON,
        PORT_SIO_CONFIGURATION_SET = E_FNCID_t.E_FNCID_SIO_CONFIGURATION_SET,
        PORT_SIO_CONFIGURATION_GET = E_FNCID_t.E_FNCID_SIO_CONFIGURATION_GET,
        SUPPORTED_PORT_SIO_CONFIGURATIONS_GET = E_FNCID_t.E_FNCID_SIO_CONFIGURATION_SUPPORTED_OPTIONS_GET,
        PD_LOOPBACK_MODE_SET = E_FNCID_t.E_FNCID_SETPROCESSDATALOOPBACKMODE
    }

    internal enum E_INTERLEAVE_BUFF_STATE_t
    {
        IDLE = 0, SENDING, RECEIVING, ANSWER_RECEIVED, ERROR
    }

    public enum E_PDLOOPBACK_MODE
    {
        INACTIVE = 0, ACTIVE
    }
}
