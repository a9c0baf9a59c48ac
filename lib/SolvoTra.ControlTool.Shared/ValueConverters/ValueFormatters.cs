using System;
using System.Globalization;

namespace SolvoTra.ControlTool.Shared.ValueConverters
{
    /// <summary>
    /// Shows the octets of a parameter in a form of its own and takes a text in that form back.
    /// </summary>
    public interface IValueFormatter
    {
        /// <summary>
        /// The text of the octets, null while they are unknown or not of the expected length.
        /// </summary>
        string Format(byte[] data);

        bool TryParse(string text, out byte[] data);
    }

    /// <summary>
    /// An octet of a time base (bits 6-7) and a multiplier (bits 0-5), shown in milliseconds.
    /// </summary>
    public abstract class TimeFormatter_t : IValueFormatter
    {
        /// <summary>
        /// Per time base: the time of multiplier 0 and the step, in milliseconds; null for a
        /// reserved time base.
        /// </summary>
        protected abstract (double Start, double Step)?[] TimeBases { get; }

        public string Format(byte[] data)
        {
            if (data == null || data.Length != 1) return null;
            var timeBase = TimeBases[data[0] >> 6];
            if (timeBase == null) return $"0x{data[0]:X2} (reserved)";
            var time = timeBase.Value.Start + timeBase.Value.Step * (data[0] & 0x3F);
            return time.ToString("0.##", CultureInfo.InvariantCulture) + " ms";
        }

        /// <summary>
        /// Takes a time in milliseconds ("2.3" or "2.3 ms") that one of the time bases gives exactly.
        /// </summary>
        public bool TryParse(string text, out byte[] data)
        {
            data = null;
            text = text?.Trim() ?? string.Empty;
            if (text.EndsWith("ms", StringComparison.OrdinalIgnoreCase)) text = text.Substring(0, text.Length - 2).Trim();
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var time)) return false;
            for (var i = 0; i < TimeBases.Length; i++)
            {
                if (TimeBases[i] == null) continue;
                var multiplier = Math.Round((time - TimeBases[i].Value.Start) / TimeBases[i].Value.Step);
                if (multiplier < 0 || multiplier > 63 || Math.Abs(TimeBases[i].Value.Start + multiplier * TimeBases[i].Value.Step - time) > 1e-6) continue;
                data = new[] { (byte)(i << 6 | (int)multiplier) };
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The master cycle time and minimum cycle time of the direct parameter page: 0.1 ms steps
    /// from 0, 0.4 ms steps from 6.4 ms, 1.6 ms steps from 32 ms.
    /// </summary>
    public sealed class CycleTimeFormatter_t : TimeFormatter_t
    {
        private static readonly (double, double)?[] Bases = { (0, 0.1), (6.4, 0.4), (32, 1.6), null };

        protected override (double Start, double Step)?[] TimeBases => Bases;
    }

    /// <summary>
    /// The offset time (index 0x30): 0.01 ms, 0.04 ms, 0.64 ms or 2.56 ms steps from 0.
    /// </summary>
    public sealed class OffsetTimeFormatter_t : TimeFormatter_t
    {
        private static readonly (double, double)?[] Bases = { (0, 0.01), (0, 0.04), (0, 0.64), (0, 2.56) };

        protected override (double Start, double Step)?[] TimeBases => Bases;
    }

    /// <summary>
    /// The IO-Link revision of the direct parameter page: major version in the high, minor in
    /// the low nibble, e.g. 0x11 is "V1.1".
    /// </summary>
    public sealed class RevisionIdFormatter_t : IValueFormatter
    {
        public string Format(byte[] data)
        {
            return data == null || data.Length != 1 ? null : $"V{data[0] >> 4}.{data[0] & 0x0F}";
        }

        public bool TryParse(string text, out byte[] data)
        {
            data = null;
            var parts = (text?.Trim().TrimStart('V', 'v') ?? string.Empty).Split('.');
            if (parts.Length != 2 || !byte.TryParse(parts[0], out var major) || !byte.TryParse(parts[1], out var minor) || major > 15 || minor > 15) return false;
            data = new[] { (byte)(major << 4 | minor) };
            return true;
        }
    }

    /// <summary>
    /// The other octets of the direct parameter page (master command, M-sequence capability,
    /// vendor, device and function id parts) in hex, e.g. "0x1A".
    /// </summary>
    public sealed class DirectParameterPageRecordItemValueFormatter_t : IValueFormatter
    {
        public string Format(byte[] data)
        {
            return data == null || data.Length != 1 ? null : $"0x{data[0]:X2}";
        }

        public bool TryParse(string text, out byte[] data)
        {
            data = null;
            text = text?.Trim() ?? string.Empty;
            if (!text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                || !byte.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value)) return false;
            data = new[] { value };
            return true;
        }
    }
}
