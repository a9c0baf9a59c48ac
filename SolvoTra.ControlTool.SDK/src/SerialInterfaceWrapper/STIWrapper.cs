/*
 * Holds data types and enumerations that describe a serial interface connection: which SIO
 * settings are supported, a status snapshot of one port, and the named codes used for events,
 * faults, operating modes and configuration choices. Both classes take their values only through
 * constructors and then expose them through get-only properties. The enumerations are nested in
 * one class, so callers reference them with that class as a prefix, for example
 * IOL_enumerations.E_EVENT_ORIGIN.
 */
using System.Collections.Generic;
using SolvoTra.SerialInterface;

namespace SolvoTra.SerialInterfaceWrapper
{

    [System.Serializable]
    public class SupportedSIOOptions_t
    {
        private readonly List<E_DI_MODE_t> _digitalInputModeOptions;
        private readonly List<E_DI_CURRENT_STRENGTH_t> _digitalInputCurrentStrengthOptions;
        private readonly List<E_DI_THRESHOLD_t> _digitalInputThresholdOptions;
        private readonly List<E_DO_MODE_t> _digitalOutputModeOptions;
        private readonly List<E_DO_SLOPE_t> _digitalOutputSlopeOptions;

        public List<E_DI_MODE_t> DigitalInputModeOptions { get { return _digitalInputModeOptions; } }
        public List<E_DO_MODE_t> DigitalOutputModeOptions { get { return _digitalOutputModeOptions; } }
        public List<E_DO_SLOPE_t> DigitalOutputSlopeOptions { get { return _digitalOutputSlopeOptions; } }
        public List<E_DI_THRESHOLD_t> DigitalInputThresholdOptions { get { return _digitalInputThresholdOptions; } }
        public List<E_DI_CURRENT_STRENGTH_t> DigitalInputCurrentStrengthOptions { get { return _digitalInputCurrentStrengthOptions; } }

        /// <summary>
        /// The parameters come in a different order from the fields, with input mode, output mode,
        /// threshold, current strength, then slope, so positional callers must follow this order. A
        /// null argument is replaced by a new empty list, so the properties never return null. A
        /// non-null list is stored by reference, so later changes the caller makes to it show up
        /// here.
        /// </summary>
        public SupportedSIOOptions_t(List<E_DI_MODE_t> digitalInputModeOptions, List<E_DO_MODE_t> digitalOutputModeOptions, List<E_DI_THRESHOLD_t> digitalInputThresholdOptions, List<E_DI_CURRENT_STRENGTH_t> digitalInputCurrentStrengthOptions, List<E_DO_SLOPE_t> digitalOutputSlopeOptions)
        {
            if (digitalInputModeOptions == null)
                _digitalInputModeOptions = new List<E_DI_MODE_t>();
            else
                _digitalInputModeOptions = digitalInputModeOptions;

            if (digitalOutputModeOptions == null)
                _digitalOutputModeOptions = new List<E_DO_MODE_t>();
            else
                _digitalOutputModeOptions = digitalOutputModeOptions;

            if (digitalInputThresholdOptions == null)
                _digitalInputThresholdOptions = new List<E_DI_THRESHOLD_t>();
            else
                _digitalInputThresholdOptions = digitalInputThresholdOptions;

            if (digitalInputCurrentStrengthOptions == null)
                _digitalInputCurrentStrengthOptions = new List<E_DI_CURRENT_STRENGTH_t>();
            else
                _digitalInputCurrentStrengthOptions = digitalInputCurrentStrengthOptions;

            if (digitalOutputSlopeOptions == null)
                _digitalOutputSlopeOptions = new List<E_DO_SLOPE_t>();
            else
                _digitalOutputSlopeOptions = digitalOutputSlopeOptions;
        }

        /// <summary>
        /// Starts every list empty, which keeps the same guarantee as the other constructor that no
        /// option list is null.
        /// </summary>
        public SupportedSIOOptions_t()
        {
            _digitalInputModeOptions = new List<E_DI_MODE_t>();
            _digitalOutputModeOptions = new List<E_DO_MODE_t>();
            _digitalInputThresholdOptions = new List<E_DI_THRESHOLD_t>();
            _digitalInputCurrentStrengthOptions = new List<E_DI_CURRENT_STRENGTH_t>();
            _digitalOutputSlopeOptions = new List<E_DO_SLOPE_t>();
        }
    }

    [System.Serializable]
    public class PortStatus_t
    {
        private readonly bool _processDataInValidity;
        private readonly bool _processDataOutValidity;
        private readonly byte _revision;
        private readonly E_COMSPEED_t _bitrate;
        private readonly uint _masterCycleTime;
        private readonly byte _processDataInLength;
        private readonly byte _processDataOutLength;
        private readonly ushort _vendorId;
        private readonly uint _deviceId;
        private readonly bool _powerOn;
        private readonly bool _sioSupported;

