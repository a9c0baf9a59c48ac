/*
 * Builds byte telegrams for a serial master and either queues them for the cyclic sending thread
 * or sends them synchronously and reads the reply from _commBuffer.answerBuffer. Every telegram
 * puts its function id in byte 0 and its total length in byte 1, and most put a port in byte 2;
 * _addChecksumByte then finishes the telegram. Queued requests are added to
 * _commBuffer.commandBuffer under _bufferMutex, and their answers come back later through shared
 * lists such as _ISDU_answer and _event. Synchronous calls pause the sending thread while they use
 * the answer buffer. FirmwareUpgradeMode_Set leaves sending paused until
 * FirmwareUpgradeMode_Clear(true) resumes it.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace SolvoTra.SerialInterface
{
    public partial class SI
    {
        #region internal methods
        /// <summary>
        /// Stores a port's full configuration in _portSetting and queues a 42-byte configuration
        /// telegram for it. It returns true as soon as the telegram is queued and does not wait for
        /// the master's answer.
        /// </summary>
        internal Boolean CnfPar_Set(ushort port, E_OPERATINGMODE_t e_operatingmode, E_PORTCYCLE_t e_portcycle, E_INSPECTIONLEVEL_t e_inspectionlevel, E_DSACTIVATIONSTATE_t e_dsactivationstate, E_DSENABLE_t e_dsdownload, E_DSENABLE_t e_dsupload, UInt32 cycletime, UInt16 vendorID, UInt32 deviceID, String serialnumber, Byte pdinlength, Byte pdoutlength, Byte revisionID, E_IQBEHAVIOR_t iqBehavior)
        {
            // The IQ behaviour reserves one IQ byte on the input side or on the output side, or
            // none. The lengths set here are read back from _pdstreams into bytes 9 and 12 further
            // down.
            if (iqBehavior == E_IQBEHAVIOR_t.DIGITAL_INPUT)
            {
                _pdstreams.SetIqDigitalInputlength(port, 1, true);
                _pdstreams.SetIqDigitalOutputlength(port, 0, true);
            }
            else if (iqBehavior == E_IQBEHAVIOR_t.DIGITAL_OUTPUT)
            {
                _pdstreams.SetIqDigitalInputlength(port, 0, true);
                _pdstreams.SetIqDigitalOutputlength(port, 1, true);
            }
            else
            {
                _pdstreams.SetIqDigitalInputlength(port, 0, true);
                _pdstreams.SetIqDigitalOutputlength(port, 0, true);
            }

            // In AUTOMATIC mode the stream layout is recomputed from the requested PD lengths.
            // This has to happen before bytes 7 to 12 are filled, because those bytes read lengths
            // and positions from _pdstreams rather than from the parameters.
            if (_epdstreamconfigmode == E_PDSTREAMCONFIG_MODE_t.AUTOMATIC)
            {
                _setPDLength(port, pdinlength, pdoutlength);
            }
            _portSetting[port].e_operatingmode = e_operatingmode;
            _portSetting[port].e_portcycle = e_portcycle;
            _portSetting[port].e_inspectionlevel = e_inspectionlevel;
            _portSetting[port].e_dsactivationstate = e_dsactivationstate;
            _portSetting[port].e_dsdownload = e_dsdownload;
            _portSetting[port].e_dsupload = e_dsupload;
            _portSetting[port].cycletime = cycletime;
            _portSetting[port].vendorID = vendorID;
            _portSetting[port].deviceID = deviceID;
            _portSetting[port].serialnumber = serialnumber;
            _portSetting[port].revisionID = revisionID;
            _portSetting[port].iqBehavior = iqBehavior;
            _portSetting[port].pd_in_length = pdinlength;
            _portSetting[port].pd_out_length = pdoutlength;
            
            UInt16 length = 42;
            Byte[] buffer = new Byte[length];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_SETCNFPAR;
            buffer[1] = (Byte)length;
            buffer[2] = (Byte)port;
            buffer[3] = (Byte)e_operatingmode;
            buffer[4] = (Byte)e_portcycle;

            #region cycletimemultiplier
            // The cycle time goes into the telegram in units of 100. Values below 400 are raised
            // to 400.
            UInt32 ctemp = cycletime;
            if (ctemp > 132800)
            {
                ctemp = 40000;
            }
            else if (ctemp < 400)
            {
                ctemp = 400;
            }
            #endregion

            // Written big-endian in two bytes: 400 gives 4, so bytes 5 and 6 become 0x00 and 0x04.
            buffer[5] = (Byte)((ctemp / 100) >> 8);
            buffer[6] = (Byte)(ctemp / 100);
            // PD-in length, its position in the input stream and the IQ length come from
            // _pdstreams, as left by the steps above.
            buffer[7] = _pdstreams.pdInsettings[port].length;
            buffer[8] = (Byte)_pdstreams.pdInsettings[port].position;
            buffer[9] = (Byte)_pdstreams.pdInsettings[port].iq_length;

            buffer[10] = _pdstreams.pdOutsettings[port].length;
            buffer[11] = (Byte)_pdstreams.pdOutsettings[port].position;
            buffer[12] = (Byte)_pdstreams.pdOutsettings[port].iq_length;
            // BitConverter follows the machine's byte order; on a little-endian machine index 1 is
            // the high byte, so vendor ID and device ID are sent big-endian.
            buffer[13] = BitConverter.GetBytes(vendorID)[1];
            buffer[14] = BitConverter.GetBytes(vendorID)[0];
            buffer[15] = BitConverter.GetBytes(deviceID)[3];
            buffer[16] = BitConverter.GetBytes(deviceID)[2];
            buffer[17] = BitConverter.GetBytes(deviceID)[1];
            buffer[18] = BitConverter.GetBytes(deviceID)[0];
            int serialnumberlength = (serialnumber == null) ? 0 : serialnumber.Length;
            // Bytes 19 to 34 form a 16-byte serial number field. The field is zeroed first, so
            // unused bytes stay 0.
            for (int i = 19; i < 35; i++)
            {
                buffer[i] = 0;//serial number should contain zeros, if filled with serialnumber, set "loadserialnumber in device manager to inactive manually"
            }
            // Each character is cast to Byte, so only its low 8 bits are kept.
            for (int i = 19; (i < 19 + serialnumberlength) && (serialnumber != null) && ((i - 19) < serialnumber.Length); i++)
            {
                buffer[i] = (Byte)serialnumber[i - 19];
            }
            buffer[35] = (Byte)e_inspectionlevel;
            buffer[36] = (Byte)e_dsactivationstate;
            buffer[37] = (Byte)e_dsdownload;
            buffer[38] = (Byte)e_dsupload;
            buffer[39] = revisionID;
            buffer[40] = (byte)iqBehavior;
            _addChecksumByte(buffer, length);


            // commandBuffer is shared with the sending thread, so it is only changed while
            // _bufferMutex is held.
            _bufferMutex.WaitOne();
            _commBuffer.commandBuffer.Add(new Request_t(buffer, false, 1000));
            _bufferMutex.ReleaseMutex();


            return true;
        }

        /// <summary>
        /// Changes a port's operating mode and resends its configuration. Nothing is sent when the
        /// requested mode equals the stored one, the status high nibble of _statusBytes[port][1]
        /// reads INACTIVE, and the extra check below does not apply.
        /// </summary>
        internal void OperatingMode_Set(ushort port, E_OPERATINGMODE_t opmode)
        {
            
            // The last condition forces a resend for modes other than FIXEDMODE and SCANMODE
            // whenever bit 2 or bit 3 (mask 12) of status byte 0 is set.
            if ((opmode != _portSetting[port].e_operatingmode) || ((byte)(_statusBytes[port][1] >> 4) != (byte)E_OPERATINGMODE_t.INACTIVE) ||
                (opmode != E_OPERATINGMODE_t.FIXEDMODE && opmode != E_OPERATINGMODE_t.SCANMODE && ((byte)(_statusBytes[port][0] & 12) != 0)))
            {
                #region changing length automatically
                if (_epdstreamconfigmode == E_PDSTREAMCONFIG_MODE_t.AUTOMATIC)
                {//changing PD-length on the indexes for inactive, do, and di
                    byte pdinlength, pdoutlength;
                    // DI and DO use fixed one-byte lengths and store them in _portSetting.
                    // FIXEDMODE and SCANMODE then reuse whatever lengths were stored last.
                    // INACTIVE and unknown modes use zero lengths without changing the stored
                    // ones.
                    switch (opmode)
                    {
                        case E_OPERATINGMODE_t.INACTIVE:
                            pdinlength = 0;
                            pdoutlength = 0;
                            break;
                        case E_OPERATINGMODE_t.DO:
                            pdinlength = 0;
                            pdoutlength = 1;
                            _portSetting[port].pd_in_length = 0;//adjust portSettings to last used pd lengths
                            _portSetting[port].pd_out_length = 1;
                            break;
                        case E_OPERATINGMODE_t.DI:
                            pdinlength = 1;
                            pdoutlength = 0;
                            _portSetting[port].pd_in_length = 1;
                            _portSetting[port].pd_out_length = 0;
                            break;
                        case E_OPERATINGMODE_t.FIXEDMODE:
                            pdinlength = _portSetting[port].pd_in_length;
                            pdoutlength = _portSetting[port].pd_out_length;
                            break;
                        case E_OPERATINGMODE_t.SCANMODE:
                            pdinlength = _portSetting[port].pd_in_length;
                            pdoutlength = _portSetting[port].pd_out_length;
                            break;
                        default:
                            pdinlength = 0;
                            pdoutlength = 0;
                            break;
                    }
                    _setPDLength(port, pdinlength, pdoutlength);
                }
                #endregion
                // The new mode must be stored before _cnfpar_resend runs, and _switchPort marks
                // the port as switching.
                _portSetting[port].e_operatingmode = opmode;
                _switchPort[port] = true;
                _cnfpar_resend(port);
            }
        }

        /// <summary>
        /// Returns only the locally stored mode; the device is not asked.
        /// </summary>
        internal void OperatingMode_Get(ushort port, ref E_OPERATINGMODE_t e_opmode)
        {
            e_opmode = _portSetting[port].e_operatingmode;
        }

        /// <summary>
        /// Queues an ISDU read or write for an index and subindex of a port. Data is only read for
        /// non-READ directions, so data may be null for a read.
        /// </summary>
        internal Boolean ISDU_Request(ushort port, E_ISDUDIRECTION_t e_isdudirection, UInt16 index, Byte subindex, Byte[] data)
        {
            UInt16 length = 8;
            UInt16 datalength = 0;

            if (e_isdudirection == E_ISDUDIRECTION_t.READ)
            {
                datalength = 0;
            }
            else
            {
                // The telegram is 8 bytes plus the payload. A 3-byte write gives 11 bytes, with
                // the data in bytes 7 to 9. Convert.ToByte throws OverflowException once the total
                // passes 255, so payloads over 247 bytes are rejected this way.
                datalength = (UInt16)(data.Length);
            }

            Byte[] buffer = new Byte[length + datalength];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_ISDUREQ;
            buffer[1] = Convert.ToByte(length + datalength);
            buffer[2] = (Byte)port;

            // The direction byte sent depends on the payload length, not on e_isdudirection, so a
            // write with an empty array goes out as READ.
            if (datalength > 0)
            {
                buffer[3] = (Byte)E_ISDUDIRECTION_t.WRITE;
            }
            else
            {
                buffer[3] = (Byte)E_ISDUDIRECTION_t.READ;
            }

            // The 16-bit index is sent high byte first.
            buffer[4] = BitConverter.GetBytes(index)[1];
            buffer[5] = BitConverter.GetBytes(index)[0];
            buffer[6] = subindex;

            for (int i = 0; i < datalength; i++)
            {
                buffer[7 + i] = Convert.ToByte(data[i]);
            }
            _addChecksumByte(buffer, (UInt16)(length + datalength));

            _bufferMutex.WaitOne();
            _commBuffer.commandBuffer.Add(new Request_t(buffer, false, 1000));
            _bufferMutex.ReleaseMutex();

            return true;
        }
       
        /// <summary>
        /// Queues a request to fetch the ISDU answer for a port. It only queues when _isOperating
        /// is true and returns false otherwise.
        /// </summary>
        internal Boolean ISDU_Read_Answer(ushort port)
        {
            if (_isOperating == true)
            {//warten bis OperateThread läuft
                UInt16 length = 4;
                Byte[] buffer = new Byte[length];
                buffer[0] = (Byte)E_FNCID_t.E_FNCID_ISDURDA;
                buffer[1] = (Byte)length;
                buffer[2] = (Byte)port;

                _addChecksumByte(buffer, length);

                _bufferMutex.WaitOne();
                _commBuffer.commandBuffer.Add(new Request_t(buffer, false, 1000));
                _bufferMutex.ReleaseMutex();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the oldest ISDU answer from the shared _ISDU_answer list, first in first out,
        /// under _isduMutex. The caller gets a new ISDU_answer_t built from its fields. When the
        /// list is empty, isdu_answer is set to null and the method returns false.
        /// </summary>
        internal Boolean ISDU_Get_Answer(ref ISDU_answer_t isdu_answer)
        {
            _isduMutex.WaitOne();
            Boolean retr;
            if (_ISDU_answer.Count > 0)
            {
                isdu_answer = new ISDU_answer_t(_ISDU_answer[0].port, _ISDU_answer[0].e_isduanswer, _ISDU_answer[0].errorcode, _ISDU_answer[0].additionalcode, _ISDU_answer[0].data);
                _ISDU_answer.RemoveAt(0);
                retr = true;
            }
            else
            {
                isdu_answer = null;
                retr = false;
            }
            _isduMutex.ReleaseMutex();
            return retr;
        }

        /// <summary>
        /// Queues a request to read the pending events of a port. Results arrive later in _event
        /// and are collected through Event_Get.
        /// </summary>
        internal void Event_Read(ushort port)
        {
            UInt16 length = 4;
            Byte[] buffer = new Byte[length];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_RDEVENT;
            buffer[1] = (Byte)length;
            buffer[2] = (Byte)port;

            _addChecksumByte(buffer, length);

            _bufferMutex.WaitOne();
            _commBuffer.commandBuffer.Add(new Request_t(buffer, false, 1000));
            _bufferMutex.ReleaseMutex();
        }

        /// <summary>
        /// Removes and returns the oldest queued event, with the same FIFO, copy and empty-list
        /// handling as ISDU_Get_Answer but under _eventsMutex.
        /// </summary>
        internal Boolean Event_Get(ref Event_t ev)
        {
            _eventsMutex.WaitOne();
            Boolean retr;
            if (_event.Count > 0)
            {
                ev = new Event_t(_event[0].port, _event[0].instance, _event[0].mode, _event[0].type, _event[0].origin, _event[0].eventcode, _event[0].eventsleft, _event[0].newevent);
                _event.RemoveAt(0);
                retr = true;
            }
            else
            {
                ev = null;
                retr = false;
            }
            _eventsMutex.ReleaseMutex();
            return retr;
        }

        /// <summary>
        /// Only raises a per-port flag in _controlFlags under _controlBytesMutex; no telegram is
        /// built here.
        /// </summary>
        internal void Event_Acknowledge(ushort port)
        {
            _controlBytesMutex.WaitOne();
            _controlFlags.eventAckPort[port] = true;
            _controlBytesMutex.ReleaseMutex();
        }

        /// <summary>
        /// Gets the full device info of a port. With async true it sends the request directly and
        /// parses the reply itself. With async false it queues the request and waits for
        /// _completeDeviceInfo[port] to be filled.
        /// </summary>
        internal Boolean CompleteDeviceInfo_Get(ushort port, ref CompleteDeviceInfo_t completeInfo, bool async = true)
        {
            if (async == true)
            {
                #region sendTelegram synchron


                // The cyclic thread is paused and one cycle time is waited out so the synchronous
                // exchange does not overlap a queued telegram. Every exit from this branch resumes
                // the thread.
                _pauseTelegramSendingThread();
                Thread.Sleep(_cycleTime);

                UInt16 length = 4;
                Byte[] buffer = new Byte[length];
                buffer[0] = (Byte)E_FNCID_t.E_FNCID_GETCOMPLETEINFO;
                buffer[1] = Convert.ToByte(length);
                buffer[2] = (Byte)port;
                _addChecksumByte(buffer, length);


                if (_sendTelegramSynchron(buffer, length, _InitializationTimeout_ms, false, false, 6) == true)
                {
                    // The reply is parsed if status byte 3 is non-zero, or if it is zero and the
                    // reported length in byte 1 is at least 38.
                    if (_commBuffer.answerBuffer[3] != 0 || (_commBuffer.answerBuffer[3] == 0 && _commBuffer.answerBuffer[1] >= 38))
                    {


                        try
                        {
                            completeInfo.cycleTime = (byte)_commBuffer.answerBuffer[4];
                            completeInfo.minCycleTime = (byte)_commBuffer.answerBuffer[5];
                            completeInfo.msequenceCapability = (byte)_commBuffer.answerBuffer[6];
                            completeInfo.revisionID = (byte)_commBuffer.answerBuffer[7];
                            completeInfo.processDataIn = (byte)_commBuffer.answerBuffer[8];
                            completeInfo.processDataOut = (byte)_commBuffer.answerBuffer[9];
                            completeInfo.vendorID = (ushort)((_commBuffer.answerBuffer[10] << 8) + _commBuffer.answerBuffer[11]);
                            completeInfo.deviceID = (UInt32)(_commBuffer.answerBuffer[12] << 16) + (UInt32)(_commBuffer.answerBuffer[13] << 8) + (UInt32)_commBuffer.answerBuffer[14];
                            completeInfo.functionID = (UInt16)((_commBuffer.answerBuffer[15] << 8) + _commBuffer.answerBuffer[16]);
                            // A non-zero byte 18 means a serial number is present, read as 16
                            // UTF-8 bytes from index 19. A decode failure leaves the field
                            // unchanged.
                            if (_commBuffer.answerBuffer[18] != 0)
                            {
                                try
                                {
                                    completeInfo.serialNumber = System.Text.Encoding.UTF8.GetString(_commBuffer.answerBuffer.ToArray(), 19, 16);
                                }
                                catch
                                {
                                }
                            }


                            // The three strings that follow are length-prefixed and packed back to
                            // back. With a product ID length of 4 at index 35, the ID is bytes 36
                            // to 39. The vendor name length is then at index 40 and the name
                            // starts at 41. With a vendor name length of 5, the product name
                            // length is at 46 and the name starts at 47.
                            int productIDLength = _commBuffer.answerBuffer[35];
                            if (productIDLength > 0)
                            {
                                try
                                {
                                    completeInfo.productID = System.Text.Encoding.UTF8.GetString(_commBuffer.answerBuffer.ToArray(), 36, productIDLength);
                                }
                                catch
                                {
                                }
                            }


                            int vendorNameLength = _commBuffer.answerBuffer[35 + productIDLength + 1];
                            if (vendorNameLength > 0)
                            {
                                try
                                {
                                    completeInfo.vendorName = System.Text.Encoding.UTF8.GetString(_commBuffer.answerBuffer.ToArray(), 35 + productIDLength + 2, vendorNameLength);
                                }
                                catch
                                {
                                }
                            }


                            int productNameLength = _commBuffer.answerBuffer[35 + productIDLength + vendorNameLength + 2];
                            if (productNameLength > 0)
                            {
                                try
                                {
                                    completeInfo.productName = System.Text.Encoding.UTF8.GetString(_commBuffer.answerBuffer.ToArray(), 35 + productIDLength + vendorNameLength + 3, productNameLength);
                                }
                                catch
                                {
                                }
                            }

                            _continueTelegramSendingThread();
                            return true;
                        }
                        catch
                        {
                            // Any exception outside the inner string decodes, such as a reply
                            // shorter than the offsets assume, ends with false.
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
                else
                {
                    _continueTelegramSendingThread();
                }
                #endregion
            }
            else
            {
                #region sendTelegram asynchron

                // Without a running telegram sender the queued request would never go out, so
                // false is returned at once.
                if (_telegramSending == false)
                {
                    return false;
                }
                else
                {
                    UInt16 length = 4;
                    Byte[] buffer = new Byte[length];
                    buffer[0] = (Byte)E_FNCID_t.E_FNCID_GETCOMPLETEINFO;
                    buffer[1] = Convert.ToByte(length);
                    buffer[2] = (Byte)port;
                    _addChecksumByte(buffer, length);
                    // The slot is cleared before queueing so that only an answer arriving after
                    // this request ends the wait.
                    _completeDeviceInfo[port] = null;
                    _bufferMutex.WaitOne();
                    _commBuffer.commandBuffer.Add(new Request_t(buffer, false, 1000));
                    _bufferMutex.ReleaseMutex();

                    // Polls every 10 ms for up to 501 passes, roughly 5 seconds. If the slot is
                    // still empty after that, the method returns false.
                    int ct = 0;
                    while (ct++ <= 500)
                    {
                        Thread.Sleep(10);
                        if (_completeDeviceInfo[port] != null)
                        {
                            break;
                        }
                    }
                    if (_completeDeviceInfo[port] != null)
                    {
                        // The caller gets a copy built from the stored info.
                        completeInfo = new CompleteDeviceInfo_t(_completeDeviceInfo[port]);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                #endregion

            }
            return false;
        }

        /// <summary>
        /// Asks a port's status synchronously while the cyclic thread is paused. It succeeds only
        /// when the send works, more than 16 bytes came back and status byte 3 is 0.
        /// </summary>
        internal Boolean PortStatus_Get(ushort port, ref SolvoTra.SerialInterfaceWrapper.PortStatus_t portStatus)
        {
            UInt16 length = 4;
            Byte[] buffer = new Byte[length];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_GET_PORT_STATUS;
            buffer[1] = Convert.ToByte(length);
            buffer[2] = (Byte)port;
            _addChecksumByte(buffer, length);

            _pauseTelegramSendingThread();
            if ((_sendTelegramSynchron(buffer, length, _InitializationTimeout_ms, false, false, 6) == true) && (_commBuffer.numOfBytes > 16) && (_commBuffer.answerBuffer[3] == 0))
            {
                // Bit 0 of byte 4 flags a connection error and bit 1 flags the 24 V supply.
                Boolean connectionError = ((_commBuffer.answerBuffer[4] & 1) == 1);
                Boolean supplyVoltage24V = ((_commBuffer.answerBuffer[4] & 2) == 2);
                Byte revisionID = _commBuffer.answerBuffer[5];
                E_COMSPEED_t comspeed = (E_COMSPEED_t)_commBuffer.answerBuffer[6];
                UInt32 cycletime = CalculateCycleTime(_commBuffer.answerBuffer[7]);
                // Bytes 7 to 9 hold encoded values that CalculateCycleTime and
                // CalculateProcessDataLength turn into a cycle time and PD lengths.
                Byte pd_in_length = (Byte)CalculateProcessDataLength(_commBuffer.answerBuffer[8]);
                Boolean read_pd_in_flag = ((_commBuffer.answerBuffer[8] & 0x40) >> 6) == 1 ? true : false;// true = unknown, false = known
                Byte pd_out_length = (Byte)CalculateProcessDataLength(_commBuffer.answerBuffer[9]);
                UInt16 vendorID = (UInt16)(_commBuffer.answerBuffer[10] << 8 | _commBuffer.answerBuffer[11]);
                // The device ID is 24 bits, built from bytes 12 to 14 high byte first.
                UInt32 deviceID = (UInt32)(_commBuffer.answerBuffer[12] << 16 | _commBuffer.answerBuffer[13] << 8 | _commBuffer.answerBuffer[14]);
                Boolean serialNumberAvailable = _commBuffer.answerBuffer[15] == 1 ? true : false;
                // The first flag is true only with no connection error and a known PD-in length,
                // while the second depends only on the connection error.
                portStatus = new SolvoTra.SerialInterfaceWrapper.PortStatus_t(!connectionError && !read_pd_in_flag, !connectionError, revisionID, comspeed, cycletime, pd_in_length, pd_out_length, vendorID, deviceID, supplyVoltage24V, false);
                _continueTelegramSendingThread();
                return true;
            }
            else
            {
                _continueTelegramSendingThread();
                return false;
            }
        }

        /// <summary>
        /// Reads the firmware revision of the interface as a big-endian 16-bit value from answer
        /// bytes 2 and 3. The value is written only if the exchange succeeds and more than 4 bytes
        /// were received; otherwise it is left unchanged.
        /// </summary>
        internal Boolean GetSTIRev_Get(ref UInt16 revision)
        {
            UInt16 length = 3;
            Byte[] buffer = new Byte[length];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_GETSTIREV;
            buffer[1] = Convert.ToByte(length);
            _addChecksumByte(buffer, length);

            if ((_sendTelegramSynchron(buffer, length, _InitializationTimeout_ms, false, false, 6) == true) && (_commBuffer.numOfBytes > 4))
            {
                revision = (ushort)(_commBuffer.answerBuffer[2] << 8 | _commBuffer.answerBuffer[3]);
            }
            return true;
        }

        /// <summary>
        /// Every answer byte from index 2 up to, but not including, the last byte is taken as a
        /// supported function id. A 7-byte answer gives 4 ids from indices 2 to 5. If no ids are
        /// found, functions is left unchanged and the method returns false.
        /// </summary>
        internal Boolean GetSupportedFncid_Get(ref List<E_FNCID_t> functions)
        {
            UInt16 length = 3;
            Byte[] buffer = new Byte[length];
            buffer[0] = (Byte)E_FNCID_t.E_FNCIF_GETSUPPFNCID;
            buffer[1] = Convert.ToByte(length);
            _addChecksumByte(buffer, length);

            if (_sendTelegramSynchron(buffer, length, _InitializationTimeout_ms, false, false, 6) == true)
            {
                ushort numOfFunctionIds = Convert.ToUInt16(_commBuffer.answerBuffer.Count - 3);
                if (numOfFunctionIds > 0)
                {
                    functions = new List<E_FNCID_t>();
                    for (int i = 0; i < numOfFunctionIds; i++)
                    {
                        functions.Add((E_FNCID_t)_commBuffer.answerBuffer[i + 2]);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Queues a short data storage command for a port. A DOWNLOAD command adds 4 bytes for an
        /// offset and a chunk size.
        /// </summary>
        internal void DS_Download_Short(ushort port, E_DS_DOWNLOAD_COMMAND_t e_ds_download_command)
        {
            UInt16 length = 5;

            if (e_ds_download_command == E_DS_DOWNLOAD_COMMAND_t.DOWNLOAD)
            {
                length += 4;
            }

            Byte[] buffer = new Byte[length];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_DWNDS_SHORT;
            buffer[1] = (Byte)length;
            buffer[2] = (Byte)port;
            buffer[3] = (Byte)e_ds_download_command;
            // The command is recorded in _dataStorage before queueing so the answer can be matched
            // to it.
            _dataStorage[port].LastCommand = e_ds_download_command;

            if (e_ds_download_command == E_DS_DOWNLOAD_COMMAND_t.DOWNLOAD)
            {
                // The next chunk starts at the bytes already downloaded and holds at most 246
                // bytes. With 500 bytes missing and 246 already downloaded, the offset is 0x00F6
                // and the size 246. Both are sent big-endian.
                UInt16 offset = _dataStorage[port].DownloadedBytes;
                UInt16 datasize = (ushort)((_dataStorage[port].Missing_bytes > 246) ? 246 : _dataStorage[port].Missing_bytes);

                buffer[4] = (Byte)(offset >> 8);
                buffer[5] = (Byte)offset;
                buffer[6] = (Byte)(datasize >> 8);
                buffer[7] = (Byte)datasize;
            }

            _addChecksumByte(buffer, length);

            _bufferMutex.WaitOne();
            _commBuffer.commandBuffer.Add(new Request_t(buffer, false, 1000));
            _bufferMutex.ReleaseMutex();

        }

        /// <summary>
        /// Queues the plain data storage download telegram and records DOWNLOAD as the last command
        /// for the port.
        /// </summary>
        internal void DS_Download(ushort port)
        {
            UInt16 length = 4;

            Byte[] buffer = new Byte[length];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_DWNDS;
            buffer[1] = (Byte)length;
            buffer[2] = (Byte)port;
            _dataStorage[port].LastCommand = E_DS_DOWNLOAD_COMMAND_t.DOWNLOAD;

            _addChecksumByte(buffer, length);

            _bufferMutex.WaitOne();
           
                _commBuffer.commandBuffer.Add(new Request_t(buffer, false, 1000));
            
            _bufferMutex.ReleaseMutex();
        }

        /// <summary>
        /// Only calls Stop on the port's data storage object; no telegram is queued here.
        /// </summary>
        internal void DS_Download_Stop(ushort port)
        {
            _dataStorage[port].Stop();
        }

        /// <summary>
        /// Stores the stream configuration mode. Only in MANUAL mode does it also set the total
        /// stream lengths and any per-port lengths and positions passed in. In AUTOMATIC mode the
        /// lengths are set later by CnfPar_Set and OperatingMode_Set.
        /// </summary>
        internal void PDStream_ConfigMode_Set(E_PDSTREAMCONFIG_MODE_t e_pdstreamconfigmode, ushort pdinstreamlength = 0, ushort pdoutstreamlength = 0, Byte[] pdinlength = null, Byte[] pdoutlength = null, ushort[] pdinoffset = null, ushort[] pdoutoffset = null)
        {
            _epdstreamconfigmode = e_pdstreamconfigmode;
            if (e_pdstreamconfigmode == E_PDSTREAMCONFIG_MODE_t.MANUAL)
            {
                _pdstreams.SetPDStreamLength(pdinstreamlength, pdoutstreamlength);
                if (pdinlength != null && pdoutlength != null)
                {
                    // pdoutlength is indexed by the length of pdinlength, so it must be at least
                    // as long. The same holds for pdoutoffset against pdinoffset.
                    for (ushort i = 0; i < pdinlength.Length; i++)
                    {
                        _pdstreams.SetPDInlength(i, pdinlength[i], false);
                        _pdstreams.SetPDOutlength(i, pdoutlength[i], false);
                    }
                }
                if (pdinoffset != null && pdoutoffset != null)
                {
                    for (ushort i = 0; i < pdinoffset.Length; i++)
                    {
                        _pdstreams.SetPDInPosition(i, pdinoffset[i]);
                        _pdstreams.SetPDOutPosition(i, pdoutoffset[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Fills arrays supplied by the caller in place, up to the shorter of each array and the
        /// number of ports. Null arrays are skipped, so the caller allocates whatever it wants
        /// back.
        /// </summary>
        internal void PDStream_ConfigMode_Get(ref E_PDSTREAMCONFIG_MODE_t e_pdstreamconfigmode, ref ushort pdinstreamlength, ref ushort pdoutstreamlength, ref Byte[] pdinlength, ref Byte[] pdoutlength, ref ushort[] pdinoffset, ref ushort[] pdoutoffset)
        {
            e_pdstreamconfigmode = _epdstreamconfigmode;
            _pdstreams.GetPDStreamLength(ref pdinstreamlength, ref pdoutstreamlength);
            if (pdinlength != null)
            {
                for (ushort i = 0; i < pdinlength.Length && i < _masterInfo.numOfPorts; i++)
                {
                    pdinlength[i] = _pdstreams.GetPDInLength(i);
                }
            }
            if (pdoutlength != null)
            {
                for (ushort i = 0; i < pdoutlength.Length && i < _masterInfo.numOfPorts; i++)
                {
                    pdoutlength[i] = _pdstreams.GetPDOutLength(i);
                }
            }
            if (pdinoffset != null)
            {
                for (ushort i = 0; i < pdinoffset.Length && i < _masterInfo.numOfPorts; i++)
                {
                    pdinoffset[i] = _pdstreams.GetPDInPosition(i);
                }
            }
            if (pdoutoffset != null)
            {
                for (ushort i = 0; i < pdoutoffset.Length && i < _masterInfo.numOfPorts; i++)
                {
                    pdoutoffset[i] = _pdstreams.GetPDOutPosition(i);
                }
            }

        }

        /// <summary>
        /// These setters only change _pdstreams; the data goes out with the cyclic process data
        /// exchange.
        /// </summary>
        internal void PD_Out_Set(ushort port, Byte[] pdout)
        {
            _pdstreams.SetPDOut(port, pdout);
        }

        internal void IQ_Out_Set(ushort port, Byte[] iqData)
        {
            _pdstreams.SetIQOutData(port, iqData);
        }

        internal void IQ_Out_Get(ushort port, ref Byte[] iqData)
        {
            iqData = _pdstreams.GetIQOutData(port);
        }

        /// <summary>
        /// Raises a per-port flag under _controlBytesMutex; no telegram is built here.
        /// </summary>
        internal void PD_Out_Valid(ushort port)
        {
            _controlBytesMutex.WaitOne();
            _controlFlags.pdOutValidPort[port] = true;
            _controlBytesMutex.ReleaseMutex();
        }

        internal void PD_Out_Invalid(ushort port)
        {
            _controlBytesMutex.WaitOne();
            _controlFlags.pdOutInvalidPort[port] = true;
            _controlBytesMutex.ReleaseMutex();
        }

        /// <summary>
        /// Copies as many bytes as the port's configured PD-in length from _processDataIn under
        /// _processDataMutex, so a concurrent update can't split the copy.
        /// </summary>
        internal void PD_In_Get(ushort port, ref Byte[] pdin, ref ushort pdin_length)
        {
            _processDataMutex.WaitOne();
            pdin_length = _pdstreams.pdInsettings[port].length;
            pdin = new Byte[pdin_length];
            Array.Copy(_processDataIn[port], pdin, pdin_length);
            _processDataMutex.ReleaseMutex();
        }

        /// <summary>
        /// Copies the port's current output bytes out of the PDOut matrix, up to the configured
        /// PD-out length.
        /// </summary>
        internal void PD_Out_Get(ushort port, ref Byte[] pdout, ref ushort pdout_length)
        {
            _processDataMutex.WaitOne();
            pdout_length = _pdstreams.pdOutsettings[port].length;
            pdout = new Byte[pdout_length];
            for (int i = 0; i < pdout_length; i++)
            {
                pdout[i] = _pdstreams.PDOut[port, i];
            }
            _processDataMutex.ReleaseMutex();
        }

        /// <summary>
        /// IQ input bytes follow the PD bytes in the same per-port buffer. With a PD length of 2
        /// and an IQ length of 1, the IQ byte is at index 2. With no IQ bytes configured, an empty
        /// array is returned.
        /// </summary>
        internal void IQ_In_Get(ushort port, ref Byte[] iqData, ref ushort iqLength)
        {
            _processDataMutex.WaitOne();
            iqLength = _pdstreams.pdInsettings[port].iq_length;
            iqData = new Byte[iqLength];
            if (iqLength > 0)
            {
                Array.Copy(_processDataIn[port], _pdstreams.pdInsettings[port].length, iqData, 0, iqLength);
            }
            _processDataMutex.ReleaseMutex();
        }

        /// <summary>
        /// Switches the master into firmware upgrade mode with the given firmware type. It pauses
        /// the cyclic sending thread and leaves it paused; FirmwareUpgradeMode_Clear(true) resumes
        /// it.
        /// </summary>
        public Boolean FirmwareUpgradeMode_Set(Byte newfirmwaretype)
        {
            _pauseTelegramSendingThread();

            UInt16 length = 4;
            Byte[] buffer = new Byte[length];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_FIRMWAREUPGRADEMODE;
            buffer[1] = Convert.ToByte(length);
            buffer[2] = newfirmwaretype;
            _addChecksumByte(buffer, length);

            if (_sendTelegramSynchron(buffer, length, _AnswerTimeout_ErasingFlash_ms, true, false, 0) == true)
            {   
                // How byte 2 of the answer is read depends on the interface revision. At revision
                // 2 or above, 0 means success. Below that, or with no revision known, any non-zero
                // value means success.
                if (MasterInfo.STIRevision != null && MasterInfo.STIRevision >= 2) 
                {
                    if (_commBuffer.answerBuffer[2] == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    Boolean ret = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                    return ret;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a new 16-byte firmware key synchronously. Keys of any other length, or null,
        /// return false without sending anything.
        /// </summary>
        internal Boolean FirmwareUpgradeMode_ModifyFWKey(Byte[] fw_key)
        {
            if (fw_key != null && fw_key.Length == 16)
            {
                UInt16 length = 19;
                Byte[] buffer = new Byte[length];
                buffer[0] = 0x16;
                buffer[1] = Convert.ToByte(length);

                for (int i = 0; i < (16); i++)
                {
                    buffer[2 + i] = fw_key[i];
                }

                _addChecksumByte(buffer, length);

                // Byte 2 of the answer is read here in the same revision-dependent way as in
                // FirmwareUpgradeMode_Set.
                if (_sendTelegramSynchron(buffer, length, 0, false, false, 6) == true)
                {   
                    if (MasterInfo.STIRevision != null && MasterInfo.STIRevision >= 2) //return telegram not fixed on revision 1
                    {
                        if (_commBuffer.answerBuffer[2] == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        Boolean ret = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                        return ret;
                    }
                }
                else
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
        /// Write the data and address ot Flash. 
        /// </summary>
        /// <param name="address">Address where tha data should be written to</param>
        /// <param name="data">Data you want to write</param>
        /// <param name="datalength">Length of the data</param>
        /// <returns></returns>
        public Boolean FirmwareUpgradeMode_WriteFlash(UInt32 address, Byte[] data, UInt16 datalength)
        {
            // The telegram holds a 7-byte frame (id, length, 4 address bytes, checksum) plus the
            // data; data must hold at least datalength bytes.
            UInt16 length = (UInt16)(7 + datalength);
            if (length > 255)
            {
                length += 2; //reserve 2 add. length bytes since legth is > 255 --> 1. byte = 0x01 marks extended length, 2. and 3. byte = extended length
            }
            Byte[] buffer = new Byte[length];

            //organize as wrappedType_dataWriteFlash if length > 255 
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_WRITEFLASH;
            UInt16 index;
            // 100 data bytes give length 107, with the address in bytes 2 to 5 and the data in 6
            // to 105. 256 data bytes give 263 plus 2, which is 265. Byte 1 is then 0x01, bytes 2
            // and 3 are 0x01 and 0x09, the address is in 4 to 7 and the data starts at 8.
            if (length <= 255) //send command dataflash
            {
                buffer[1] = Convert.ToByte(length);
                index = 2;
            }
            else //send command wrappedDataWriteFlash
            {
                buffer[1] = 0x01; //extended length marker
                buffer[2] = Convert.ToByte(length >> 8);
                buffer[3] = Convert.ToByte(length & 0xFF);
                index = 4;
            }

            // The flash address is sent big-endian.
            buffer[index++] = (Byte)(address >> 24);
            buffer[index++] = (Byte)(address >> 16);
            buffer[index++] = (Byte)(address >> 8);
            buffer[index++] = (Byte)(address);

            for (int i = 0; i < (datalength); i++)
            {
                buffer[index + i] = data[i];
            }

            _addChecksumByte(buffer, length);

            UInt16 timeOut;
            // AARDVARK and USB_FTDI_USB_SPI use their own flash write answer timeout; all other
            // interfaces use the general one.
            if (_comInterface == E_COMINTERFACE_t.AARDVARK || _comInterface == E_COMINTERFACE_t.USB_FTDI_USB_SPI)
            {
                timeOut = _AnswerTimeout_FlashWrite_ms_SPI;
            }
            else
            {
                timeOut = _AnswerTimeout_FlashWrite_ms;
            }
                if (_sendTelegramSynchron(buffer, length, timeOut, true, false, 6) == true)
            {//return-value checken anhand des revision-binding der FW
                if (MasterInfo.STIRevision != null && MasterInfo.STIRevision >= 2) 
                {
                    if (_commBuffer.answerBuffer[2] == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    Boolean ret = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                    return ret;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the master to check the written flash against the total length written, sent
        /// big-endian, and a one-byte crc. The result byte is read in the same revision-dependent
        /// way as the other firmware calls.
        /// </summary>
        public Boolean FirmwareUpgradeMode_CheckFlashWrite(UInt32 length, Byte crc)
        {
            UInt16 telegramLength = 8;
            Byte[] buffer = new Byte[telegramLength];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_CHECKFLASHWRITE;
            buffer[1] = Convert.ToByte(telegramLength);
            buffer[2] = (Byte)(length >> 24);
            buffer[3] = (Byte)(length >> 16);
            buffer[4] = (Byte)(length >> 8);
            buffer[5] = (Byte)(length);
            buffer[6] = crc;


            _addChecksumByte(buffer, telegramLength);

            if (_sendTelegramSynchron(buffer, telegramLength, _AnswerTimeout_CheckFlashWrite_ms, true, false, 6) == true)
            {  
                if (MasterInfo.STIRevision != null && MasterInfo.STIRevision >= 2) 
                {
                    if (_commBuffer.answerBuffer[2] == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    Boolean ret = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                    return ret;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Ends upgrade mode on the host side. The sending thread paused by FirmwareUpgradeMode_Set
        /// restarts only when continueCommunication is true.
        /// </summary>
        public void FirmwareUpgradeMode_Clear(bool continueCommunication)
        {
            if (continueCommunication == true)
            {
                _continueTelegramSendingThread();
            }
        }
        /// <summary>
        /// Sends a restart telegram synchronously with the flash-erase timeout. The result byte is
        /// read in the same revision-dependent way as the other firmware calls; this method does
        /// not resume the sending thread.
        /// </summary>
        public Boolean FirmwareUpgradeMode_Restart()
        {
            UInt16 length = 3;
            Byte[] buffer = new Byte[length];
            buffer[0] = (Byte)E_FNCID_t.E_FNCID_RESTART;
            buffer[1] = Convert.ToByte(length);
            _addChecksumByte(buffer, length);

            if (_sendTelegramSynchron(buffer, length, _AnswerTimeout_ErasingFlash_ms, true, false, 0) == true)
            {
                if (MasterInfo.STIRevision != null && MasterInfo.STIRevision >= 2)
                {
                    if (_commBuffer.answerBuffer[2] == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    Boolean ret = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                    return ret;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion

    }
}
