/*
 * Tracks the chosen connection type and cycle time. It keeps ConnectionProperties pointing at
 * whichever of three configuration controls (serial, Ethernet, FTDI) matches the type, so
 * ConnectionString reads through to the active control. The three controls are created once and
 * reused, so switching types back and forth keeps each control's own entries. InitializeView sets
 * the type before writing the connection string, so the string reaches the control for the new
 * type.
 */
using SolvoTra.CommunicationInterfaceWrapper;
using SolvoTra.STIWrapper.Models;
using SolvoTra.STIWrapper.Views;


namespace SolvoTra.STIWrapper.ViewModels
{
    public class ConnectionConfigurationViewModel_t : ViewModelBase_t
    {
        private CIW.E_CIW_CONNECTION_TYPE _connectionType;
        private IConnectionString _connectionProperties;

        private ushort _cycleTime = 50;

        public string ConnectionString
        {
            get
            {
                // ConnectionProperties starts as the serial control, so this reads the serial port
                // until another control is selected.
                return ConnectionProperties.ConnectionString;
            }
        }

        public CIW.E_CIW_CONNECTION_TYPE ConnectionType
        {
            get
            {
                return _connectionType;
            }
            set
            {
                // Assigning the current type does nothing. Types without their own control leave
                // ConnectionProperties on the previous control. For example, switching from SERIAL
                // to JSON keeps the serial control, so ConnectionString still returns the serial
                // port.
                if (_connectionType != value)
                {
                    _connectionType = value;

                    switch (_connectionType)
                    {
                        case CIW.E_CIW_CONNECTION_TYPE.SERIAL:
                            ConnectionProperties = SerialConfigControl;
                            break;
                        case CIW.E_CIW_CONNECTION_TYPE.TCPIP:
                            ConnectionProperties = EthernetConfigControl;
                            break;
                        case CIW.E_CIW_CONNECTION_TYPE.FTDI_USB_SPI:
                            ConnectionProperties = FtdiConfigurationControl;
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

                    // The ConnectionProperties setter has already raised its own change, so
                    // handlers of this event see the new control in place.
                    OnPropertyChanged("ConnectionType");
                }
            }
        }

        public ushort CycleTime
        {
            get
            {
                return _cycleTime;
            }
            set
            {
                if (_cycleTime != value)
                {
                    _cycleTime = value;
                    OnPropertyChanged("CycleTime");
                }
            }
        }

        /// <summary>
        /// Connection Properties which contains interface parameters.
        /// </summary>
        internal IConnectionString ConnectionProperties
        {
            get
            {
                return _connectionProperties;
            }
            set
            {
                // This is a reference comparison, so reassigning the same control raises no event.
                if (_connectionProperties != value)
                {
                    _connectionProperties = value;

                    OnPropertyChanged("ConnectionProperties");
                }
            }
        }

        public SerialConfigurationControl SerialConfigControl { get; } = new SerialConfigurationControl();

        public EthernetConfigurationControl EthernetConfigControl { get; } = new EthernetConfigurationControl();

        public FtdiConfigurationControl FtdiConfigurationControl { get; } = new FtdiConfigurationControl();

        public ConnectionConfigurationViewModel_t()
        {
            // The backing field is set directly, so no change event fires during construction.
            _connectionProperties = SerialConfigControl;
        }

        // !!! Order of set functions is important!
        public void InitializeView(CIW.E_CIW_CONNECTION_TYPE connectionType, string connectionString)
        {
            ConnectionType = connectionType;
            ConnectionProperties.ConnectionString = connectionString;
        }
    }
}
