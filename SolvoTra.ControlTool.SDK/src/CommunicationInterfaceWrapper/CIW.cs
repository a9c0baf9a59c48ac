using System;
using System.Collections.Generic;
using SolvoTra.SerialInterface;
using SolvoTra.SerialInterface.Classes;
using SolvoTra.SerialInterfaceWrapper;

namespace SolvoTra.CommunicationInterfaceWrapper
{
    /// <summary>
    /// Delivers commands to set the cycle time, to start/stop communication and set/get iolink configuration, read/write parameter,
    /// set/get process data configuration, send/receive process data, send/receive iq data, read/acknowledge events, read/write/clear data storage,
    /// set pd-out/iq-out, enable/disable light port voltage, get port information and some more information.
    /// </summary>
    public class CIW
    {
        #region Constructor

        /// <summary>
        /// Field initializers run before this body, so SIW already exists here and its serial
        /// interface can be handed to the firmware update module. Firmware updates through this
        /// instance therefore use the same serial interface as the SIW calls.
        /// </summary>
        public CIW()
        {
            // Nuget package has to be linked to the instance of the serial interface.
            FirmwareUpdateModule.SI = SIW.SerialInterface;
        }

        #endregion

        #region Fields

        /// <summary>
        /// This is static, so every CIW instance shares one connection type, and the last
        /// Communication_start on any instance decides how all of them route calls. Before any
        /// start it holds the enum default SERIAL (value 0), so calls made before a start go to SIW
        /// rather than returning COMMUNICATION_INTERFACE_NOT_SUPPORTED.
        /// </summary>
        private static E_CIW_CONNECTION_TYPE _e_ciw_connection_type;
        /// <summary>
        /// Each CIW instance owns its own SIW wrapper, while the connection type that routes calls
        /// to it is shared across instances.
        /// </summary>
        private SerialInterfaceWrapper.SIW SIW = new SerialInterfaceWrapper.SIW();
        public Firmware_upgrade_Master FirmwareUpdateModule = new Firmware_upgrade_Master();

        #endregion

        #region Enumerations

        /// <summary>
        /// Single result set returned by every public method, whether the call went through TIW or
        /// SIW. Adding a member here also needs a case in the matching converter, or that result
        /// falls through to GENERAL_ERROR.
        /// </summary>
        public enum E_CIW_RET
        {
            OK,
            MASTER_NOT_CONNECTED,
            DEVICE_NOT_IN_IOLINK,
            INVALID_PORT,
            COMMUNICATION_INTERFACE_NOT_SUPPORTED,
            GENERAL_ERROR,
            TIMEOUT_ERROR,
            IOL_FAULT,
            SERVICE_NOT_SUPPORTED,
            CONNECTION_STRING_ERROR,

            /// <summary>
            /// Only the SIW converter produces this value. TIW results never map to it.
            /// </summary>
            FUNCTION_NOT_SUPPORTED
        }


        /// <summary>
        /// The position of each member matters: SERIAL is the first, so it is also the value an
        /// unset connection type holds. Reordering members changes how calls are routed before
        /// Communication_start.
        /// </summary>
        public enum E_CIW_CONNECTION_TYPE
        {
            SERIAL,
            TCPIP,
            SPI,
            AARDVARK,
            USB_CAN_PLUS,
            FTDI_USB_SPI,
            MASTER_TESTER_DLL,
            PEAK_PCAN_USB,
            /// <summary>
            /// Both this value and JSON are accepted by the enum, but Communication_start rejects
            /// them with COMMUNICATION_INTERFACE_NOT_SUPPORTED, and GetInterfaces returns an empty
            /// list for them.
            /// </summary>
            C_SERIAL_INTERFACE_WRAPPER,
            JSON
        }

        #endregion

        /// <summary>
        /// Converts a TIW.E_TIW_RET return status into the equivalent CIW.E_CIW_RET status.
        /// </summary>
        /// <param name="e_tiw_ret">TIW.E_TIW_RET to convert.</param>
        /// <returns>Resulting CIW.E_CIW_RET.</returns>
        private static E_CIW_RET _tiw_ret_2_ciw_ret(TIW.E_TIW_RET e_tiw_ret)
        {
            // This starting value is always overwritten by the switch, including by its default
            // branch.
            E_CIW_RET e_ciw_ret = new E_CIW_RET();

            // TIW codes with no CIW counterpart become GENERAL_ERROR, so a new TIW code is
            // reported as GENERAL_ERROR until a case is added here.
            switch (e_tiw_ret)
            {
                case TIW.E_TIW_RET.eOK:
                    e_ciw_ret = E_CIW_RET.OK;
                    break;
                case TIW.E_TIW_RET.eMASTER_NOT_CONNECTED:
                    e_ciw_ret = E_CIW_RET.MASTER_NOT_CONNECTED;
                    break;
                case TIW.E_TIW_RET.eDEVICE_NOT_IN_IOLINK:
                    e_ciw_ret = E_CIW_RET.DEVICE_NOT_IN_IOLINK;
                    break;
                case TIW.E_TIW_RET.eINVALID_PORT:
                    e_ciw_ret = E_CIW_RET.INVALID_PORT;
                    break;
                case TIW.E_TIW_RET.eCOMMUNICATION_INTERFACE_NOT_SUPPORTED:
                    e_ciw_ret = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;
                case TIW.E_TIW_RET.eGENERAL_ERROR:
                    e_ciw_ret = E_CIW_RET.GENERAL_ERROR;
                    break;
                case TIW.E_TIW_RET.eTIMEOUT_ERROR:
                    e_ciw_ret = E_CIW_RET.TIMEOUT_ERROR;
                    break;
                case TIW.E_TIW_RET.eIOL_FAULT:
                    e_ciw_ret = E_CIW_RET.IOL_FAULT;
                    break;
                case TIW.E_TIW_RET.eSERVICE_NOT_SUPPORTED:
                    e_ciw_ret = E_CIW_RET.SERVICE_NOT_SUPPORTED;
                    break;
                // Only TIW reports a connection string error. The SIW converter has no case for
                // it.
                case TIW.E_TIW_RET.eCONNECTION_STRING_ERROR:
                    e_ciw_ret = E_CIW_RET.CONNECTION_STRING_ERROR;
                    break;
                // FUNCTION_NOT_SUPPORTED is never produced from a TIW result.
                default:
                    e_ciw_ret = E_CIW_RET.GENERAL_ERROR;
                    break;
            }

            return e_ciw_ret;
        }

