/*
 * Concrete simple datatypes, each filling the four hooks of SimpleDatatype_t. TryParse turns user
 * text into the stored .NET value, Format turns it back into invariant text, Encode gives the
 * device octets and Decode reads them. Decode returns null for octets it cannot take, which makes
 * SetRawData refuse them and leave the value unchanged. Multi-octet numbers are big-endian, and
 * the two string types override GetFieldData so that inside a record they fill their whole fixed
 * length.
 */
namespace SolvoTra.IOLink.IODD.Datatypes
{
    using System;
    using System.Buffers.Binary;
    using System.Globalization;
    using System.Text;
    using SolvoTra.IOLink.IODD.Helper;

    /// <summary>
    /// BooleanT: one bit inside a record, one octet (0x00 / 0xFF) on its own.
    /// </summary>
    [Serializable]
    public sealed class Boolean_t : SimpleDatatype_t
    {
        public override int BitLength => 1;

        internal override bool TryParse(string text, out object value, out string error)
        {
            error = null;
            text = text?.Trim() ?? string.Empty;
            // Text is matched without regard to case, then as an unsigned number in decimal or 0x
            // hex, with any non-zero number meaning true: "TRUE", "1" and "0x02" all give true.
            if (text.Equals("true", StringComparison.OrdinalIgnoreCase)) value = true;
            else if (text.Equals("false", StringComparison.OrdinalIgnoreCase)) value = false;
            else if (TryParseUnsigned(text, out var n)) value = n != 0;
            else
            {
                value = null;
                error = $"'{text}' is not a boolean value (true, false, 0 or 1).";
                return false;
            }
            return true;
        }

        internal override string Format(object value) => (bool)value ? "true" : "false";
        internal override byte[] Encode(object value) => new[] { (bool)value ? (byte)0xFF : (byte)0x00 };
        /// <summary>
        /// Only the last octet counts, so 0xFF and 0x01 both read as true; empty input is refused.
        /// </summary>
        internal override object Decode(byte[] data) => data.Length == 0 ? null : (object)(data[data.Length - 1] != 0);
    }

    /// <summary>
    /// UIntegerT of 1 to 64 bits, big-endian.
    /// </summary>
    [Serializable]
    public sealed class UInteger_t : SimpleDatatype_t
    {
        readonly int _bitLength;

        public UInteger_t(int bitLength)
        {
            // Lengths outside 1 to 64 are clamped: 0 becomes 1 and 80 becomes 64.
            _bitLength = Math.Clamp(bitLength, 1, 64);
        }

        public override int BitLength => _bitLength;
        public ulong MinValue => 0;
        /// <summary>
        /// 64 bits needs its own case because C# masks a 64-bit shift count to 6 bits, so 1UL
        /// &lt;&lt; 64 would give 1 and a maximum of 0. For 12 bits the maximum is 4095.
        /// </summary>
        public ulong MaxValue => _bitLength == 64 ? ulong.MaxValue : (1UL << _bitLength) - 1;

        internal override bool TryParse(string text, out object value, out string error)
        {
            value = null;
            error = null;
            // Hex with 0x is accepted as well as decimal; a value above MaxValue, such as 256 for
            // 8 bits, is refused.
            if (!TryParseUnsigned(text, out var n) || n > MaxValue)
            {
                error = $"'{text}' is not an unsigned integer between {MinValue} and {MaxValue}.";
                return false;
            }
            value = n;
            return true;
        }

        internal override string Format(object value) => ((ulong)value).ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// ToBigEndian keeps only the low octets, most significant first: 258 in 2 octets becomes
        /// 01 02.
        /// </summary>
        internal override byte[] Encode(object value) => ToBigEndian((ulong)value, BitHelper.ByteLength(_bitLength));

        internal override object Decode(byte[] data)
        {
            if (data.Length == 0 || data.Length > 8) return null;
            // Bits above the type's length are masked off, so 12 bits given FF FF read as 0xFFF =
            // 4095. More than 8 octets cannot fit a ulong and are refused.
            return FromBigEndian(data) & MaxValue;
        }
    }

    /// <summary>
    /// IntegerT of 2 to 64 bits, two's complement, big-endian.
    /// </summary>
    [Serializable]
    public sealed class Integer_t : SimpleDatatype_t
    {
        readonly int _bitLength;

        public Integer_t(int bitLength)
        {
            // A request for 1 bit becomes 2, so the range always keeps a sign bit and one value
            // bit.
            _bitLength = Math.Clamp(bitLength, 2, 64);
        }

