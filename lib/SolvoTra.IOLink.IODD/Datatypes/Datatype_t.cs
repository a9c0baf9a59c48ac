namespace SolvoTra.IOLink.IODD.Datatypes
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// An IODD datatype together with the value the program currently holds for it. Every
    /// variable owns its own instance, so values do not leak between variables.
    /// </summary>
    [Serializable]
    public abstract class Datatype_t
    {
        public string Id { get; internal set; }
        public abstract int BitLength { get; }
        public abstract bool HasValue { get; }

        /// <summary>
        /// The value as the device's octets when the datatype is transferred on its own (a
        /// variable or a subindex); null without a value.
        /// </summary>
        public abstract byte[] GetRawData();

        /// <summary>
        /// Stores the value from the device's octets; false (value unchanged) when they do not
        /// fit the type.
        /// </summary>
        public abstract bool SetRawData(byte[] data);

        /// <summary>
        /// The value as plain invariant text, null without a value.
        /// </summary>
        public abstract string GetFormattedValue();

        public abstract void Clear();

        public virtual Datatype_t Clone() => (Datatype_t)MemberwiseClone();

        /// <summary>
        /// The octets of the type when packed as a record item or array element.
        /// </summary>
        internal virtual byte[] GetFieldData() => GetRawData();
    }

    /// <summary>
    /// A datatype with one value, optionally restricted to single values and value ranges.
    /// </summary>
    [Serializable]
    public abstract class SimpleDatatype_t : Datatype_t
    {
        object _value;

        public List<SingleValue_t> SingleValues { get; private set; } = new List<SingleValue_t>();
        public List<ValueRange_t> ValueRanges { get; private set; } = new List<ValueRange_t>();

        public override bool HasValue => _value != null;

        /// <summary>
        /// The value in its .NET type (bool, ulong, long, float, string, byte[], DateTime,
        /// TimeSpan), or null.
        /// </summary>
        public object Value => _value;

        internal abstract bool TryParse(string text, out object value, out string error);
        internal abstract string Format(object value);
        internal abstract byte[] Encode(object value);
        internal abstract object Decode(byte[] data);

        /// <summary>
        /// Parses and stores the text. A value outside the type, or outside the single values
        /// and value ranges when the type has any, is refused with a message in error, which
        /// names the value as typed where that was another text.
        /// </summary>
        public bool TrySetValue(string text, ref string error, string typed = null)
        {
            if (!TryParse(text, out var value, out var parseError))
            {
                error = parseError;
                return false;
            }
            if (!IsAllowed(value))
            {
                error = $"The value {typed ?? text} is not one of the allowed values or ranges.";
                return false;
            }
            _value = value;
            return true;
        }

        internal bool IsAllowed(object value)
        {
            if (SingleValues.Count == 0 && ValueRanges.Count == 0) return true;
            foreach (var singleValue in SingleValues)
            {
                if (TryParse(singleValue.Value, out var allowed, out _) && Equals(Normalize(allowed), Normalize(value))) return true;
            }
            if (value is IComparable comparable)
            {
                foreach (var range in ValueRanges)
                {
                    if (TryParse(range.LowerValue, out var lower, out _) && TryParse(range.UpperValue, out var upper, out _)
                        && comparable.CompareTo(lower) >= 0 && comparable.CompareTo(upper) <= 0) return true;
                }
            }
            return false;
        }

        static object Normalize(object value) => value is byte[] bytes ? Convert.ToHexString(bytes) : value;

        public override string GetFormattedValue() => _value == null ? null : Format(_value);

        public override byte[] GetRawData() => _value == null ? null : Encode(_value);

        public override bool SetRawData(byte[] data)
        {
            var value = data == null ? null : Decode(data);
            if (value == null) return false;
            _value = value;
            return true;
        }

        public override void Clear() => _value = null;

        /// <summary>
        /// The single value equal to the current value, or null.
        /// </summary>
        public SingleValue_t FindSingleValue()
        {
            if (_value == null) return null;
            return SingleValues.Find(sv => TryParse(sv.Value, out var v, out _) && Equals(Normalize(v), Normalize(_value)));
        }

        public override Datatype_t Clone()
        {
            var clone = (SimpleDatatype_t)MemberwiseClone();
            clone.SingleValues = new List<SingleValue_t>(SingleValues);
            clone.ValueRanges = new List<ValueRange_t>(ValueRanges);
            return clone;
        }

        /// <summary>
        /// The value's octets padded with zeros to the fixed length of a string type.
        /// </summary>
        protected byte[] PaddedRawData(int length)
        {
            var field = new byte[length];
            var raw = GetRawData();
            if (raw != null) Array.Copy(raw, field, raw.Length);
            return field;
        }

        internal static byte[] ToBigEndian(ulong value, int byteLength)
        {
            var bytes = new byte[byteLength];
            for (int i = byteLength - 1; i >= 0; i--, value >>= 8) bytes[i] = (byte)value;
            return bytes;
        }

        internal static ulong FromBigEndian(byte[] data)
        {
            ulong value = 0;
            foreach (var b in data) value = value << 8 | b;
            return value;
        }

        internal static bool TryParseUnsigned(string text, out ulong value)
        {
            text = text?.Trim() ?? string.Empty;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return ulong.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            return ulong.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }
    }

    /// <summary>
    /// An allowed value of a simple datatype and its name.
    /// </summary>
    [Serializable]
    public sealed class SingleValue_t
    {
        public string Value { get; }
        public TextRef_t Name { get; }

        public SingleValue_t(string value, TextRef_t name)
        {
            Value = value;
            Name = name;
        }

        public bool NameIsDefined() => Name != null && !string.IsNullOrEmpty(Name.Value);

        /// <summary>
        /// 0xFF for true ("true", "1"), 0 otherwise, as IO-Link sends a BooleanT.
        /// </summary>
        public byte ToBoolean()
        {
            var text = Value?.Trim() ?? string.Empty;
            return text.Equals("true", StringComparison.OrdinalIgnoreCase) || (SimpleDatatype_t.TryParseUnsigned(text, out var n) && n != 0) ? (byte)0xFF : (byte)0;
        }

        public ulong ToUInt64() => SimpleDatatype_t.TryParseUnsigned(Value, out var n) ? n : 0;

        public long ToInt64() => long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;

        public override string ToString() => NameIsDefined() ? Name.Value : Value;
    }

    /// <summary>
    /// An allowed range (bounds included) of a simple datatype and its name.
    /// </summary>
    [Serializable]
    public sealed class ValueRange_t
    {
        public string LowerValue { get; }
        public string UpperValue { get; }
        public TextRef_t Name { get; }

        public ValueRange_t(string lowerValue, string upperValue, TextRef_t name)
        {
            LowerValue = lowerValue;
            UpperValue = upperValue;
            Name = name;
        }
    }
}
