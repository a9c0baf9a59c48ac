namespace SolvoTra.IOLink.IODD.Models
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using SolvoTra.IOLink.IODD.Datatypes;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// A node of a menu tree or process data layout.
    /// </summary>
    public interface ITreeElement
    {
        /// <summary>
        /// False while the node's menu condition does not hold.
        /// </summary>
        bool IsVisible();
    }

    /// <summary>
    /// How a value is shown: its unit from the unit code of the menu or process data reference.
    /// </summary>
    public interface IDisplayFormat
    {
        /// <summary>
        /// The unit's abbreviation, empty when there is none.
        /// </summary>
        string GetUnit();
    }

    [Serializable]
    public abstract class AbstractModelBase_t
    {
        public abstract string GetName();

        /// <summary>
        /// The child nodes; empty for a leaf.
        /// </summary>
        public virtual List<AbstractModelBase_t> Childs() => new List<AbstractModelBase_t>();
    }

    /// <summary>
    /// A parameter shown and edited through its text: the value of a variable, record item,
    /// array element or process data, formatted with single value names and the display
    /// format (gradient, offset, decimals, hex, binary) of its reference.
    /// </summary>
    [Serializable]
    public abstract class AbstractParameterBase_t : AbstractModelBase_t, IDisplayFormat
    {
        protected AbstractParameterBase_t(IOLinkDeviceDescriptionBase_t iodd, Variable_t variable, DisplayInfo_t displayInfo, Access? accessRestriction)
        {
            Iodd = iodd;
            Variable = variable;
            DisplayInfo = displayInfo ?? new DisplayInfo_t();
            AccessRestriction = accessRestriction;
        }

        public IOLinkDeviceDescriptionBase_t Iodd { get; }

        /// <summary>
        /// The variable the parameter belongs to; null for process data.
        /// </summary>
        public Variable_t Variable { get; }
        public DisplayInfo_t DisplayInfo { get; }
        public Access? AccessRestriction { get; }
        public ushort Index => Variable?.Index ?? 0;
        public virtual byte Subindex => 0;

        /// <summary>
        /// The ISDU error of the variable's last failed access, 0 when there is none.
        /// </summary>
        public ushort ErrorCode => Variable?.ErrorCode ?? 0;
        public ushort AdditionalCode => Variable?.AdditionalCode ?? 0;

        public abstract Datatype_t GetDatatype();

        /// <summary>
        /// The variable's rights narrowed by the menu's restriction.
        /// </summary>
        public virtual Access GetAccessRights() => Narrow(Variable?.AccessRights ?? Access.ReadOnly, AccessRestriction);

        /// <summary>
        /// The rights both allow: ReadWrite narrowed by ReadOnly is ReadOnly, ReadOnly narrowed
        /// by WriteOnly is None.
        /// </summary>
        internal static Access Narrow(Access access, Access? restriction)
        {
            if (restriction == null || restriction == access || access == Access.ReadWrite) return restriction ?? access;
            return restriction == Access.ReadWrite ? access : Access.None;
        }

        public bool CanRead() => GetAccessRights() == Access.ReadOnly || GetAccessRights() == Access.ReadWrite;
        public bool CanWrite() => GetAccessRights() == Access.WriteOnly || GetAccessRights() == Access.ReadWrite;

        /// <summary>
        /// The octets written to the device for this index and subindex.
        /// </summary>
        public virtual byte[] GetRawData() => GetDatatype()?.GetRawData();

        public string GetUnit()
        {
            if (DisplayInfo.UnitCode.HasValue && Iodd != null && Iodd.StandardDefinitions.Units.TryGetValue(DisplayInfo.UnitCode.Value, out var unit))
                return unit;
            return string.Empty;
        }

        bool Scaled => DisplayInfo.Gradient != 1 || DisplayInfo.Offset != 0 || (DisplayInfo.DisplayFormat?.StartsWith("Dec.") ?? false);

        /// <summary>
        /// The value's text: the name of a matching single value, else the number in the display
        /// format; null while there is no value.
        /// </summary>
        public string GetFormattedValue()
        {
            var datatype = GetDatatype();
            if (!(datatype is SimpleDatatype_t simple)) return datatype?.GetFormattedValue();
            if (!simple.HasValue) return null;
            var singleValue = simple.FindSingleValue();
            if (singleValue != null && singleValue.NameIsDefined()) return singleValue.Name.Value;
            return FormatNumber(simple, simple.Value) ?? simple.GetFormattedValue();
        }

        /// <summary>
        /// Takes a single value's name or a value in the display format. A read-only parameter,
        /// text that does not parse, or a value outside the single values and ranges is refused
        /// with the reason in errorMessage and the value kept. Where writeable is given it stands
        /// for the access rights: an item of a record written only as a whole is writeable with it.
        /// </summary>
        public bool TrySetFormattedValue(string text, out string errorMessage, bool? writeable = null)
        {
            errorMessage = null;
            if (!(GetDatatype() is SimpleDatatype_t simple))
            {
                errorMessage = $"{GetName()} is not a single value and cannot be set from a text.";
                return false;
            }
            if (!(writeable ?? CanWrite()))
            {
                errorMessage = $"{GetName()} is read-only.";
                return false;
            }
            text = text?.Trim() ?? string.Empty;
            var named = simple.SingleValues.Find(sv => sv.NameIsDefined() && sv.Name.Value.Equals(text, StringComparison.OrdinalIgnoreCase));
            string raw = named?.Value ?? ToRawText(simple, text);
            if (raw == null)
            {
                errorMessage = $"'{text}' is not a value of {GetName()}.";
                return false;
            }
            return simple.TrySetValue(raw, ref errorMessage, text);
        }

        public List<SingleValueModel_t> GetFormattedSingleValues()
        {
            if (!(GetDatatype() is SimpleDatatype_t simple)) return new List<SingleValueModel_t>();
            return simple.SingleValues.Select(sv => new SingleValueModel_t(sv.Value, sv.NameIsDefined() ? sv.Name.Value : FormatText(simple, sv.Value))).ToList();
        }

        public List<ValueRangeModel_t> GetFormattedValueRanges()
        {
            if (!(GetDatatype() is SimpleDatatype_t simple)) return new List<ValueRangeModel_t>();
            return simple.ValueRanges.Select(vr => new ValueRangeModel_t(FormatText(simple, vr.LowerValue), FormatText(simple, vr.UpperValue), vr.Name?.Value)).ToList();
        }

        string FormatText(SimpleDatatype_t simple, string rawText)
        {
            return simple.TryParse(rawText, out var value, out _) ? FormatNumber(simple, value) ?? rawText : rawText;
        }

        /// <summary>
        /// A numeric value in the display format, null for other types.
        /// </summary>
        string FormatNumber(SimpleDatatype_t simple, object value)
        {
            double number;
            switch (value)
            {
                case ulong u: number = u; break;
                case long l: number = l; break;
                case float f: number = f; break;
                default: return null;
            }
            var format = DisplayInfo.DisplayFormat ?? string.Empty;
            ulong bits = value is long signed ? (ulong)signed & MaxMask(simple) : value is ulong unsigned ? unsigned : 0;
            if (format == "Hex" && !(value is float)) return "0x" + bits.ToString("X");
            if (format == "Bin" && !(value is float)) return "0b" + Convert.ToString((long)bits, 2);
            if (!Scaled) return null;
            number = number * DisplayInfo.Gradient + DisplayInfo.Offset;
            int decimals = format.StartsWith("Dec.") && int.TryParse(format.Substring(4), out var d) ? d : -1;
            return decimals >= 0 ? number.ToString("F" + decimals, CultureInfo.InvariantCulture) : number.ToString(CultureInfo.InvariantCulture);
        }

        static ulong MaxMask(SimpleDatatype_t simple) => simple.BitLength >= 64 ? ulong.MaxValue : (1UL << simple.BitLength) - 1;

        /// <summary>
        /// The datatype's own text for a value typed in the display format, or null.
        /// </summary>
        string ToRawText(SimpleDatatype_t simple, string text)
        {
            if (!(simple is UInteger_t || simple is Integer_t || simple is Float32_t)) return text;
            if (!(simple is Float32_t) && (text.StartsWith("0b", StringComparison.OrdinalIgnoreCase) || text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)))
            {
                ulong bits;
                try { bits = Convert.ToUInt64(text.Substring(2), text[1] == 'b' || text[1] == 'B' ? 2 : 16); }
                catch (Exception) { return null; }
                // A signed type takes the bits as its two's complement, e.g. 0xFF of 8 bits is -1.
                int shift = 64 - simple.BitLength;
                return simple is Integer_t ? ((long)(bits << shift) >> shift).ToString(CultureInfo.InvariantCulture) : bits.ToString(CultureInfo.InvariantCulture);
            }
            if (!Scaled) return text;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var shown)) return null;
            double raw = (shown - DisplayInfo.Offset) / DisplayInfo.Gradient;
            return simple is Float32_t ? ((float)raw).ToString(CultureInfo.InvariantCulture) : Math.Round(raw).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A single value offered for a parameter: its raw value and its shown text.
    /// </summary>
    [Serializable]
    public sealed class SingleValueModel_t
    {
        public SingleValueModel_t(string value, string name)
        {
            Value = value;
            Name = name;
        }

        public string Value { get; }
        public string Name { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// A value range offered for a parameter, its bounds in the display format.
    /// </summary>
    [Serializable]
    public sealed class ValueRangeModel_t
    {
        public ValueRangeModel_t(string lowerValue, string upperValue, string name)
        {
            LowerValue = lowerValue;
            UpperValue = upperValue;
            Name = name;
        }

        public string LowerValue { get; }
        public string UpperValue { get; }
        public string Name { get; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? $"{LowerValue} ... {UpperValue}" : $"{Name}: {LowerValue} ... {UpperValue}";
    }
}
