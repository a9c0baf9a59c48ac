/*
 * Holds the state of a connection to a master and exposes it through read-only properties,
 * together with the callbacks the connection reports through. Init must run first: it stores the
 * callbacks and creates the serial port, the buffers and the empty answer and event lists, which
 * stay unset until then. The static GetCommunicationInterfaces lists the adapters found for a
 * chosen interface type. Only the USB_FTDI_USB_SPI branch can return anything; every other type
 * yields an empty list.
 */
using System;
using System.IO.Ports;
using System.Threading;
using SolvoTra.SerialInterface.Classes;
using SolvoTra.SerialInterface.Modules;
using System.Net.Sockets;
using System.Collections.Generic;

namespace SolvoTra.SerialInterface
{
    public partial class SI
    {
      
        public DataStorage_t[] DataStorage
        {
            get { return _dataStorage; }
        }
        public MasterInfo_t MasterInfo
        {
            get { return _masterInfo; }
        }

        public SI_properties_t SIProperties
        {
            get { return _si_properties; }
        }

        public bool IsOperating
        {
            get { return _isOperating; }
        }

        public bool IsConnected
        {
            get { return _connectedToTheMaster; }
        }

        /// <summary>
        /// Builds a new array on each read, copying e_operatingmode from each port setting in
        /// order. Replacing an element in the result therefore never changes _portSetting.
        /// </summary>
        public E_OPERATINGMODE_t[] OperatingModes
        {
            get
            {
                E_OPERATINGMODE_t[] operatingmodes = new E_OPERATINGMODE_t[_portSetting.Length];
                for (int i = 0; i < (_portSetting.Length); i++)
                {
                    operatingmodes[i] = _portSetting[i].e_operatingmode;
                }
                return operatingmodes;
            }

        }

        public E_PDSTREAMCONFIG_MODE_t E_PDSTREAMCONFIG_MODE
        {
            get { return _epdstreamconfigmode; }
        }

        private const int MAXLOSTTELEGRAMS = 6;
        private const int CAN_PAYLOAD_LENGTH = 8;
        private const ushort FTDI_SENDING_ONE_OCTET_TELEGRAM_MS = 3; // 10 baud (1 octet) = 2,5 ms
        private const ushort AARDVARK_SENDING_ONE_OCTET_TELEGRAM_MS = 3; // 10 baud (1 octet) = 2,5 ms
        private System.IO.Ports.SerialPort _serialPort;
        private CommBuffer_t _commBuffer;
        private CompleteDeviceInfo_t[] _completeDeviceInfo;
        private MasterInfo_t _masterInfo;
        private SI_properties_t _si_properties;
        private bool _isOperating;
        private ControlFlags_t _controlFlags;
        private PDStreams_t _pdstreams;
        private bool[] _switchPort;
        private DataStorage_t[] _dataStorage;
        private Socket _Socket;
        /// <summary>
        /// Returns the stored array itself, not a copy, unlike OperatingModes, so element changes
        /// made by a caller are seen by this instance.
        /// </summary>
        public PortSettings_t[] GetConfigurations { get { return _portSetting; } }

        private E_COMINTERFACE_t _comInterface;
        private PortSettings_t[] _portSetting;
        private Thread _backgroundWorkerTelegramSending;

        private Action _telegramReceivedCallback;
        private Action _connectionLostCallback;
        private Action<byte, byte[]> _errorCallback;
        private Action<UInt16,Byte[]> _statusCallback;
        private Action<UInt16, Boolean, Byte[]> _pdinCallback;
        private Action<UInt16, E_ISDUANSWER_t, Byte, Byte, Byte[]> _isduReadAnswerCallback;
        private Action<byte, byte, byte, byte, byte, UInt16, byte, Boolean> _eventReadCallback;
        private Action<byte> _masterPhyEventNumberCallback;
        private Action<byte, UInt16> _masterPHYEventReadCallback;
        private bool _telegramSending;
        private int _missedTelegrams;
        private bool _connectedToTheMaster;

        private UInt16 _cycleTime;
        private Boolean _fixip;
        private byte[][] _processDataIn;
        private byte[][] _statusBytes;
        private bool[] _b_new_statusBytes;

        private InterleaveRequestBuffer_t _interleaveRequestBuffer;
        private List<ISDU_answer_t> _ISDU_answer;
        private Thread _listenerThread;
        private Socket _listenerSocket;
        public bool listenerIsActive = false;
        private List<Event_t> _event;
        private List<PHY_Event_t> _PHY_event;
        private UInt16 _numberOfMasterPHYEvents;

        private E_PDSTREAMCONFIG_MODE_t _epdstreamconfigmode;

        #region open & close master
        /// <summary>
        /// Static and independent of any SI instance; it passes on the result of AardvarkApi.init.
        /// </summary>
        public static Boolean AardvarkInit()
        {
            return AardvarkApi.init();
        }

        /// <summary>
        /// Static counterpart for the USB2PMB driver; it returns whatever USB2PMB.init reports.
        /// </summary>
        public static Boolean USB2PMBInit()
        {
            return USB2PMB.init();
        }

