using System;
using SolvoTra.SerialInterface;

namespace SolvoTra.SerialInterfaceWrapper
{
    /// <summary>
    /// Holds teh master information
    /// </summary>
    public class Master_info
    {
        /// <summary>
        /// The number of the ports 
        /// </summary>
        public UInt16 num_of_ports;

        /// <summary>
        /// Vendorname of the used IO-Link master
        /// </summary>
        public string vendor_name;

        /// <summary>
        /// Product name of the used IO-Link master
        /// </summary>
        public string product_name;

        /// <summary>
        /// Product Id of the used IO-Link master
        /// </summary>
        public string product_id;

        /// <summary>
        /// Serial number of the used IO-Link master
        /// </summary>
        public string serial_number;

        /// <summary>
        /// Software Revision of the used IO-Link master
        /// </summary>
        public string sw_revision;

        /// <summary>
        /// Hardware Revision of the used IO-Link master
        /// </summary>
        public string hw_revision;

        public string description;

        /// <summary>
        /// The Masters vendor id
        /// </summary>
        public UInt16? VendorId;

        /// <summary>
        /// The Masters device id
        /// </summary>
        public UInt32? MasterId;

        /// <summary>
        /// The internal protocol version of the used IO-Link master
        /// </summary>
        public UInt16? STIRevision;

        /// <summary>
        /// The master, e.g. RT2
        /// </summary>
        public E_MASTER_TYPE_t? MasterType;

        /// <summary>
        /// Array of values per port what is supported by the port
        /// </summary>
        public E_PORT_TYPE_t[] PortTypes;

        /// <summary>
        /// The nullable fields stay null until they are set.
        /// </summary>
        public Master_info() { }

        /// <summary>
        /// PortTypes is copied by reference, so both objects share one array. Changing an element
        /// through either object affects both.
        /// </summary>
        public Master_info(Master_info other)
        {
            num_of_ports = other.num_of_ports;
            vendor_name = other.vendor_name;
            product_name = other.product_name;
            product_id = other.product_id;
            serial_number = other.serial_number;
            sw_revision = other.sw_revision;
            hw_revision = other.hw_revision;
            description = other.description;
            VendorId = other.VendorId;
            MasterId = other.MasterId;
            STIRevision = other.STIRevision;
            MasterType = other.MasterType;
            PortTypes = other.PortTypes;
        }
    }
}
