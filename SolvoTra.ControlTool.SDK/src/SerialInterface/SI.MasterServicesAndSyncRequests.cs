/*
 * Builds, sends and decodes the binary telegrams exchanged with the master device over a serial
 * port, an Aardvark SPI adapter or a USB-CAN adapter, and lists the local ports and adapters
 * available for that link. Each telegram carries a service code in byte 0 and its total length in
 * byte 1, then payload, and is finished by _addChecksumByte over the full length. Synchronous
 * public requests pause the background telegram-sending thread, exchange one telegram through
 * _sendTelegramSynchron, decode _commBuffer.answerBuffer and then resume the thread, except that a
 * successful EMC mode request stops the interface instead. Queued requests add a Request_t to
 * _commBuffer.commandBuffer under _bufferMutex for that thread to send later. Incoming bytes are
 * appended to answerBuffer by the serial data handler or the Aardvark polling code, which set
 * isAnswerReceived once the length announced in the header has arrived.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using SolvoTra.SerialInterface.Modules;
using System.Threading;
using System.Net.Sockets;
using SolvoTra.VSCom;
using SolvoTra.VSCom.CanApi;

namespace SolvoTra.SerialInterface
{
    public partial class SI
    {

        #region Public methods

        #region IO-Link Ethernet Licence Key
        /// <summary>
        /// Reads out the individual chip id 
        /// </summary>
        /// <param name="ucID">The u id.</param>
        /// <param name="usedKey">The u key.</param>
        /// <param name="remainedTime">The remained time.</param>
        /// <returns>System.Boolean.</returns>
        public bool LicenceKey_GetuCID(ref byte[] ucID, ref ushort usedKey, ref uint remainedTime)
        {
            // Pausing the sending thread gives this exchange sole use of the link and of
            // answerBuffer; both return paths below resume it.
            _pauseTelegramSendingThread();
            // Three bytes: service code, length, and a final byte left for _addChecksumByte.
            ushort numOfBytesToSend = 3;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = 20; //STI service Code: Ethernet Licence Key an master rueckmelden
            telegram[1] = Convert.ToByte(numOfBytesToSend);
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen

            // The answer buffer is only decoded when the synchronous send reports that an answer
            // arrived in time.
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, 1000, false,false, 6))
            {
                bool status;
                // The meaning of the status byte depends on the interface revision: from revision
                // 2 on, 0 means success; with an older or unknown (null) revision, any nonzero
                // byte means success.
                if (MasterInfo.STIRevision != null && (int)MasterInfo.STIRevision >= 2)
                {
                    if (_commBuffer.answerBuffer[2] == 0)
                    {
                        status = true;
                    }
                    else { status = false; }
                }
                else
                {
                    status = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                }
                if (status)
                {
                    // Answer layout after the status byte: bytes 3 to 14 hold the 12-byte chip id,
                    // 15 to 16 the used key and 17 to 20 the remaining time, both big-endian. The
                    // ref outputs are only written on success, so on failure the caller's values
                    // stay unchanged.
                    ucID = new byte[12];
                    for (int i = 0; i < 12; i++)
                        ucID[i] = _commBuffer.answerBuffer[i + 3];

                    usedKey = 0;
                    // Big-endian: bytes 0x01 and 0x02 give 0x0102, which is 258.
                    usedKey = (ushort)(_commBuffer.answerBuffer[15] << 8);
                    usedKey = (ushort)(usedKey | _commBuffer.answerBuffer[16]);

                    remainedTime = 0;
                    // The byte is promoted to int before the shift; casting the result to uint
                    // keeps the bit pattern even when the top bit ends up set.
                    remainedTime = remainedTime | (uint)(_commBuffer.answerBuffer[17] << 24);
                    remainedTime = remainedTime | (uint)(_commBuffer.answerBuffer[18] << 16);
                    remainedTime = remainedTime | (uint)(_commBuffer.answerBuffer[19] << 8);
                    remainedTime = remainedTime | (uint)(_commBuffer.answerBuffer[20]);
                }
                _continueTelegramSendingThread();
                return status;
            }
            else
            {
                _continueTelegramSendingThread();
                return false;
            }
        }
        
        /// <summary>
        /// Sets the licence key.
        /// </summary>
        /// <param name="licenceKey">The licence key.</param>
        /// <param name="period">The period.</param>
        /// <returns>System.Boolean.</returns>
        public bool LicenceKey_Set(byte[] licenceKey, uint period)
        {
            // Same pause and resume pairing as the chip id request: every return path resumes the
            // sending thread.
            _pauseTelegramSendingThread();
            ushort numOfBytesToSend = 15;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = 21; //STI service Code: Set Ethernet Licence Key
            telegram[1] = Convert.ToByte(numOfBytesToSend);
            // Key bytes are placed from index 2. The period is written afterwards at indices 10 to
            // 13, so only 8 key bytes survive, and a key longer than 13 bytes throws
            // IndexOutOfRangeException.
            for (int i = 0; i < licenceKey.Length; i++)
            {
                telegram[2 + i] = licenceKey[i];
            }
            // The period is sent big-endian: 86400 (0x00015180) becomes 00 01 51 80 in bytes 10 to
            // 13.
            telegram[10] = (byte)(period >> 24);
            telegram[11] = (byte)(period >> 16);
            telegram[12] = (byte)(period >> 8);
            telegram[13] = (byte)(period);
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen

            // The status byte is decoded by the same revision rule as the chip id answer.
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, 2000, true,false, 6))
            {
                bool status;
                if (MasterInfo.STIRevision != null && (int)MasterInfo.STIRevision >= 2)
                {
                    if (_commBuffer.answerBuffer[2] == 0)
                    {
                        status = true;
                    }
                    else { status = false; }
                }
                else
                {
                    status = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                }

                _continueTelegramSendingThread();
                return status;
            }
            else
            {
                _continueTelegramSendingThread();
                return false;
            }
        }

        #endregion


        #region IP settings 
        /// <summary>
        /// IPs the settings set.
        /// </summary>
        /// <param name="fixip">if set to <c>true</c> [fixip].</param>
        /// <param name="ipaddress">The ipaddress.</param>
        /// <returns>System.Boolean.</returns>
        public bool IPSettings_Set(bool fixip, byte[] ipaddress)
        {
            // The telegram is only sent while the interface is operating; otherwise false is
            // returned without touching the link or the sending thread.
            bool state = false;
            if (_isOperating)
            {
                _pauseTelegramSendingThread();
                ushort numOfBytesToSend = 8;
                byte[] telegram = new byte[numOfBytesToSend];
                telegram[0] = (byte)E_FNCID_t.E_FNCID_SETIPINFO; //STI service Code: Set IP Settings
                telegram[1] = Convert.ToByte(numOfBytesToSend);
                // The flag is sent as 1 or 0, followed by the four address bytes; ipaddress must
                // hold at least four bytes.
                telegram[2] = Convert.ToByte(fixip);
                telegram[3] = ipaddress[0];
                telegram[4] = ipaddress[1];
                telegram[5] = ipaddress[2];
                telegram[6] = ipaddress[3];
                _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen                
                // The result only reports whether the synchronous exchange completed; the answer
                // contents are not inspected.
                state = _sendTelegramSynchron(telegram, numOfBytesToSend, 200, true, false, 6);
                _continueTelegramSendingThread();
            }
            else
                state = false;

            return state;
        }

        public bool IPSettings_Get(ref bool fixip, ref byte[] ipaddress, ref byte[] macaddress)
        {
            // Unlike IPSettings_Set, this does not check _isOperating before pausing the thread
            // and querying.
            _pauseTelegramSendingThread();
            bool state = _requestIPInfo(ref fixip, ref ipaddress, ref macaddress);
            _continueTelegramSendingThread();
            return state;
        }
                
        #endregion
        #region Port configuration

        /// <summary>
        /// Masters the p hy events get number.
        /// </summary>
        /// <returns>System.UInt16.</returns>
        internal ushort MasterPHYEvents_GetNumber()
        {
            ushort tmp;
            // Reading the counter under the same mutex that guards its updates keeps the read from
            // overlapping a write.
            _numberOfPhyEventsBuffer.WaitOne();
            tmp = _numberOfMasterPHYEvents;
            _numberOfPhyEventsBuffer.ReleaseMutex();
            return tmp;
        }


        /// <summary>
        /// Get the next PHY-EVENT. Please use this funktion in a continous loop
        /// and wait if a new event if it returns true
        /// </summary>
        /// <param name="phy_event"></param>
        /// <returns></returns>
        public bool MasterPHYEvents_Get(ref PHY_Event_t phy_event)
        {
            // Events come out first in, first out: index 0 is the oldest. The mutex is released on
            // every branch before returning.
            _masterPHYEventMutex.WaitOne();
            if (_PHY_event != null)
            {
                if (_PHY_event.Count > 0)
                {
                    // A new PHY_Event_t is handed out, so the caller's object does not share the
                    // list entry being removed.
                    phy_event = new PHY_Event_t(_PHY_event[0].asic, _PHY_event[0].phy_event);
                    _PHY_event.RemoveAt(0);
                    _masterPHYEventMutex.ReleaseMutex();
                    return true;
                }
                else
                {
                    // An empty list and a missing list give the same result: null event and false,
                    // which signals the caller to wait and poll again.
                    phy_event = null;
                    _masterPHYEventMutex.ReleaseMutex();
                    return false;
                }
            }
            else
            {
                phy_event = null;
                _masterPHYEventMutex.ReleaseMutex();
                return false;
            }
        }
       

        /// <summary>
        /// Queues a request for the PHY events of the master.
        /// </summary>
        internal void MasterPHYEvents_Read()
        {
            // This only queues the request; its answer is handled by whatever processes
            // commandBuffer, not returned here.
            ushort numOfBytesToSend = 3;            
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_GETMASTERPHYEVENT; //STI service Code: sende mir alle PHY Events vorhanden
            telegram[1] = (byte)numOfBytesToSend;
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
            // _bufferMutex guards commandBuffer, which the sending thread reads at the same time.
            _bufferMutex.WaitOne();
            _commBuffer.commandBuffer.Add(new Request_t(telegram, false, 1000));
            _bufferMutex.ReleaseMutex();        
        }


        /// <summary>
        /// Sets to emc mode. The STI will be stopped after evaluation of the answer.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public bool EMCMode_Set()
        {
            // Returns false without sending when the interface is not operating.
            bool state = false;
            if (_isOperating)
            {
                _pauseTelegramSendingThread();
                // Only the code and length are set, so bytes 2 to 6 stay zero in the eight-byte
                // telegram.
                ushort numOfBytesToSend = 8;
                byte[] telegram = new byte[numOfBytesToSend];
                telegram[0] = (byte)E_FNCID_t.E_FNCID_EMCTESTERMODE; //STI service Code: EMC Mode
                telegram[1] = Convert.ToByte(numOfBytesToSend);
                _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
                state = _sendTelegramSynchron(telegram, numOfBytesToSend, 200, true,false, 6);
                // On success the interface is stopped, and the paused sending thread is not
                // resumed. On failure it resumes as usual.
                if (state)
                {
                    Stop();                   
                }
                else
                {
                    _continueTelegramSendingThread();
                }

            }
            else
                state = false;
            return state;
        }
        

        /// <summary>
        /// Sets the port configuration for the SIO mode.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="e_sio_di_sensortype">The e_sio_di_sensortype.</param>
        /// <param name="e_sio_do_sensortype">The e_sio_do_sensortype.</param>
        /// <returns>System.Boolean.</returns>
        public bool SensorTypeSIO_Set(ushort port, E_SIO_DI_SENSORTYPE_t e_sio_di_sensortype, E_SIO_DO_SENSORTYPE_t e_sio_do_sensortype)
        {   
            // Queued rather than synchronous, so the sending thread does not need pausing here.
            ushort numOfBytesToSend = 6;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_SETSENDORTYPESIO; //STI service Code: SIO Sensor Type
            telegram[1] = (byte)numOfBytesToSend;
            // The port number is cast to byte, so values above 255 wrap.
            telegram[2] = (byte)port;
            telegram[3] = (byte)e_sio_di_sensortype;
            telegram[4] = (byte)e_sio_do_sensortype;
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen                        
            _bufferMutex.WaitOne();
            _commBuffer.commandBuffer.Add(new Request_t(telegram, false, 1000));
            _bufferMutex.ReleaseMutex();
            // Always true: success here only means the request was queued, not that the master
            // accepted it.
            return true;
        }
        #endregion

       

        
        /// <summary>
        /// Stops the UDP broadcast listener.
        /// </summary>
        public void Listening_Stop()
        {
            // The flag is cleared before the socket is closed, so the listener loop sees it. Join
            // waits at most 2000 ms and returns either way, so the thread may still be running
            // afterwards.
            listenerIsActive = false;
            _listenerSocket.Close();
            _listenerThread.Join(2000);
        }

        /// <summary>
        /// Starts the UDP broadcast listener.
        /// </summary>
        public void Listening_Start()
        {
            // The flag is set before the thread starts, so the listener sees it true from its
            // first check. As a background thread, it does not keep the process alive.
            listenerIsActive = true;
            _listenerThread = new Thread(new ThreadStart(_startUDPlistener));
            _listenerThread.IsBackground = true;
            _listenerThread.Start();
        }
        #endregion
        #region Internal methods

        internal string[] SerialPortNames_Get()
        {
            // Returns the names the operating system reports, with no check that a master is
            // attached.
            return System.IO.Ports.SerialPort.GetPortNames();
        }


        #region AARDVARK stuff

        /// <summary>
        /// Gets the aardvark port names.
        /// </summary>
        /// <returns>System.String[].</returns>
        static public string[] AardvarkPortNames_Get()
        {
            // Find all the attached devices
            ushort[] deviceHandleArray = new ushort[16];
            // Both arrays hold 16 entries, which bounds the device list to at most 16 adapters.
            uint[] uniqueIdArray = new uint[16];
            int numberOfDevices = 16;
            try
            {
                int numberOfConnectedDevices = AardvarkApi.aa_find_devices_ext(numberOfDevices, deviceHandleArray, numberOfDevices, uniqueIdArray);

                // An empty array, not null, is returned when no adapter is found or the count is
                // not positive.
                string[] deviceStrings = new string[] { };

                if (numberOfConnectedDevices > 0)
                {
                    deviceStrings = new string[numberOfConnectedDevices];

                    // Create the initial device list
                    for (int i = 0; i < numberOfConnectedDevices; ++i)
                    {
                        string availabilityString = "Available";
                        // The in-use flag is carried inside the returned handle value; it is
                        // masked off so that the printed number is the bare port number.
                        if ((deviceHandleArray[i] & AardvarkApi.AA_PORT_NOT_FREE) != 0)
                        {
                            deviceHandleArray[i] = (ushort)(deviceHandleArray[i] & ~AardvarkApi.AA_PORT_NOT_FREE);
                            availabilityString = "In-use";
                        }

                        // Each entry reads "port (high-low) - state", where the unique id is split
                        // at one million: 2237123456 gives "2237-123456".
                        deviceStrings[i] = deviceHandleArray[i].ToString() +
                        " (" + (uniqueIdArray[i] / 1000000) +
                        "-" + (uniqueIdArray[i] % 1000000) + ") - " + availabilityString;
                    }
                }

                return deviceStrings;
            }
            catch
            {
                // Any exception from the native API yields null, which callers can tell apart from
                // the empty "no devices" array.
                return null;
            }
        }

        #endregion
        #endregion
        /// <summary>
        /// Queries WMI for working Plug and Play devices and pairs each COM port name with its full
        /// device caption. Exceptions from Connect or the query are not caught and reach the
        /// caller.
        /// </summary>
        public List<Tuple<string, string>> SerialPortNames_GetDetailed()
        {
            List<Tuple<string, string>> res = new List<Tuple<string, string>>();
            ConnectionOptions options = new ConnectionOptions();
            // Impersonation with privileges enabled lets the query run under the caller's identity
            // on the local machine.
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Default;
            options.EnablePrivileges = true;

            ManagementScope scope = new ManagementScope();
            // Targets the CIMV2 namespace on this machine by name.
            scope.Path = new ManagementPath(@"\\" + Environment.MachineName + @"\root\CIMV2");
            scope.Options = options;
            scope.Connect();

            // Query system for Plug and Play devices
            ObjectQuery query = new ObjectQuery(
                    "SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            using (searcher)
            {
                string caption = null;

                // Only devices with ConfigManagerErrorCode 0 are returned by the query, so
                // disabled or failing devices are skipped.
                foreach (ManagementObject pnpDevice in searcher.Get())
                {
                    if (pnpDevice != null)
                    {
                        object captionObj = pnpDevice["Caption"];
                        if (captionObj != null)
                        {
                            caption = captionObj.ToString();
                            // The text from the last "(COM" onward, with parentheses removed,
                            // becomes Item1: "USB Serial Port (COM3)" yields "COM3", and Item2
                            // keeps the full caption.
                            if (caption.Contains("(COM"))
                            {
                                string s = caption.Substring(caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                res.Add(new Tuple<string, string>(s, caption));
                            }
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Calculates the cycle time length.
        /// </summary>
        /// <param name="ct">The ct.</param>
        /// <returns>System.UInt32.</returns>
        private uint CalculateCycleTime(byte ct)
        {
            // The top two bits select a time base and the low six bits a multiplier. For example,
            // 0x0A gives 10 × 100 = 1000, 0x4A gives 6400 + 10 × 400 = 10400, and 0x8A gives 32000
            // + 10 × 1600 = 48000.
            uint cycleTime = ct;

            if (cycleTime > 0)
            {
                uint tPrefix = cycleTime >> 6;
                uint tValue = cycleTime & 0x3F;

                if (tPrefix == 0)
                {
                    cycleTime = tValue * 100;
                }
                else if (tPrefix == 1)
                {
                    cycleTime = 6400 + tValue * 400;
                }
                else
                {
                    cycleTime = 32000 + tValue * 1600;
                }
            }
            else
            {
                // A zero byte decodes to zero.
                cycleTime = 0;
            }
            return cycleTime;
        }

        /// <summary>
        /// Calculates the length of the process data.
        /// </summary>
        /// <param name="pd">The pd.</param>
        /// <returns>System.UInt16.</returns>
        private ushort CalculateProcessDataLength(byte pd)
        {
            ushort length = 0;

            // Bit 7 selects octet counting; bits 5 and 6 are ignored by this decoding.
            byte flag_OctetsIndicator = (byte)((pd & 0x80) >> 7); //1: octets; 0:bit
            byte inVal = (byte)(pd & 0x1F); //0-31
            if (flag_OctetsIndicator == 0) //bits
            {
                // Bit counts round up to whole bytes: 9 bits gives (9 + 7) / 8 = 2, and 0 bits
                // gives 0.
                length = (ushort)((inVal + 7) / 8);
            }
            else //inVal specifies number of octets
            {
                // The octet count is stored minus one: 0x82 gives 3 bytes.
                length = (ushort)(inVal + 1);
            }
            return length;
        }



        /// <summary>
        /// Sets the length of the pd.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="lenin">The lenin.</param>
        /// <param name="lenout">The lenout.</param>
        private void _setPDLength(ushort port, byte lenin, byte lenout)
        {
            // The new lengths are stored first, then the in and out positions of all ports are
            // recomputed from them. Only then are the new totals queued via _setPDI.
            _pdstreams.SetPDInlength(port, lenin, true);
            _pdstreams.SetPDOutlength(port, lenout, true);
            _pdstreams.SetPDInPositions();
            _pdstreams.SetPDOutPositions();
            _setPDI();
            // Ports after the changed one may have shifted positions, so their complete
            // configuration is queued again. Earlier ports keep their positions and are not
            // resent.
            for (ushort i = (ushort)(port + 1); i < _masterInfo.numOfPorts; i++)
                _cnfpar_resend(i);
        }


        /// <summary>
        /// CNFPAR commands that (RE-)sent all port parameters again in case of currently changing
        /// the length of the PD caused by another port
        /// </summary>
        /// <param name="port">The port.</param>
        private void _cnfpar_resend(ushort port)
        {
            // The 42-byte configuration telegram is rebuilt entirely from the cached _portSetting
            // and _pdstreams values and queued, not sent synchronously.
            ushort numOfBytesToSend = 42;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_SETCNFPAR; //STI service Code: Konfiguriere Port
            telegram[1] = (byte)numOfBytesToSend;
            telegram[2] = (byte)port;
            telegram[3] = (byte)_portSetting[port].e_operatingmode;
            telegram[4] = (byte)_portSetting[port].e_portcycle;
            // The cycle time is clamped before encoding: above 132800 it is replaced by 40000, and
            // below 400 it is raised to 400.
            uint ct = _portSetting[port].cycletime;
            if (ct > 132800)
                ct = 40000;
            else if (ct < 400)
                ct = 400;

            // Division binds tighter than the shift, so the value is sent big-endian in units of
            // 100: 10400 becomes 104, sent as 0x00 0x68.
            telegram[5] = (byte)(ct / 100 >> 8);
            telegram[6] = (byte)(ct / 100);

            // Each direction sends its length, byte position and IQ length, in that order.
            telegram[7] = _pdstreams.pdInsettings[port].length;
            telegram[8] = (byte)_pdstreams.pdInsettings[port].position;
            telegram[9] = (byte)_pdstreams.pdInsettings[port].iq_length;
            telegram[10] = _pdstreams.pdOutsettings[port].length;
            telegram[11] = (byte)_pdstreams.pdOutsettings[port].position;
            telegram[12] = (byte)_pdstreams.pdOutsettings[port].iq_length;

            // BitConverter yields little-endian bytes on little-endian machines, so taking index 1
            // and then 0 sends the vendor id big-endian. The device id below is sent the same way
            // over four bytes.
            telegram[13] = BitConverter.GetBytes(_portSetting[port].vendorID)[1];
            telegram[14] = BitConverter.GetBytes(_portSetting[port].vendorID)[0];

            telegram[15] = BitConverter.GetBytes(_portSetting[port].deviceID)[3];
            telegram[16] = BitConverter.GetBytes(_portSetting[port].deviceID)[2];
            telegram[17] = BitConverter.GetBytes(_portSetting[port].deviceID)[1];
            telegram[18] = BitConverter.GetBytes(_portSetting[port].deviceID)[0];

            // The serial number is right-aligned in the 16 bytes from index 19, with the leading
            // slots padded with ASCII '0': "ABC" becomes thirteen '0' characters followed by
            // "ABC". This layout assumes at most 16 characters.
            int offset = 16 - _portSetting[port].serialnumber.Length;

            for (int i = 19; i < (19 + offset); i++)
            {
                telegram[i] = (byte)48;
            }

            for (int i = (19 + offset); i < 35; i++)
            {
                // Each character is cast to byte, so only its low eight bits are sent.
                telegram[i] = (byte)_portSetting[port].serialnumber[i - (19 + offset)];
            }

            telegram[35] = (byte)_portSetting[port].e_inspectionlevel;
            telegram[36] = (byte)_portSetting[port].e_dsactivationstate;
            telegram[37] = (byte)_portSetting[port].e_dsdownload;
            telegram[38] = (byte)_portSetting[port].e_dsupload;
            telegram[39] = _portSetting[port].revisionID;
            telegram[40] = (byte)_portSetting[port].iqBehavior;

            // Queued under _bufferMutex, like the other background requests.
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen                
            _bufferMutex.WaitOne();
            _commBuffer.commandBuffer.Add(new Request_t(telegram, false, 1000));
            _bufferMutex.ReleaseMutex();
        }

        /// <summary>
        /// Send the STI commands to get the portstatus.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <returns>System.Boolean.</returns>
        private bool _sendGetPortStatus(ushort port)
        {
            // Any exception during decoding, such as a short answer, is caught and reported as
            // false.
            try
            {
                ushort numOfBytesToSend = 4;
                byte[] telegram = new byte[numOfBytesToSend];
                telegram[0] = (byte)E_FNCID_t.E_FNCID_GETCNFPAR; //STI service Code: Port Status
                telegram[1] = (byte)numOfBytesToSend;
                telegram[2] = (byte)port;
                _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
                if (_sendTelegramSynchron(telegram, numOfBytesToSend, _InitializationTimeout_ms, false, false, 6))
                {

                    // Settings are stored under the port number echoed in answer byte 2, while the
                    // _pdstreams calls below use the requested port.
                    ushort p = (ushort)_commBuffer.answerBuffer[2];
                    E_OPERATINGMODE_t operatingmode = (E_OPERATINGMODE_t)_commBuffer.answerBuffer[3];
                    E_PORTCYCLE_t portCycle = (E_PORTCYCLE_t)_commBuffer.answerBuffer[4];
                    // Cycle time is read big-endian in units of 100, as it is sent.
                    ushort ct = _commBuffer.answerBuffer[5];

                    ct <<= 8;
                    ct |= _commBuffer.answerBuffer[6];
                    byte pd_in_length = _commBuffer.answerBuffer[7];
                    ushort pd_in_position = _commBuffer.answerBuffer[8];
                    byte inputIqlength = _commBuffer.answerBuffer[9];
                    byte pd_out_length = _commBuffer.answerBuffer[10];
                    ushort pd_out_position = _commBuffer.answerBuffer[11];
                    byte outputIqlength = _commBuffer.answerBuffer[12];

                    // The vendor id is read big-endian from bytes 13 to 14, and the device id from
                    // bytes 15 to 18, mirroring the layout of the configuration telegram.
                    ushort vid = _commBuffer.answerBuffer[13];
                    vid <<= 8;
                    vid |= _commBuffer.answerBuffer[14];

                    UInt32 did = _commBuffer.answerBuffer[15];
                    did <<= 8;
                    did |= _commBuffer.answerBuffer[16];
                    did <<= 8;
                    did |= _commBuffer.answerBuffer[17];
                    did <<= 8;
                    did |= _commBuffer.answerBuffer[18];

                    string sn = string.Empty;
                    // All 16 bytes are taken as characters, including any '0' padding the master
                    // returns.
                    for (int i = 0; i < 16; i++)
                        sn += (char)_commBuffer.answerBuffer[19 + i];

                    E_INSPECTIONLEVEL_t il = (E_INSPECTIONLEVEL_t)_commBuffer.answerBuffer[35];
                    E_DSACTIVATIONSTATE_t dsactivation = (E_DSACTIVATIONSTATE_t)_commBuffer.answerBuffer[36];
                    E_DSENABLE_t dsdownload = (E_DSENABLE_t)_commBuffer.answerBuffer[37];
                    E_DSENABLE_t dsupload = (E_DSENABLE_t)_commBuffer.answerBuffer[38];

                    _portSetting[p].e_operatingmode = operatingmode;
                    _portSetting[p].e_portcycle = portCycle;
                    // The encoded value is scaled back: 104 becomes 10400.
                    _portSetting[p].cycletime = ct * 100u;
                    _portSetting[p].vendorID = vid;
                    _portSetting[p].deviceID = did;
                    _portSetting[p].serialnumber = sn;
                    _portSetting[p].e_inspectionlevel = il;
                    _portSetting[p].e_dsactivationstate = dsactivation;
                    _portSetting[p].e_dsdownload = dsdownload;
                    _portSetting[p].e_dsupload = dsupload;
                    _portSetting[p].pd_in_length = pd_in_length;
                    _portSetting[p].pd_out_length = pd_out_length;
                    // In MANUAL stream mode, lengths and positions reported by the master do not
                    // overwrite the locally chosen PD stream layout.
                    if (_epdstreamconfigmode != E_PDSTREAMCONFIG_MODE_t.MANUAL)
                    {
                        _pdstreams.SetPDInlength(port, pd_in_length, false);
                        _pdstreams.SetPDOutlength(port, pd_out_length, false);
                        _pdstreams.SetPDInPosition(port, pd_in_position);
                        _pdstreams.SetPDOutPosition(port, pd_out_position);
                    }

                    // Byte 1 is the answer length. The revision byte at index 39 is only read when
                    // the answer is long enough to contain it; otherwise a fixed default is
                    // stored.
                    if (_commBuffer.answerBuffer[1] > 40)
                        _portSetting[p].revisionID = _commBuffer.answerBuffer[39];
                    else
                        _portSetting[p].revisionID = 0x11;

                    //PD_in_IQ + PD_out_IQ
                    if (_commBuffer.answerBuffer[1] > 41)
                    {
                        // The IQ byte at index 40 exists only in answers longer than 41 bytes. A
                        // digital input or output behaviour with no matching IQ length is stored
                        // as NOTSUPPORTED and leaves the IQ stream lengths unchanged.
                        E_IQBEHAVIOR_t iqbehavior = (E_IQBEHAVIOR_t)_commBuffer.answerBuffer[40];
                        if (iqbehavior == E_IQBEHAVIOR_t.DIGITAL_INPUT && inputIqlength == 0)
                        {
                            _portSetting[p].iqBehavior = E_IQBEHAVIOR_t.NOTSUPPORTED;
                        }
                        else if (iqbehavior == E_IQBEHAVIOR_t.DIGITAL_OUTPUT && outputIqlength == 0)
                        {
                            _portSetting[p].iqBehavior = E_IQBEHAVIOR_t.NOTSUPPORTED;
                        }
                        else
                        {
                            _portSetting[p].iqBehavior = iqbehavior;
                            _pdstreams.SetIqDigitalInputlength(port, inputIqlength, false);
                            // The final argument is true unless the stream mode is MANUAL,
                            // matching the rule applied to the PD lengths above.
                            _pdstreams.SetIqDigitalOutputlength(port, outputIqlength, _epdstreamconfigmode == E_PDSTREAMCONFIG_MODE_t.MANUAL ? false : true);
                        }
                    }
                    else
                    {
                        _portSetting[p].iqBehavior = E_IQBEHAVIOR_t.NOTSUPPORTED;
                    }



                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Send the command to get the ip info.
        /// </summary>
        /// <param name="fixip">if set to <c>true</c> [fixip].</param>
        /// <param name="ipaddress">The ipaddress.</param>
        /// <param name="macaddress">The macaddress.</param>
        /// <returns>System.Boolean.</returns>
        private bool _requestIPInfo(ref bool fixip, ref byte[] ipaddress, ref byte[] macaddress)
        {
            // Callers must pause the sending thread first, as IPSettings_Get does.
            ushort numOfBytesToSend = 3;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_GETIPINFO; //STI service Code: Get IP Info
            telegram[1] = Convert.ToByte(numOfBytesToSend);
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
            // Clearing the incoming buffer first keeps stale bytes from being decoded as this
            // answer.
            _commBuffer.clearIncomingBuffer();
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, _InitializationTimeout_ms, false, false, 6))
            {
                try
                {
                    // Byte 2 is the fixed-address flag and bytes 3 to 6 the address. An ipaddress
                    // array with fewer than four bytes, or null, throws and is reported as false,
                    // possibly after partial writes.
                    fixip = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                    ipaddress[0] = _commBuffer.answerBuffer[3];
                    ipaddress[1] = _commBuffer.answerBuffer[4];
                    ipaddress[2] = _commBuffer.answerBuffer[5];
                    ipaddress[3] = _commBuffer.answerBuffer[6];
                    // MAC bytes 7 to 12 are only read when the answer has more than 13 bytes;
                    // otherwise the caller's reference is set to null, which tells it that no MAC
                    // was supplied.
                    if (_commBuffer.answerBuffer.Count > 13)
                    {
                        macaddress[0] = _commBuffer.answerBuffer[7];
                        macaddress[1] = _commBuffer.answerBuffer[8];
                        macaddress[2] = _commBuffer.answerBuffer[9];
                        macaddress[3] = _commBuffer.answerBuffer[10];
                        macaddress[4] = _commBuffer.answerBuffer[11];
                        macaddress[5] = _commBuffer.answerBuffer[12];
                    }
                    else
                    {
                        macaddress = null;
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Send a command to get the port number.
        /// </summary>
        /// <param name="portNumber">The port number.</param>
        /// <param name="pdinstreamlength">Length of the pdinstreamlength.</param>
        /// <param name="pdoutstreamlength">Length of the pdoutstreamlength.</param>
        /// <returns>System.Boolean.</returns>
        private bool _sendGetPortNumber(ref ushort portNumber, ref ushort pdinstreamlength, ref ushort pdoutstreamlength)
        {
            // The answer's port count and stream lengths are returned through the ref parameters
            // only when the exchange succeeds.
            ushort numOfBytesToSend = 3;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_GETPDI; //STI service Code: Port Number                
            telegram[1] = (byte)numOfBytesToSend;
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, _InitializationTimeout_ms, false, false, 6))
            {
                try
                {
                    // Byte 2 is the port count, bytes 3 to 4 the output stream length and bytes 5
                    // to 6 the input stream length, both big-endian: 00 20 00 40 gives out 32 and
                    // in 64.
                    portNumber = (ushort)_commBuffer.answerBuffer[2];
                    pdoutstreamlength = (ushort)_commBuffer.answerBuffer[3];
                    pdoutstreamlength = (ushort)(pdoutstreamlength << 8);
                    pdoutstreamlength = (ushort)(pdoutstreamlength | (ushort)_commBuffer.answerBuffer[4]);
                    pdinstreamlength = (ushort)_commBuffer.answerBuffer[5];
                    pdinstreamlength = (ushort)(pdinstreamlength << 8);
                    pdinstreamlength = (ushort)(pdinstreamlength | (ushort)_commBuffer.answerBuffer[6]);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the get data storage header.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <returns>System.Boolean.</returns>
        private bool _sendGetDataStorageHeader(ushort port)
        {
            // Only the success of the exchange is returned; the answer stays in answerBuffer for
            // the caller to decode.
            ushort numOfBytesToSend = 4;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_GETDSHDR; //STI service Code: Get Data Storage Header                
            telegram[1] = (byte)numOfBytesToSend;
            telegram[2] = (byte)port;
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, _InitializationTimeout_ms, false, false, 6))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the download data storage.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <returns>System.Boolean.</returns>
        private bool _sendDownloadDataStorage(ushort port)
        {
            // As with the header request, the answer is left in answerBuffer and only the exchange
            // result is returned.
            ushort numOfBytesToSend = 4;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_DWNDS; //STI service Code: Download Data Storage                
            telegram[1] = (byte)numOfBytesToSend;
            telegram[2] = (byte)port;
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, _InitializationTimeout_ms, false, false, 6))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the download data storage short.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <returns>System.Boolean.</returns>
        private bool _sendDownloadDataStorageShort(ushort port)
        {
            ushort numOfBytesToSend = 5;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_DWNDS_SHORT; //STI service Code: Download Data Storage Short                
            telegram[1] = (byte)numOfBytesToSend;
            telegram[2] = (byte)port;
            // Unlike the plain download, this variant sends one extra fixed parameter byte after
            // the port.
            telegram[3] = 0x01;

            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, _InitializationTimeout_ms, false, false, 6))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Sends the firmware upgrade mode, but no flashing is performed.
        /// </summary>
        /// <param name="fw_type">The firmware type.</param>
        /// <returns>System.Boolean.</returns>
        private bool _sendFirmwareUpgradeMode(ushort fw_type)
        {
            // This method does not pause or resume the sending thread itself. The firmware type is
            // truncated to one byte.
            ushort numOfBytesToSend = 4;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_FIRMWAREUPGRADEMODE; //STI service Code: Firmware Upgrade Mode                
            telegram[1] = (byte)numOfBytesToSend;
            telegram[2] = (byte)fw_type;
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, _InitializationTimeout_ms, false, false, 6))
            {
                // The status byte is decoded with the same revision rule as the licence key
                // answers.
                bool status;
                if (MasterInfo.STIRevision != null && (int)MasterInfo.STIRevision >= 2)
                {
                    if (_commBuffer.answerBuffer[2] == 0)
                    {
                        status = true;
                    }
                    else { status = false; }
                }
                else
                {
                    status = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                }
                return status;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Gets the info.
        /// </summary>
        /// <param name="e_info">The e_info.</param>
        /// <param name="infoText">The info text.</param>
        /// <param name="answer">The answer.</param>
        /// <returns>System.Boolean.</returns>
        private bool _sendGetInfo(E_INFO_t e_info, ref string infoText, ref byte[] answer)
        {
            // The answer payload is taken from index 3 up to, but not including, the last byte,
            // which gives Count - 4 bytes.
            ushort numOfBytesToSend = 4;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_GETINFO; //STI service Code: Info                
            telegram[1] = (byte)numOfBytesToSend;
            telegram[2] = (byte)e_info;
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, _InitializationTimeout_ms, false, false, 6))
            {
                try
                {
                    // An answer shorter than four bytes makes the size negative, and one of
                    // exactly four gives an empty buffer that fails at the first index. Both throw
                    // and are reported as false.
                    byte[] buffer = new byte[_commBuffer.answerBuffer.Count - 4];
                    int numOfBytes = 0;
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        buffer[i] = _commBuffer.answerBuffer[i + 3];
                    }
                    while (buffer[numOfBytes++] != (byte)0 && (numOfBytes < buffer.Length)) ;
                    infoText = Encoding.UTF8.GetString(buffer, 0, numOfBytes);

                    ushort length = Convert.ToUInt16(_commBuffer.answerBuffer.Count - 4);
                    if (length > 0)
                    {
                        // The raw payload is also returned, with the same bytes as buffer, so
                        // callers can decode non-text info.
                        answer = new byte[length];
                        for (int i = 0; i < length; i++)
                        {
                            answer[i] = _commBuffer.answerBuffer[i + 3];
                        }
                    }
                    else
                    {
                        answer = null;
                    }

                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the set PD in and out length.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        private bool _sendSetPDI()
        {
            // This synchronous version sends the total output length and then the total input
            // length, both big-endian, and waits for the answer.
            ushort numOfBytesToSend = 7;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_SETPDI; //STI service Code: Set PD Output                
            telegram[1] = (byte)numOfBytesToSend;
            telegram[2] = (byte)(_pdstreams.PDOutStreamLength >> 8);
            telegram[3] = (byte)(_pdstreams.PDOutStreamLength);
            telegram[4] = (byte)(_pdstreams.PDInStreamLength >> 8);
            telegram[5] = (byte)(_pdstreams.PDInStreamLength);

            _addChecksumByte(telegram, (ushort)telegram.Length); //Checksum-Byte hinzufügen
            // Clears leftover bytes so that the answer to this telegram is the only one in the
            // buffer.
            _commBuffer.clearIncomingBuffer();
            if (_sendTelegramSynchron(telegram, numOfBytesToSend, _InitializationTimeout_ms, false, false, 6))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the PDI.
        /// </summary>
        private void _setPDI()
        {
            // This is the queued counterpart of _sendSetPDI, with the same layout; it returns at
            // once without waiting for an answer.
            ushort numOfBytesToSend = 7;
            byte[] telegram = new byte[numOfBytesToSend];
            telegram[0] = (byte)E_FNCID_t.E_FNCID_SETPDI; //STI service Code: Set PD Output
            telegram[1] = (byte)numOfBytesToSend;
            telegram[2] = (byte)(_pdstreams.PDOutStreamLength >> 8);
            telegram[3] = (byte)(_pdstreams.PDOutStreamLength);
            telegram[4] = (byte)(_pdstreams.PDInStreamLength >> 8);
            telegram[5] = (byte)(_pdstreams.PDInStreamLength);
            _addChecksumByte(telegram, numOfBytesToSend); //Checksum-Byte hinzufügen        
            _bufferMutex.WaitOne();
            _commBuffer.commandBuffer.Add(new Request_t(telegram, false, 1000));
            _bufferMutex.ReleaseMutex();
        }

        /// <summary>
        /// Sends the telegram through serial port.
        /// </summary>
        /// <param name="telegram">The telegram.</param>
        /// <param name="telegramLength">Length of the telegram.</param>
        /// <returns>System.Boolean.</returns>
        private bool _serialPortWrite(byte[] telegram, int telegramLength)
        {
            // A closed or missing port returns false without triggering the connection-lost
            // callback.
            if (_serialPort != null && _serialPort.IsOpen)
            {
                try
                {
                    // The whole telegram array is written.
                    _serialPort.Write(telegram, 0, telegram.Length);
                    return true;
                }
                catch
                {
                    // A write exception is treated as loss of the link: the port is disconnected
                    // and the callback notifies the owner before false is returned.
                    Disconnect();
                    _connectionLostCallback();
                    return false;
                }
            }
            else
                return false;
        }


        #region Datareceive event handler
        /// <summary>
        /// Handles the DataReceived event of the serialPort control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.IO.Ports.SerialDataReceivedEventArgs"/> instance containing the event data.</param>
        private void _dataReceivedSerial(object sender, SerialDataReceivedEventArgs e)
        {
            // Reads every byte currently available and appends it to the answer buffer; one event
            // may carry only part of a telegram.
            int numOfBytesToRead = _serialPort.BytesToRead;
            byte[] buffer = new byte[numOfBytesToRead];
            _serialPort.Read(buffer, 0, numOfBytesToRead);

            _commBuffer.numOfBytes += buffer.Length;
            for (int i = 0; i < buffer.Length; i++)
            {
                _commBuffer.answerBuffer.Add(buffer[i]);
            }
            // Two framings are recognised. When byte 1 is above 1 it is the total length, so a 6
            // in byte 1 completes at 6 bytes. When it is 0 or 1, the length is big-endian in bytes
            // 2 to 3, so 00 01 2C completes at 300 bytes.
            if ((_commBuffer.answerBuffer.Count >= 2) && _commBuffer.numOfBytes != 0)
            {
                if ((_commBuffer.answerBuffer[1] > 1 && _commBuffer.answerBuffer.Count >= _commBuffer.answerBuffer[1]) ||
                    ((_commBuffer.answerBuffer[1] <= 1 && _commBuffer.answerBuffer.Count > 3) && _commBuffer.answerBuffer.Count >= _commBuffer.answerBuffer[2] * 256 + _commBuffer.answerBuffer[3]))
                    _commBuffer.isAnswerReceived = true;
            }
        }
        #endregion

        #region AARDVARK stuff continued
        /// <summary>
        /// Sends the telegram aardvark.
        /// </summary>
        /// <param name="telegram">The telegram.</param>
        private void _sendTelegramAARDVARK(byte[] telegram)
        {
            // SPI transfers are full duplex; the bytes clocked in while sending are collected in
            // dataIn and discarded.
            byte[] dataIn = new byte[telegram.Length];
            // write the packet out
            AardvarkApi.aa_spi_write(
                _aardvarkHandle,
                (ushort)telegram.Length,
                telegram,
                (ushort)telegram.Length,
                dataIn);
        }
        /// <summary>
        /// Receives the answer aardvark.
        /// </summary>
        private void _receiveAnswerAARDVARK()
        {
            // Without interleaving, the slave is polled with 0xFF bytes until an answer starts.
            // Bytes are only kept once a non-0xFF byte has been seen or the buffer already holds
            // data.
            if (_masterInfo.interleave == false)
            {
                System.Threading.Thread.Sleep(1);
                int messageLength = -1;
                UInt16 time = 0;
                byte[] pollingByte = new byte[1] { 0xFF };
                byte[] rxData = new byte[1];
                do
                {
                    AardvarkApi.aa_spi_write(
                        _aardvarkHandle,
                        (ushort)2,
                        pollingByte,
                        (ushort)2,
                        rxData);
                    if ((rxData[0] != 0xFF) || (_commBuffer.answerBuffer.Count > 0))
                        _commBuffer.answerBuffer.Add(rxData[0]);
                    // The elapsed time is estimated at 3 ms per poll rather than measured. Polling
                    // ends once two header bytes are in or the estimate reaches the timeout.
                    time += 3;
                } while ((_commBuffer.answerBuffer.Count < 2) && time < _spiTimeoutReadingTheAnswer_ms);

                // On timeout nothing more is read, and isAnswerReceived is not set here.
                if (time < _spiTimeoutReadingTheAnswer_ms)
                {
                    // Byte 1 gives the total length, and the remaining length minus 2 bytes are
                    // clocked in with one transfer: for a length of 10, 8 more bytes are read.
                    messageLength = _commBuffer.answerBuffer[1];
                    if (messageLength > 2)
                    {
                        pollingByte = new byte[messageLength - 2];
                        rxData = new byte[messageLength - 2];
                        for (int i = 0; i < (messageLength - 2); i++)
                        {
                            pollingByte[i] = 0xFF;
                        }
                        AardvarkApi.aa_spi_write(
                                _aardvarkHandle,
                                (ushort)(messageLength - 2),
                                pollingByte,
                                (ushort)(messageLength - 2),
                                rxData);
                        for (int i = 0; i < (messageLength - 2); i++)
                        {
                            _commBuffer.answerBuffer.Add(rxData[i]);
                        }
                        // The answer is marked complete only when the announced length exceeds the
                        // two header bytes.
                        _commBuffer.numOfBytes = messageLength;
                        _commBuffer.isAnswerReceived = true;
                    }
                }

                System.Threading.Thread.Sleep(1);
            }
            else
            {
                // In interleaved mode the answer has a fixed size derived from the master info:
                // with a block length of 20, 4 ports and slices of 2, the size is 3 + 20 + 8 + 8 =
                // 39 bytes, all read in one transfer of filler bytes.
                UInt16 messageLength = (ushort)(3 + _masterInfo.InterleavedBlockLength + _masterInfo.numOfPorts * 2 + _masterInfo.numOfPorts * _masterInfo.PDSlicesLength);
                byte[] pollingByte = new byte[messageLength];
                byte[] rxData = new byte[messageLength];
                for (int i = 0; i < messageLength; i++)
                {
                    pollingByte[i] = 0xBB;
                }
                AardvarkApi.aa_spi_write(
                             _aardvarkHandle,
                             (ushort)(messageLength),
                             pollingByte,
                             (ushort)(messageLength),
                             rxData);
                for (int i = 0; i < messageLength; i++)
                {
                    _commBuffer.answerBuffer.Add(rxData[i]);
                }
                _commBuffer.numOfBytes = messageLength;
                _commBuffer.isAnswerReceived = true;
            }
        }
        /// <summary>
        /// Interleaves the async exchange aardvark.
        /// </summary>
        /// <param name="telegram">The telegram.</param>
        private void _interleaveAsyncExchangeAARDVARK(byte[] telegram)
        {
            // The telegram is copied into a frame of the same fixed interleaved size, zero-padded.
            // A telegram longer than the frame throws.
            UInt16 messageLength = (ushort)(3 + _masterInfo.InterleavedBlockLength + _masterInfo.numOfPorts * 2 + _masterInfo.numOfPorts * _masterInfo.PDSlicesLength);
            byte[] completeTelegram = new byte[messageLength];
            for (int i = 0; i < telegram.Length; i++)
            {
                completeTelegram[i] = telegram[i];
            }
            // Byte 1 is overwritten with the frame length, cast to byte, and the checksum is
            // computed over the whole frame rather than the original telegram.
            completeTelegram[1] = (byte)messageLength;
            _addChecksumByte(completeTelegram, messageLength);
            _sendTelegramAARDVARK(completeTelegram);
            // Fixed 50 ms pauses separate sending from reading and follow the read, so each call
            // takes at least 100 ms.
            System.Threading.Thread.Sleep(50);
            _receiveAnswerAARDVARK();
            System.Threading.Thread.Sleep(50);
        }

        #endregion

        #region USBCAN+

        /// <summary>
        /// Sends the telegram through USBCANPlus.
        /// </summary>
        /// <param name="telegram">The telegram.</param>
        private void _USBCANPlusSendTelegram(byte[] telegram)
        {
            // The number of frames is the length divided by the payload size, rounded up: 20 bytes
            // with a payload of 8 give (19 + 8) / 8 = 3 frames carrying 8, 8 and 4 bytes.
            VSCAN_MSG[] messages = new VSCAN_MSG[(telegram.Length - 1 + CAN_PAYLOAD_LENGTH) / CAN_PAYLOAD_LENGTH];

            for (uint messageCounter = 0; messageCounter < (telegram.Length - 1 + CAN_PAYLOAD_LENGTH) / CAN_PAYLOAD_LENGTH; messageCounter++)
            {
                // The frame index is used as the CAN id, so the receiver can put the parts back in
                // order.
                messages[messageCounter].Id = messageCounter;
                byte frameDataLength = Convert.ToByte(((telegram.Length - (messageCounter * CAN_PAYLOAD_LENGTH)) >= CAN_PAYLOAD_LENGTH) ? CAN_PAYLOAD_LENGTH : (telegram.Length - (messageCounter * CAN_PAYLOAD_LENGTH)));
                // Each data array is allocated at full payload size, while Size records how many
                // bytes are actually used.
                messages[messageCounter].Data = new Byte[CAN_PAYLOAD_LENGTH];
                for (ushort i = 0; i < frameDataLength; i++)
                {
                    messages[messageCounter].Data[i] = telegram[(messageCounter * CAN_PAYLOAD_LENGTH) + i];
                }
                messages[messageCounter].Size = frameDataLength;
                messages[messageCounter].Flags = Constants.VSCAN_FLAGS_STANDARD;
            }

            uint written = 0;
            // All frames are written in one call, and Flush pushes them out before returning.
            _canDevice.Write(messages, Convert.ToUInt32((telegram.Length - 1 + CAN_PAYLOAD_LENGTH) / CAN_PAYLOAD_LENGTH), ref written);
            _canDevice.Flush();
        }
        #endregion

    }
}