        /// <summary>
        /// The two master PHY event callbacks are optional and stay null when omitted. Each call
        /// replaces all stored callbacks. It also installs a new serial port, comm buffer, master
        /// info and properties object, and new empty ISDU answer, event and PHY event lists,
        /// dropping anything collected before.
        /// </summary>
        internal void Init(Action telegramreceivedcallback, Action connectionlostcallback,
                            Action<UInt16, Byte[]> statuscallback,
                            Action<UInt16, Boolean, Byte[]> pdincallback,
                            Action<UInt16, E_ISDUANSWER_t, Byte, Byte, Byte[]> isdureadanswercallback,
                            Action<byte, byte, byte, byte, byte, UInt16, byte, Boolean> eventreadcallback, 
                            Action<byte, byte[]> errorcallback, 
                            Action<byte> masterPHYEventNumberCallback = null, 
                            Action<byte, UInt16> masterPHYEventReadCallback = null)
        {
            this._telegramReceivedCallback = telegramreceivedcallback;
            this._statusCallback = statuscallback;
            this._pdinCallback = pdincallback;
            this._isduReadAnswerCallback = isdureadanswercallback;
            this._eventReadCallback = eventreadcallback;
            this._connectionLostCallback = connectionlostcallback;
            this._errorCallback = errorcallback;
            this._masterPhyEventNumberCallback = masterPHYEventNumberCallback;
            this._masterPHYEventReadCallback= masterPHYEventReadCallback;


            _serialPort = new SerialPort(); // Port
            _commBuffer = new CommBuffer_t(); // CommBuffer_t

            _masterInfo = new MasterInfo_t(); // MasterInfo_t
            _si_properties = new SI_properties_t(); // SI_properties_t

            _ISDU_answer = new List<ISDU_answer_t>();
            
            _event = new List<Event_t>();
            // The master PHY event counter is reset to zero together with the PHY event list, so
            // the two start out consistent.
            _numberOfMasterPHYEvents = 0;
            _PHY_event = new List<PHY_Event_t>();
        }

        /// <summary>
        /// The result is a fully built List, not a lazy sequence, so the device scan happens when
        /// this method is called rather than when the result is enumerated.
        /// </summary>
        public static IEnumerable<AbstractCommunicationInterface> GetCommunicationInterfaces(E_COMINTERFACE_t e_connection_type)
        {
            List<AbstractCommunicationInterface> listInterfaces = new List<AbstractCommunicationInterface>();
            switch (e_connection_type)
            {
                case E_COMINTERFACE_t.SERIALPORT:
                    {
                        break;
                    }
                case E_COMINTERFACE_t.USB_FTDI_USB_SPI:
                    {
                        // numDevs serves as the capacity of the initial device info object and is
                        // passed by reference to the list call, which may change its value.
                        UInt32 numDevs = 32;
                        // _RV18_port is written from a static method, so it is shared by all SI
                        // instances and replaced on every FTDI scan; when the driver returns null,
                        // the FTDI branch adds nothing.
                        _RV18_port = USB2PMB.baseClass();
                        if (_RV18_port != null)
                        {
                            dynamic deviceList = USB2PMB.deviceInfoClass(numDevs);
                            try
                            {
                                // The placeholder from deviceInfoClass is replaced by the list the
                                // driver returns; deviceList is dynamic, so member access on it is
                                // resolved only at run time.
                                deviceList = _RV18_port.USB2PMB_GetDeviceList_ALL(ref numDevs);
                            }
                            catch (Exception)
                            {
                                // A failing device query gives an empty list instead of an
                                // exception.
                                return new List<AbstractCommunicationInterface>();
                            }
                            foreach (dynamic deviceInfo in deviceList)
                            {
                                try
                                {
                                    // Each field of the dynamic device entry is cast to the type
                                    // the FtdiInterface constructor needs, and Type is passed as
                                    // text via ToString. A wrong member type or a missing member
                                    // throws here at run time.
                                    listInterfaces.Add(new FtdiInterface(
                                        (string)deviceInfo.Description,
                                        (UInt32)deviceInfo.Flags,
                                        (UInt32)deviceInfo.ID,
                                        (UInt32)deviceInfo.LocId,
                                        (IntPtr)deviceInfo.PMB_HANDLE,
                                        (string)deviceInfo.SerialNumber,
                                        deviceInfo.Type.ToString()
                                        ));
                                }
                                catch (Exception)
                                {
                                    // One bad entry discards every interface already collected, so
                                    // the caller gets either the complete list or an empty one.
                                    return new List<AbstractCommunicationInterface>();
                                }
                            }
                        }
                        break;
                    }
                case E_COMINTERFACE_t.AARDVARK:
                    {
                        string[] devices = null; //Disabled Aardvark communication.
                        if (devices != null)
                        {
                            foreach (string device in devices)
                            {
                                listInterfaces.Add(new AardvarkInterface(device));
                            }
                        }
                        break;
                    }
                // The TCPIP, USB_CAN_PLUS, DT_VIRTUAL_PORT and PEAK_PCAN_USB cases add nothing,
                // and neither does SERIALPORT above or the default case, so all of them return the
                // empty list.
                case E_COMINTERFACE_t.TCPIP:
                    {
                        break;
                    }
                case E_COMINTERFACE_t.USB_CAN_PLUS:
                    {
                        break;
                    }
                case E_COMINTERFACE_t.DT_VIRTUAL_PORT:
                    {
                        break;
                    }
                case E_COMINTERFACE_t.PEAK_PCAN_USB:
                    {
                        break;
                    }
                default:
                    break;
            }
            return listInterfaces;
        }
        #endregion
    }
}
