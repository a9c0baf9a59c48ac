/*
 * Builds SIO telegrams with Converter, sends them through _sti.TransferData to the simulated
 * master that the base class's Connect joins, and parses the answers with Converter. Get reads a
 * port's C/Q and I/Q configuration. Set writes both lines and returns a status for each line. The
 * tests use these to check the supported options, changes that stay on their own port, and
 * per-line refusal.
 */
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.Plugins.SIOConfiguration.Models;
using SolvoTra.SerialInterface;
using SolvoTra.SerialInterfaceWrapper;
using Xunit;

namespace SolvoTra.Tests.Plugins
{
    /// <summary>
    /// The SIO plugin's telegrams (Converter) sent with TransferData as its port controls send
    /// them, against the simulated master (C/Q and I/Q options 5F 0F, 4B 09).
    /// </summary>
    public class SIOConfigurationTests : SimulatedMasterTest
    {
        public SIOConfigurationTests() => Connect();

        byte[] Transfer(byte[] telegram)
        {
            // Every transfer must succeed; the answer bytes go back to Converter to be parsed.
            Assert.Equal(Result_t.SuccessResult, _sti.TransferData(telegram, out var answer));
            return answer;
        }

        void Get(ushort port, out PortSIOConfiguration_t cq, out PortSIOConfiguration_t iq)
            => Converter.TelegramToSIOConfiguration(Transfer(Converter.GetSIOConfigurationTelegram(port)), out cq, out iq);

        /// <summary>
        /// iq may be null; the test then sets the C/Q line only and ignores the I/Q status.
        /// </summary>
        void Set(ushort port, PortSIOConfiguration_t cq, PortSIOConfiguration_t iq, out E_SIO_CONFIGURATION_STATUS_t cqStatus, out E_SIO_CONFIGURATION_STATUS_t iqStatus)
            => Converter.TelegramToConfigurationStatus(Transfer(Converter.SetSIOConfigurationTelegram(port, cq, iq)), out cqStatus, out iqStatus);

        [Fact]
        public void OptionsSettingsAndAChangeOnTwoPorts()
        {
            // The options are read for port 1 and hold one list per setting for each line.
            Converter.TelegramToSupportedSIOConfigurations(Transfer(Converter.GetSupportedSIOConfigurationsTelegram(1)), out var cqOptions, out var iqOptions);
            Assert.Equal(new[] { E_DI_MODE_t.FLOATING, E_DI_MODE_t.NPN, E_DI_MODE_t.PNP }, cqOptions.DigitalInputModeOptions);
            Assert.Equal(new[] { E_DI_CURRENT_STRENGTH_t.VERY_SMALL, E_DI_CURRENT_STRENGTH_t.SMALL }, cqOptions.DigitalInputCurrentStrengthOptions);
            Assert.Equal(new[] { E_DO_SLOPE_t.SLOW }, cqOptions.DigitalOutputSlopeOptions);
            Assert.Equal(new[] { E_DO_MODE_t.PUSHPULL }, iqOptions.DigitalOutputModeOptions);
            Assert.Equal(new[] { E_DI_THRESHOLD_t.TYPE_1 }, iqOptions.DigitalInputThresholdOptions);

            // cq1 keeps to the C/Q options just read: NPN mode, SMALL current and SLOW slope.
            var cq1 = new PortSIOConfiguration_t(E_DI_THRESHOLD_t.TYPE_1, E_DI_CURRENT_STRENGTH_t.SMALL, E_DI_MODE_t.NPN, E_DO_MODE_t.PNP, E_DO_SLOPE_t.SLOW);
            var iq1 = new PortSIOConfiguration_t(E_DI_THRESHOLD_t.TYPE_1, E_DI_CURRENT_STRENGTH_t.VERY_SMALL, E_DI_MODE_t.NPN, E_DO_MODE_t.PUSHPULL, E_DO_SLOPE_t.SLOW);
            var cq3 = new PortSIOConfiguration_t(E_DI_THRESHOLD_t.TYPE_1, E_DI_CURRENT_STRENGTH_t.VERY_SMALL, E_DI_MODE_t.PNP, E_DO_MODE_t.NPN, E_DO_SLOPE_t.SLOW);
            // Port 3 is read before port 1 is set, to show that setting one port leaves another
            // alone.
            Get(3, out var before, out _);
            Set(1, cq1, iq1, out var cqStatus, out var iqStatus);
            Assert.Equal(E_SIO_CONFIGURATION_STATUS_t.SUCCESS, cqStatus);
            Assert.Equal(E_SIO_CONFIGURATION_STATUS_t.SUCCESS, iqStatus);
            Get(3, out var unchanged, out _);
            // Assert.Equal compares through Equals, so two separately parsed configurations must
            // compare by value.
            Assert.Equal(before, unchanged);
            // Only the C/Q line of port 3 is set here.
            Set(3, cq3, null, out cqStatus, out _);
            Assert.Equal(E_SIO_CONFIGURATION_STATUS_t.SUCCESS, cqStatus);

            Get(1, out var cq, out var iq);
            Assert.Equal(cq1, cq);
            Assert.Equal(iq1, iq);
            Get(3, out cq, out _);
            // Port 3 holds cq3 after the C/Q-only set, and port 1 still holds what was set on it.
            Assert.Equal(cq3, cq);
        }

        [Fact]
        public void AnUnsupportedOptionIsReportedPerLine()
        {
            // The FAST slope is not among the C/Q options read in the other test, which list only
            // SLOW.
            var cq = new PortSIOConfiguration_t(E_DI_THRESHOLD_t.TYPE_1, E_DI_CURRENT_STRENGTH_t.SMALL, E_DI_MODE_t.NPN, E_DO_MODE_t.PNP, E_DO_SLOPE_t.FAST);
            var iq = new PortSIOConfiguration_t(E_DI_THRESHOLD_t.TYPE_1, E_DI_CURRENT_STRENGTH_t.VERY_SMALL, E_DI_MODE_t.PNP, E_DO_MODE_t.PUSHPULL, E_DO_SLOPE_t.SLOW);
            Get(2, out var before, out _);
            Set(2, cq, iq, out var cqStatus, out var iqStatus);
            Assert.Equal(E_SIO_CONFIGURATION_STATUS_t.DO_SLOPE_INVALID, cqStatus);
            // Each line reports its own reason: C/Q the slope, I/Q the input mode.
            Assert.Equal(E_SIO_CONFIGURATION_STATUS_t.DI_MODE_INVALID, iqStatus);
            Get(2, out var after, out _);
            // A refused set leaves port 2's configuration as it was.
            Assert.Equal(before, after);
        }
    }
}
