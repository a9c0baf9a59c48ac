/*
 * Adds to the SI class the fields shared by its members (settings, timing values, mutexes and
 * device-module objects) and a UDP listener that answers telegrams. The listener reads a datagram,
 * splits its first byte into a command and a port, and sends the reply built for commands 1 to 3
 * back to the sender. Small helpers turn the operating state, the status bytes or a failed write
 * into numeric error codes.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using SolvoTra.SerialInterface;
using SolvoTra.SerialInterface.Classes;
using SolvoTra.SerialInterface.Modules;
using SolvoTra.SerialInterfaceWrapper;
using SolvoTra.VSCom.CanApi;

namespace SolvoTra.SerialInterface
{
    public partial class SI
    {
        /// <summary>
        /// All three flags start false, so a property counts as supported only after something sets
        /// it.
        /// </summary>
        public class SI_properties_t
        {
            public bool data_storage_header_telegram_supported;
            public bool data_storage_telegram_supported;
            public bool data_storage_short_telegram_supported;

            public SI_properties_t()
            {
                data_storage_header_telegram_supported = false;
                data_storage_telegram_supported = false;
                data_storage_short_telegram_supported = false;
            }
        }

        #region Private methods

        /// <summary>
        /// Returns 1 when not operating, 2 when bit 6 of the port's first status byte is clear, and
        /// otherwise 0; a first status byte of 0x40 gives 0 and 0x00 gives 2. A port outside
        /// _statusBytes throws.
        /// </summary>
        private byte _createErrorByte(int port, bool pdout = false)
        {
            if (IsOperating == false)
                return 1;

            else if ((_statusBytes[port][0] & (1 << 6)) == 0)
                return 2;

            return 0;
        }

        #region Methods implementing the device access through the widget wrapper

        /// <summary>
        /// Reports 0 on success and 3 when PD_Out_Set throws, a code distinct from the 1 and 2 of
        /// _createErrorByte; the exception itself is dropped.
        /// </summary>
        private void _setPDOutUDP(UInt16 port, byte[] rawdata, out byte errorByte)
        {
            errorByte = 0;
            try
            {
                PD_Out_Set(port, rawdata);
            }
            catch
            {
                errorByte = 3;
            }
        }
        #endregion Methods implementing the device access through the widget wrapper


        #region UDP listener methods

        /// <summary>
        /// Blocks the calling thread. ReceiveFrom waits for a datagram, so a change of
        /// listenerIsActive to false is noticed only after the next datagram arrives, while closing
        /// the socket ends the wait with an exception.
        /// </summary>
        private void _startUDPlistener()
        {
            _listenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint ipEndPoint = new IPEndPoint(listenIpAddress, listenPort);
            // 65535 bytes holds any UDP datagram; each message is copied into its own array before
            // it is processed.
            byte[] buffer = new byte[65535];

            // Bind sits outside the try, so a bind failure, such as a port already in use, reaches
            // the caller and Listening_Stop is not called.
            _listenerSocket.Bind(ipEndPoint);

            // ReceiveFrom overwrites this with each sender's endpoint, and the reply goes to that
            // endpoint.
            EndPoint ipEndPointAddress = new IPEndPoint(ipEndPoint.Address, 0);

            try
            {
                for (; listenerIsActive; )
                {
                    int readbytes = _listenerSocket.ReceiveFrom(buffer, ref ipEndPointAddress);
                    // Empty datagrams are skipped because received[0] would be out of range.
                    if (readbytes < 1)
                        continue;

                    byte[] received = new byte[readbytes];
                    Array.Copy(buffer, 0, received, 0, readbytes);

                    byte commandByte = _getInputCommand(received[0]);
                    byte port = _getPortNumber(received[0]);

                    // Process message
                    switch (commandByte)
                    {
                        // Commands 1 to 3 each build one reply from the full telegram and send it
                        // straight back; other commands get no reply.
                        case 1:
                            byte[] scsResponse = _masterInfoTelegram(received);
                            _listenerSocket.SendTo(scsResponse, ipEndPointAddress);
                            break;

                        case 2:
                            byte[] pdInResponse = _processDataInTelegram(received, port);
                            _listenerSocket.SendTo(pdInResponse, ipEndPointAddress);
                            break;

                        case 3:
                            byte[] pdOutResponse = _processDataOutTelegram(received, port);
                            _listenerSocket.SendTo(pdOutResponse, ipEndPointAddress);
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop for good and is only written to the console.
                Console.WriteLine(e.ToString());
            }
            finally
            {
                // Runs on every exit from the try, including the normal end when listenerIsActive
                // turns false.
                Listening_Stop();
            }
        }

        #endregion UDP listener methods

        #endregion

        #region Private Member variables

        IPAddress _IPaddress = System.Net.IPAddress.Parse("192.168.0.1");
        int IPport = 7;
        UInt16 _WaitBeforeResendAsyncTelegram_ms = 250;

        #region Timing variables

        UInt16 _spiWaitBeforeReadTheAnswer_ms = 5;
        UInt16 _spiTimeoutReadingTheAnswer_ms = 20;
        UInt16 _spiAnswerTimeout_EEPROMInProgress_ms = 25;
        UInt16 _AnswerTimeout_ErasingFlash_ms = 2000;
        UInt16 _AnswerTimeout_FlashWrite_ms = 100;
        UInt16 _AnswerTimeout_FlashWrite_ms_SPI = 10;
        UInt16 _AnswerTimeout_CheckFlashWrite_ms = 250;
        UInt32 _InitializationTimeout_ms = 2000u;
        UInt16 _ISDUGetTelegramAdditionalBytes = 6;

        #endregion

        /// <summary>
        /// Local variable to store the ip address of the PMS
        /// </summary>
        private byte[] _ipaddress = new byte[4];

        #region Aardvark SPI

        /// <summary>
        /// Starts at -1, the value Aardvark_DLL.aa_open returns when its reflective call fails.
        /// </summary>
        int _aardvarkHandle = -1;

        #endregion Aardvark SPI

        #region mutexes

        private Mutex _bufferMutex = new Mutex();
        private Mutex _processDataMutex = new Mutex();
        private Mutex _statusBytesMutex = new Mutex();
        private Mutex _masterPHYEventMutex = new Mutex();
        private Mutex _eventsMutex = new Mutex();
        private Mutex _isduMutex = new Mutex();
        private Mutex _numberOfPhyEventsBuffer = new Mutex();
        private Mutex _controlBytesMutex = new Mutex();

        #endregion mutexes

        /// <summary>
        /// These are public so they can be set before the listener binds; by default it accepts
        /// datagrams on every IPv4 interface at port 11000.
        /// </summary>
        public int listenPort = 11000;
        public IPAddress listenIpAddress = IPAddress.Any;

        #endregion Private Member variables

        #region PCAN listener methods

        VSCAN _canDevice = new VSCAN();

        #endregion PCAN listener methods

        #region RV18 module implementation

        static Aardvark_DLL AardvarkApi = new Aardvark_DLL();
        static USB2PMB_DLL USB2PMB = new USB2PMB_DLL();
        /// <summary>
        /// This instance initializer reads PMB_STATUS when an SI is built, so the value is null
        /// unless USB2PMB.init() has succeeded by then.
        /// </summary>
        object _RV18_port_status = USB2PMB.PMB_STATUS;
        /// <summary>
        /// The field is static, so all SI objects share one instance; it is null unless
        /// USB2PMB.init() had succeeded when the static initializers ran.
        /// </summary>
        static dynamic _RV18_port = USB2PMB.baseClass();

        UInt16 m_PcanHandle = 81;
        UInt32 m_IO = 100u;
        UInt16 m_Interrupt = 3;
        UInt32 CAN_TELEGRAM_REQUEST_ID = 386u;
        UInt32 CAN_TELEGRAM_ANSWER_ID = 514u;

        #endregion RV18 module implementation

        #region Internals enumerations

        /// <summary>
        /// A byte-sized enum numbered from 0 in declaration order, so E_INFO_VENDOR is 0 and
        /// E_INFO_PORTTYPES is 10.
        /// </summary>
        enum E_INFO_t : byte
        {
            E_INFO_VENDOR,
            E_INFO_PRDNAME,
            E_INFO_PRDID,
            E_INFO_SRNNUMB,
            E_INFO_SWREV,
            E_INFO_HWREV,
            E_INFO_DESC,
            E_INFO_VENDORID,
            E_INFO_MASTERID,
            E_INFO_MASTERTYPE,
            E_INFO_PORTTYPES
        }
        #endregion Internals enumerations
    }
}