        public override int BitLength => _bitLength;
        /// <summary>
        /// For 8 bits the range is -128 to 127; 64 bits uses long's own limits, for the same shift
        /// reason as in UInteger_t.
        /// </summary>
        public long MinValue => _bitLength == 64 ? long.MinValue : -(1L << (_bitLength - 1));
        public long MaxValue => _bitLength == 64 ? long.MaxValue : (1L << (_bitLength - 1)) - 1;

        internal override bool TryParse(string text, out object value, out string error)
        {
            value = null;
            error = null;
            // Unlike UInteger_t, this accepts only decimal text, so a 0x prefix fails.
            if (!long.TryParse(text?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) || n < MinValue || n > MaxValue)
            {
                error = $"'{text}' is not an integer between {MinValue} and {MaxValue}.";
                return false;
            }
            value = n;
            return true;
        }

        internal override string Format(object value) => ((long)value).ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// The long is reinterpreted as two's complement, and ToBigEndian keeps only its low
        /// octets: -1 in 2 octets becomes FF FF.
        /// </summary>
        internal override byte[] Encode(object value) => ToBigEndian((ulong)(long)value, BitHelper.ByteLength(_bitLength));

        internal override object Decode(byte[] data)
        {
            if (data.Length == 0 || data.Length > 8) return null;
            // Sign-extend from the type's own bit length, e.g. 12 bits 0xFFF give -1.
            int shift = 64 - _bitLength;
            return (long)(FromBigEndian(data) << shift) >> shift;
        }
    }

    /// <summary>
    /// Float32T: IEEE 754 single precision, big-endian.
    /// </summary>
    [Serializable]
    public sealed class Float32_t : SimpleDatatype_t
    {
        public override int BitLength => 32;

        internal override bool TryParse(string text, out object value, out string error)
        {
            value = null;
            error = null;
            // Parsing uses the invariant culture, so the decimal separator must be '.', and an
            // exponent such as 1e3 is allowed.
            if (!float.TryParse(text?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
            {
                error = $"'{text}' is not a number.";
                return false;
            }
            value = f;
            return true;
        }

        internal override string Format(object value) => ((float)value).ToString(CultureInfo.InvariantCulture);

        internal override byte[] Encode(object value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteSingleBigEndian(bytes, (float)value);
            return bytes;
        }

        internal override object Decode(byte[] data) => data.Length != 4 ? null : (object)BinaryPrimitives.ReadSingleBigEndian(data);
    }

    /// <summary>
    /// StringT of at most FixedLength octets. Sent on its own it is as long as its text; inside
    /// a record it is padded with zeros to FixedLength.
    /// </summary>
    [Serializable]
    public sealed class String_t : SimpleDatatype_t
    {
        public String_t(int fixedLength, string encoding)
        {
            FixedLength = fixedLength;
            // Without an encoding attribute UTF-8 is assumed. TextEncoding picks ASCII only for
            // US-ASCII, and every other name uses UTF-8.
            Encoding = encoding ?? "UTF-8";
        }

        public int FixedLength { get; internal set; }
        public string Encoding { get; }
        public override int BitLength => FixedLength * 8;

        Encoding TextEncoding => Encoding.Equals("US-ASCII", StringComparison.OrdinalIgnoreCase) ? System.Text.Encoding.ASCII : System.Text.Encoding.UTF8;

        internal override bool TryParse(string text, out object value, out string error)
        {
            value = null;
            error = null;
            text = text ?? string.Empty;
            // The limit counts octets, not characters: in UTF-8 "Ä" takes 2, so a FixedLength of 3
            // fits "ÄA" but not "ÄÄ".
            if (TextEncoding.GetByteCount(text) > FixedLength)
            {
                error = $"The text is longer than {FixedLength} octets.";
                return false;
            }
            value = text;
            return true;
        }

        internal override string Format(object value) => (string)value;
        internal override byte[] Encode(object value) => TextEncoding.GetBytes((string)value);

        internal override object Decode(byte[] data)
        {
            if (data.Length > FixedLength) return null;
            // The text ends at the first zero octet, which strips the padding GetFieldData adds
            // inside a record; with no zero octet all octets are used.
            int end = Array.IndexOf(data, (byte)0);
            return TextEncoding.GetString(data, 0, end < 0 ? data.Length : end);
        }

        /// <summary>
        /// Padding to FixedLength gives the item its full BitLength in the record even when the
        /// text is shorter.
        /// </summary>
        internal override byte[] GetFieldData() => PaddedRawData(FixedLength);
    }

    /// <summary>
    /// OctetStringT of at most FixedLength octets, shown as hex pairs ("01 A2").
    /// </summary>
    [Serializable]
    public sealed class OctetString_t : SimpleDatatype_t
    {
        public OctetString_t(int fixedLength)
        {
            FixedLength = fixedLength;
        }

        public int FixedLength { get; }
        public override int BitLength => FixedLength * 8;

        internal override bool TryParse(string text, out object value, out string error)
        {
            value = null;
            error = null;
            // 0x prefixes, spaces and dashes are removed, so "0x01 0xA2", "01-A2" and "01A2" all
            // give the two octets 01 A2.
            var hex = (text ?? string.Empty).Replace("0x", string.Empty).Replace("0X", string.Empty)
                .Replace(" ", string.Empty).Replace("-", string.Empty);
            try
            {
                // An odd number of hex digits or any other character makes FromHexString throw
                // FormatException, which is caught below; empty text gives zero octets and is
                // accepted.
                var bytes = Convert.FromHexString(hex);
                if (bytes.Length > FixedLength)
                {
                    error = $"The octet string is longer than {FixedLength} octets.";
                    return false;
                }
                value = bytes;
                return true;
            }
            catch (FormatException)
            {
                error = $"'{text}' is not a sequence of hex octets.";
                return false;
            }
        }

        /// <summary>
        /// BitConverter writes "01-A2", and this becomes "01 A2", a form TryParse reads back.
        /// </summary>
        internal override string Format(object value) => BitConverter.ToString((byte[])value).Replace('-', ' ');
        /// <summary>
        /// Both directions hand out and store copies, so a caller changing its own array does not
        /// alter the held value.
        /// </summary>
        internal override byte[] Encode(object value) => (byte[])((byte[])value).Clone();
        internal override object Decode(byte[] data) => data.Length > FixedLength ? null : data.Clone();

        internal override byte[] GetFieldData() => PaddedRawData(FixedLength);
    }

    /// <summary>
    /// TimeT: 4 octets seconds since 1900-01-01 UTC and 4 octets fraction of a second.
    /// </summary>
    [Serializable]
    public sealed class Time_t : SimpleDatatype_t
    {
        static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override int BitLength => 64;

        internal override bool TryParse(string text, out object value, out string error)
        {
            value = null;
            error = null;
            // Text without a zone is taken as UTC and the result is adjusted to UTC. Times before
            // 1900 are refused, since the encoding counts seconds from the 1900 epoch.
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time) || time < Epoch)
            {
                error = $"'{text}' is not a time (yyyy-MM-dd HH:mm:ss).";
                return false;
            }
            value = time;
            return true;
        }

