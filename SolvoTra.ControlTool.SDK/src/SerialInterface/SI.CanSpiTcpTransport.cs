using System;
using System.Linq;
using System.Threading;
using System.Management;
using SolvoTra.SerialInterface.Modules;
using SolvoTra.Peak.Can.Basic;
using SolvoTra.VSCom.CanApi;
using System.Net.Sockets;


//This library handles the serial communication with the module

namespace SolvoTra.SerialInterface
{
    public partial class SI
    {
        /// <summary>
        /// This function reads the answer from the CAN
        /// </summary>
        /// <returns>Time used to receive everything</returns>
        private uint _USBCANPlusReceiveAnswer(uint timeout)
        {
            VSCAN_MSG[] RXmessage = new VSCAN_MSG[1];
            RXmessage[0].Data = new Byte[CAN_PAYLOAD_LENGTH];

            uint numOfMessagesReceived = 0;
            uint timeSpend = 0; //msec

            //Receive the first answer
            do
            {
                // Each poll is counted as 2 ms whatever the real sleep and read time, so the
                // measured time is only approximate.
                System.Threading.Thread.Sleep(2);
                timeSpend += 2;
                _canDevice.Read(ref RXmessage, 1, ref numOfMessagesReceived);
            } while (numOfMessagesReceived == 0 && timeSpend < timeout);

            //Received the header answer
            if(numOfMessagesReceived > 0)
            {
                for (byte i = 0; i < RXmessage[0].Size; ++i)
                {
                    _commBuffer.answerBuffer.Add(RXmessage[0].Data[i]);
                }

                //Check if the device supports multiframe and note how much messages are expected for an answer
                uint numOfFragmentReceivedNeeded = 0;
                UInt16 numOfBytesNeeded = 0;
                // With fewer than 2 bytes no length can be read, so the needed length stays 0 and
                // the single frame counts as a full answer.
                if (_commBuffer.answerBuffer.Count > 1)
                {
                    //CP
                    if(_commBuffer.answerBuffer[1] > 1)
                    {
                        // A length byte above 1 is the whole answer length in bytes, header
                        // included.
                        numOfBytesNeeded = _commBuffer.answerBuffer[1];
                    }
                    else
                    {
                        if (_commBuffer.answerBuffer.Count > 3)
                        {
                            // Length byte 1 of 0 or 1 means the real length follows as a
                            // big-endian 16-bit value in bytes 2 and 3, e.g. 0x01 0x2C gives 300
                            // bytes.
                            numOfBytesNeeded = Convert.ToUInt16(_commBuffer.answerBuffer[2] * 256 + _commBuffer.answerBuffer[3]);
                        }
                    }


                    // Ceiling division by 8 because VSCAN frames carry 8 payload bytes with no
                    // index byte; 300 bytes need 38 frames, 20 bytes need 3.
                    numOfFragmentReceivedNeeded = Convert.ToUInt32((numOfBytesNeeded + CAN_PAYLOAD_LENGTH - 1) / CAN_PAYLOAD_LENGTH);
                }

                //Check if multiframe-support is enabled
                if (numOfFragmentReceivedNeeded > 1)
                {
                    // One frame was already read for the header, so the array and the read count
                    // cover only the remaining frames.
                    RXmessage = new VSCAN_MSG[numOfFragmentReceivedNeeded - 1]; //Receive already 1 from above so reduce the number here

                    uint numOfFragmentReceived = 1; //the fragment received above
                    do
                    {
                        System.Threading.Thread.Sleep(2);
                        timeSpend += 2;
                        // A read may return fewer frames than asked; each loop adds only what
                        // arrived, so the count keeps rising until all frames are in or the
                        // timeout passes.
                        _canDevice.Read(ref RXmessage, numOfFragmentReceivedNeeded - 1, ref numOfMessagesReceived);

                        for (UInt16 i = 0; i < numOfMessagesReceived; ++i)
                        {
                            for (byte j = 0; j < RXmessage[i].Size; ++j)
                            {
                                _commBuffer.answerBuffer.Add(RXmessage[i].Data[j]);
                            }
                        }

                        numOfFragmentReceived += numOfMessagesReceived;

                    } while (numOfFragmentReceived < numOfFragmentReceivedNeeded && timeSpend < timeout);
                }
                
                //Check that all the datas are received
                if (_commBuffer.answerBuffer.Count >= numOfBytesNeeded)
                {
                    _commBuffer.isAnswerReceived = true;
                }
            }
            else
            {
                numOfMessagesReceived = 0;
            }

            return timeSpend;
        }


