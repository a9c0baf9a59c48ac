/*
 * Holds the connection type, connection string and cycle time for the STI driver connection, and
 * converts the first two to and from a "TYPE;connection string" text form. Serialize writes the
 * enum name and the string joined by a semicolon. Deserialize splits that text and parses it back,
 * leaving CycleTime as it is. Validate requires a non-empty connection string for the serial,
 * TCP/IP and FTDI types.
 */
using SolvoTra.CommunicationInterfaceWrapper;
using SolvoTra.ControlTool.SDK.Communication;

namespace SolvoTra.STIWrapper.Models
{
    using System;

    /// <summary>
    ///  Default connection configuration to connect NASTCahlif driver on the correct interface.
    ///  Cycle time is used by NASTCahlif driver to configure NETWORK_CYCLE_TIMEOUT parameter.
    /// </summary>
    [Serializable()]
    public class StiConnectionConfiguration_t : IConnectionConfiguration
    {
        public CIW.E_CIW_CONNECTION_TYPE ConnectionType { get; set; }
        public string ConnectionString { get; set; }
        /// <summary>
        /// CycleTime defaults to 50 and is not part of the serialized text, so a
        /// Serialize/Deserialize round trip keeps whatever value this instance already has.
        /// </summary>
        public ushort CycleTime { get; set; } = 50;

        public void Deserialize(string connectionConfiguration)
        {
            try
            {
                String[] connectionConfigurationContent = connectionConfiguration.Split(';');

                // Enum.Parse throws on a name that is not an enum member, and the index below
                // throws when there is no semicolon. The catch swallows both. If the parse
                // succeeds but the index fails, ConnectionType is already updated while
                // ConnectionString keeps its old value.
                ConnectionType = (CIW.E_CIW_CONNECTION_TYPE)Enum.Parse(typeof(CIW.E_CIW_CONNECTION_TYPE), connectionConfigurationContent[0]);
                ConnectionString = connectionConfigurationContent[1];
                // Cycle time is not set here, it is set by ControlTool.
            }
            catch
            {
                // Ignore exception. it is done by the ControlTool.
            }
        }

        public string Serialize()
        {
            return string.Format("{0};{1}", ConnectionType.ToString(), ConnectionString);
        }

        public bool Validate(out string message)
        {
            bool valid = true;

            message = null;

            // The message stays null when the result is true. The types that have no case body,
            // and any unlisted value, always validate.
            switch (ConnectionType)
            {
                case CIW.E_CIW_CONNECTION_TYPE.SERIAL:
                    if (string.IsNullOrEmpty(ConnectionString))
                    {
                        message = "The serial port name must be specified.";
                        valid = false;
                    }
                    break;
                case CIW.E_CIW_CONNECTION_TYPE.TCPIP:
                    if (string.IsNullOrEmpty(ConnectionString))
                    {
                        message = "A valid IP Address and Port must be specified.";
                        valid = false;
                    }
                    break;
                case CIW.E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                    if (string.IsNullOrEmpty(ConnectionString))
                    {
                        message = "FTDI interface is not selected.";
                        valid = false;
                    }
                    break;
                case CIW.E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    break;
                case CIW.E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    break;
                case CIW.E_CIW_CONNECTION_TYPE.C_SERIAL_INTERFACE_WRAPPER:
                    break;
                case CIW.E_CIW_CONNECTION_TYPE.JSON:
                    break;
                default:
                    break;
            }
            return valid;
        }
    }
}