        internal override string Format(object value) => ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        internal override byte[] Encode(object value)
        {
            var span = (DateTime)value - Epoch;
            ulong seconds = (ulong)Math.Floor(span.TotalSeconds);
            // The fraction is the remainder in units of 2^-32 s: 1900-01-01 00:00:01.5 gives
            // seconds 1 and fraction 0x80000000, encoded as 00 00 00 01 80 00 00 00.
            ulong fraction = (ulong)((span.TotalSeconds - seconds) * 4294967296.0);
            return ToBigEndian(seconds << 32 | fraction, 8);
        }

        internal override object Decode(byte[] data)
        {
            if (data.Length != 8) return null;
            ulong raw = FromBigEndian(data);
            // The upper 32 bits are taken as whole seconds and the lower 32 bits as the fraction,
            // reversing Encode.
            return Epoch.AddSeconds((raw >> 32) + (raw & 0xFFFFFFFF) / 4294967296.0);
        }
    }

    /// <summary>
    /// TimeSpanT: a signed 64-bit count of 2^-32 seconds.
    /// </summary>
    [Serializable]
    public sealed class TimeSpan_t : SimpleDatatype_t
    {
        public override int BitLength => 64;

        internal override bool TryParse(string text, out object value, out string error)
        {
            value = null;
            error = null;
            if (!TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var span))
            {
                error = $"'{text}' is not a time span ([d.]hh:mm:ss[.fff]).";
                return false;
            }
            value = span;
            return true;
        }

        /// <summary>
        /// The "c" format is the invariant [-][d.]hh:mm:ss[.fffffff] form, which TryParse accepts
        /// back.
        /// </summary>
        internal override string Format(object value) => ((TimeSpan)value).ToString("c", CultureInfo.InvariantCulture);
        /// <summary>
        /// 1.5 s becomes 1.5 * 2^32 = 0x180000000, encoded as 00 00 00 01 80 00 00 00; a negative
        /// span is stored as its two's complement.
        /// </summary>
        internal override byte[] Encode(object value) => ToBigEndian((ulong)(long)(((TimeSpan)value).TotalSeconds * 4294967296.0), 8);
        /// <summary>
        /// Casting to long first keeps the sign, so FF FF FF FF 00 00 00 00 reads as -1 s.
        /// </summary>
        internal override object Decode(byte[] data) => data.Length != 8 ? null : (object)TimeSpan.FromSeconds((long)FromBigEndian(data) / 4294967296.0);
    }
}