        /// <summary>
        /// This function sends a telegram on the CAN
        /// </summary>
        private void _PEAKCANSendTelegram(byte[] telegram)
        {
            
            //Send the data in many CAN-telegram
            for (uint i = 0; i < (telegram.Length + 7 - 1) / 7; i++)
            {
                TPCANMsg RXmessage = new TPCANMsg();
                // The last frame takes the remainder: a 20-byte telegram goes out as 7, 7 and 6
                // data bytes.
                Byte numOfByte = Convert.ToByte((telegram.Length - i * 7) >= 7 ? 7 : (telegram.Length - i * 7));

                //Create telegram
                RXmessage.ID = CAN_TELEGRAM_REQUEST_ID;
                // One more than the data bytes to count the leading fragment index.
                RXmessage.LEN = Convert.ToByte(numOfByte + 1);
                RXmessage.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;
                RXmessage.DATA = new Byte[8];
                // The index wraps after 255 frames, so telegrams longer than 1785 bytes repeat
                // index values.
                RXmessage.DATA[0] = unchecked((byte)i);
                for (UInt16 j = 0; j < numOfByte; j++)
                {
                    RXmessage.DATA[j + 1] = telegram[i * 7 + j];
                }

                //Send it
                PCANBasic.Write(m_PcanHandle, ref RXmessage);
            }
        }


        /// <summary>
        /// This function reads the answer from the CAN
        /// </summary>
        /// <returns>Time used to receive everything</returns>
        private uint _PEAKCANReceiveAnswer(uint timeout)
        {

            TPCANMsg[] RXmessage = new TPCANMsg[1]; //empty-packet for checking if new packet is waiting
            uint timeSpend = 0; //msec
            TPCANTimestamp lpTimestamp;

            TPCANStatus result;

            //Receive the first answer
            do
            {
                System.Threading.Thread.Sleep(2);
                timeSpend += 2;
                result = PCANBasic.Read(m_PcanHandle, out RXmessage[0], out lpTimestamp);

            } while (result == TPCANStatus.PCAN_ERROR_QRCVEMPTY && timeSpend < timeout);

            //Received the header answer
            if (result == TPCANStatus.PCAN_ERROR_OK)
            {
                // Starts at 1 because byte 0 is the fragment index the sender puts in front of
                // each frame.
                for (byte i = 1; i < RXmessage[0].LEN; ++i) //the first byte is the fragment index, not data
                {
                    _commBuffer.answerBuffer.Add(RXmessage[0].DATA[i]);
                }

                //Check if the device supports multiframe and note how much messages are expected for an answer
                uint numOfFragmentReceivedNeeded = 0;
                UInt16 numOfBytesNeeded = 0;
                if (_commBuffer.answerBuffer.Count > 1)
                {
                    //CP
                    if (_commBuffer.answerBuffer[1] > 1)
                    {
                        numOfBytesNeeded = _commBuffer.answerBuffer[1];
                    }
                    else
                    {
                        if (_commBuffer.answerBuffer.Count > 3)
                        {
                            numOfBytesNeeded = Convert.ToUInt16(_commBuffer.answerBuffer[2] * 256 + _commBuffer.answerBuffer[3]);
                        }
                    }


                    // PEAK frames carry 7 payload bytes after the index byte, so the divisor is 7;
                    // 20 bytes need 3 frames.
                    numOfFragmentReceivedNeeded = Convert.ToUInt32((numOfBytesNeeded + 7 - 1) / 7);
                }

                //Check if multiframe-support is enabled
                if (numOfFragmentReceivedNeeded > 1)
                {
                    RXmessage = new TPCANMsg[numOfFragmentReceivedNeeded - 1]; //Receive already 1 from above so reduce the number here

                    uint numOfFragmentReceived = 1; //the fragment received above
                    do
                    {
                        System.Threading.Thread.Sleep(2);
                        timeSpend += 2;
                        // The slot index advances only after a good read, so an empty read retries
                        // the same slot.
                        result = PCANBasic.Read(m_PcanHandle, out RXmessage[numOfFragmentReceived - 1], out lpTimestamp);

                        if (result == TPCANStatus.PCAN_ERROR_OK)
                        {
                            for (byte j = 1; j < RXmessage[numOfFragmentReceived - 1].LEN; ++j) //the first byte is the fragment index, not data
                            {
                                _commBuffer.answerBuffer.Add(RXmessage[numOfFragmentReceived - 1].DATA[j]);
                            }

                            numOfFragmentReceived++;
                        }

                    } while (numOfFragmentReceived < numOfFragmentReceivedNeeded && timeSpend < timeout);
                }

                //Check that all the datas are received
                if (_commBuffer.answerBuffer.Count >= numOfBytesNeeded)
                {
                    _commBuffer.isAnswerReceived = true;
                }
            }

            return timeSpend;
        }

        
        
