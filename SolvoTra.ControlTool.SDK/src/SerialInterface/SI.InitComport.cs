/*
 * Opens and configures one communication back end for SI, chosen by the interface kind, and reads
 * the connection string in a format specific to that kind. The serial port gets fixed line
 * settings and a receive handler. TCP/IP connects a socket. Aardvark, FTDI USB-SPI, VSCom CAN and
 * PEAK PCAN devices are opened through their driver classes, and the virtual port needs no setup.
 * The result is reported as a bool, and some failures also call _errorCallback with code 1
 * (serial) or 2 (TCP, Aardvark).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using SolvoTra.VSCom;
using SolvoTra.Peak.Can.Basic;
using System.IO;

namespace SolvoTra.SerialInterface
{
    public partial class SI
    {
        /// <summary>
        /// Initializes the communication interface
        /// </summary>
        /// <param name="comInterface">Interface type to use</param>
        /// <param name="connection_string">Connection parameters of the interface</param>
        /// <returns>Success</returns>
        internal bool Init_Comport(E_COMINTERFACE_t comInterface, string connection_string)
        {
            bool b_retVal = false;
            // The kind is stored before any setup runs, so it stays set even when initialization
            // fails and the method returns false.
            _comInterface = comInterface;

            switch (_comInterface)
            {
                case E_COMINTERFACE_t.SERIALPORT:
                    try
                    {
                        // Closing first lets the same SerialPort instance be reinitialized,
                        // because PortName cannot be changed while the port is open.
                        if (_serialPort.IsOpen)
                        {
                            _serialPort.Close();
                        }
                        _serialPort.PortName = connection_string;
                        // Line settings are fixed at 115200 baud, 8 data bits, no parity, one stop
                        // bit and no handshake; only the port name comes from connection_string.
                        _serialPort.BaudRate = 115200;
                        _serialPort.DataBits = 8;
                        _serialPort.Handshake = Handshake.None;
                        _serialPort.Parity = Parity.None;
                        _serialPort.ReadBufferSize = 4096;
                        // A threshold of 1 makes DataReceived fire as soon as a single byte is
                        // available.
                        _serialPort.ReceivedBytesThreshold = 1;
                        _serialPort.StopBits = StopBits.One;
                        _serialPort.WriteBufferSize = 2048;

                        _serialPort.DtrEnable = true;// Sometimes needed for STE

                        // Received data handler activation
                        _serialPort.DataReceived -= _dataReceivedSerial;
                        // Removing the handler before adding it keeps repeated Init_Comport calls
                        // from attaching it twice, and removing a handler that is not attached
                        // does nothing.
                        _serialPort.DataReceived += _dataReceivedSerial;

                        // A fresh telegram buffer drops bytes left over from an earlier connection
                        // before the new port can deliver data.
                        _commBuffer.telegramBuffer = new List<byte>();

                        // Time out
                        _serialPort.ReadTimeout = 1000;
                        _serialPort.WriteTimeout = 1000;

                        // The port is opened last, after the handler and timeouts are in place;
                        // any exception here, such as a busy or unknown port, goes to the catch.
                        _serialPort.Open();
                        b_retVal = true;
                    }
                    catch (Exception ex)
                    {
                        if (_errorCallback != null)
                        {
                            _errorCallback(1, null);
                        }
                        b_retVal = false;
                    }
                    break;

                case E_COMINTERFACE_t.TCPIP:
                    try
                    {
                        #region TCP

                        // The expected form is an IPv4 address, one colon, then a decimal port; an
                        // IPv6 literal contains extra colons and so fails the length check.
                        string[] values = connection_string.Split(':');

                        // Any string without exactly one colon returns false without calling the
                        // error callback.
                        if (values != null && values.Length == 2)
                        {
                            _IPaddress = IPAddress.Parse(values[0]);
                            IPport = Convert.ToInt32(values[1]);
                            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                            const int a_cs_BufferSize = 255;
                            // The send buffer is 255 bytes and the send timeout is 300 ms; the
                            // send timeout does not limit the Connect call.
                            const int a_cs_SocketTimeout = 300;
                            _Socket.SendBufferSize = a_cs_BufferSize;
                            _Socket.SendTimeout = a_cs_SocketTimeout;
                            _Socket.Connect(_IPaddress, IPport);
                            // Connect normally throws on failure, and that goes to the catch; this
                            // branch covers a Connect that returns without a connection, and it
                            // reports code 2.
                            if (_Socket.Connected != true)
                            {
                                _Socket.Close();
                                if (_errorCallback != null)
                                {
                                    _errorCallback(2, null);
                                }
                                b_retVal = false;
                                // This break leaves the whole switch, so the success assignment
                                // below is skipped.
                                break;
                            }

                            b_retVal = true;
                        }
                        else
                        {
                            b_retVal = false;
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Parse, conversion and connect exceptions end here without an error
                        // callback.
                        b_retVal = false;
                    }
                    break;

                case E_COMINTERFACE_t.AARDVARK:

                    // The expected form is port, bit order and polarity separated by tabs; fields
                    // after the third are ignored. For example "0\t0\t1" opens port 0 with values
                    // 0 and 1.
                    string[] values_aardvark = connection_string.Split('\t');
                    if (values_aardvark.Length >= 3)
                    {
                        int aardvarkport_nr;
                        int spi_bitorder;
                        int spi_polarity;
                        // The SPI clock rate is fixed at 125 and is not read from the connection
                        // string.
                        int spi_clockrate = 125;

                        aardvarkport_nr = -1;
                        spi_bitorder = 0;
                        spi_polarity = 1;
                        // Fields are parsed in order, so a bad field keeps its default (-1, 0, 1),
                        // and so do all later fields. A bad port number leaves -1, which is passed
                        // to aa_open.
                        try
                        {
                            aardvarkport_nr = Int32.Parse(values_aardvark[0]);
                            spi_bitorder = Int32.Parse(values_aardvark[1]);
                            spi_polarity = Int32.Parse(values_aardvark[2]);
                        }
                        catch
                        {
                        }

                        _aardvarkHandle = AardvarkApi.aa_open(aardvarkport_nr);
                        // Each configuration step runs only if the previous one succeeded; a
                        // handle of zero or less, or a negative return from a step, counts as
                        // failure and reports code 2.
                        if (_aardvarkHandle <= 0)
                        {
                            if (_errorCallback != null) _errorCallback(2, null);
                            b_retVal = false;
                        }
                        else if (
                            AardvarkApi.aa_configure(_aardvarkHandle, AardvarkApi.getConfigEnumField("AA_CONFIG_SPI_I2C")) < 0)
                        {
                            if (_errorCallback != null) _errorCallback(2, null);
                            b_retVal = false;

                        }
                        else if (
                            AardvarkApi.aa_spi_configure(_aardvarkHandle, spi_bitorder, spi_polarity,
                            AardvarkApi.getBitorderEnumField("AA_SPI_BITORDER_MSB")) < 0)
                        {
                            if (_errorCallback != null) _errorCallback(2, null);
                            b_retVal = false;

                        }
                        else if (AardvarkApi.aa_spi_bitrate(_aardvarkHandle, spi_clockrate) < 0)
                        {
                            if (_errorCallback != null) _errorCallback(2, null);
                            b_retVal = false;
                        }
                        else
                        {
                            b_retVal = true;
                        }
                    }
                    else
                    {
                        b_retVal = false;
                    }
                    break;

                case E_COMINTERFACE_t.USB_CAN_PLUS:

                    try
                    {
                        // connection_string is not used for this device; any exception from the
                        // driver calls makes the result false.
                        _canDevice.SetDebug(-1);
                        _canDevice.SetDebugMode(2);

                        _canDevice.Open("", 0);

                        _canDevice.SetSpeed(6);
                        SolvoTra.VSCom.CanApi.VSCAN_CODE_MASK vscanCodeMask = new SolvoTra.VSCom.CanApi.VSCAN_CODE_MASK();
                        vscanCodeMask.Code = 0x00000;
                        vscanCodeMask.Mask = 0xffffffff;
                        // The code/mask pair is applied before filter mode 2 is selected.
                        _canDevice.SetACCCodeMask(vscanCodeMask);
                        _canDevice.SetFilterMode(2);
                        _canDevice.SetBlockingRead(0);

                        b_retVal = true;
                    }
                    catch (Exception ex)
                    {
                        b_retVal = false;
                    }
                    break;

                case E_COMINTERFACE_t.DT_VIRTUAL_PORT:
                    // The virtual port needs no setup, so this branch always reports success.
                    b_retVal = true;
                    break;

                case E_COMINTERFACE_t.USB_FTDI_USB_SPI:

                    // 16 sizes the device-info holder, and numDevs is passed by ref so the driver
                    // can replace it with the number of devices found.
                    uint numDevs = 16;

                    _RV18_port = USB2PMB.baseClass();

                    if (_RV18_port != null)
                    {
                        dynamic deviceInfo = USB2PMB.deviceInfoClass(numDevs);

                        try
                        {
                            deviceInfo = _RV18_port.USB2PMB_GetDeviceList_ALL(ref numDevs);
                        }
                        catch (Exception ex)
                        {
                            b_retVal = false;
                            break;
                        }

                        // At least two listed devices are required before a device is opened.
                        if (numDevs >= 2)
                        {
                            uint devNum;
                            try
                            {
                                // connection_string must be the device's LocId in decimal; a
                                // non-numeric string fails without touching the device.
                                if (!UInt32.TryParse(connection_string, out devNum))
                                {
                                    b_retVal = false;
                                    break;
                                }
                                int i;
                                // The scan stops at the first matching LocId or at the first null
                                // entry. With no match, the Description access below reads a null
                                // entry or runs past the list, throws, and the catch returns
                                // false.
                                for (i = 0; deviceInfo[i] != null; i++)
                                {
                                    if (deviceInfo[i].LocId == devNum)
                                    {
                                        break;
                                    }
                                }

                                _RV18_port_status = _RV18_port.OpenByDescription(deviceInfo[i].Description);
                            }
                            catch (Exception ex)
                            {
                                b_retVal = false;
                                break;
                            }

                            // Both the open status and SPI_Initial must succeed. The 15 MHz clock
                            // then takes effect through PMB_Write, and the port is closed if that
                            // write does not return FT_OK.
                            if ((int)_RV18_port_status == USB2PMB.PMB_OK && _RV18_port.SPI_Initial() == true)
                            {
                                _RV18_port.SPI_set_clock(USB2PMB.SPI_CLOCK_15MHz);
                                if (_RV18_port.PMB_Write() == USB2PMB.getPmbStatusEnumField("FT_OK"))
                                {
                                    b_retVal = true;
                                }
                                else
                                {
                                    _RV18_port.Close();
                                    b_retVal = false;
                                }
                            }
                            else
                            {
                                b_retVal = false;
                            }
                        }
                        else
                        {
                            b_retVal = false;
                        }
                    }
                    else
                    {
                        b_retVal = false;
                    }
                    break;

                case E_COMINTERFACE_t.PEAK_PCAN_USB:

                    try
                    {
                        // The expected form is request ID and answer ID as decimal numbers
                        // separated by a tab; a missing second field throws and makes the result
                        // false.
                        CAN_TELEGRAM_REQUEST_ID = UInt32.Parse(connection_string.Split('\t')[0]);
                        CAN_TELEGRAM_ANSWER_ID = UInt32.Parse(connection_string.Split('\t')[1]);
                        b_retVal = true;
                    }
                    catch (Exception ex)
                    {
                        b_retVal = false;
                    }

                    if (b_retVal)   // Everything fine, so continue
                    {
                        // The channel is initialized at 500 kbit/s, using the handle, I/O port and
                        // interrupt held in fields.
                        TPCANStatus result = PCANBasic.Initialize(
                            m_PcanHandle,
                            TPCANBaudrate.PCAN_BAUD_500K, TPCANType.PCAN_TYPE_ISA,
                            m_IO, m_Interrupt);

                        // Using the answer ID as both ends of the range limits reception to that
                        // single standard ID. The filter's return value is not checked, so only
                        // the Initialize result decides success.
                        PCANBasic.FilterMessages(
                            m_PcanHandle,
                            CAN_TELEGRAM_ANSWER_ID,
                            CAN_TELEGRAM_ANSWER_ID,
                            TPCANMode.PCAN_MODE_STANDARD);

                        if (result == TPCANStatus.PCAN_ERROR_OK)
                            b_retVal = true;
                        else
                            b_retVal = false;
                    }
                    break;

                default:
                    // Any interface kind not handled above fails.
                    b_retVal = false;
                    break;
            }
            return b_retVal;
        }
    }
}
