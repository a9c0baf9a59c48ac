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

        /// <summary>
        /// Enum fields start at their zero member, numbers at 0, and serial_number at null.
        /// </summary>
        public IOLink_configuration() { }

        /// <summary>
        /// Field-by-field copy. The copy is independent because every field is a value or a string.
        /// New fields must be added here too.
        /// </summary>
        public IOLink_configuration(IOLink_configuration other)
        {
            e_target_mode = other.e_target_mode;
            e_backup_level = other.e_backup_level;
            cycle_time = other.cycle_time;
            vendor_id = other.vendor_id;
            device_id = other.device_id;
            serial_number = other.serial_number;
            revision_id = other.revision_id;
            pd_in_length = other.pd_in_length;
            pd_out_length = other.pd_out_length;
            iq_behavior = other.iq_behavior;
        }
    }
}