        /// <summary>
        /// Converts a CIW.E_CIW_CONNECTION_TYPE into the equivalent TIW.E_TIW_CONNECTION_TYPE.
        /// </summary>
        /// <param name="e_ciw_connection_type">CIW.E_CIW_CONNECTION_TYPE to convert.</param>
        /// <returns>Resulting TIW.E_TIW_CONNECTION_TYPE.</returns>
        private static TIW.E_TIW_CONNECTION_TYPE _ciw_connection_type_2_tiw_connection_type(E_CIW_CONNECTION_TYPE e_ciw_connection_type)
        {
            TIW.E_TIW_CONNECTION_TYPE e_tiw_connection_type = new TIW.E_TIW_CONNECTION_TYPE();

            // MASTER_TESTER_DLL is the only type TIW understands. Every other type becomes
            // eUNKNOWN, and only MASTER_TESTER_DLL is ever routed to TIW.
            switch (e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    e_tiw_connection_type = TIW.E_TIW_CONNECTION_TYPE.eMASTER_TESTER_DLL;
                    break;
                default:
                    e_tiw_connection_type = TIW.E_TIW_CONNECTION_TYPE.eUNKNOWN;
                    break;
            }

            return e_tiw_connection_type;
        }

        /// <summary>
        /// Converts a SIW.E_SIW_RET return status into the equivalent CIW.E_CIW_RET status.
        /// </summary>
        /// <param name="e_siw_ret">SIW.E_SIW_RET to convert.</param>
        /// <returns>Resulting CIW.E_CIW_RET.</returns>
        private static E_CIW_RET _siw_ret_2_ciw_ret(SerialInterfaceWrapper.SIW.E_SIW_RET e_siw_ret)
        {
            E_CIW_RET e_ciw_ret = E_CIW_RET.OK;

            // SIW codes with no CIW counterpart fall to GENERAL_ERROR. CONNECTION_STRING_ERROR is
            // never produced on this path.
            switch (e_siw_ret)
            {
                case SerialInterfaceWrapper.SIW.E_SIW_RET.OK:
                    e_ciw_ret = E_CIW_RET.OK;
                    break;
                case SerialInterfaceWrapper.SIW.E_SIW_RET.MASTER_NOT_CONNECTED:
                    e_ciw_ret = E_CIW_RET.MASTER_NOT_CONNECTED;
                    break;
                case SerialInterfaceWrapper.SIW.E_SIW_RET.DEVICE_NOT_IN_IOLINK:
                    e_ciw_ret = E_CIW_RET.DEVICE_NOT_IN_IOLINK;
                    break;
                case SerialInterfaceWrapper.SIW.E_SIW_RET.INVALID_PORT:
                    e_ciw_ret = E_CIW_RET.INVALID_PORT;
                    break;
                case SerialInterfaceWrapper.SIW.E_SIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED:
                    e_ciw_ret = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;
                case SerialInterfaceWrapper.SIW.E_SIW_RET.GENERAL_ERROR:
                    e_ciw_ret = E_CIW_RET.GENERAL_ERROR;
                    break;
                case SerialInterfaceWrapper.SIW.E_SIW_RET.TIMEOUT_ERROR:
                    e_ciw_ret = E_CIW_RET.TIMEOUT_ERROR;
                    break;
                case SerialInterfaceWrapper.SIW.E_SIW_RET.IOL_FAULT:
                    e_ciw_ret = E_CIW_RET.IOL_FAULT;
                    break;
                case SerialInterfaceWrapper.SIW.E_SIW_RET.FUNCTION_NOT_SUPPORTED:
                    e_ciw_ret = E_CIW_RET.FUNCTION_NOT_SUPPORTED;
                    break;
                default:
                    e_ciw_ret = E_CIW_RET.GENERAL_ERROR;
                    break;
            }

            return e_ciw_ret;
        }

