/*
 * Runs the cyclic exchange with the master over several transports and parses what comes back. A
 * background thread either takes a queued command or builds a status telegram carrying control
 * flags and process-data output, sends it through _sendTelegramSynchron, and on a checked answer
 * calls _completeTelegramReceived, which dispatches on the function ID to the per-telegram
 * parsers. In interleave mode a queued request is cut into slices that ride along with every
 * status telegram; the 0x80 bit on the function ID marks such frames, and _interleaveRequestBuffer
 * tracks slices sent and answered until the whole answer is assembled. Parsers hand results to a
 * registered callback or, when none is set, append them to a mutex-guarded list. The last helpers
 * build short UDP-style answers for process data and master info, each closed by an XOR checksum.
 */
using System;
using System.Collections;
using System.Text;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using System.IO.Ports;

namespace SolvoTra.SerialInterface
{
    public partial class SI
    {
        /// <summary>
        /// Dispatches a just-received answer from _commBuffer. With bit 0x80 set, the frame is
        /// interleaved: the status part is parsed first, then the slice advances the interleave
        /// state machine, and only after the whole answer is assembled is it dispatched by the
        /// stored request function ID. Without the bit, answerBuffer[0] is the function ID itself
        /// and picks the parser directly.
        /// </summary>
        private void _completeTelegramReceived()
        {
            // Fires before any parsing, so the callback sees the raw answer before status, process
            // data or interleave state are updated.
            if (_telegramReceivedCallback != null)
                _telegramReceivedCallback();
            if (((_commBuffer.answerBuffer[0] & 0x80) > 0))
            {
                // In interleaved frames the status and process-data bytes sit after the interleave
                // slice, so the parser is told to skip request_length bytes.
                _processStatTelegram(true);
                _parseReceivedInterleavedAnswer();
                if (_interleaveRequestBuffer.e_interleave_buff_state == E_INTERLEAVE_BUFF_STATE_t.ANSWER_RECEIVED)
                {
                    byte[] receivedAnswer = _interleaveRequestBuffer.GetReceivedAnswerTelegram();
                    // Dispatch uses the function ID stored when the request was queued, because
                    // answerBuffer[0] only reflects the current slice frame.
                    if (_interleaveRequestBuffer.e_fncid == E_FNCID_t.E_FNCID_SETCNFPAR)
                    {
                        // In the assembled answer, byte 2 is passed on as the port number.
                        _processSetCNFTelegram(receivedAnswer[2]);
                    }
                    else if (_interleaveRequestBuffer.e_fncid == E_FNCID_t.E_FNCID_ISDURDA)
                    {
                        _processISDUReadAnswerTelegram(receivedAnswer);
                    }
                    else if (_interleaveRequestBuffer.e_fncid == E_FNCID_t.E_FNCID_RDEVENT)
                    {
                        _processReadEventTelegram(receivedAnswer);
                    }
                    else if (_interleaveRequestBuffer.e_fncid == E_FNCID_t.E_FNCID_GETMASTERPHYEVENT)
                    {
                        _processGetMasterPHYEventTelegram(receivedAnswer);
                    }
                    else if (_interleaveRequestBuffer.e_fncid == E_FNCID_t.E_FNCID_GETCOMPLETEINFO)
                    {
                        _processGetCompleteInfoTelegram(receivedAnswer);
                    }
                    // Returning to IDLE lets _telegramSendingThread take the next queued command.
                    // It happens for every function ID, so an assembled answer with no branch
                    // above is dropped.
                    _interleaveRequestBuffer.e_interleave_buff_state = E_INTERLEAVE_BUFF_STATE_t.IDLE;
                }
            }
            else
            {
                // CONCTRL answer: a nonzero byte 2 means a fixed IP address, and bytes 3 to 6 hold
                // its four octets in order.
                if (_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_FNCID_CONCTRL)
                {
                    _fixip = Convert.ToBoolean(_commBuffer.answerBuffer[2]);
                    _ipaddress[0] = _commBuffer.answerBuffer[3];
                    _ipaddress[1] = _commBuffer.answerBuffer[4];
                    _ipaddress[2] = _commBuffer.answerBuffer[5];
                    _ipaddress[3] = _commBuffer.answerBuffer[6];              
                }

                else if (_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_FNCID_STAT)
                {
                    _processStatTelegram();
                }
                else if (_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_FNCID_SETCNFPAR)
                {
                    _processSetCNFTelegram(_commBuffer.answerBuffer[2]);
                }
                else if (_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_FNCID_ISDURDA)
                {
                    _processISDUReadAnswerTelegram(_commBuffer.answerBuffer.ToArray());
                }
                else if (_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_FNCID_RDEVENT)
                {
                    _processReadEventTelegram(_commBuffer.answerBuffer.ToArray());
                }
                else if (_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_FNCID_DSWR)
                {
                    _processDSDownloadShortTelegram(_commBuffer.answerBuffer.ToArray());
                }
                else if (_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_FNCID_DSWRLONG)
                {
                    _processDSDownloadTelegram(_commBuffer.answerBuffer.ToArray());
                }
                else if(_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_FNCID_GETMASTERPHYEVENT)
                {
                    _processGetMasterPHYEventTelegram(_commBuffer.answerBuffer.ToArray());
                }
                else if (_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_FNCID_GETCOMPLETEINFO)
                {
                    _processGetCompleteInfoTelegram(_commBuffer.answerBuffer.ToArray());
                }
            }
        }

