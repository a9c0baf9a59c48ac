using System;
using static SolvoTra.SerialInterfaceWrapper.IOL_enumerations;

namespace SolvoTra.SerialInterfaceWrapper
{
    /// <summary>
    /// Report a selected IO-Link configuration of a port
    /// </summary>
    public class IOLink_configuration
    {
        /// <summary>
        /// Describes the behavior of the masters port
        /// </summary>
        public E_TARGET_MODE e_target_mode;

        /// <summary>
        /// Used for port settings with target mode IO_LINK_BACKUP
        /// </summary>
        public E_BACKUP_LEVEL e_backup_level;

        /// <summary>
        /// Cycletime in µs a the IO-Link communication link
        /// </summary>
        public UInt32 cycle_time;

        /// <summary>
        /// The masters port IO-Link Vendor ID the connected device must match to
        /// </summary>
        public UInt16 vendor_id;

        /// <summary>
        /// The masters port IO-Link Device ID the connected device must match to
        /// </summary>
        public UInt32 device_id;

        /// <summary>
        /// The masters port IO-Link Serialnumber the connected device must match to (only available with master R4)
        /// </summary>
        public string serial_number;

        /// <summary>
        /// The masters port IO-Link Revision ID the connected device must match to (only available with master R4)
        /// </summary>
        public byte revision_id;

        /// <summary>
        /// PD-In length of the port
        /// </summary>
        public byte pd_in_length;

        /// <summary>
        /// PD-Out length of the port
        /// </summary>
        public byte pd_out_length;

        /// <summary>
        /// Defines the use of IQS telegrams
        /// </summary>
        public SolvoTra.SerialInterface.E_IQBEHAVIOR_t iq_behavior;
    }
}
