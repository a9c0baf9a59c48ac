using System.Collections.Generic;

namespace SolvoTra.Plugins.SIOConfiguration.Models
{
    /// <summary>
    /// Builds the SIO telegrams sent with IUnifiedCommunication.TransferData and reads their
    /// answers. A telegram is a big-endian 4-byte instruction (0x8001 supported options, 0x8002 get,
    /// 0x8003 set) and the big-endian 2-byte port (0 based), then the instruction's data.
    /// </summary>
    internal static class Converter
    {
        #region Fields

        private const uint SupportedSIOConfigurationsGet = 0x00008001;
        private const uint SIOConfigurationGet = 0x00008002;
        private const uint SIOConfigurationSet = 0x00008003;

        #endregion

        #region Methods

        public static byte[] GetSupportedSIOConfigurationsTelegram(ushort port)
        {
            return Header(SupportedSIOConfigurationsGet, port).ToArray();
        }

        /// <summary>
        /// The answer holds the C/Q options, then the I/Q options if the port has an I/Q line: per
        /// line five lists (input mode, input current strength, input threshold, output mode, output
        /// slope), each a count byte and one byte per option. Without I/Q options iqOptions is null.
        /// </summary>
        public static void TelegramToSupportedSIOConfigurations(byte[] telegram, out SupportedSIOOptions_t cqOptions, out SupportedSIOOptions_t iqOptions)
        {
            int index = 0;
            cqOptions = ReadOptions(telegram, ref index) ?? new SupportedSIOOptions_t();
            iqOptions = ReadOptions(telegram, ref index);
        }

        public static byte[] GetSIOConfigurationTelegram(ushort port)
        {
            return Header(SIOConfigurationGet, port).ToArray();
        }

        /// <summary>
        /// The answer holds per line (C/Q, then I/Q) a presence flag and, if 1, five bytes: input
        /// mode, input threshold, input current strength, output mode, output slope.
        /// </summary>
        public static void TelegramToSIOConfiguration(byte[] telegram, out PortSIOConfiguration_t cqConfiguration, out PortSIOConfiguration_t iqConfiguration)
        {
            int index = 0;
            cqConfiguration = ReadConfiguration(telegram, ref index);
            iqConfiguration = ReadConfiguration(telegram, ref index);
        }

        /// <summary>
        /// The port, then both lines as the get answer holds them; a null line is sent as absent.
        /// </summary>
        public static byte[] SetSIOConfigurationTelegram(ushort port, PortSIOConfiguration_t cqConfiguration, PortSIOConfiguration_t iqConfiguration)
        {
            var telegram = Header(SIOConfigurationSet, port);
            WriteConfiguration(telegram, cqConfiguration);
            WriteConfiguration(telegram, iqConfiguration);
            return telegram.ToArray();
        }

        /// <summary>
        /// The answer is the C/Q status byte and the I/Q status byte; a missing byte reads CLEARED.
        /// </summary>
        public static void TelegramToConfigurationStatus(byte[] telegram, out E_SIO_CONFIGURATION_STATUS_t cqStatus, out E_SIO_CONFIGURATION_STATUS_t iqStatus)
        {
            cqStatus = telegram != null && telegram.Length > 0 ? (E_SIO_CONFIGURATION_STATUS_t)telegram[0] : E_SIO_CONFIGURATION_STATUS_t.CLEARED;
            iqStatus = telegram != null && telegram.Length > 1 ? (E_SIO_CONFIGURATION_STATUS_t)telegram[1] : E_SIO_CONFIGURATION_STATUS_t.CLEARED;
        }

        private static List<byte> Header(uint instruction, ushort port)
        {
            return new List<byte>
            {
                (byte)(instruction >> 24), (byte)(instruction >> 16), (byte)(instruction >> 8), (byte)instruction,
                (byte)(port >> 8), (byte)port
            };
        }

        private static SupportedSIOOptions_t ReadOptions(byte[] telegram, ref int index)
        {
            if (telegram == null || index >= telegram.Length)
            {
                return null;
            }

            var options = new SupportedSIOOptions_t();
            ReadList(telegram, ref index, options.DigitalInputModeOptions);
            ReadList(telegram, ref index, options.DigitalInputCurrentStrengthOptions);
            ReadList(telegram, ref index, options.DigitalInputThresholdOptions);
            ReadList(telegram, ref index, options.DigitalOutputModeOptions);
            ReadList(telegram, ref index, options.DigitalOutputSlopeOptions);
            return options;
        }

        private static void ReadList<T>(byte[] telegram, ref int index, List<T> list)
        {
            int count = index < telegram.Length ? telegram[index++] : 0;
            for (int i = 0; i < count && index < telegram.Length; i++)
            {
                list.Add((T)(object)telegram[index++]);
            }
        }

        private static PortSIOConfiguration_t ReadConfiguration(byte[] telegram, ref int index)
        {
            if (telegram == null || index >= telegram.Length || telegram[index++] != 1 || index + 5 > telegram.Length)
            {
                return null;
            }

            return new PortSIOConfiguration_t
            {
                DigitalInputMode = (E_DI_MODE_t)telegram[index++],
                DigitalInputThreshold = (E_DI_THRESHOLD_t)telegram[index++],
                DigitalInputCurrentStrength = (E_DI_CURRENT_STRENGTH_t)telegram[index++],
                DigitalOutputMode = (E_DO_MODE_t)telegram[index++],
                DigitalOutputSlope = (E_DO_SLOPE_t)telegram[index++]
            };
        }

        private static void WriteConfiguration(List<byte> telegram, PortSIOConfiguration_t configuration)
        {
            telegram.Add((byte)(configuration != null ? 1 : 0));
            if (configuration != null)
            {
                telegram.Add((byte)configuration.DigitalInputMode);
                telegram.Add((byte)configuration.DigitalInputThreshold);
                telegram.Add((byte)configuration.DigitalInputCurrentStrength);
                telegram.Add((byte)configuration.DigitalOutputMode);
                telegram.Add((byte)configuration.DigitalOutputSlope);
            }
        }

        #endregion
    }
}