        /// <summary>
        /// Converts a CIW.E_CIW_CONNECTION_TYPE into the equivalent SIW.E_SIW_CONNECTION_TYPE.
        /// </summary>
        /// <param name="e_ciw_connection_type">CIW.E_CIW_CONNECTION_TYPE to convert.</param>
        /// <returns>Resulting SIW.E_SIW_CONNECTION_TYPE.</returns>
        private static SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE _ciw_connection_type_2_siw_connection_type(E_CIW_CONNECTION_TYPE e_ciw_connection_type)
        {
            SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE e_siw_connection_type = new SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE();

            // SPI and FTDI_USB_SPI stay distinct here, but GetInterfaces maps both to the same
            // interface kind. C_SERIAL_INTERFACE_WRAPPER and JSON fall to UNKNOWN through the
            // default branch.
            switch (e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.SERIAL:
                    e_siw_connection_type = SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE.SERIAL;
                    break;
                case E_CIW_CONNECTION_TYPE.TCPIP:
                    e_siw_connection_type = SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE.TCPIP;
                    break;
                case E_CIW_CONNECTION_TYPE.SPI:
                    e_siw_connection_type = SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE.SPI;
                    break;
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                    e_siw_connection_type = SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE.AARDVARK;
                    break;
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                    e_siw_connection_type = SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE.USB_CAN_PLUS;
                    break;
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                    e_siw_connection_type = SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE.FTDI_USB_SPI;
                    break;
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    // This branch is only reachable if a caller maps this type directly.
                    // Communication_start sends MASTER_TESTER_DLL to TIW and never calls this
                    // converter for it.
                    e_siw_connection_type = SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE.UNKNOWN; // Use TIW instead
                    break;
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    e_siw_connection_type = SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE.PEAK_PCAN_USB;
                    break;
                default:
                    e_siw_connection_type = SerialInterfaceWrapper.SIW.E_SIW_CONNECTION_TYPE.UNKNOWN;
                    break;
            }

            return e_siw_connection_type;
        }

        /// <summary>
        /// Get all supported communication interfaces.
        /// </summary>
        /// <returns>A collection of all supported communication interfaces.</returns>
        public static IEnumerable<E_CIW_CONNECTION_TYPE> GetSupportedInterfaces()
        {
            yield return E_CIW_CONNECTION_TYPE.SERIAL;
            yield return E_CIW_CONNECTION_TYPE.TCPIP;
            yield return E_CIW_CONNECTION_TYPE.USB_CAN_PLUS;
            yield return E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB;

            // FTDI_USB_SPI is listed only when this probe succeeds at enumeration time. SPI,
            // AARDVARK, MASTER_TESTER_DLL, C_SERIAL_INTERFACE_WRAPPER and JSON are never listed.
            if (SerialInterface.SI.USB2PMBInit())
            {
                yield return E_CIW_CONNECTION_TYPE.FTDI_USB_SPI;
            }
        }

        /// <summary>
        /// Get all communication interfaces of a specific type.
        /// </summary>
        /// <param name="e_connection_type">The connection type, e.g. E_CIW_CONNECTION_TYPE.SERIAL.</param>
        /// <returns>A collection of found communication interfaces of a specific type.</returns>
        public static IEnumerable<AbstractCommunicationInterface> GetInterfaces(E_CIW_CONNECTION_TYPE e_connection_type)
        {
            // The initial value is always replaced or bypassed by the switch. It only satisfies
            // definite assignment.
            E_COMINTERFACE_t e_com = E_COMINTERFACE_t.SERIALPORT;

            switch (e_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.SERIAL:
                    e_com = E_COMINTERFACE_t.SERIALPORT;
                    break;
                case E_CIW_CONNECTION_TYPE.TCPIP:
                    e_com = E_COMINTERFACE_t.TCPIP;
                    break;
                // SPI and FTDI_USB_SPI query the same interface kind, so both return the same
                // list.
                case E_CIW_CONNECTION_TYPE.SPI:
                    e_com = E_COMINTERFACE_t.USB_FTDI_USB_SPI;
                    break;
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                    e_com = E_COMINTERFACE_t.AARDVARK;
                    break;
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                    e_com = E_COMINTERFACE_t.USB_CAN_PLUS;
                    break;
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                    e_com = E_COMINTERFACE_t.USB_FTDI_USB_SPI;
                    break;
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    e_com = E_COMINTERFACE_t.PEAK_PCAN_USB;
                    break;
                // Connection types without a discoverable interface list return an empty list
                // rather than null, so callers can always enumerate the result.
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                case E_CIW_CONNECTION_TYPE.C_SERIAL_INTERFACE_WRAPPER:
                case E_CIW_CONNECTION_TYPE.JSON:
                default:
                    return new List<AbstractCommunicationInterface>();
            }

            // The list comes straight from the serial interface. It depends on which devices are
            // present when this is called, and it is not cached here.
            return SerialInterface.SI.GetCommunicationInterfaces(e_com);
        }

