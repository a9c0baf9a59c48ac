/*
 * Sets up and runs a session with a master device: Connect reads the port count, process-data
 * lengths, info strings and IDs, works out which telegrams the master supports, then sizes every
 * per-port array and reads each port's status before marking the connection open. Start launches
 * the background telegram-sending thread, and Stop asks it to end and waits for it. The
 * OD/DU/PD/StartToOperate/DS methods only raise per-port flags in _controlFlags and send nothing.
 * Port commands reach the master in two ways: the switch and loopback telegrams are appended to
 * the shared command buffer under _bufferMutex, while the SIO configuration calls pause the
 * sending thread, send synchronously and parse _commBuffer.answerBuffer. The per-port methods
 * index arrays that Connect allocates with numOfPorts entries, and Disconnect closes whichever
 * transport _comInterface selects.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using SolvoTra.SerialInterface.Modules;
using SolvoTra.SerialInterfaceWrapper;
using SolvoTra.SerialInterfaceWrapper.SerialInterface.Classes;
using SolvoTra.VSCom.CanApi;

namespace SolvoTra.SerialInterface
{
   public partial class SI
   {
      //********************************************************************************
      //
      //      Function: _connect
      //
      //      Synopsis:
      //      Send a message to the Devices.
      //
      //      Return value description: Return False when an error occured
      //********************************************************************************
      #region internal bool Connect(void)

      /// <summary>
      /// Send a message to the Devices
      /// </summary>
      /// 
      /// <returns></returns>
      /// <param name="number_of_ports">Expected number of ports, the master should have. 0: no check of number of ports.</param>
      /// <param name="interleave">Interleave feature</param>
      /// <param name="initTimeout">The maximal connection initialization step time out. 0: NO timeout -> may block the thread</param>
      /// <param name="num_of_interleaved_bytes">High value can cause transition errors during session start. Use 1-16 for normal operation. Defines the number of </param>
      internal bool Connect(UInt16 number_of_ports, UInt16 initTimeout = 1000, bool interleave = false, UInt16 num_of_interleaved_bytes = 4, ushort pd_slices_length = 6)
      {
         // Filled by _sendGetPortNumber with the master's port count and the process-data input
         // and output lengths, which are used further down to size the PD streams.
         UInt16 port_count = 0;
         string result = "";
         ushort PDInLength = 0;
         ushort PDOutLength = 0;

         // The requested count, interleave settings and slice length are stored before any
         // telegram is sent; numOfPorts starts at the requested value and is replaced below by the
         // count the master reports.
         _masterInfo.requestedNumOfPorts = number_of_ports;

         _masterInfo.interleave = interleave;
         _masterInfo.PDSlicesLength = pd_slices_length;
         _masterInfo.InterleavedBlockLength = num_of_interleaved_bytes;
         _masterInfo.numOfPorts = _masterInfo.requestedNumOfPorts; //Set numbers of ports to expected value
         _InitializationTimeout_ms = initTimeout;

         // A failed port-number query aborts at once; no per-port array is allocated and
         // _connectedToTheMaster keeps its previous value.
         if (!_sendGetPortNumber(ref port_count, ref PDInLength, ref PDOutLength))
         {
            return false;
         }
         //Compare number of ports
         if (_masterInfo.requestedNumOfPorts != 0x00)
         {
            // With a non-zero request the master must report exactly that many ports: a request of
            // 2 against a reported 4 sets wrongmaster and returns false, and a reported 0 is
            // rejected the same way.
            if ((_masterInfo.requestedNumOfPorts != port_count) || (port_count == 0x00))
            {
               _masterInfo.wrongmaster = true;
               return false;
            }
         }
         else // _masterInfo.requestedNumOfPorts == 0x00
         {
            // With a request of 0, any non-zero reply is accepted here and only a master reporting
            // zero ports is rejected.
            if (port_count == 0x00)
            {
               _masterInfo.wrongmaster = true;
               return false;
            }
         }

         if (port_count != _masterInfo.requestedNumOfPorts)
         {
            // A request of 0 reaches this branch whenever the master reports ports, for example 4:
            // the session goes on with numOfPorts = 4 while wrongmaster stays set.
            if (_masterInfo.requestedNumOfPorts == 0x00)
            {
               _masterInfo.wrongmaster = true;
               _masterInfo.numOfPorts = port_count; //Change number of ports according to the master
            }
            else
            {
               _masterInfo.wrongmaster = true;
               _masterInfo.mastermismatch = true;
               return false;
            }
         }
         else // number_of_ports == port_count
         {
            // wrongmaster is set to false here, so a true value left in _masterInfo by an earlier
            // call does not carry over into this session.
            _masterInfo.wrongmaster = false;
            _masterInfo.numOfPorts = port_count;
         }

         //Get Vendor Name
         Byte[] extendedinfobytes = null;

         // Each info query reuses result and extendedinfobytes; a failure in any of these first
         // seven queries (vendor to description) aborts Connect.
         if (!_sendGetInfo(E_INFO_t.E_INFO_VENDOR, ref result, ref extendedinfobytes))
            return false;
         // One trailing NUL character is stripped, so a 4-character reply "ABC" plus NUL becomes
         // "ABC"; an empty reply stays empty. The same rule is applied to each string field below.
         if ((result.Length > 0) && (result[result.Length - 1] == 0))
         {
            _masterInfo.vendor = result.Substring(0, result.Length - 1);
         }
         else
         {
            _masterInfo.vendor = result.Substring(0, result.Length);
         }
         //Get Product Name
         if (!_sendGetInfo(E_INFO_t.E_INFO_PRDNAME, ref result, ref extendedinfobytes))
            return false;
         if ((result.Length > 0) && (result[result.Length - 1] == 0))
         {
            _masterInfo.productName = result.Substring(0, result.Length - 1);
         }
         else
         {
            _masterInfo.productName = result.Substring(0, result.Length);
         }
         //Get Product ID
         if (!_sendGetInfo(E_INFO_t.E_INFO_PRDID, ref result, ref extendedinfobytes))
         {
            return false;
         }
         if ((result.Length > 0) && (result[result.Length - 1] == 0))
         {
            _masterInfo.productID = result.Substring(0, result.Length - 1);
         }
         else
         {
            _masterInfo.productID = result.Substring(0, result.Length);
         }
         //Get Serial Number
         if (!_sendGetInfo(E_INFO_t.E_INFO_SRNNUMB, ref result, ref extendedinfobytes))
         {
            return false;
         }
         if ((result.Length > 0) && (result[result.Length - 1] == 0))
         {
            _masterInfo.serialNumber = result.Substring(0, result.Length - 1);
         }
         else
         {
            _masterInfo.serialNumber = result.Substring(0, result.Length);
         }
         //Get HWRev
         if (!_sendGetInfo(E_INFO_t.E_INFO_HWREV, ref result, ref extendedinfobytes))
         {
            return false;
         }
         if ((result.Length > 0) && (result[result.Length - 1] == 0))
         {
            _masterInfo.HWRev = result.Substring(0, result.Length - 1);
         }
         else
         {
            _masterInfo.HWRev = result.Substring(0, result.Length);
         }
         //Get SwRev
         if (!_sendGetInfo(E_INFO_t.E_INFO_SWREV, ref result, ref extendedinfobytes))
         {
            return false;
         }
         if ((result.Length > 0) && (result[result.Length - 1] == 0))
         {
            _masterInfo.SWRev = result.Substring(0, result.Length - 1);
         }
         else
         {
            _masterInfo.SWRev = result.Substring(0, result.Length);
         }
         //Get Description
         if (!_sendGetInfo(E_INFO_t.E_INFO_DESC, ref result, ref extendedinfobytes))
         {
            return false;
         }
         if ((result.Length > 0) && (result[result.Length - 1] == 0))
         {
            _masterInfo.Description = result.Substring(0, result.Length - 1);
         }
         else
         {
            _masterInfo.Description = result.Substring(0, result.Length);
         }
         //Get Firmware upgrade mode
         if (extendedinfobytes != null)
         {
            // extendedinfobytes holds what the description query returned; any non-zero first byte
            // counts as true.
            _masterInfo.FWUpgradeFeature = (extendedinfobytes[0] == 0 ? false : true);
         }
         else
         {
            _masterInfo.FWUpgradeFeature = false;
         }

         //Get Vendor ID
         if (_sendGetInfo(E_INFO_t.E_INFO_VENDORID, ref result, ref extendedinfobytes))
         {
            // Two bytes, most significant first: [0x01, 0x2A] gives 0x012A = 298.
            _masterInfo.VendorId = (UInt16)((UInt16)extendedinfobytes[0] << 8 | (UInt16)extendedinfobytes[1]);
         }
         //Get Master ID
         if (_sendGetInfo(E_INFO_t.E_INFO_MASTERID, ref result, ref extendedinfobytes))
         {
            // Three bytes, most significant first: [0x00, 0x01, 0x02] gives 0x000102 = 258, so the
            // value always fits in 24 bits.
            _masterInfo.MasterId = (UInt32)((UInt32)extendedinfobytes[0] << 16 | (UInt32)extendedinfobytes[1] << 8 | (UInt32)extendedinfobytes[2]);
         }
         //Get Master Type
         if (_sendGetInfo(E_INFO_t.E_INFO_MASTERTYPE, ref result, ref extendedinfobytes))
         {
            _masterInfo.MasterType = ((E_MASTER_TYPE_t)extendedinfobytes[0]);
         }
         //Get Port Type
         if (_sendGetInfo(E_INFO_t.E_INFO_PORTTYPES, ref result, ref extendedinfobytes))
         {
            // One port type per returned byte; the array length follows the reply length, not
            // numOfPorts.
            _masterInfo.PortTypes = new E_PORT_TYPE_t[extendedinfobytes.Length];
            int portT;
            for (portT = 0; portT < extendedinfobytes.Length; portT++)
            {
               _masterInfo.PortTypes[portT] = (E_PORT_TYPE_t)extendedinfobytes[portT];
            }
         }

         //Get SupportedFncids
         List<E_FNCID_t> fncids = null;
         // When the master can list its supported function IDs, the data-storage telegram flags
         // and the firmware-upgrade flag are taken from that list instead of being probed with
         // test telegrams.
         if (GetSupportedFncid_Get(ref fncids))
         {
            _masterInfo.SupportedFunctions = fncids;

            _si_properties.data_storage_header_telegram_supported = _masterInfo.SupportedFunctions.Contains(E_FNCID_t.DOWNLOAD_DATA_STOCAGE_HEADER);
            _si_properties.data_storage_telegram_supported = _masterInfo.SupportedFunctions.Contains(E_FNCID_t.DOWNLOAD_DATA_STORAGE);
            _si_properties.data_storage_short_telegram_supported = _masterInfo.SupportedFunctions.Contains(E_FNCID_t.DOWNLOAD_DATA_STORAGE_SHORT);
            _masterInfo.FWUpgradeFeature = _masterInfo.SupportedFunctions.Contains(E_FNCID_t.FIRMWAREUPGRADE_MODE);


            // The STI revision is read only when the master lists that function; a failed read
            // leaves STIRevision unchanged and does not fail Connect.
            if (_masterInfo.SupportedFunctions.Contains(E_FNCID_t.STI_REV_GET_FNCID))
            {
               ushort reqVal = 0;
               if (GetSTIRev_Get(ref reqVal))
               {
                  _masterInfo.STIRevision = reqVal;
               }
            }

         }
         else
         {  // Going into legacy mode - no supported functions list available

            // Check feature DATA_STORAGE_HEADER_DOWNLOAD
            _si_properties.data_storage_header_telegram_supported = this._sendGetDataStorageHeader(0);

            // Check feature DATA_STORAGE_DOWNLOAD
            _si_properties.data_storage_telegram_supported = this._sendDownloadDataStorage(0); // port number 0 should not exist so it should give a error

            // Check feature DATA_STORAGE_SHORT_DOWNLOAD
            _si_properties.data_storage_short_telegram_supported = this._sendDownloadDataStorageShort(0); // port number 0 should not exist so it should give a error

            // Check Firmware upgrade feature:
            _masterInfo.FWUpgradeFeature = this._sendFirmwareUpgradeMode(255);

         }

         //Allocate memory for portvalues
         _controlFlags = new ControlFlags_t(_masterInfo.numOfPorts);
         // Every per-port array gets numOfPorts entries, indexed 0 to numOfPorts-1, so port
         // arguments elsewhere must stay below that count. Calling Connect again replaces the
         // arrays and drops any earlier per-port state.
         _switchPort = new bool[_masterInfo.numOfPorts];
         _portSetting = new PortSettings_t[_masterInfo.numOfPorts];
         _dataStorage = new DataStorage_t[_masterInfo.numOfPorts];
         _processDataIn = new Byte[_masterInfo.numOfPorts][];
         _statusBytes = new Byte[_masterInfo.numOfPorts][];
         _completeDeviceInfo = new CompleteDeviceInfo_t[_masterInfo.numOfPorts];
         _b_new_statusBytes = new bool[_masterInfo.numOfPorts];
         for (ushort i = 0; i < _masterInfo.numOfPorts; i++)
         {
            _switchPort[i] = false;
            _portSetting[i] = new PortSettings_t();
            // Each DataStorage_t receives its zero-based port index.
            _dataStorage[i] = new DataStorage_t(i);
            // Each port's process-data input buffer is fixed at 36 bytes and its status buffer at
            // 2 bytes, the size StatusBytes_Get copies.
            _processDataIn[i] = new Byte[36];
            _statusBytes[i] = new Byte[2];
            _completeDeviceInfo[i] = null;
            _b_new_statusBytes[i] = false;
         }
         //Generate Pdstreams
         _pdstreams = new PDStreams_t(_masterInfo.numOfPorts);

         // in manual mode the stream length is set outside this function
         if (_epdstreamconfigmode != E_PDSTREAMCONFIG_MODE_t.MANUAL)
         {
            // Outside manual mode the stream lengths come from the PDInLength and PDOutLength that
            // _sendGetPortNumber reported at the start of Connect.
            _pdstreams.SetPDStreamLength(PDInLength, PDOutLength);
         }
         //Get initial portstatus
         for (ushort i = 0; i < _masterInfo.numOfPorts; i++)
         {
            //Get Port Status
            if (!_sendGetPortStatus(i))
               return false;
         }

         // Reached only after every port status read succeeded; any earlier failure returns false
         // with the flag still at its previous value.
         _connectedToTheMaster = true;
         return true;
      }
      #endregion

      //********************************************************************************
      //
      //      Function: _disconnect
      //
      //      Synopsis:
      //      Close connection to the device
      //
      //      Return value description: Return False when an error occured
      //********************************************************************************
      #region public bool Disconnect()
      /// <summary>
      /// Close connection to the device
      /// </summary>
      /// <returns></returns>
      public bool Disconnect()
      {
         // Any exception while closing the transport turns the result false; an interface value
         // not listed in the switch closes nothing and returns true.
         bool bresult = true;
         // The flag is cleared before the close attempt, so the instance counts as disconnected
         // even when closing throws.
         _connectedToTheMaster = false;
         try
         {
            switch (_comInterface)
            {
               case E_COMINTERFACE_t.TCPIP:
                  _Socket.Close();
                  break;
               case E_COMINTERFACE_t.AARDVARK:
                  AardvarkApi.aa_close(_aardvarkHandle);
                  break;
               case E_COMINTERFACE_t.USB_CAN_PLUS:
                  _canDevice.Close();
                  break;
               case E_COMINTERFACE_t.USB_FTDI_USB_SPI:
                  _RV18_port.Close();
                  break;
               case E_COMINTERFACE_t.SERIALPORT:
                  _serialPort.Close();
                  break;
               case E_COMINTERFACE_t.PEAK_PCAN_USB:
                  SolvoTra.Peak.Can.Basic.PCANBasic.Uninitialize(this.m_PcanHandle);
                  break;
            }
         }
         catch
         {
            bresult = false;
         }

         return bresult;
      }
      #endregion

      #region internal bool Start(ushort cycleTime, bool shortISDUGetTelegram = false)

      /// <summary>
      /// Starting works once until Stop: a second call while _isOperating is true changes nothing
      /// and returns false. It relies on _controlFlags and _masterInfo.InterleavedBlockLength, both
      /// set up by Connect.
      /// </summary>
      internal bool Start(ushort cycleTime, bool shortISDUGetTelegram = false)
      {
         //Is the master already operating than leave directly
         if (!_isOperating)
         {
            //Mark the master as operating
            _isOperating = true;
            //Delete any flags stored in the control flags class
            _controlFlags.Clear();
            //Start sending telegrams
            _telegramSending = true;
            // _cycleTime also sets the timeout of the queued requests in Switch_ON_Port and
            // Switch_OFF_Port, _cycleTime * 10, so a cycle time of 20 gives 200.
            _cycleTime = cycleTime;

            // The short ISDU-get telegram variant uses 5 additional bytes instead of 6.
            if (shortISDUGetTelegram)
            {
               _ISDUGetTelegramAdditionalBytes = 5;
            }
            else
            {
               _ISDUGetTelegramAdditionalBytes = 6;
            }

            // A fresh interleave buffer is built on each Start, sized by the block length passed
            // to Connect (num_of_interleaved_bytes, default 4).
            _interleaveRequestBuffer = new InterleaveRequestBuffer_t(_masterInfo.InterleavedBlockLength);
            //Start the thread sending the telegrams

            _backgroundWorkerTelegramSending = new Thread(new ThreadStart(_telegramSendingThread));
            // A new thread is created on each Start, and every field set above is assigned before
            // it begins.
            _backgroundWorkerTelegramSending.Start();

            return true;
         }

         return false;
      }
      #endregion

      #region internal void Stop()
      internal void Stop()
      {
         // Clearing _isOperating lets Start run again; the thread is told to end through
         // _telegramSending and is not aborted.
         _isOperating = false;
         //Shut down background thread sending telegrams
         _telegramSending = false;
         //Wait until background worker join (maximum 2 seconds)
         try
         {
            // Waits at most 2000 ms; if the thread has not ended by then, Stop returns anyway. Any
            // exception from Join, such as one for a thread that was never created, is ignored.
            _backgroundWorkerTelegramSending.Join(2000);
         }
         catch { };
      }
      #endregion

      #region internal bool Is_ConnectionDisconnected()
      /// <summary>
      /// Test if the connection to the interface-device is disconnected;
      /// </summary>
      /// <returns></returns>
      internal bool Is_ConnectionDisconnected()
      {
         // Strictly greater: with _missedTelegrams equal to MAXLOSTTELEGRAMS the link still counts
         // as connected.
         if (this._missedTelegrams > MAXLOSTTELEGRAMS)
         {
            return true;
         }
         else
         {
            return false;
         }
      }
      #endregion

      #region internal void OD_Start(ushort port)
      /// <summary>
      /// Only records the request in _controlFlags under _controlBytesMutex and returns at once;
      /// port is used as an index as given, without a range check here.
      /// </summary>
      internal void OD_Start(ushort port)
      {
         //Save port, so it can be executed after the port is idle
         _controlBytesMutex.WaitOne();
         _controlFlags.odStartPort[port] = true;
         _controlBytesMutex.ReleaseMutex();
      }
      #endregion

      #region internal void OD_Stop(ushort port)
      /// <summary>
      /// Same pattern as OD_Start for the stop request; setting the flag twice before it is handled
      /// has the same effect as setting it once.
      /// </summary>
      internal void OD_Stop(ushort port)
      {
         //Save port, so it can be executed after the port is idle
         _controlBytesMutex.WaitOne();
         _controlFlags.odStopPort[port] = true;
         _controlBytesMutex.ReleaseMutex();
      }
      #endregion

      #region internal void DU_Start(ushort port)
      /// <summary>
      /// Records the DU start request under the same mutex as the other control flags.
      /// </summary>
      internal void DU_Start(ushort port)
      {
         _controlBytesMutex.WaitOne();
         //Save port, so it can be executed after the port is idle
         _controlFlags.duStartPort[port] = true;
         _controlBytesMutex.ReleaseMutex();
      }
      #endregion

      #region internal void DU_Stop(ushort port)
      internal void DU_Stop(ushort port)
      {
         //Save port, so it can be executed after the port is idle
         _controlBytesMutex.WaitOne();
         _controlFlags.duStopPort[port] = true;
         _controlBytesMutex.ReleaseMutex();
      }
      #endregion

      #region internal void PD_Start(ushort port)
      /// <summary>
      /// PD start and stop use separate flags, so both can be true for the same port at once.
      /// </summary>
      internal void PD_Start(ushort port)
      {
         //Save port, so it can be executed after the port is idle
         _controlBytesMutex.WaitOne();
         _controlFlags.pdStartPort[port] = true;
         _controlBytesMutex.ReleaseMutex();
      }
      #endregion

      #region internal void PD_Stop(ushort port)
      internal void PD_Stop(ushort port)
      {
         //Save port, so it can be executed after the port is idle
         _controlBytesMutex.WaitOne();
         _controlFlags.pdStopPort[port] = true;
         _controlBytesMutex.ReleaseMutex();
      }
      #endregion

      #region internal void StartToOperate(ushort port)
      /// <summary>
      /// Marks the port for the start-to-operate step; like the other flag setters it returns
      /// immediately without a result.
      /// </summary>
      internal void StartToOperate(ushort port)
      {
         _controlBytesMutex.WaitOne();
         _controlFlags.startToOperatePort[port] = true;
         _controlBytesMutex.ReleaseMutex();
      }
      #endregion

      #region internal void DS_Clear(ushort port)
      /// <summary>
      /// Unlike the other flag setters, this one writes its flag without taking _controlBytesMutex.
      /// </summary>
      internal void DS_Clear(ushort port)
      {
         //Save port, so it can be executed after the port is idle
         _controlFlags.dsDeletePort[port] = true;
      }
      #endregion

      #region internal void StatusBytes_Get(ushort port, ref Byte[] status, ref bool b_new_statusBytes)
      /// <summary>
      /// Copies the 2 status bytes into the caller's array, which must already hold at least 2
      /// bytes, and hands back the new-data flag. Reading clears that flag, so a second call
      /// returns false until it is set again; _statusBytesMutex keeps the bytes and the flag
      /// consistent with each other.
      /// </summary>
      internal void StatusBytes_Get(ushort port, ref Byte[] status, ref bool b_new_statusBytes)
      {
         _statusBytesMutex.WaitOne();
         Array.Copy(_statusBytes[port], status, 2);
         b_new_statusBytes = _b_new_statusBytes[port];
         _b_new_statusBytes[port] = false;
         _statusBytesMutex.ReleaseMutex();
      }
      #endregion

      #region internal bool Switch_ON_Port(ushort port)
      /// <summary>
      /// Builds a 4-byte telegram with function ID, total length and port in bytes 0 to 2, lets
      /// _addChecksumByte work on all 4 bytes, queues it on the shared command buffer and blocks in
      /// request.Wait, whose result is returned.
      /// </summary>
      internal bool Switch_ON_Port(ushort port)
      {
         Request_t request;

         UInt16 telegramLength = 4;

         Byte[] telegram = new Byte[telegramLength];

         telegram[0] = (Byte)E_STIFunctionIds.SWITCH_ON_PORT;
         telegram[1] = (Byte)telegramLength;

         // Only the low byte of port is sent, so 257 would go out as 1.
         telegram[2] = (Byte)port;

         _addChecksumByte(telegram, telegramLength);

         // _bufferMutex serializes this append with every other writer of commandBuffer, such as
         // PD_LoopbackMode_Set.
         this._bufferMutex.WaitOne();
         // The timeout is ten cycle times, for example 200 for a cycle time of 20, using whatever
         // _cycleTime the last Start set.
         request = new Request_t(telegram, true, _cycleTime * 10);
         this._commBuffer.commandBuffer.Add(request);
         _bufferMutex.ReleaseMutex();

         return request.Wait();
      }
      #endregion

      #region internal bool Switch_OFF_Port(ushort port)
      /// <summary>
      /// Same telegram layout, queuing and blocking wait as Switch_ON_Port; only the function ID
      /// differs.
      /// </summary>
      internal bool Switch_OFF_Port(ushort port)
      {
         Request_t request;

         UInt16 telegramLength = 4;

         Byte[] telegram = new Byte[telegramLength];

         telegram[0] = (Byte)E_STIFunctionIds.SWITCH_OFF_PORT;
         telegram[1] = (Byte)telegramLength;

         telegram[2] = (Byte)port;

         _addChecksumByte(telegram, telegramLength);

         this._bufferMutex.WaitOne();
         request = new Request_t(telegram, true, _cycleTime * 10);
         this._commBuffer.commandBuffer.Add(request);
         _bufferMutex.ReleaseMutex();

         return request.Wait();
      }
      #endregion

      #region internal bool SIOConfiguration_Set(ushort port, PortSIOConfiguration_t portCQSIOConfiguration, PortSIOConfiguration_t portIQSIOConfiguration, out E_SIO_CONFIGURATION_STATUS_t cqSioConfigurationStatus, out E_SIO_CONFIGURATION_STATUS_t iqSioConfigurationStatus)
      /// <summary>
      /// Runs synchronously with the background sender paused; every return path below resumes it,
      /// and any new exit path must do the same or the sender stays paused.
      /// </summary>
      internal bool SIOConfiguration_Set(ushort port, PortSIOConfiguration_t portCQSIOConfiguration, PortSIOConfiguration_t portIQSIOConfiguration, out E_SIO_CONFIGURATION_STATUS_t cqSioConfigurationStatus, out E_SIO_CONFIGURATION_STATUS_t iqSioConfigurationStatus)
      {
         cqSioConfigurationStatus = E_SIO_CONFIGURATION_STATUS_t.NONE;
         iqSioConfigurationStatus = E_SIO_CONFIGURATION_STATUS_t.NONE;
         _pauseTelegramSendingThread();

         // A null CQ configuration is sent as Default and a null IQ configuration as
         // NotApplicable.
         if (portCQSIOConfiguration == null)
         {
            portCQSIOConfiguration = PortSIOConfiguration_t.Default;
         }
         if (portIQSIOConfiguration == null)
         {
            portIQSIOConfiguration = PortSIOConfiguration_t.NotApplicable;
         }

         // Layout: function ID, total length, port, CQ input byte, CQ output byte, IQ input byte,
         // IQ output byte, then one more byte, with _addChecksumByte given all 8.
         UInt16 telegramLength = 8;
         Byte[] telegram = new Byte[telegramLength];

         telegram[0] = (Byte)E_STIFunctionIds.PORT_SIO_CONFIGURATION_SET;
         telegram[1] = (Byte)telegramLength;

         telegram[2] = (Byte)port;
         telegram[3] = portCQSIOConfiguration.EncodeInputConfiguration();
         telegram[4] = portCQSIOConfiguration.EncodeOutputConfiguration();
         telegram[5] = portIQSIOConfiguration.EncodeInputConfiguration();
         telegram[6] = portIQSIOConfiguration.EncodeOutputConfiguration();

         _addChecksumByte(telegram, telegramLength);

         if (_sendTelegramSynchron(telegram, telegramLength, 1000, false, false, 6))
         {
            // answerBuffer[3] is the overall result; a non-zero value returns false with both
            // statuses left at NONE.
            if (_commBuffer.answerBuffer[3] == 0)
            {
               // Only CQ present?
               if (_commBuffer.numOfBytes <= 6)
               {
                  // A reply of at most 6 bytes carries only the CQ status in byte 4, and the IQ
                  // status stays NONE.
                  if (_commBuffer.answerBuffer[4] == 0)
                  {
                     cqSioConfigurationStatus = E_SIO_CONFIGURATION_STATUS_t.SUCCESS;
                     _continueTelegramSendingThread();
                     return true;
                  }
                  else
                  {
                     cqSioConfigurationStatus = (E_SIO_CONFIGURATION_STATUS_t)_commBuffer.answerBuffer[4];
                     _continueTelegramSendingThread();
                     return false;
                  }
               }
               // CQ- and IQ response OR Response of legacy master
               else
               {
                  // Longer replies carry the CQ status in byte 4 and the IQ status in byte 5; if
                  // either is non-zero, both raw bytes are cast to the status enum, so bytes 0 and
                  // 3 give false with iqSioConfigurationStatus holding value 3.
                  if ((_commBuffer.answerBuffer[4] == 0) && (_commBuffer.answerBuffer[5] == 0))
                  {
                     cqSioConfigurationStatus = E_SIO_CONFIGURATION_STATUS_t.SUCCESS;
                     iqSioConfigurationStatus = E_SIO_CONFIGURATION_STATUS_t.SUCCESS;
                     _continueTelegramSendingThread();
                     return true;
                  }
                  else
                  {
                     cqSioConfigurationStatus = (E_SIO_CONFIGURATION_STATUS_t)_commBuffer.answerBuffer[4];
                     iqSioConfigurationStatus = (E_SIO_CONFIGURATION_STATUS_t)_commBuffer.answerBuffer[5];
                     _continueTelegramSendingThread();
                     return false;
                  }
               }
            }
            else
            {
               _continueTelegramSendingThread();
               return false;
            }
         }
         else
         {
            // The synchronous send itself failed: both statuses stay NONE.
            _continueTelegramSendingThread();
            return false;
         }
      }
      #endregion

      #region internal bool SIOConfiguration_Get(ushort port, ref PortSIOConfiguration_t portCQSIOConfiguration, ref PortSIOConfiguration_t portIQSIOConfiguration)
      /// <summary>
      /// Follows the same pause and resume rule as SIOConfiguration_Set; the ref parameters are
      /// only assigned on success, so on false they keep the caller's values.
      /// </summary>
      internal bool SIOConfiguration_Get(ushort port, ref PortSIOConfiguration_t portCQSIOConfiguration, ref PortSIOConfiguration_t portIQSIOConfiguration)
      {
         _pauseTelegramSendingThread();

         UInt16 telegramLength = 4;
         Byte[] telegram = new Byte[telegramLength];

         telegram[0] = (Byte)E_STIFunctionIds.PORT_SIO_CONFIGURATION_GET;
         telegram[1] = (Byte)telegramLength;

         telegram[2] = (Byte)port;

         _addChecksumByte(telegram, telegramLength);

         if (_sendTelegramSynchron(telegram, telegramLength, 1000, false, false, 6))
         {
            // Needs result 0 and at least 6 bytes. Byte 4 packs input mode in bits 0-1, current
            // strength in bits 4-5 and threshold in bits 6-7; byte 5 packs output mode in bits 0-1
            // and slope in bits 4-5. For example 0xD1 decodes to mode 1, strength 1, threshold 3.
            if ((_commBuffer.answerBuffer[3] == 0) && (_commBuffer.numOfBytes >= 6))
            {
               // CQ
               portCQSIOConfiguration = new PortSIOConfiguration_t()
               {
                  DigitalInputMode = (E_DI_MODE_t)(_commBuffer.answerBuffer[4] & 0x03),
                  DigitalInputCurrentStrength = (E_DI_CURRENT_STRENGTH_t)((_commBuffer.answerBuffer[4] & 0x30) >> 4),
                  DigitalInputThreshold = (E_DI_THRESHOLD_t)((_commBuffer.answerBuffer[4] & 0xC0) >> 6),
                  DigitalOutputMode = (E_DO_MODE_t)(_commBuffer.answerBuffer[5] & 0x03),
                  DigitalOutputSlope = (E_DO_SLOPE_t)((_commBuffer.answerBuffer[5] & 0x30) >> 4)
               };

               // IQ
               if (_commBuffer.numOfBytes == 9)
               {
                  // A 9-byte reply carries a full IQ pair in bytes 6 and 7, decoded with the same
                  // bit layout as CQ.
                  portIQSIOConfiguration = new PortSIOConfiguration_t()
                  {
                     DigitalInputMode = (E_DI_MODE_t)(_commBuffer.answerBuffer[6] & 0x03),
                     DigitalInputCurrentStrength = (E_DI_CURRENT_STRENGTH_t)((_commBuffer.answerBuffer[6] & 0x30) >> 4),
                     DigitalInputThreshold = (E_DI_THRESHOLD_t)((_commBuffer.answerBuffer[6] & 0xC0) >> 6),
                     DigitalOutputMode = (E_DO_MODE_t)(_commBuffer.answerBuffer[7] & 0x03),
                     DigitalOutputSlope = (E_DO_SLOPE_t)((_commBuffer.answerBuffer[7] & 0x30) >> 4)
                  };
               }
               else if (_commBuffer.numOfBytes == 8) // (portIQSIOConfiguration is none-SIO mode) -> Default values in the master => default values in the Response
               {
                  // With 8 bytes only the IQ input byte is present and byte 7 is not read.
                  portIQSIOConfiguration = new PortSIOConfiguration_t()
                  {
                     DigitalInputMode = (E_DI_MODE_t)(_commBuffer.answerBuffer[6] & 0x03),
                     DigitalInputCurrentStrength = (E_DI_CURRENT_STRENGTH_t)((_commBuffer.answerBuffer[6] & 0x30) >> 4),
                     DigitalInputThreshold = (E_DI_THRESHOLD_t)((_commBuffer.answerBuffer[6] & 0xC0) >> 6),
                     DigitalOutputMode = E_DO_MODE_t.NOT_APPLICABLE,
                     DigitalOutputSlope = E_DO_SLOPE_t.NOT_APPLICABLE
                  };
               }
               else
               {
                  // Legacy functionality: Only CQ available.
                  portIQSIOConfiguration = PortSIOConfiguration_t.NotApplicable;
               }

               // Replies of 6 or 7 bytes reach this point with IQ set to NotApplicable.
               _continueTelegramSendingThread();
               return true;
            }
            else
            {
               _continueTelegramSendingThread();
               return false;
            }
         }
         else
         {
            _continueTelegramSendingThread();
            return false;
         }
      }
      #endregion

      #region internal bool SupportedSIOConfigurations_Get(ushort port, ref SupportedSIOOptions_t supportedCQSIOOptions, ref SupportedSIOOptions_t supportedIQSIOOptions)

      /// <summary>
      /// Needs result 0 and at least 9 reply bytes; each set bit adds one option to the matching
      /// list, and bits 5-7 of the output bytes are ignored. Paused and resumed like the other
      /// synchronous SIO calls.
      /// </summary>
      internal bool SupportedSIOConfigurations_Get(ushort port, ref SupportedSIOOptions_t supportedCQSIOOptions, ref SupportedSIOOptions_t supportedIQSIOOptions)
      {
         _pauseTelegramSendingThread();

         UInt16 telegramLength = 4;
         Byte[] telegram = new Byte[telegramLength];

         telegram[0] = (Byte)E_STIFunctionIds.SUPPORTED_PORT_SIO_CONFIGURATIONS_GET;
         telegram[1] = (Byte)telegramLength;

         telegram[2] = (Byte)port;

         _addChecksumByte(telegram, telegramLength);

         if (_sendTelegramSynchron(telegram, telegramLength, 1000, false, false, 6))
         {
            if ((_commBuffer.answerBuffer[3] == 0) && (_commBuffer.numOfBytes >= 9))
            {
               // CQ Option
               supportedCQSIOOptions = new SupportedSIOOptions_t();

               // Input byte bits: 0 push-pull, 1 pull-up, 2 pull-down, 3 to 5 the 2, 15 and 20 mA
               // strengths, 6 fixed and 7 flexible threshold. For example 0x29 yields PUSHPULL,
               // MILLAMPERE_2 and MILLAMPERE_20.
               if ((_commBuffer.answerBuffer[4] & 0x01) == 0x01)
               {
                  supportedCQSIOOptions.DigitalInputModeOptions.Add(E_DI_MODE_t.PUSHPULL);
               }
               if ((_commBuffer.answerBuffer[4] & 0x02) >> 1 == 0x01)
               {
                  supportedCQSIOOptions.DigitalInputModeOptions.Add(E_DI_MODE_t.PULLUP);
               }
               if ((_commBuffer.answerBuffer[4] & 0x04) >> 2 == 0x01)
               {
                  supportedCQSIOOptions.DigitalInputModeOptions.Add(E_DI_MODE_t.PULLDOWN);
               }
               if ((_commBuffer.answerBuffer[4] & 0x08) == 0x08)
               {
                  supportedCQSIOOptions.DigitalInputCurrentStrengthOptions.Add(E_DI_CURRENT_STRENGTH_t.MILLAMPERE_2);
               }
               if ((_commBuffer.answerBuffer[4] & 0x10) == 0x10)
               {
                  supportedCQSIOOptions.DigitalInputCurrentStrengthOptions.Add(E_DI_CURRENT_STRENGTH_t.MILLAMPERE_15);
               }
               if ((_commBuffer.answerBuffer[4] & 0x20) == 0x20)
               {
                  supportedCQSIOOptions.DigitalInputCurrentStrengthOptions.Add(E_DI_CURRENT_STRENGTH_t.MILLAMPERE_20);
               }
               if ((_commBuffer.answerBuffer[4] & 0x40) == 0x40)
               {
                  supportedCQSIOOptions.DigitalInputThresholdOptions.Add(E_DI_THRESHOLD_t.FIX);
               }
               if ((_commBuffer.answerBuffer[4] & 0x80) == 0x80)
               {
                  supportedCQSIOOptions.DigitalInputThresholdOptions.Add(E_DI_THRESHOLD_t.FLEX);
               }

               // Output byte bits: 0 push-pull, 1 high-side, 2 low-side, 3 standard slope and 4
               // steep slope.
               if ((_commBuffer.answerBuffer[5] & 0x01) == 0x01)
               {
                  supportedCQSIOOptions.DigitalOutputModeOptions.Add(E_DO_MODE_t.PUSHPULL);
               }
               if ((_commBuffer.answerBuffer[5] & 0x02) >> 1 == 0x01)
               {
                  supportedCQSIOOptions.DigitalOutputModeOptions.Add(E_DO_MODE_t.HIGHSIDE);
               }
               if ((_commBuffer.answerBuffer[5] & 0x04) >> 2 == 0x01)
               {
                  supportedCQSIOOptions.DigitalOutputModeOptions.Add(E_DO_MODE_t.LOWSIDE);
               }
               if ((_commBuffer.answerBuffer[5] & 0x08) == 0x08)
               {
                  supportedCQSIOOptions.DigitalOutputSlopeOptions.Add(E_DO_SLOPE_t.STANDARD);
               }
               if ((_commBuffer.answerBuffer[5] & 0x10) == 0x10)
               {
                  supportedCQSIOOptions.DigitalOutputSlopeOptions.Add(E_DO_SLOPE_t.STEEP);
               }

               // One set bit in either IQ byte is enough to build the IQ options, which use the
               // same bit layout as CQ; both bytes zero counts as no IQ support.
               if ((_commBuffer.answerBuffer[6] != 0x00) || (_commBuffer.answerBuffer[7] != 0x00)) // takes care of legacy masters which deliver a fixed response length
               {
                  // IQ Option
                  supportedIQSIOOptions = new SupportedSIOOptions_t();

                  if ((_commBuffer.answerBuffer[6] & 0x01) == 0x01)
                  {
                     supportedIQSIOOptions.DigitalInputModeOptions.Add(E_DI_MODE_t.PUSHPULL);
                  }
                  if ((_commBuffer.answerBuffer[6] & 0x02) >> 1 == 0x01)
                  {
                     supportedIQSIOOptions.DigitalInputModeOptions.Add(E_DI_MODE_t.PULLUP);
                  }
                  if ((_commBuffer.answerBuffer[6] & 0x04) >> 2 == 0x01)
                  {
                     supportedIQSIOOptions.DigitalInputModeOptions.Add(E_DI_MODE_t.PULLDOWN);
                  }
                  if ((_commBuffer.answerBuffer[6] & 0x08) == 0x08)
                  {
                     supportedIQSIOOptions.DigitalInputCurrentStrengthOptions.Add(E_DI_CURRENT_STRENGTH_t.MILLAMPERE_2);
                  }
                  if ((_commBuffer.answerBuffer[6] & 0x10) == 0x10)
                  {
                     supportedIQSIOOptions.DigitalInputCurrentStrengthOptions.Add(E_DI_CURRENT_STRENGTH_t.MILLAMPERE_15);
                  }
                  if ((_commBuffer.answerBuffer[6] & 0x20) == 0x20)
                  {
                     supportedIQSIOOptions.DigitalInputCurrentStrengthOptions.Add(E_DI_CURRENT_STRENGTH_t.MILLAMPERE_20);
                  }
                  if ((_commBuffer.answerBuffer[6] & 0x40) == 0x40)
                  {
                     supportedIQSIOOptions.DigitalInputThresholdOptions.Add(E_DI_THRESHOLD_t.FIX);
                  }
                  if ((_commBuffer.answerBuffer[6] & 0x80) == 0x80)
                  {
                     supportedIQSIOOptions.DigitalInputThresholdOptions.Add(E_DI_THRESHOLD_t.FLEX);
                  }

                  if ((_commBuffer.answerBuffer[7] & 0x01) == 0x01)
                  {
                     supportedIQSIOOptions.DigitalOutputModeOptions.Add(E_DO_MODE_t.PUSHPULL);
                  }
                  if ((_commBuffer.answerBuffer[7] & 0x02) >> 1 == 0x01)
                  {
                     supportedIQSIOOptions.DigitalOutputModeOptions.Add(E_DO_MODE_t.HIGHSIDE);
                  }
                  if ((_commBuffer.answerBuffer[7] & 0x04) >> 2 == 0x01)
                  {
                     supportedIQSIOOptions.DigitalOutputModeOptions.Add(E_DO_MODE_t.LOWSIDE);
                  }
                  if ((_commBuffer.answerBuffer[7] & 0x08) == 0x08)
                  {
                     supportedIQSIOOptions.DigitalOutputSlopeOptions.Add(E_DO_SLOPE_t.STANDARD);
                  }
                  if ((_commBuffer.answerBuffer[7] & 0x10) == 0x10)
                  {
                     supportedIQSIOOptions.DigitalOutputSlopeOptions.Add(E_DO_SLOPE_t.STEEP);
                  }
               }
               else
               {
                  // The caller's IQ reference is replaced by null rather than left as it was, so
                  // callers must check it after a true result.
                  supportedIQSIOOptions = null;
               }


               _continueTelegramSendingThread();
               return true;
            }
            else
            {
               _continueTelegramSendingThread();
               return false;
            }
         }
         else
         {
            _continueTelegramSendingThread();
            return false;
         }
      }

      #endregion


      /// <summary>
      /// Queues a 5-byte telegram (function ID, total length, port, loopback mode, plus one byte
      /// for _addChecksumByte) and returns true at once; unlike Switch_ON_Port it never calls Wait,
      /// so true says nothing about the master's answer.
      /// </summary>
      internal bool PD_LoopbackMode_Set(ushort port, E_PDLOOPBACK_MODE e_pdloopback_mode)
      {
         UInt16 telegramLength = 5;

         Byte[] telegram = new Byte[telegramLength];

         telegram[0] = (Byte)E_STIFunctionIds.PD_LOOPBACK_MODE_SET;
         telegram[1] = (Byte)telegramLength;

         telegram[2] = (Byte)port;

         // The mode is sent as its enum's underlying value cast to one byte.
         telegram[3] = (byte)e_pdloopback_mode;

         _addChecksumByte(telegram, telegramLength);
         //------------------------------------------------------------

         _bufferMutex.WaitOne();
         _commBuffer.commandBuffer.Add(new Request_t(telegram, false, 1000));
         _bufferMutex.ReleaseMutex();

         //------------------------------------------------------------
         return true;
      }
   }
}
