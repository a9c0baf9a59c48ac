/*
 * Decodes packed configuration bytes: an SIO settings telegram with optional CQ and IQ port
 * blocks, a process-data length byte and a cycle-time byte. The three methods share no state and
 * can be called in any order. The telegram parser walks one index forward, reading a flag byte and
 * then five setting bytes per port.
 */
using System;
using SolvoTra.SerialInterfaceWrapper;
using SolvoTra.SerialInterface;

namespace SolvoTra.STIWrapper.Models
{
    public static class Utility
    {
        /// <summary>
        /// Bytes 0 and 1 are skipped, and byte 2 is the CQ flag. For example, a 14-byte telegram
        /// with 1 at bytes 2 and 8 fills CQ from bytes 3 to 7 and IQ from bytes 9 to 13. Setting
        /// bytes are cast to the enums without checks. A port that has no flag, or whose block is
        /// too short, stays null. If byte 2 is not 1, the index stays at 2, so the IQ check rereads
        /// that byte and IQ stays null.
        /// </summary>
        public static void TelegramToSIOConfiguration(byte[] telegram, out PortSIOConfiguration_t portCQSIOConfiguration, out PortSIOConfiguration_t portIQSIOConfiguration)
        {
            portCQSIOConfiguration = null;
            portIQSIOConfiguration = null;
            int index = 2;

            if (telegram.Length > (index + 1))
            {
                if (telegram[index] == 1)
                {
                    if (telegram.Length > (index + 5))
                    {
                        portCQSIOConfiguration = new PortSIOConfiguration_t();
                        portCQSIOConfiguration.DigitalInputMode                = (E_DI_MODE_t)telegram[++index];
                        portCQSIOConfiguration.DigitalInputThreshold           = (E_DI_THRESHOLD_t)telegram[++index];
                        portCQSIOConfiguration.DigitalInputCurrentStrength     = (E_DI_CURRENT_STRENGTH_t)telegram[++index];
                        portCQSIOConfiguration.DigitalOutputMode               = (E_DO_MODE_t)telegram[++index];
                        portCQSIOConfiguration.DigitalOutputSlope              = (E_DO_SLOPE_t)telegram[++index];
                    }
                    // Steps from the last CQ setting to the IQ flag. If the CQ block was too
                    // short, this only moves the index from byte 2 to byte 3.
                    ++index;
                }

                // If CQ was flagged, this index may reach the end of the array, so the length is
                // checked before the IQ flag is read.
                if (telegram.Length > index && telegram[index] == 1)
                {
                    if (telegram.Length > (index + 5))
                    {
                        portIQSIOConfiguration = new PortSIOConfiguration_t();
                        portIQSIOConfiguration.DigitalInputMode                = (E_DI_MODE_t)telegram[++index];
                        portIQSIOConfiguration.DigitalInputThreshold           = (E_DI_THRESHOLD_t)telegram[++index];
                        portIQSIOConfiguration.DigitalInputCurrentStrength     = (E_DI_CURRENT_STRENGTH_t)telegram[++index];
                        portIQSIOConfiguration.DigitalOutputMode               = (E_DO_MODE_t)telegram[++index];
                        portIQSIOConfiguration.DigitalOutputSlope              = (E_DO_SLOPE_t)telegram[++index];
                    }
                }
            }
        }


        /// <summary>
        /// Bit 7 picks the mode and bits 0 to 4 give the size, while bits 5 and 6 are ignored. Mode
        /// 0 divides by 8, rounding up, so 0x10 gives (16+7)/8 = 2. Mode 1 adds one, so 0x83 gives
        /// 4.
        /// </summary>
        public static ushort CalculateProcessDataLength(this byte pd)
        {
            byte sioMode = (byte)(pd >> 7);
            byte sizeInformation = (byte)(pd & 31);
            ushort length;

            if (sioMode == 0)
            {
                // Register based process data length calculation
                length = (ushort)((sizeInformation + 7) / 8);
            }
            else
            {
                // Byte array based process data length calculation
                length = (ushort)(sizeInformation + 1);
            }

            return length;
        }


        public static uint CalculateCycleTime(this byte ct)
        {
            uint calculatedCycleTime = ct;

            if (calculatedCycleTime > 0)
            {
                // Bits 6 and 7 form the multiplier and bits 0 to 5 the timer value. For example,
                // 0x45 gives 6400 + 5*400 = 8400. Multipliers 2 and 3 both take the last branch,
                // so 0xFF gives 32000 + 63*1600 = 132800.
                uint multiplier = calculatedCycleTime >> 6;
                uint timerValue = calculatedCycleTime & 63;

                if (multiplier == 0)
                {
                    calculatedCycleTime = timerValue * 100;
                }
                else if (multiplier == 1)
                {
                    // multiplier shifted  << 6
                    calculatedCycleTime = 6400 + (timerValue * 400);
                }
                else
                {
                    // multiplier shifted << 6
                    calculatedCycleTime = 32000 + (timerValue * 1600);
                }
            }
            else
            {
                calculatedCycleTime = 0;
            }

            return calculatedCycleTime;
        }
    }
}