        /// <summary>
        /// Makes the connection to the master - Don't use this function in a callback.
        /// </summary>
        /// <param name="e_connection_type">Connection type (e.g. TCPIP or via FTDI-USB), see <see cref="E_CIW_CONNECTION_TYPE"/>.</param>
        /// <param name="connection_string">String depending on the connection type (e.g. "192.168.2.200;50002" for E_CONNECTION_TYPE.TCPIP).</param>
        /// <param name="cycle_time">This is the intended maximum time between wakeups in ms for the device. With cycle_time = 0 device is in AutoStart mode.</param>
        /// <param name="master_info">On success the function returns the supported IO-Link version, number of self-contained ports, the M-sequence type preferred by the master 
        /// and what kind of expanded features the master supports.</param>
        /// <param name="advanced_communication_settings"> This is a class where you can set additional communication settings. For example the TCPIP keep alive function. </param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Communication_start(E_CIW_CONNECTION_TYPE e_connection_type, string connection_string, ushort cycle_time, ref Master_info master_info, Advanced_communication_settings advanced_communication_settings = null)
        {
            // Stored before the start is attempted, so the type changes even if the start fails or
            // the type is unsupported. Every later call routes by this value, including
            // Communication_stop after a failed start.
            _e_ciw_connection_type = e_connection_type;

            switch (e_connection_type)
            {
                // Each backend fills its own Master_info, which is then copied into a CIW
                // Master_info only on success.
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    SolvoTra.SerialInterfaceWrapper.Master_info tiw_master_info = new SerialInterfaceWrapper.Master_info();
                    // Converts the type for TIW, but advanced_communication_settings is also
                    // passed to TIW as given. It may be null because of the default argument.
                    E_CIW_RET e_ciw_ret = _tiw_ret_2_ciw_ret(TIW.Communication_start(_ciw_connection_type_2_tiw_connection_type(e_connection_type), connection_string, cycle_time, ref tiw_master_info, advanced_communication_settings));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        master_info = new Master_info(tiw_master_info);
                    }

                    return e_ciw_ret;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    // This variable is declared in the switch section scope. The e_ciw_ret
                    // declared in the TIW case above is reused here because both cases share the
                    // switch block.
                    SerialInterfaceWrapper.Master_info siw_master_info = new SerialInterfaceWrapper.Master_info();
                    e_ciw_ret = _siw_ret_2_ciw_ret(SIW.Communication_start(_ciw_connection_type_2_siw_connection_type(e_connection_type), connection_string, cycle_time, ref siw_master_info, advanced_communication_settings));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        master_info = new Master_info(siw_master_info);
                    }

                    return e_ciw_ret;