        /// <summary>
        /// Reads the full device description for one port. Byte 2 is the port and byte 3 must be
        /// nonzero. Bytes 4 to 9 are single-byte fields. Bytes 10 to 16 hold big-endian IDs. A
        /// nonzero byte 18 enables a fixed 16-byte serial number at 19 to 34. Three length-prefixed
        /// strings follow from byte 35: product ID, vendor name and product name. The outer catch
        /// drops the whole record on any out-of-range index, and the inner catches keep the fields
        /// already read if one string fails.
        /// </summary>
        private void _processGetCompleteInfoTelegram(byte[] answer_telegram)
        {
            if(answer_telegram[3] != 0)
            {
                CompleteDeviceInfo_t complete_info = new CompleteDeviceInfo_t();
                try
                {
                    complete_info.cycleTime = answer_telegram[4];
                    complete_info.minCycleTime = answer_telegram[5];
                    complete_info.msequenceCapability = answer_telegram[6];
                    complete_info.revisionID = answer_telegram[7];
                    complete_info.processDataIn = answer_telegram[8];
                    complete_info.processDataOut = answer_telegram[9];
                    // Big-endian 16-bit value, for example bytes 0x01, 0x2A give 0x012A = 298.
                    complete_info.vendorID = (ushort)((answer_telegram[10] << 8) + (answer_telegram[11]));
                    // 24-bit big-endian value from three bytes, for example 0x00, 0x01, 0x02 give
                    // 0x000102 = 258.
                    complete_info.deviceID = ((uint)answer_telegram[12] << 16) + ((uint)answer_telegram[13] << 8) + ((uint)answer_telegram[14]);
                    complete_info.functionID = (ushort)((answer_telegram[15] << 8) +answer_telegram[16]);
                    if(answer_telegram[18]!=0)
                    {
                        try
                        {
                            // All 16 bytes are decoded, so any padding bytes in the field stay in
                            // the resulting string.
                            complete_info.serialNumber = Encoding.UTF8.GetString(answer_telegram.ToArray(), 19, 16);
                        }
                        catch
                        {
                        }
                    }
                    byte product_id_length = answer_telegram[19 + 16];
                    if (product_id_length > 0)
                    {
                        try
                        {
                            complete_info.productID = Encoding.UTF8.GetString(answer_telegram.ToArray(), 19 + 17, product_id_length);
                        }
                        catch
                        {
                        }
                    }
                    // The offset depends on the product ID length. With product_id_length 5, the
                    // product ID occupies 36 to 40, this length byte is at 41 and the vendor name
                    // starts at 42.
                    byte vendor_name_length = answer_telegram[19 + 16 + 1 + product_id_length];
                    if (vendor_name_length > 0)
                    {
                        try
                        {
                            complete_info.vendorName = Encoding.UTF8.GetString(answer_telegram.ToArray(), 19 + 16 + 2 + product_id_length, vendor_name_length);
                        }
                        catch
                        {
                        }
                    }
                    // Continuing the example with vendor_name_length 4, this length byte is at 46
                    // and the product name starts at 47, matching the offset expression below.
                    byte product_name_length = answer_telegram[19 + 16 + 2 + product_id_length + vendor_name_length];
                    if (product_name_length > 0)
                    {
                        try
                        {
                            complete_info.productName = Encoding.UTF8.GetString(answer_telegram.ToArray(), 19 + 16 + 3 + product_id_length + vendor_name_length, product_name_length);
                        }
                        catch
                        {
                        }
                    }
                    ushort portNumber = (ushort)(answer_telegram[2]);
                    // Stored only after every field above parsed without escaping to the outer
                    // catch. An index past _completeDeviceInfo is also swallowed there.
                    _completeDeviceInfo[portNumber] = new CompleteDeviceInfo_t(complete_info);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Handles one master PHY event answer. A zero byte 2 delivers nothing. Otherwise byte 3 is
        /// the event counter and bytes 4 to 5 form a big-endian event code, which go to the
        /// callback if one is set or else to the _PHY_event list under _masterPHYEventMutex. Any
        /// exception, such as a short telegram, is swallowed.
        /// </summary>
        private void _processGetMasterPHYEventTelegram(byte[] telegram)
        {
            try
            {
                int Get_separately;
                if (telegram[2] == 0)
                    Get_separately = 0;
                else
                    Get_separately = 1;                
                byte EventCounter = telegram[3];
                ushort eventCode  = (ushort)((telegram[4] << 8) + telegram[5]);           
                if (Get_separately != 0)
                {    //Answer per event
                    if (_masterPHYEventReadCallback != null)
                    {
                        _masterPHYEventReadCallback(EventCounter, eventCode);
                    }
                    else
                    {
                        _masterPHYEventMutex.WaitOne();
                        _PHY_event.Add(new PHY_Event_t(EventCounter, eventCode));
                        _masterPHYEventMutex.ReleaseMutex();
                    }
                }                
            }
            catch
            {
            }
        }

        /// <summary>
        /// Parses a device event answer. Byte 2 is the port, byte 3 must be zero for the event to
        /// count as valid, bytes 4 to 7 are the error code, the two counters and the request
        /// number, bytes 8 to 9 the event code and byte 10 the event type. Only valid events are
        /// delivered, either through the callback or into the _event list under _eventsMutex.
        /// </summary>
        private void _processReadEventTelegram(byte[] telegram)
        {
            byte portNumber = telegram[2];
            byte reqIrejHB = telegram[3];
            bool validity;
            if (reqIrejHB == 0)
                validity = true;
            else
                validity = false;
            byte errorCode = telegram[4];
            byte devRejCounter = telegram[5];
            byte devReqCounter = telegram[6];
            byte requestNumber = telegram[7];

            // Big-endian assembly, for example bytes 0x18, 0x01 give 0x1801.
            ushort eventCode = 0;
            eventCode = telegram[8];
            eventCode <<= 8;
            eventCode |= telegram[9];
            byte eventType = telegram[10];

            if (validity == true)
            {
                if (_eventReadCallback != null)
                {
                    _eventReadCallback(portNumber, errorCode, devRejCounter, devReqCounter, requestNumber, eventCode, eventType, validity);
                }
                else
                {
                    _eventsMutex.WaitOne();
                    _event.Add(new Event_t(portNumber, errorCode, devRejCounter, devReqCounter, requestNumber, eventCode, eventType, validity));
                    _eventsMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Advances a step-by-step data-storage upload for one port, picking the step from the
        /// command last sent for that port. After GETVALIDITY, a valid answer requests GETSIZE and
        /// an invalid one sets size 0. After GETSIZE, the size is stored and DOWNLOAD is requested.
        /// Each DOWNLOAD answer stores one chunk and requests the next while Missing_bytes stays
        /// above zero, then marks the storage REFRESHED.
        /// </summary>
        private void _processDSDownloadShortTelegram(byte[] telegram)
        {

            byte idx;
            // A byte 1 of 0 or 1 marks the long header, where bytes 2 to 3 carry the length and
            // the payload starts at 4. Otherwise byte 1 is the length and the payload starts at 2.
            // Only idx carries forward from this branch.
            if (telegram[1] <= 1)
            {
                ushort requestNumber;
                requestNumber = (ushort)((ushort)(telegram[2] << 8));
                requestNumber = telegram[3];
                idx = 4;
            }
            else
            {
                byte requestNumber;
                requestNumber = telegram[1];
                idx = 2;
            }

            byte portnumber = telegram[idx++];
            int reqIrejHB;
            // The inversion means the steps below run only when this byte is zero.
            if (telegram[idx++] != 0)
                reqIrejHB = 0;
            else
                reqIrejHB = 1;

            // Ports outside _dataStorage are ignored without any further request.
            if ((reqIrejHB != 0) && (portnumber < _dataStorage.Length))
            {
                if (_dataStorage[portnumber].LastCommand == E_DS_DOWNLOAD_COMMAND_t.GETVALIDITY)
                {
                    bool validity;
                    if (telegram[idx] != 0)
                        validity = true;
                    else
                        validity = false;

                    // Clears bit 0 of the port's first status byte before the validity result is
                    // stored.
                    _statusBytes[portnumber][0] &= 0xfe;
                    _dataStorage[portnumber].SetValidity(validity);
                    if (validity)
                        DS_Download_Short(portnumber, E_DS_DOWNLOAD_COMMAND_t.GETSIZE);
                    else
                        _dataStorage[portnumber].SetSize(0);
                }
                else if (_dataStorage[portnumber].LastCommand == E_DS_DOWNLOAD_COMMAND_t.GETSIZE)
                {
                    // Big-endian size, for example 0x01, 0x00 give 256 bytes.
                    ushort size;
                    size = telegram[idx++];
                    size <<= 8;
                    size += telegram[idx++];

                    _dataStorage[portnumber].SetSize((ushort)size);
                    DS_Download_Short(portnumber, E_DS_DOWNLOAD_COMMAND_t.DOWNLOAD);
                }
                else if (_dataStorage[portnumber].LastCommand == E_DS_DOWNLOAD_COMMAND_t.DOWNLOAD)
                {
                    ushort dsOffset;
                    dsOffset = telegram[idx++];
                    dsOffset <<= 8;
                    dsOffset += telegram[idx++];

                    ushort length;
                    length = telegram[idx++];
                    length <<= 8;
                    length += telegram[idx++];
                    // Rejects a chunk that claims more bytes than the telegram holds. For example,
                    // idx 8 with length 20 in a 25-byte telegram gives 28 > 25, so the answer is
                    // dropped and no further DOWNLOAD is requested.
                    if (idx + length > telegram.Length)
                        return;
                    byte[] data = new byte[length];
                    for (ushort i = 0; i < length; i++)
                    {
                        data[i] = telegram[idx + i];
                    }

                    _dataStorage[portnumber].SetDS(dsOffset, length, data);
                    if (_dataStorage[portnumber].Missing_bytes > 0)
                        DS_Download_Short(portnumber, E_DS_DOWNLOAD_COMMAND_t.DOWNLOAD);
                    else
                        _dataStorage[portnumber].SetState(E_DS_STATE_t.REFRESHED);
                }
            }
        }

        /// <summary>
        /// Takes a whole data-storage image from one long telegram. The data length is the
        /// announced telegram length minus the header and two more bytes, the port byte and the
        /// trailing checksum. For example, a short header with byte 1 = 20 gives 20 - 2 - 2 = 16
        /// data bytes starting at index 3. The length is clamped to the bytes actually present and
        /// to zero, and a zero length marks the storage invalid.
        /// </summary>
        private void _processDSDownloadTelegram(byte[] telegram)
        {

            ushort telegramLength;
            byte idx;
            if (telegram[1] <= 1)
            {
                telegramLength = telegram[2];
                telegramLength <<= 8;
                telegramLength += telegram[3];
                idx = 4;
            }
            else
            {
                telegramLength = telegram[1];
                idx = 2;
            }

            int announcedLength = telegramLength - idx - 2;
            byte portnumber = telegram[idx++];
            if (portnumber >= _dataStorage.Length)
                return;
            // idx already points past the port byte here, so the clamp counts only bytes after it.
            if (announcedLength > telegram.Length - idx)
                announcedLength = telegram.Length - idx;
            if (announcedLength < 0)
                announcedLength = 0;
            ushort dataLength;
            dataLength = (ushort)announcedLength;
            if (dataLength > 0)
                _dataStorage[portnumber].SetValidity(true);
            else
                _dataStorage[portnumber].SetValidity(false);

            _dataStorage[portnumber].SetSize(dataLength);
            _dataStorage[portnumber].SetDS(0, dataLength, telegram.Skip(idx).Take(dataLength).ToArray());
            _dataStorage[portnumber].SetState(E_DS_STATE_t.REFRESHED);
        }

        /// <summary>
        /// Parses an ISDU read or write answer. Byte 1 is the length, byte 2 the index and byte 3
        /// the answer type, and _ISDUGetTelegramAdditionalBytes is the overhead subtracted from the
        /// length. With overhead 6 and length 10, a positive answer yields 4 data bytes copied from
        /// index 5. A negative answer instead takes the error codes at indices 5 and 6 and passes
        /// null data. Any other answer type passes a zeroed array of that size. Answers shorter
        /// than the overhead are dropped.
        /// </summary>
        private void _processISDUReadAnswerTelegram(byte[] telegram)
        {
            // Received answer - check for positive/negative
            ushort aditional_bytes = telegram[1];
            if (_ISDUGetTelegramAdditionalBytes > aditional_bytes)
                return;
            ushort index;
            index = telegram[2];
            E_ISDUANSWER_t answer = (E_ISDUANSWER_t)telegram[3];
            byte errorCode = 0;
            byte additionalErrorCode = 0;

            // A positive read whose length equals the overhead and whose overhead is above 5
            // decrements the shared field, so one data byte is returned. For example, overhead 6
            // and length 6 become overhead 5, which copies one byte from index 4. The reduced
            // value stays for later answers.
            if ((answer == E_ISDUANSWER_t.READPOSITIVE) && (_ISDUGetTelegramAdditionalBytes == aditional_bytes) && (_ISDUGetTelegramAdditionalBytes > 5))
                _ISDUGetTelegramAdditionalBytes--;

            byte[] answerData = new byte[aditional_bytes - _ISDUGetTelegramAdditionalBytes];

            if ((answer == E_ISDUANSWER_t.READPOSITIVE) || (answer == E_ISDUANSWER_t.WRTIEPOSITIVE))
                Array.Copy(telegram, _ISDUGetTelegramAdditionalBytes - 1, answerData, 0, answerData.Length);
            else if ((answer == E_ISDUANSWER_t.READNEGATIVE) || (answer == E_ISDUANSWER_t.WRITENEGATIVE))
            {
                errorCode = telegram[_ISDUGetTelegramAdditionalBytes - 1];
                additionalErrorCode = telegram[_ISDUGetTelegramAdditionalBytes];
                answerData = null;
            }
            if (_isduReadAnswerCallback != null)
            {
                _isduReadAnswerCallback(index, answer, errorCode, additionalErrorCode, answerData);
            }
            else
            {
                _isduMutex.WaitOne();
                _ISDU_answer.Add(new ISDU_answer_t(index, answer, errorCode, additionalErrorCode, answerData));
                _isduMutex.ReleaseMutex();
            }

        }

        /// <summary>
        /// Applies a SetConfigParameter answer for a port. If a port switch was pending, it raises
        /// the operate, OD, PD and DU start flags and clears the pending switch, so the next status
        /// telegram carries them. This runs under _controlBytesMutex, the same lock
        /// _assembleStatTelegram holds while it reads and clears those flags.
        /// </summary>
        private void _processSetCNFTelegram(ushort port)
        {
            _controlBytesMutex.WaitOne();
            if (_switchPort[port])
            {
                _controlFlags.operatePort[port] = true;
                _controlFlags.odStartPort[port] = true;
                _controlFlags.pdStartPort[port] = true;
                _controlFlags.duStartPort[port] = true;
                _switchPort[port] = false;
            }
            _controlBytesMutex.ReleaseMutex();
        }

        private void _parseReceivedInterleavedAnswer()
        {

            // Plain status answers carry no interleave slice and are ignored here.
            if (((byte)(_commBuffer.answerBuffer[0] & ~0x80) != (byte)E_FNCID_t.E_FNCID_STAT))
            {
                // While sending, byte 2 holds the slice counter in its low 7 bits with bit 7
                // clear, as the master's acknowledgement. Only an acknowledgement of the current
                // slice advances cnt, and a mismatch leaves the state as it is.
                if (_interleaveRequestBuffer.e_interleave_buff_state == E_INTERLEAVE_BUFF_STATE_t.SENDING)
                {
                    if (((_commBuffer.answerBuffer[2] & 0x80) == 0) &&
                        ((_commBuffer.answerBuffer[2] & ~0x80) == _interleaveRequestBuffer.cnt))
                    {
                        _interleaveRequestBuffer.cnt++;
                        // After the last request slice, cnt restarts at 0 to count answer slices.
                        // With 3 slices, acknowledgements 0, 1 and 2 switch the buffer to
                        // RECEIVING.
                        if (_interleaveRequestBuffer.cnt >= _interleaveRequestBuffer.dataBuff.GetLength(0))
                        {
                            _interleaveRequestBuffer.e_interleave_buff_state = E_INTERLEAVE_BUFF_STATE_t.RECEIVING;
                            _interleaveRequestBuffer.cnt = 0;
                        }
                    }
                }
                else if (_interleaveRequestBuffer.e_interleave_buff_state == E_INTERLEAVE_BUFF_STATE_t.RECEIVING)
                {
                    // Answer slices have bit 7 set. In the 3-slice example they arrive as 0x80,
                    // 0x81 and 0x82. Each slice's payload starts at index 3, after function ID,
                    // length and counter, and is one byte shorter than request_length.
                    if (((_commBuffer.answerBuffer[2] & 0x80) != 0) &&
                        ((_commBuffer.answerBuffer[2] & ~0x80) == _interleaveRequestBuffer.cnt))
                    {
                        byte[] receivedData = new byte[_interleaveRequestBuffer.request_length - 1];
                        Array.Copy(_commBuffer.answerBuffer.ToArray(), 3, receivedData, 0, receivedData.Length);
                        _interleaveRequestBuffer.PutAnswer(receivedData);
                        _interleaveRequestBuffer.cnt++;
                        if (_interleaveRequestBuffer.cnt >= _interleaveRequestBuffer.dataBuff.GetLength(0))
                        {
                            _interleaveRequestBuffer.e_interleave_buff_state = E_INTERLEAVE_BUFF_STATE_t.ANSWER_RECEIVED;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores each port's two status bytes and its process-data input from a status answer.
        /// Status pairs start at offset + 2, and the input area follows all pairs. With 4 ports and
        /// no interleaving, the status bytes sit at 2 to 9 and a port with position 3, length 2 and
        /// iq_length 1 gets 3 bytes from index 13. Each port has its own try, so a failing port
        /// does not stop the rest.
        /// </summary>
        private void _processStatTelegram(bool interleaved = false)
        {
            ushort offset = 0;
            if (interleaved)
                offset = _interleaveRequestBuffer.request_length;
            for (ushort i = 0; i < _masterInfo.numOfPorts; i++)
            {
                try
                {
                    _statusBytesMutex.WaitOne();
                    try
                    {
                        // _b_new_statusBytes marks fresh data for readers that hold the same
                        // mutex, and the finally releases the mutex even if an index is out of
                        // range.
                        _statusBytes[i][0] = _commBuffer.answerBuffer[offset + 2 + (i * 2)];
                        _statusBytes[i][1] = _commBuffer.answerBuffer[offset + 3 + (i * 2)];
                        _b_new_statusBytes[i] = true;
                    }
                    finally
                    {
                        _statusBytesMutex.ReleaseMutex();
                    }
                    if (_statusCallback != null)
                    {
                        // The callback gets its own 2-byte copy rather than the shared
                        // _statusBytes row.
                        byte[] receivedStatus = new byte[2];
                        receivedStatus[0] = _commBuffer.answerBuffer[offset + 2 + (i * 2)];
                        receivedStatus[1] = _commBuffer.answerBuffer[offset + 3 + (i * 2)];
                        _statusCallback(i, receivedStatus);
                    }
                    // Ports with neither process-data bytes nor IQ bytes configured skip the copy.
                    if (_pdstreams.pdInsettings[i].length != 0 || _pdstreams.pdInsettings[i].iq_length>0)
                    {

                        try
                        {
                            _processDataMutex.WaitOne();
                            try
                            {
                                Array.Copy(_commBuffer.answerBuffer.ToArray(),
                                        offset + 2 + _masterInfo.numOfPorts * 2 + _pdstreams.pdInsettings[i].position,
                                        _processDataIn[i], 0, _pdstreams.pdInsettings[i].length + _pdstreams.pdInsettings[i].iq_length);
                            }
                            catch
                            {

                            }
                            _processDataMutex.ReleaseMutex();

                            if (_pdinCallback != null)
                            {
                                // The callback gets only the process-data length without the IQ
                                // bytes. Bit 0x10 of the port's first status byte marks the data
                                // as invalid.
                                byte[] fetchedPD = new byte[_pdstreams.pdInsettings[i].length];
                                bool pdValid;
                                if ((_commBuffer.answerBuffer[offset + 2 + (i * 2)] & 0x10) != 0)
                                    pdValid = false;
                                else
                                    pdValid = true;
                                Array.Copy(_commBuffer.answerBuffer.ToArray(),
                                        offset + 2 + _masterInfo.numOfPorts * 2 + _pdstreams.pdInsettings[i].position,
                                        fetchedPD, 0, _pdstreams.pdInsettings[i].length);
                                _pdinCallback(i, pdValid, fetchedPD);
                            }
                        }
                        catch
                        {
                                                        
                        }
                    }
                }
                catch
                {
                }
            }

            // For one specific master product name, the byte just before the checksum holds the
            // pending PHY event count. answerBuffer[1] is the telegram length, so a length of 20
            // reads index 18 with the checksum at 19.
            if (_masterInfo.productName == "LTC DC2228A")
            {
                if (_masterPhyEventNumberCallback != null)
                    _masterPhyEventNumberCallback(_commBuffer.answerBuffer[_commBuffer.answerBuffer[1]-2]);
                else
                {
                    _numberOfPhyEventsBuffer.WaitOne();
                    _numberOfMasterPHYEvents = _commBuffer.answerBuffer[_commBuffer.answerBuffer[1] - 2];
                    _numberOfPhyEventsBuffer.ReleaseMutex();
                }
            }      
        }

        /// <summary>
        /// Body of the background sending thread. It keeps running until a lost connection or a
        /// pause clears one of its two flags. _missedTelegrams counts consecutive failed exchanges.
        /// While it is nonzero, the previous telegram and request are sent again instead of
        /// building new ones. Once it exceeds MAXLOSTTELEGRAMS, the connection-lost callback runs
        /// and sending stops.
        /// </summary>
        private void _telegramSendingThread()
        {
            Request_t communication_request = null;
            byte[] telegram = null;
            _missedTelegrams = 0; 
            while (_telegramSending && _isOperating)
            {
                if (_missedTelegrams == 0)
                    communication_request = null;
                if(_missedTelegrams>MAXLOSTTELEGRAMS)
                {
                    if (_connectionLostCallback != null)
                        _connectionLostCallback();
                    _telegramSending = false;
                }
                else
                {
                    if (_missedTelegrams == 0)
                    {
                        _bufferMutex.WaitOne();
                        // Without interleaving, a queued command replaces the status telegram for
                        // that cycle. Status and process data only go out when the command queue
                        // is empty.
                        if (!_masterInfo.interleave)
                        {
                            if (_commBuffer.commandBuffer.Count > 0)
                            {
                                communication_request = _commBuffer.commandBuffer[0];
                                telegram = _commBuffer.commandBuffer[0].Telegram;
                                _commBuffer.commandBuffer.RemoveAt(0);
                            }
                            else
                                telegram = _assembleStatTelegram();
                        }
                        else //Interleave
                        {
                            // With interleaving, every cycle sends a status telegram. A queued
                            // command is moved into the interleave buffer only when that buffer is
                            // IDLE, so only one request is in progress at a time.
                            byte[] actinterleavedtelegram = new byte[0];
                            byte[] actIOtelegram = _assembleStatTelegram();

                            if (_interleaveRequestBuffer.e_interleave_buff_state == E_INTERLEAVE_BUFF_STATE_t.IDLE)
                            {
                                if (_commBuffer.commandBuffer.Count > 0)
                                {
                                    byte[] res_telegram = _commBuffer.commandBuffer[0].Telegram;
                                    _commBuffer.commandBuffer.RemoveAt(0);
                                    if (!_interleaveRequestBuffer.NewRequest(res_telegram))
                                        throw new ApplicationException("Interleave request buffer error.");
                                }
                            }
                            if (_interleaveRequestBuffer.e_interleave_buff_state == E_INTERLEAVE_BUFF_STATE_t.IDLE)
                            {
                                // Even with nothing to interleave, the high bit is set and a
                                // zero-filled slice of request_length bytes is sent. The frame
                                // layout therefore always matches the request_length offset used
                                // by _processStatTelegram.
                                actIOtelegram[0] |= 0x80;
                                actinterleavedtelegram = new byte[_interleaveRequestBuffer.request_length];
                                for (int i = 0; i < _interleaveRequestBuffer.request_length; i++)
                                {
                                    actinterleavedtelegram[i] = 0;
                                }
                            }
                            else if (_interleaveRequestBuffer.e_interleave_buff_state == E_INTERLEAVE_BUFF_STATE_t.SENDING)
                            {
                                actinterleavedtelegram = _interleaveRequestBuffer.GetNextTelegram();
                                // While a request is in progress, the frame uses the request's
                                // function ID with bit 0x80, and the slice comes from the buffer's
                                // next telegram.
                                actIOtelegram[0] = (byte)((byte)_interleaveRequestBuffer.e_fncid | 0x80);
                            }
                            else if (_interleaveRequestBuffer.e_interleave_buff_state == E_INTERLEAVE_BUFF_STATE_t.RECEIVING)
                            {
                                actinterleavedtelegram = _interleaveRequestBuffer.GetNextTelegram();
                                actIOtelegram[0] = (byte)((byte)_interleaveRequestBuffer.e_fncid | 0x80);
                            }
                            // Merges both parts into one frame. For example, a 13-byte IO telegram
                            // with a 6-byte slice gives 19 bytes: function ID at 0, length 19 at
                            // 1, the slice at 2 to 7, the IO payload without its old checksum at 8
                            // to 17, and a new checksum at 18.
                            telegram = new byte[(actIOtelegram.Length + actinterleavedtelegram.Length)];
                            Array.Copy(actinterleavedtelegram, 0, telegram, 2, actinterleavedtelegram.Length);
                            Array.Copy(actIOtelegram, 2, telegram, 2 + actinterleavedtelegram.Length, actIOtelegram.Length - 2 - 1);
                            telegram[0] = actIOtelegram[0];
                            telegram[1] = (byte)telegram.Length;

                            _addChecksumByte(telegram, (ushort)telegram.Length);
                        }

                        _bufferMutex.ReleaseMutex();
                    }
                    else if (_comInterface == E_COMINTERFACE_t.USB_CAN_PLUS)
                    {
                        // After a missed exchange on this interface, the thread waits a second
                        // before sending again.
                        Thread.Sleep(1000);
                    }

                    // Cyclic mode makes a single attempt with no inner retries, so retries come
                    // from the outer miss counter instead. A request waiting on its answer is
                    // signalled before the answer is parsed.
                    if (_sendTelegramSynchron(telegram, (ushort)telegram.Length, _cycleTime, false, true))
                    {
                        _missedTelegrams = 0; 
                        if (communication_request != null)
                        {
                            if (communication_request.IsAwaited)
                                communication_request.Set();
                        }
                        _completeTelegramReceived();
                    }
                    else
                    {
                        _missedTelegrams++; 
                    }

                }
            }
        }
        
        /// <summary>
        /// Clearing _isOperating ends the sending loop, and Join waits at most one second for the
        /// thread to finish.
        /// </summary>
        private void _pauseTelegramSendingThread()
        {
            _isOperating = false;
            _backgroundWorkerTelegramSending.Join(1000);                        
        }

        /// <summary>
        /// Starts a new sending thread only when none is marked operating. It returns false if one
        /// already is.
        /// </summary>
        private bool _continueTelegramSendingThread()
        {
            if(!_isOperating)
            {
                _isOperating = true;
                _backgroundWorkerTelegramSending = new Thread(_telegramSendingThread);
                _backgroundWorkerTelegramSending.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whether any port's data storage is downloading. Cyclic SPI exchanges use this to
        /// wait longer for answers.
        /// </summary>
        private bool _isEEPROMoperationInProgress()
        {
            bool eepromOperationInProgress = false;
            for (int i = 0; i < MasterInfo.numOfPorts; i++)
            {
                if (DataStorage[i].IsDownloading)
                    eepromOperationInProgress = true;
            }
            return eepromOperationInProgress;
        }
        /// <summary>
        /// Builds the cyclic status telegram. It holds the function ID, a length, two control bytes
        /// per port, process-data output and a checksum. The length is 3 plus 2 bytes per port plus
        /// the PD output size. With 4 ports and 10 PD bytes that is 21, so control bytes sit at 2
        /// to 9, PD at 10 to 19 and the checksum at 20. Above 255 bytes, a long header adds 2
        /// bytes: marker 0x01 in byte 1 and the big-endian length in bytes 2 to 3.
        /// </summary>
        private byte[] _assembleStatTelegram()
        {
            ushort totalLength = (ushort)(3 + _masterInfo.numOfPorts * 2 + (!_masterInfo.interleave ? _pdstreams.PDOutStreamLength : _masterInfo.numOfPorts * _masterInfo.PDSlicesLength));
            bool longFormat;
            if (totalLength > 255)
            {
                totalLength +=2;
                longFormat = true;
            }
            else
                longFormat = false;

            byte[] telegram = new byte[totalLength];
            byte[] uCoa = new byte[1];
            BitArray coa = new BitArray(8);

            ushort offsetFromBeginning;
            telegram[0] = (byte)E_FNCID_t.E_FNCID_STAT;

            if (longFormat)
            {
                telegram[1] = 0x01;
                telegram[2] = (byte)(totalLength >> 8);
                telegram[3] = (byte)(totalLength);
                offsetFromBeginning = 4;
            }
            else
            {
                telegram[1] = (byte)totalLength;
                offsetFromBeginning = 2;
            }

            _controlBytesMutex.WaitOne();
            for (ushort i = 0; i < _masterInfo.numOfPorts; i++)
            {
                // Control flags to telegram
                coa[7] = _controlFlags.operatePort[i];
                // BitArray index k becomes bit k of the byte, so operate maps to 0x80,
                // start-to-operate to 0x40, down to PD-out-invalid at 0x04, and bits 0 to 1 stay
                // clear.
                coa[6] = _controlFlags.startToOperatePort[i];
                coa[5] = _controlFlags.dsDeletePort[i];
                coa[4] = _controlFlags.eventAckPort[i];
                coa[3] = _controlFlags.pdOutValidPort[i];
                coa[2] = _controlFlags.pdOutInvalidPort[i];
                coa[1] = false;
                coa[0] = false;
                uCoa = _bitArray2ByteArray(coa);
                telegram[offsetFromBeginning + i * 2]  = uCoa[0];

                coa[7] = _controlFlags.odStartPort[i];
                coa[6] = _controlFlags.odStopPort[i];
                coa[5] = _controlFlags.duStartPort[i];
                coa[4] = _controlFlags.duStopPort[i];
                coa[3] = _controlFlags.pdStartPort[i];
                coa[2] = _controlFlags.pdStopPort[i];
                coa[1] = false;
                coa[0] = false;
                uCoa = _bitArray2ByteArray(coa);
                telegram[offsetFromBeginning + 1 + i * 2] = uCoa[0];
            }
            // Flags are cleared under the same lock they were copied under, so each raised flag
            // goes out in exactly one telegram. A flag set by _processSetCNFTelegram cannot slip
            // in between the copy and the clear.
            _controlFlags.Clear();
            _controlBytesMutex.ReleaseMutex();

            //PD out to telegram
            for (ushort i = 0; i < _pdstreams.PDOutStreamLength; i++)
            {
                telegram[offsetFromBeginning + _masterInfo.numOfPorts * 2 + i] = _pdstreams.GetPDOutStream(i);
            }

            // The checksum slot is still zero here, which _addChecksumByte relies on.
            _addChecksumByte(telegram, totalLength);

            return telegram;
        }

        /// <summary>
        /// Packs bits least-significant first: index i goes to bit i % 8 of byte i / 8, and a count
        /// that is not a multiple of 8 rounds up one byte. For example, only indices 7 and 6 set
        /// gives 0xC0.
        /// </summary>
        private byte[] _bitArray2ByteArray(BitArray bits)
        {
            int numBytes = bits.Count / 8;
            if (bits.Count % 8 != 0) numBytes++;

            byte[] bytes = new byte[numBytes];
            int byteIndex = 0, bitIndex = 0;

            for (int i = 0; i < bits.Count; i++)
            {
                if (bits[i]) bytes[byteIndex] |= (byte)(1 << bitIndex);

                bitIndex++;
                if (bitIndex == 8)
                {
                    bitIndex = 0;
                    byteIndex++;
                }
            }

            return bytes;
        }

        /// <summary>
        /// XORs every byte of the array, including the target slot, so that slot must be zero
        /// beforehand. For example, 0x10, 0x03, 0x00 writes 0x13 into the last byte.
        /// </summary>
        private void _addChecksumByte(byte[] telegram, ushort telegramLength)
        {
            byte checksum = 0;
            foreach (byte b in telegram)
            {
                checksum = (byte)(checksum ^ b);
            }

            telegram[telegramLength - 1] = checksum;
        }

        //This is a synchron method
        private bool _sendTelegramSynchron(byte[] telegram, ushort telegramLength, uint waitingForTheAnswerTimeout, bool useTheTimeoutForSPI, bool cyclicCommunication, ushort max_retry = 6)
        {
            // With the default max_retry of 6 the loop makes up to 7 attempts, because the
            // post-increment test passes for cnt 0 through 5. It stops early on a valid answer, on
            // an abort answer, or after the first attempt in cyclic mode.
            bool receivedTelegramIsOK = false;
            ushort cnt = 0;
            bool b_abort = false;

            do
            {
                if (cnt > 0)
                {
                    Thread.Sleep((int)_WaitBeforeResendAsyncTelegram_ms);
                }
                
                // The incoming buffer is cleared before every send, so the isAnswerReceived check
                // below refers only to this attempt.
                _bufferMutex.WaitOne();
                //Clear the receive buffer
                _commBuffer.clearIncomingBuffer();
                _bufferMutex.ReleaseMutex();

                switch (_comInterface)
                {
                    case E_COMINTERFACE_t.TCPIP:
                        {
                            try
                            {
                                // Non-cyclic TCP polls for the answer until the timeout. Cyclic
                                // TCP sleeps one cycle and reads once. Any exception stops cyclic
                                // sending and returns false without further retries.
                                _Socket.Send(telegram);
                                if (!cyclicCommunication)
                                    _waitForTheAnswer(waitingForTheAnswerTimeout);
                                else
                                {
                                    Thread.Sleep(_cycleTime);
                                    _receiveDataFromSocket();
                                }
                            }
                            catch
                            {
                                _telegramSending = false;
                                return false;
                            }
                            break;
                        }

                    case E_COMINTERFACE_t.AARDVARK:
                        {
                            // After sending, the wait is the fixed SPI delay, the caller's timeout
                            // when useTheTimeoutForSPI is set, or one cycle in cyclic mode. In
                            // cyclic mode a running data-storage download stretches the wait. With
                            // cycle 10 ms and an EEPROM timeout of 50 ms, the extra sleep is 40
                            // ms.
                            if (!_masterInfo.interleave)
                            {
                                _sendTelegramAARDVARK(telegram);

                                if (!cyclicCommunication)
                                {
                                    if (!useTheTimeoutForSPI)
                                        Thread.Sleep((int)_spiWaitBeforeReadTheAnswer_ms);
                                    else
                                        Thread.Sleep((int)waitingForTheAnswerTimeout);
                                }
                                else
                                {
                                    Thread.Sleep(_cycleTime);
                                    if (_isEEPROMoperationInProgress())
                                        if (_spiAnswerTimeout_EEPROMInProgress_ms > _cycleTime)
                                            Thread.Sleep(_spiAnswerTimeout_EEPROMInProgress_ms - _cycleTime);
                                }
                                _receiveAnswerAARDVARK();
                            }
                            else
                            {
                                _interleaveAsyncExchangeAARDVARK(telegram);
                            }
                            break;
                        }
                        
                    case E_COMINTERFACE_t.USB_CAN_PLUS:
                        {
                            _USBCANPlusSendTelegram(telegram);

                            uint receiveAnswerTime = 0;
                            // The receive call returns how long the answer took, and cyclic mode
                            // sleeps the rest of the cycle. A 20 ms cycle with an answer after 8
                            // ms sleeps 12 ms.
                            receiveAnswerTime = _USBCANPlusReceiveAnswer(waitingForTheAnswerTimeout);
                            if (cyclicCommunication && (_cycleTime > receiveAnswerTime))
                                Thread.Sleep(_cycleTime - (int)receiveAnswerTime);
                            break;
                        }

                    case E_COMINTERFACE_t.USB_FTDI_USB_SPI:
                        {
                            _FTDIUSBSPISendTelegram(telegram);

                            if (!cyclicCommunication)
                            {
                                if (!useTheTimeoutForSPI)
                                    Thread.Sleep((int)_spiWaitBeforeReadTheAnswer_ms);
                                else
                                    Thread.Sleep((int)waitingForTheAnswerTimeout);
                            }
                            else
                            {
                                Thread.Sleep(_cycleTime);
                                if (_isEEPROMoperationInProgress())
                                    if (_spiAnswerTimeout_EEPROMInProgress_ms > _cycleTime)
                                        Thread.Sleep(_spiAnswerTimeout_EEPROMInProgress_ms - _cycleTime);
                            }
                            _FTDIUSBSPIReceiveTelegram();
                            break;
                        }

                    case E_COMINTERFACE_t.SERIALPORT:
                        {
                            try
                            {
                                // A failed write stops cyclic sending and returns at once. An
                                // exception also stops it but falls through to the answer check.
                                if (!_serialPortWrite(telegram, telegram.Length))
                                {
                                    _telegramSending = false;
                                    return false;
                                }
                                if (!cyclicCommunication)
                                    _waitForTheAnswer(waitingForTheAnswerTimeout);
                                else
                                    Thread.Sleep(_cycleTime);
                            }
                            catch
                            {
                                _telegramSending = false;
                            }
                            break;
                        }

                    case E_COMINTERFACE_t.PEAK_PCAN_USB:
                        {
                            _PEAKCANSendTelegram(telegram);

                            uint receiveAnswerTime = 0;
                            receiveAnswerTime = _PEAKCANReceiveAnswer(waitingForTheAnswerTimeout);
                            if (cyclicCommunication && (_cycleTime > receiveAnswerTime))
                                Thread.Sleep(_cycleTime - (int)receiveAnswerTime);
                            break;
                        }
                }

                if (_commBuffer.isAnswerReceived)
                {
                    // On TCP with 0 or 8 ports, any received answer is accepted without checksum
                    // or function ID checks.
                    if (((_masterInfo.numOfPorts == 8) || (_masterInfo.numOfPorts == 0)) && (_comInterface == E_COMINTERFACE_t.TCPIP)) //IOLM
                    {
                        receivedTelegramIsOK = true;
                    }
                    else
                    {
                        // Otherwise the answer must pass the checksum and echo the sent function
                        // ID. A rejected answer that is an error telegram with code 0x01 in byte 2
                        // ends the retries.
                        receivedTelegramIsOK = _commBuffer.crcCheck() && _commBuffer.fncidCheck(telegram[0]);
                        if ((receivedTelegramIsOK == false) && (_commBuffer.answerBuffer.Count >= 3))
                        {
                            if (_commBuffer.answerBuffer[0] == (byte)E_FNCID_t.E_IOLMA_GWA_FNCID_ERROR && _commBuffer.answerBuffer[2] == 0x01) // FL BUS ERR
                                b_abort = true;
                        }
                    }
                }
                else
                {
                    receivedTelegramIsOK = false;
                }
                if (cyclicCommunication || receivedTelegramIsOK || b_abort)
                    break;
            }
            while (cnt++ < max_retry);
            return receivedTelegramIsOK;
        }


        /// <summary>
        /// Polls every 10 ms until an answer arrives or the elapsed count reaches the timeout. A 25
        /// ms timeout allows three polls, at 0, 10 and 20. On TCP each pass also reads the socket,
        /// because the answer flag is only set by those reads.
        /// </summary>
        private void _waitForTheAnswer(uint timeout)
        {
            uint elapsedTimeForAwaiting = 0;
            while ((!_commBuffer.isAnswerReceived) && (elapsedTimeForAwaiting < timeout))
            {
                Thread.Sleep(10);
                elapsedTimeForAwaiting += 10;
                if (_comInterface == E_COMINTERFACE_t.TCPIP)
                {
                    _receiveDataFromSocket();
                }
            }
        }

        /// <summary>
        /// Plain XOR over all bytes. Callers leave the final slot zero, so the result covers the
        /// other bytes only.
        /// </summary>
        private byte _calculateCheckSum(byte[] bytes)
        {
            byte chksm = 0;

            for (int i = 0; i < bytes.Length; i++)
            {
                chksm ^= bytes[i];
            }
            return chksm;
        }

        /// <summary>
        /// Answers a process-data output request. The payload is the raw data without its first
        /// byte and its trailing byte, and it is handed to _setPDOutUDP. The 3-byte reply echoes
        /// the first byte, carries the result byte from _setPDOutUDP and ends with a checksum.
        /// </summary>
        private byte[] _processDataOutTelegram(byte[] rawdata, byte portNumber)
        {
            byte[] processdata = new byte[rawdata.Length - 2];
            byte[] processdataoutanswer = new byte[3];

            Array.Copy(rawdata, 1, processdata, 0, rawdata.Length - 2);
            _setPDOutUDP(portNumber, processdata, out processdataoutanswer[1]);
            processdataoutanswer[0] = rawdata[0];
            processdataoutanswer[2] = _calculateCheckSum(processdataoutanswer);

            return processdataoutanswer;
        }

        /// <summary>
        /// Answers a process-data input request. With no errors, the reply is the echoed first
        /// byte, the port's configured input bytes, a zero error byte and a checksum, so 5 bytes
        /// for a length of 2. With errors, it is only echo, error byte and checksum.
        /// </summary>
        private byte[] _processDataInTelegram(byte[] rawdata, byte portNumber)
        {

            byte errors = _createErrorByte(portNumber, false);
            byte[] processdatainanswer;

            if (errors == 0)
            {
                processdatainanswer = new byte[_pdstreams.pdInsettings[portNumber].length + 3];
                processdatainanswer[0] = rawdata[0];
                Array.Copy(_processDataIn[portNumber], 0, processdatainanswer, 1, _pdstreams.pdInsettings[portNumber].length);
                processdatainanswer[_pdstreams.pdInsettings[portNumber].length + 1] = errors;
                processdatainanswer[_pdstreams.pdInsettings[portNumber].length + 2] = _calculateCheckSum(processdatainanswer);
            }
            else
            {
                processdatainanswer = new byte[3];
                processdatainanswer[0] = rawdata[0];
                processdatainanswer[1] = errors;
                processdatainanswer[2] = _calculateCheckSum(processdatainanswer);
            }
            return processdatainanswer;
        }

        /// <summary>
        /// Three-byte reply: echoed first byte, the master state byte and a checksum.
        /// </summary>
        private byte[] _masterInfoTelegram(byte[] rawdata)
        {
            byte[] masterinfoanswer = new byte[3];

            masterinfoanswer[0] = rawdata[0];
            masterinfoanswer[1] = _masterInfoByte();
            masterinfoanswer[2] = _calculateCheckSum(masterinfoanswer);
            return masterinfoanswer;
        }

        /// <summary>
        /// The state byte is 1 while operating and 0 otherwise.
        /// </summary>
        private byte _masterInfoByte()
        {
            if (!IsOperating)
                return 0;
            else
                return 0x0001;
        }

        /// <summary>
        /// Top three bits as a command number, for example 0xA4 gives 0xA0 &gt;&gt; 5 = 5.
        /// </summary>
        private byte _getInputCommand(byte data)
        {
            return (byte)((data & 0xE0) >> 5);
        }

        /// <summary>
        /// Bits 1 to 4 minus one as a zero-based port, for example 0x06 gives 3 - 1 = 2. A field
        /// value of 0 wraps to 255.
        /// </summary>
        private byte _getPortNumber(byte data)
        {
            return (byte)(((data & 0x1E) >> 1) - 1);
        }
    }
}
