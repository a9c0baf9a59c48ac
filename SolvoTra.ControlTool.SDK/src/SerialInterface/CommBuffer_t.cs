/*
 * Holds the bytes of one incoming answer and judges whether they form a complete telegram.
 * clearIncomingBuffer resets the answer state. crcCheck reads the length from the header and
 * checks an XOR sum over that many bytes. fncidCheck matches the leading byte against the function
 * ID that was sent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.IO.Ports;
using System.Windows.Documents;

namespace SolvoTra.SerialInterface
{
    class CommBuffer_t
    {
        public List<byte> answerBuffer = new List<byte>();
        public List<byte> telegramBuffer = new List<byte>();
        public List<Request_t> commandBuffer = new List<Request_t>();
        /// <summary>
        /// Telegram length last read from the answer header by crcCheck; it keeps that value even
        /// when the check returns false.
        /// </summary>
        public int numOfBytes;
        public UInt32 sentTelegrams;
        public UInt32 receivedTelegrams;
        /// <summary>
        /// While this is false, crcCheck returns false without reading answerBuffer.
        /// </summary>
        public bool isAnswerReceived;

        /// <summary>
        /// Resets the answer state so the next check does not read bytes from an earlier answer;
        /// telegramBuffer, commandBuffer and the counters are left untouched.
        /// </summary>
        public void clearIncomingBuffer()
        {
            numOfBytes = 0;
            answerBuffer.Clear();
            isAnswerReceived = false;
        }

        /// <summary>
        /// Returns true only when the stated length fits in answerBuffer, the bytes within it XOR
        /// to zero, and they are not all equal; bytes past the length are ignored.
        /// </summary>
        public bool crcCheck()
        {
            if (isAnswerReceived)
            {
                if (answerBuffer.Count >= 3)
                {
                    if ((answerBuffer[1] != 0) || (answerBuffer[2] != 0))
                    {
                        byte checksum = 0x00;
                        bool isFilled = true;
                        // If byte 1 is above 2, it is the length itself; otherwise the length is a
                        // 16-bit big-endian value in bytes 2 and 3.
                        numOfBytes = answerBuffer[1];
                        if (numOfBytes > 2)
                        {

                            if (numOfBytes <= answerBuffer.Count)
                            {
                                for (int index = 0; index < numOfBytes; index++)
                                {
                                    checksum ^= answerBuffer[index];
                                    // An even-length run of identical bytes also XORs to zero, so
                                    // isFilled is used to reject such filler.
                                    if (index > 0 && answerBuffer[index] != answerBuffer[index - 1])
                                    {
                                        isFilled = false;
                                    }
                                }
                                // Example: 10 04 20 34 has length 4, and 10^04^20^34 = 00, so it
                                // passes.
                                if (checksum == 0 && isFilled != true)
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
                                return false;
                            }
                        }
                        else
                        {
                            if (answerBuffer.Count >= 4)
                            {
                                // Example: 00 01 04 gives length 0x0104 = 260, so at least 260
                                // bytes must be buffered.
                                numOfBytes = answerBuffer[2];
                                numOfBytes <<= 8;
                                numOfBytes += answerBuffer[3];
                                if (numOfBytes <= answerBuffer.Count)
                                {
                                    for (int index = 0; index < numOfBytes; index++)
                                    {
                                        checksum ^= answerBuffer[index];
                                        if (index > 0 && answerBuffer[index] != answerBuffer[index - 1])
                                        {
                                            isFilled = false;
                                        }
                                    }
                                    if (checksum == 0 && isFilled != true)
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
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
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
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares only byte 0 with the sent function ID; answerBuffer must hold at least one
        /// byte, or the indexer throws.
        /// </summary>
        public bool fncidCheck(byte sentFuncID)
        {
            if (answerBuffer[0] == sentFuncID)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

    }


}