                // C_SERIAL_INTERFACE_WRAPPER and JSON are stored as the connection type by the
                // line above, so every later call on any instance returns
                // COMMUNICATION_INTERFACE_NOT_SUPPORTED until another start.
                case E_CIW_CONNECTION_TYPE.C_SERIAL_INTERFACE_WRAPPER:
                case E_CIW_CONNECTION_TYPE.JSON:
                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }

        }

        /// <summary>
        /// Stops the communication - Don't use this function in a callback.
        /// </summary>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Communication_stop()
        {
            // Uses the type stored by the last Communication_start. If no start has happened yet,
            // the stored type is SERIAL, so the stop goes to SIW.
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Communication_stop());

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Communication_stop());

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Return the current communication status to the graphical user interface.
        /// </summary>
        /// <param name="b_is_communication_disconnected">b_is_communication_disconnected true in case of disconnected cable between master and device.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Communication_status(ref bool b_is_communication_disconnected)
        {
            // Same routing as the other calls. The flag is only as meaningful as the backend's
            // result. The caller's value is passed through by reference to whichever backend is
            // used.
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Communication_status(ref b_is_communication_disconnected));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Communication_status(ref b_is_communication_disconnected));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Configuration of the DLL return callback.
        /// </summary>
        /// <param name="event_occured_callback">Will be called once if a new event occurred.</param>
        /// <param name="data_storage_changed_callback">Will be called once if 
        /// the data storage content has been changed.</param>
        /// <param name="port_fault_callback">Will be called once if the port status changes.</param>
        /// <param name="connection_lost_with_the_master_callback">Will be called once if the connection
        /// to the master has been lost (on loss of control or TransferMode.OPERATE not reached).</param>
        /// <param name="pd_in_changed_callback">returns a callback whenever a port receives process data.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Callback_config(Action<ushort> event_occured_callback, 
                                         Action<ushort> data_storage_changed_callback, 
                                         Action<ushort, SerialInterfaceWrapper.IOL_enumerations.E_PORTFAULT> port_fault_callback, 
                                         Action connection_lost_with_the_master_callback, 
                                         Action<ushort, bool, byte[]> pd_in_changed_callback)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return E_CIW_RET.OK;
                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                    // Callbacks go to this instance's SIW only. Another CIW instance has its own
                    // SIW, and its callbacks are separate.
                    return _siw_ret_2_ciw_ret(SIW.Callback_config(event_occured_callback,
                                                                  data_storage_changed_callback,
                                                                  port_fault_callback,
                                                                  connection_lost_with_the_master_callback,
                                                                  pd_in_changed_callback));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Get port status information.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="appeared_event_counter">Counter of acknowledged event.</param>
        /// <param name="b_data_storage_changed">Data storage of the master has been changed and should be retrieved.</param>
        /// <param name="e_portfault">Port fault if something went wrong.</param>
        /// <param name="b_ready_to_operate">Ready for operation in Transfer state PREOPERATE or higher.</param>
        /// <param name="b_operating">Device communication in OPERATING state.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Status_get(ushort port, ref byte appeared_event_counter, ref bool b_data_storage_changed, ref SerialInterfaceWrapper.IOL_enumerations.E_PORTFAULT e_portfault, ref bool b_ready_to_operate, ref bool b_operating)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Status_get(port, ref appeared_event_counter, ref b_data_storage_changed, ref e_portfault, ref b_ready_to_operate, ref b_operating));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Status_get(port, ref appeared_event_counter, ref b_data_storage_changed, ref e_portfault, ref b_ready_to_operate, ref b_operating));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Switch the lights port voltage on.
        /// </summary>
        /// <param name="port">Port to be switched on.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET LPvoltage_on(ushort port)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.LPvoltage_on(port));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.LPvoltage_on(port));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Switch the lights port voltage off.
        /// </summary>
        /// <param name="port">Port to be switched off.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET LPvoltage_off(ushort port)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.LPvoltage_off(port));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.LPvoltage_off(port));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Set the operuating mode.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="e_operating_mode">New operating mode.</param>
        /// <param name="b_set_pd_lengths_automatically">If b_set_pd_lengths_automatically is set to true,
        /// the lengths of PD-out and PD-in shall be adapted according to
        /// the values of the '"MasterCycleTime"' parameter in the device’s IODD file.
        /// This shall always happen for devices with ISDU support.
        /// See the IO-Link specification 1.1.2. "B.1.5 Minimum values for process data width".</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Operatingmode_set(ushort port, SerialInterfaceWrapper.IOL_enumerations.E_OPERATING_MODE e_operating_mode, bool b_set_pd_lengths_automatically = false)
        {
            // b_set_pd_lengths_automatically defaults to false, and it is forwarded unchanged to
            // both backends.
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Operatingmode_set(port, e_operating_mode, b_set_pd_lengths_automatically));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Operatingmode_set(port, e_operating_mode, b_set_pd_lengths_automatically));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Get operuating mode.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="e_operating_mode">Current operating mode.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Operatingmode_get(ushort port, ref SerialInterfaceWrapper.IOL_enumerations.E_OPERATING_MODE e_operating_mode)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Operatingmode_get(port, ref e_operating_mode));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Operatingmode_get(port, ref e_operating_mode));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }


        /// <summary>
        /// Set the IOLink configuration parameters.
        /// The operating ranges depend on the settings made in the IODD file.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="iolink_configuration">New IOlink configuration.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET IOL_configuration_set(ushort port, IOLink_configuration iolink_configuration)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.IOL_configuration_set(port, iolink_configuration));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.IOL_configuration_set(port, iolink_configuration));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;

            }
        }

        /// <summary>
        /// Get IOLink configuration.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="iolink_configuration">Current IOlink configuration.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET IOL_configuration_get(ushort port, ref IOLink_configuration iolink_configuration)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    // The TIW path uses the SerialInterfaceWrapper configuration type, the same
                    // type the SIW path uses. The CIW type is built from it with its converting
                    // constructor.
                    SolvoTra.SerialInterfaceWrapper.IOLink_configuration tiw_iolink_configuration = new SolvoTra.SerialInterfaceWrapper.IOLink_configuration();
                    E_CIW_RET e_ciw_ret = _tiw_ret_2_ciw_ret(TIW.IOL_configuration_get(port, ref tiw_iolink_configuration));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        iolink_configuration = new IOLink_configuration(tiw_iolink_configuration);
                    }

                    return e_ciw_ret;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    SerialInterfaceWrapper.IOLink_configuration siw_iolink_configuration = new SolvoTra.SerialInterfaceWrapper.IOLink_configuration();
                    e_ciw_ret = _siw_ret_2_ciw_ret(SIW.IOL_configuration_get(port, ref siw_iolink_configuration));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        iolink_configuration = new IOLink_configuration(siw_iolink_configuration);
                    }

                    return e_ciw_ret;

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Return important port information with reference to the device
        /// connected to the IO-Link master.
        /// These information can be read after finishing the "Master_communication_start" function.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="complete_device_info">Complete information to a connected IO-Link device.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Connecteddevice_getinfo(ushort port, ref Complete_device_info complete_device_info)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    SolvoTra.SerialInterfaceWrapper.Complete_device_info tiw_complete_device_info = new SolvoTra.SerialInterfaceWrapper.Complete_device_info();
                    E_CIW_RET e_ciw_ret = _tiw_ret_2_ciw_ret(TIW.Connecteddevice_getinfo(port, ref tiw_complete_device_info));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        complete_device_info = new Complete_device_info(tiw_complete_device_info);
                    }

                    return e_ciw_ret;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    SerialInterfaceWrapper.Complete_device_info siw_complete_device_info = new SolvoTra.SerialInterfaceWrapper.Complete_device_info();
                    e_ciw_ret = _siw_ret_2_ciw_ret(SIW.Connecteddevice_getinfo(port, ref siw_complete_device_info));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        complete_device_info = new Complete_device_info(siw_complete_device_info);
                    }

                    return e_ciw_ret;

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// An acyclic read access returns the current data in the array of data bytes for a selected parameter on the index and sub-index.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="index">Parameter index.</param>
        /// <param name="sub_index">Parameter sub-index.</param>
        /// <param name="data">Requested parameter data.</param>
        /// <param name="e_param_request_state">State after requesting a parameter, e.g. E_PARAM_REQUEST_STATE.PARAMETER_QUERY_OK.</param>
        /// <param name="error_code">Depending on the e_param_request_state the error code is filled with the corresponding value.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Parameter_read(ushort port, ushort index, byte sub_index, ref byte[] data, ref SerialInterfaceWrapper.IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state, ref ushort error_code)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Parameter_read(port, index, sub_index, ref data, ref e_param_request_state, ref error_code));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Parameter_read(port, index, sub_index, ref data, ref e_param_request_state, ref error_code));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Write to a device parameter.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="index">Parameter index.</param>
        /// <param name="sub_index">Parameter sub-index.</param>
        /// <param name="data">New paramter data.</param>
        /// <param name="e_param_request_state">State after requesting a parameter, e.g. E_PARAM_REQUEST_STATE.PARAMETER_QUERY_OK.</param>
        /// <param name="error_code">Depending on the e_param_request_state the error code is filled with the corresponding value.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Parameter_write(ushort port, ushort index, byte sub_index, byte[] data, ref SerialInterfaceWrapper.IOL_enumerations.E_PARAM_REQUEST_STATE e_param_request_state, ref ushort error_code)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Parameter_write(port, index, sub_index, data, ref e_param_request_state, ref error_code));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Parameter_write(port, index, sub_index, data, ref e_param_request_state, ref error_code));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Set the process data configuration.
        /// In order to make the changes active the communication needs to be re-established.
        /// </summary>
        /// <param name="process_data_configuration">New process data configuration.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET PD_configuration_set(Process_data_configuration process_data_configuration)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.PD_configuration_set(process_data_configuration));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.PD_configuration_set(process_data_configuration));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Get the current process data configuration.
        /// </summary>
        /// <param name="process_data_configuration">Current process data configuration.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET PD_configuration_get(ref Process_data_configuration process_data_configuration)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    SolvoTra.SerialInterfaceWrapper.Process_data_configuration tiw_process_data_configuration = new SolvoTra.SerialInterfaceWrapper.Process_data_configuration();
                    E_CIW_RET e_ciw_ret = _tiw_ret_2_ciw_ret(TIW.PD_configuration_get(ref tiw_process_data_configuration));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        process_data_configuration = new Process_data_configuration(tiw_process_data_configuration);
                    }

                    return e_ciw_ret;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    SerialInterfaceWrapper.Process_data_configuration siw_process_data_configuration = new SolvoTra.SerialInterfaceWrapper.Process_data_configuration();
                    e_ciw_ret = _siw_ret_2_ciw_ret(SIW.PD_configuration_get(ref siw_process_data_configuration));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        process_data_configuration = new Process_data_configuration(siw_process_data_configuration);
                    }

                    return e_ciw_ret;

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Get process data input for a selected port.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="b_pd_in_validity">False in case of error, otherwise true.</param>
        /// <param name="pd_in">Process data inputs of device.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET PD_in_get(ushort port, ref bool b_pd_in_validity, ref byte[] pd_in)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.PD_in_get(port, ref b_pd_in_validity, ref pd_in));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.PD_in_get(port, ref b_pd_in_validity, ref pd_in));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Get process data output for a selected port.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="pd_out">Process data outputs of device.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET PD_out_get(ushort port, ref byte[] pd_out)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.PD_out_get(port, ref pd_out));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Get IQ-input of the communication slot from the device.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="iqData">I/Q-Signal data.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET IQ_in_get(ushort port, ref byte[] iqData)
        {
            // SIW reports a length through this local, but it is discarded. Callers only see the
            // array, so they must take the length from iqData itself.
            ushort iqDataLength = 0;
            switch (_e_ciw_connection_type)
            {
                // IQ access, in and out, is only available on SIW connection types.
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.IQ_in_get(port, ref iqData, ref iqDataLength));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Get IQ-output of the communication slot for the device.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="iqData">I/Q-Signal data.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET IQ_out_get(ushort port, ref byte[] iqData)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.IQ_out_get(port, ref iqData));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Set process data output for a selected port.
        /// </summary>
        /// <param name="port">Port to be changed.</param>
        /// <param name="b_pd_out_validity">False in case of error, otherwise true.</param>
        /// <param name="pd_out">Process data outputs of device.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET PD_out_set(ushort port, bool b_pd_out_validity, byte[] pd_out)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.PD_out_set(port, b_pd_out_validity, pd_out));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.PD_out_set(port, b_pd_out_validity, pd_out));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Set IQ-output of the communication slot for the device.
        /// </summary>
        /// <param name="port">Port to be changed.</param>
        /// <param name="iqData">I/Q-Signal data.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public  E_CIW_RET IQ_out_set(ushort port, byte[] iqData)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.IQ_out_set(port, iqData));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Read new event from the device.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="iol_event">New event containing code, type and mode.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Events_get(ushort port, ref Event[] iol_event)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    // Starts as null so that a backend that reports no events leaves it null,
                    // which the check below relies on.
                    SolvoTra.SerialInterfaceWrapper.Event[] tiw_iol_event = null;
                    E_CIW_RET e_ciw_ret = _tiw_ret_2_ciw_ret(TIW.Events_get(port, ref tiw_iol_event));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        if (tiw_iol_event != null)
                        {
                            // A new array is allocated each time, one converted Event per backend
                            // event. An empty backend array gives an empty result rather than
                            // null.
                            iol_event = new Event[tiw_iol_event.Length];

                            for (int i = 0; i < tiw_iol_event.Length; i++)
                            {
                                iol_event[i] = new Event(tiw_iol_event[i]);
                            }
                        }
                    }

                    return e_ciw_ret;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    // The name differs from the TIW branch because both share the switch block
                    // scope. e_ciw_ret is reused from that branch.
                    SerialInterfaceWrapper.Event[] siw_iol_event = null;
                    e_ciw_ret = _siw_ret_2_ciw_ret(SIW.Events_get(port, ref siw_iol_event));

                    if (e_ciw_ret == E_CIW_RET.OK)
                    {
                        if (siw_iol_event != null)
                        {
                            iol_event = new Event[siw_iol_event.Length];

                            for (int i = 0; i < siw_iol_event.Length; i++)
                            {
                                iol_event[i] = new Event(siw_iol_event[i]);
                            }
                        }
                    }

                    return e_ciw_ret;

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Acknowledge received event.
        /// </summary>
        /// <param name="port">Port to be changed.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Events_acknowledge(ushort port)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Events_acknowledge(port));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Events_acknowledge(port));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Read the IO-Link device’s data storage content for a selected port.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="datastorage_buffer">Received data.</param>
        /// <param name="datastorage_length">Length of received data.</param>
        /// <param name="b_validity">False in case of an error, otherwise true.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Datastorage_get(ushort port, ref byte[] datastorage_buffer, ref ushort datastorage_length, ref bool b_validity)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Datastorage_get(port, ref datastorage_buffer, ref datastorage_length, ref b_validity));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Datastorage_get(port, ref datastorage_buffer, ref datastorage_length, ref b_validity));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Trigger to write data to the device’s data storage.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="datastorage_buffer">Data to be sent.</param>
        /// <param name="datastorage_length">Length of sent data.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Datastorage_set(ushort port, byte[] datastorage_buffer, ushort datastorage_length)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Datastorage_set(port, datastorage_buffer, datastorage_length));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Datastorage_set(port, datastorage_buffer, datastorage_length));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Trigger to erase the data storage in the device for a selected port.
        /// </summary>
        /// <param name="port">Port to be cleared.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Datastorage_clear(ushort port)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return _tiw_ret_2_ciw_ret(TIW.Datastorage_clear(port));

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.Datastorage_clear(port));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }


        /// <summary>
        /// Set the behavior of the IQ pin.
        /// </summary>
        /// <param name="port">Port to be changed.</param>
        /// <param name="iqBehavior">Requested IQ behavior.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET IqBehavior_set(ushort port, E_IQBEHAVIOR_t iqBehavior)
        {
            switch (_e_ciw_connection_type)
            {
                // The IQ pin behavior is only available on SIW connection types.
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    // Do nothing
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.IqBehavior_set(port, iqBehavior));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }

        /// <summary>
        /// Get the behavior of the IQ pin.
        /// </summary>
        /// <param name="port">Port to be changed.</param>
        /// <param name="iqBehavior">Current IQ behavior.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET IqBehavior_get(ushort port, ref E_IQBEHAVIOR_t iqBehavior)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    // Do nothing
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    return _siw_ret_2_ciw_ret(SIW.IqBehavior_get(port, ref iqBehavior));

                default:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            }
        }


        /// <summary>
        /// Sequence for upgrading device firmware.
        /// </summary>
        /// <param name="port">Port to be changed.</param>
        /// <param name="iolfw_file_path">Firmware file (Absolute path).</param>
        /// <param name="password">Password to be used for authentication. 
        /// Can be ignored if the firmware file is not encrypted.
        /// If the password is left empty, default pass will be used if the firmware file is encrypted.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Device_Firmware_upgrade(ushort port, string iolfw_file_path, string password = null)
        {
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED; // DLL mode not supported by firmware update

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    // SIW reports detailed firmware and blob results through these two values, but
                    // they are discarded after the call. Callers only receive the converted
                    // general result.
                    SerialInterfaceWrapper.SIW.E_DFU_RET e_dfu_ret = SerialInterfaceWrapper.SIW.E_DFU_RET.OK;
                    SerialInterfaceWrapper.SIW.E_BLOB_RET e_blob_ret = SerialInterfaceWrapper.SIW.E_BLOB_RET.OK;
                    return _siw_ret_2_ciw_ret(SIW.Device_Firmware_upgrade(port, iolfw_file_path, ref e_dfu_ret, ref e_blob_ret, password));
            }

            // Reached by every type not listed in the switch, because the switch has no default
            // branch.
            return E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
        }

        /// <summary>
        /// With this functions we can switch between the HDS and the Master Tester.
        /// </summary>
        /// <param name="dll_name">dll name (of master tester) which is visible in the platform settings as a text.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Master_Tester_DLL_DLL_Selected(string dll_name)
        {
            return _tiw_ret_2_ciw_ret(TIW.DLL_Selected(dll_name));
        }

        /// <summary>
        /// Configuration of the Master Tester DLL.
        /// </summary>
        /// <param name="settings">Settings (e.g. pid and vid).</param>
        /// <param name="new_settings">New settings.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET Master_Tester_DLL_Config(string settings, ref string new_settings)
        {
            return _tiw_ret_2_ciw_ret(TIW.Config_DLL(settings, ref new_settings));
        }

        /// <summary>
        /// Set the PD_LOOPBACK mode for each port independently.
        /// This setting is only supported with Master Hardware Version >= V3.0
        /// </summary>
        /// <param name="port">The port to use.</param>
        /// <param name="e_pdloopbackmode">E_PDLOOPBACK_MODE.OFF in normal operation - I-Q-signal-based communication. E_PDLOOPBACK_MODE.ON-I-Q signal based communication is turned off, communication runs via the internal PD channel, digital input and digital output signals are still updated.</param>
        /// <returns>E_CIW_RET Status for commmand from base class</returns>
        public E_CIW_RET PD_Loopback_Mode_Set(ushort port, SerialInterfaceWrapper.IOL_enumerations.E_PDLOOPBACK_MODE e_pdloopbackmode)
        {
            E_CIW_RET ciw_ret = E_CIW_RET.OK;

            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.MASTER_TESTER_DLL:
                    ciw_ret = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;

                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    ciw_ret = _siw_ret_2_ciw_ret(SIW.PD_LoopbackMode_Set(port, e_pdloopbackmode));
                    break;

                default:
                    ciw_ret = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;
            }

                return ciw_ret;

        }

        /// <summary>
        /// Set the SIO configuration options.
        /// Refer to SupportedSIOConfigurations_get() for supported settings.
        /// <see cref="SupportedSIOConfigurations_Get"/>
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="portCQSIOConfiguration">New CQ SIO configuration.</param>
        /// <param name="portIQSIOConfiguration">New IQ SIO configuration.</param>
        /// <param name="cqSioConfigurationStatus">Status for the CQ/C SIO configuration after setting.</param>
        /// <param name="iqSioConfigurationStatus">Status for the IQ SIO configuration after setting.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET SIOConfiguration_Set(ushort port, PortSIOConfiguration_t portCQSIOConfiguration, PortSIOConfiguration_t portIQSIOConfiguration, out E_SIO_CONFIGURATION_STATUS_t cqSioConfigurationStatus, out E_SIO_CONFIGURATION_STATUS_t iqSioConfigurationStatus)
        {
            // This value is the fallback for every type not listed in the switch below, including
            // MASTER_TESTER_DLL.
            E_CIW_RET eReturn = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            
            // Initialize out parameters.
            cqSioConfigurationStatus = E_SIO_CONFIGURATION_STATUS_t.NONE;
            iqSioConfigurationStatus = E_SIO_CONFIGURATION_STATUS_t.NONE;

            // MASTER_TESTER_DLL has no case here and falls to the default branch, the same as
            // unknown types.
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    eReturn = _siw_ret_2_ciw_ret(SIW.SIOConfiguration_set(port, portCQSIOConfiguration, portIQSIOConfiguration, out cqSioConfigurationStatus, out iqSioConfigurationStatus));
                    break;

                default:
                    // Note: Requires the SIO Configuration feaures (ArduinoR4 DevicePort Firmware 1.2, IOL-Master firmware 2.2 or later).
                    //       Is not applicable on the deprecated USB Master.
                    eReturn = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;
            }

            return eReturn;
        }

        /// <summary>
        /// Get the SIO configuration for both ports (CQ/C and IQ).
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="portCQSIOConfiguration">Is updated by with the current CQ/C SIO configuration.</param>
        /// <param name="portIQSIOConfiguration">Is updated with the current IQ SIO configuration.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET SIOConfiguration_Get(ushort port, ref PortSIOConfiguration_t portCQSIOConfiguration, ref PortSIOConfiguration_t portIQSIOConfiguration)
        {
            E_CIW_RET eReturn = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    eReturn = _siw_ret_2_ciw_ret(SIW.SIOConfiguration_get(port, ref portCQSIOConfiguration, ref portIQSIOConfiguration));
                    break;

                default:
                    // Note: Requires the SIO Configuration feaures (ArduinoR4 DevicePort Firmware 1.2, IOL-Master firmware 2.2 or later).
                    //       Is not applicable on the deprecated USB Master.
                    eReturn = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;
            }
            return eReturn;
        }

        /// <summary>
        /// Get the supported SIO configurations.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="supportedCQSIOOptions">Is updated by with the supported features for CQ/C SIO.</param>
        /// <param name="supportedIQSIOOptions">Is updated with the supported features for IQ SIO.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET SupportedSIOConfigurations_Get(ushort port, ref SupportedSIOOptions_t supportedCQSIOOptions, ref SupportedSIOOptions_t supportedIQSIOOptions)
        {
            E_CIW_RET eReturn = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    eReturn = _siw_ret_2_ciw_ret(SIW.SupportedSIOConfigurations_get(port, ref supportedCQSIOOptions, ref supportedIQSIOOptions));
                    break;

                default:
                    // Note: Requires the SIO Configuration feaures (ArduinoR4 DevicePort Firmware 1.2, IOL-Master firmware 2.2 or later).
                    //       Is not applicable on the deprecated USB Master.
                    eReturn = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;
            }
            return eReturn;
        }

        /// <summary>
        /// Get the Port Status of a specified port. The state-machine of the IOL port is returned.
        /// Note: Requires the At Port Status feaures (ArduinoR4 DevicePort Firmware 1.2, IOL-Master firmware 2.2 or later). 
        ///       Is not applicable on the deprecated USB Master.
        /// </summary>
        /// <param name="port">Port to be queried.</param>
        /// <param name="portStatus">Is updated with the port status code.</param>
        /// <returns>E_CIW_RET.OK or an error code.</returns>
        public E_CIW_RET PortStatus_get(ushort port, ref PortStatus_t portStatus)
        {
            E_CIW_RET eReturn = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
            switch (_e_ciw_connection_type)
            {
                case E_CIW_CONNECTION_TYPE.SERIAL:
                case E_CIW_CONNECTION_TYPE.TCPIP:
                case E_CIW_CONNECTION_TYPE.SPI:
                case E_CIW_CONNECTION_TYPE.AARDVARK:
                case E_CIW_CONNECTION_TYPE.USB_CAN_PLUS:
                case E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                case E_CIW_CONNECTION_TYPE.PEAK_PCAN_USB:
                    eReturn = _siw_ret_2_ciw_ret(SIW.PortStatus_get(port, ref portStatus));
                    break;

                default:
                    // Note: Requires the At Port Status feaures (ArduinoR4 DevicePort Firmware 1.2, IOL-Master firmware 2.2 or later).
                    //       Is not applicable on the deprecated USB Master.
                    eReturn = E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED;
                    break;
            }
            return eReturn;
        }
    }
}