        /// <summary>
        /// This function sends data to SPI
        /// </summary>
        private void _FTDIUSBSPISendTelegram(byte[] telegram)
        {
            //Write
            UInt32 numOfByteToTx = USB2PMB.PMB_STATUS;

            //Select CS
            // Chip select is raised and flushed before any data byte is queued, so the whole
            // telegram goes out in one select window.
            _RV18_port.SPI_CS0Enable();

            _RV18_port.PMB_Write();

            for (UInt32 i = 0; i < telegram.Length; ++i)
            {
                // Bytes are only queued here; the following PMB_Write sends them.
                _RV18_port.SPI_W_transaction_8(telegram[i]);
            }

            _RV18_port.PMB_Write();

            //Select CS
            // Chip select is dropped after the data is flushed, closing the telegram.
            _RV18_port.SPI_CS0Disable();

            _RV18_port.PMB_Write();
        }


        /// <summary>
        /// This function reads the answer from SPI
        /// </summary>
        private void _FTDIUSBSPIReceiveTelegram()
        {
            byte[] byteArr = new byte[UInt16.MaxValue];
            UInt32 numOfByteRxed = 0;
            UInt32 lengthOfAnswer = 0;

            uint numOfByteToRx = 0;

            //Read
            UInt32 numOfByteInRxBuf = USB2PMB.PMB_STATUS;

            //First receive - 2 bytes
            numOfByteToRx = 0;

            UInt16 timeSpend = 0; //ms

            // Reads and discards whatever is left in the receive buffer so old bytes do not mix
            // into this answer.
            _RV18_port.PMB_Read(byteArr, ref numOfByteRxed);

            _RV18_port.SPI_CS0Enable();

            _RV18_port.PMB_Write();

            while (numOfByteToRx < 2 && timeSpend < _spiTimeoutReadingTheAnswer_ms)
            {

                _RV18_port.SPI_R_transaction_8();

                _RV18_port.PMB_Write();

                _RV18_port.PMB_Read(byteArr, ref numOfByteRxed);

                // 0x55 is read as idle filler until the first real byte arrives; after that, every
                // byte is kept even if it is 0x55.
                if (byteArr[0] != 0x55 || numOfByteToRx > 0)
                {
                    _commBuffer.answerBuffer.Add(byteArr[0]);
                    numOfByteToRx++;
                }
                else
                {
                    // Only idle reads count toward the timeout, and each counts 3 ms whatever the
                    // real time taken.
                    timeSpend += 3; //3ms since shortest round-time on PMB module is 1.5ms
                }
            }

            // Byte 1 is read only when two bytes were gathered, that is when the loop ended before
            // the timeout.
            if (timeSpend < _spiTimeoutReadingTheAnswer_ms)
            {
                //Get length of answer
                lengthOfAnswer = _commBuffer.answerBuffer[1];
                // A length of 2 or less is the marker for a long answer whose 16-bit length sits
                // in the next two bytes.
                if(lengthOfAnswer <= 2)
                {
                    //Receive 2 more (if short telegram)
                    for (uint i = 0; i < 2U; i++)
                    {
                        _RV18_port.SPI_R_transaction_8();
                        numOfByteToRx++;
                    }

                    //Read
                    _RV18_port.PMB_Write();


                    //Read
                    _RV18_port.PMB_Read(byteArr, ref numOfByteRxed);

                    for (int i = 0; i < numOfByteRxed; i++)
                    {
                        _commBuffer.answerBuffer.Add(byteArr[i]);
                    }



                    // The two extra bytes hold the big-endian length, e.g. 0x01 0x00 gives 256.
                    lengthOfAnswer = byteArr[0];
                    lengthOfAnswer <<= 8;
                    lengthOfAnswer += byteArr[1];
                }

                //Receive the rest
                for (UInt32 i = numOfByteToRx; i < lengthOfAnswer; i++)
                {
                    _RV18_port.SPI_R_transaction_8();
                }


                //Read
                _RV18_port.PMB_Write();

                _RV18_port.PMB_Read(byteArr, ref numOfByteRxed);

                for (int i = 0; i < numOfByteRxed; i++)
                {
                    _commBuffer.answerBuffer.Add(byteArr[i]);
                }

                _commBuffer.isAnswerReceived = true;
            }

            // Chip select is always released, including after a timeout, so the next exchange
            // starts clean.
            _RV18_port.SPI_CS0Disable();

            //Read
            _RV18_port.PMB_Write();
        }