        public bool ProcessDataInValidity { get { return _processDataInValidity; } }
        public bool ProcessDataOutValidity { get { return _processDataOutValidity; } }
        public byte Revision { get { return _revision; } }
        public E_COMSPEED_t Bitrate { get { return _bitrate; } }
        public byte ProcessDataInLength { get { return _processDataInLength; } }
        public uint MasterCycleTime { get { return _masterCycleTime; } }
        public byte ProcessDataOutLength { get { return _processDataOutLength; } }
        public bool PowerOn { get { return _powerOn; } }
        public ushort VendorId { get { return _vendorId; } }
        public uint DeviceId { get { return _deviceId; } }

        /// <summary>
        /// Leaves every field at its default: false for the flags, zero for the numbers, and the
        /// zero value of E_COMSPEED_t for the bitrate.
        /// </summary>
        public PortStatus_t()
        {
        }

        /// <summary>
        /// Each argument is stored unchanged, with no range checks. The lengths are bytes, so they
        /// can only be 0 to 255.
        /// </summary>
        public PortStatus_t(bool processDataInValidity, bool processDataOutValidity, byte revision, E_COMSPEED_t bitrate, uint masterCycleTime, byte processDataInLength, byte processDataOutLength, ushort vendorId, uint deviceId, bool powerOn, bool sioSupported)
        {
            _processDataInValidity = processDataInValidity;
            _processDataOutValidity = processDataOutValidity;
            _revision = revision;
            _bitrate = bitrate;
            _masterCycleTime = masterCycleTime;
            _processDataInLength = processDataInLength;
            _processDataOutLength = processDataOutLength;
            _vendorId = vendorId;
            _deviceId = deviceId;
            _powerOn = powerOn;
            _sioSupported = sioSupported;
        }
    }

    public class IOL_enumerations
    {
        public enum E_EVENT_ORIGIN
        {
            DEVICE = 0,
            MASTER = 1
        }
        /// <summary>
        /// Numbering starts at 1, so a default or zero value matches no named member. E_EVENT_MODE
        /// follows the same pattern.
        /// </summary>
        public enum E_EVENT_TYPE
        {
            NOTIFICATION = 1,
            WARNING = 2,
            ERROR = 3
        }
        public enum E_EVENT_MODE
        {
            SINGLESHOT = 1,
            DISAPPEARS = 2,
            APPEARS = 3
        }
        /// <summary>
        /// Only 0 and 0x04 are named here. Values 1 to 3 can still be cast to this type but have no
        /// name.
        /// </summary>
        public enum E_EVENT_INSTANCE
        {
            UNKNOWN = 0,
            APPLICATION = 0x04
        }
        /// <summary>
        /// Values are implicit and run from 0 to 9 in declaration order. NOFAULT is therefore 0 and
        /// is also the default value. Inserting a member in the middle would renumber every member
        /// after it.
        /// </summary>
        public enum E_PORTFAULT
        {
            NOFAULT,
            COMLOST,
            REVISION,
            COMPATIBILITY,
            SERIAL_NUMBER,
            DATA_STORAGE_ERROR,
            LICENCE_ERROR,
            TEMPERATURE_ERROR,
            FLASHWRITING_ERROR,
            BOOTLOADER_MODE
        }

        public enum E_OPERATING_MODE
        {
            INACTIVE = 0x00,
            DI = 0x01,
            DO = 0x02,
            IOLINK = 0x03,
            IOLINK_NOTOPERATE = 0x04
        }
        /// <summary>
        /// Values are implicit from 0, so an uninitialised value reads as FINISHED_SUCCESS.
        /// </summary>
        public enum E_PARAM_REQUEST_STATE
        {
            FINISHED_SUCCESS,
            FINISHED_ERROR,
            TIMEOUT
        }

        public enum E_PDSTREAMCONFIG_MODE
        {
            AUTOMATIC = 0x00,
            READ_FROM_MASTER = 0x01,
            MANUAL = 0x02
        }

        /// <summary>
        /// NO_BACKUP_RESTORE is an alias with the same value 0 as DISABLE. A switch cannot list
        /// both as cases, and a name lookup for 0 cannot tell them apart.
        /// </summary>
        public enum E_BACKUP_LEVEL
        {
            DISABLE = 0,
            BACKUP_RESTORE = 1,
            RESTORE = 2,
            NO_BACKUP_RESTORE = DISABLE
        }

        public enum E_PDLOOPBACK_MODE
        {
            INACTIVE = 0x00,
            ACTIVE = 0x01
        }

        public enum E_TARGET_MODE
        {
            SCAN = 0x00,
            FIXED_TYPE_COMP = 0x01,
            FIXED_IDENTICAL = 0x02,
            /// <summary>
            /// COMP shares value 0x00 with SCAN. Comparisons treat the two as equal, and only one
            /// of them can appear as a case label.
            /// </summary>
            COMP = SCAN
        }
    }
}