        /// <summary>
        /// TCP data receive function
        /// </summary>
        /// <param name="RXdata">Received Data</param>
        /// <param name="length">Length</param>
        private void _dataReceivedTCP(byte[] RXdata, int length)
        {
            Boolean receivedFull = false;
            //Put in the buffer
            for(int i = 0; i < length; ++i)
            {
                _commBuffer.answerBuffer.Add(RXdata[i]);
            }

            //Add up the length
            _commBuffer.numOfBytes += length;

            //Check that everything is received
            if (_commBuffer.answerBuffer.Count >= 2 &&
                _commBuffer.numOfBytes != 0)
            {
                // Same length rule as the CAN paths: byte 1 above 1 is the length, otherwise bytes
                // 2 and 3 give a big-endian 16-bit length.
                if ((_commBuffer.answerBuffer[1] > 1 && _commBuffer.answerBuffer.Count >= _commBuffer.answerBuffer[1]) ||
                    ((_commBuffer.answerBuffer[1] <= 1 && _commBuffer.answerBuffer.Count >= (_commBuffer.answerBuffer[2] * 256 + _commBuffer.answerBuffer[3]))))
                {
                    receivedFull = true;
                }
            }
            if(receivedFull)
                _commBuffer.isAnswerReceived = true;
        }

       

        /// <summary>
        /// Function for receiving the available data from the socket
        /// </summary>
        private void _receiveDataFromSocket()
        {
            if (_Socket.Connected)
            {
                try
                {
                    // Only bytes already waiting are read, so this call does not block when
                    // nothing has arrived.
                    if (_Socket.Available > 0)
                    {
                        int length = _Socket.Available;
                        byte[] RXdata = new byte[length];
                        _Socket.Receive(RXdata);
                        _dataReceivedTCP(RXdata, length);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
