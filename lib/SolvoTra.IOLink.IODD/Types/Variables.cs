namespace SolvoTra.IOLink.IODD.Types
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using SolvoTra.IOLink.IODD.Datatypes;
    using SolvoTra.IOLink.IODD.Extensions;

    /// <summary>
    /// A device parameter reached by ISDU at Index, with its datatype holding the current
    /// value and the last error the device answered.
    /// </summary>
    [Serializable]
    public sealed class Variable_t
    {
        public string Id { get; internal set; }
        public ushort Index { get; internal set; }
        public Datatype_t Datatype { get; internal set; }
        public Access AccessRights { get; internal set; } = Access.ReadWrite;
        public TextRef_t Name { get; internal set; }
        public TextRef_t Description { get; internal set; }
        public bool Dynamic { get; internal set; }

        /// <summary>
        /// ISDU error code and additional code of the last failed access, 0 after a success.
        /// </summary>
        public ushort ErrorCode { get; internal set; }
        public ushort AdditionalCode { get; internal set; }

        public byte[] GetRawData() => Datatype?.GetRawData();

        /// <summary>
        /// Stores the octets of the whole variable (subindex 0) or of one record item or array
        /// element; false when the subindex is unknown or the octets do not fit.
        /// </summary>
        public bool SetRawData(ushort subindex, byte[] data)
        {
            if (Datatype == null || data == null) return false;
            if (subindex == 0) return Datatype.SetRawData(data);
            if (Datatype is Record_t record) return record.GetRecordItem(subindex)?.SetRawData(data) ?? false;
            if (Datatype is Array_t array) return array.GetItem(subindex)?.SetRawData(data) ?? false;
            return false;
        }

        /// <summary>
        /// The simple datatype a condition or subindex points to.
        /// </summary>
        public SimpleDatatype_t GetSimpleDatatype(ushort subindex)
        {
            if (subindex == 0) return Datatype as SimpleDatatype_t;
            if (Datatype is Record_t record) return record.GetRecordItem(subindex)?.SimpleDatatype;
            return (Datatype as Array_t)?.GetItem(subindex);
        }

        internal Variable_t Clone()
        {
            var clone = (Variable_t)MemberwiseClone();
            clone.Datatype = Datatype?.Clone();
            return clone;
        }

        /// <summary>
        /// Applies defaultValue and RecordItemInfo/StdRecordItemRef defaults as the value the
        /// program holds until the device is read.
        /// </summary>
        internal void ApplyDefaults(XmlNode node)
        {
            string error = null;
            var defaultValue = node.Attr("defaultValue");
            if (defaultValue != null && Datatype is SimpleDatatype_t simple) simple.TrySetValue(defaultValue, ref error);
            foreach (var info in node.Children())
            {
                if (info.LocalName != "RecordItemInfo" && info.LocalName != "StdRecordItemRef") continue;
                var value = info.Attr("defaultValue");
                if (value != null) GetSimpleDatatype((ushort)info.AttrLong("subindex"))?.TrySetValue(value, ref error);
            }
        }
    }

    /// <summary>
    /// A condition on the value of a variable or one of its record items (IODD Condition).
    /// </summary>
    [Serializable]
    public sealed class Condition_t
    {
        public Variable_t Variable { get; internal set; }

        /// <summary>
        /// The record item when the condition names a subindex, otherwise null.
        /// </summary>
        public RecordItem_t RecordItem { get; internal set; }
        public ushort Subindex { get; internal set; }
        public string Value { get; internal set; }

        /// <summary>
        /// True when the value the program holds equals the condition value; false while the
        /// value is unknown.
        /// </summary>
        public bool IsConditionMet()
        {
            var datatype = Variable?.GetSimpleDatatype(Subindex);
            if (datatype == null || !datatype.HasValue) return false;
            return datatype.TryParse(Value, out var expected, out _) && Equals(expected, datatype.Value);
        }
    }

    [Serializable]
    public sealed class VariableCollection_t
    {
        public List<Variable_t> Variables { get; } = new List<Variable_t>();

        /// <summary>
        /// The variable that selects the process data layout, or null when no layout has a
        /// condition.
        /// </summary>
        public Variable_t ProcessDataCondition { get; internal set; }

        public Variable_t GetVariable(ushort index) => Variables.Find(v => v.Index == index);
        public Variable_t GetVariable(string id) => Variables.Find(v => v.Id == id);
    }

    [Serializable]
    public sealed class Event_t
    {
        public ushort Code { get; private set; }

        /// <summary>
        /// Notification, Warning or Error.
        /// </summary>
        public string Type { get; private set; }
        public TextRef_t Name { get; private set; }
        public TextRef_t Description { get; private set; }

        /// <summary>
        /// Reads an Event element; an element without a valid code throws.
        /// </summary>
        public Event_t(XmlNode node, ExternalTextCollection_t texts)
        {
            Code = ushort.Parse(node.Attr("code") ?? throw new FormatException($"The event node {node.Name} has no code."), CultureInfo.InvariantCulture);
            Type = node.Attr("type") ?? "Notification";
            Name = TextRef_t.FromChild(node, "Name", texts);
            Description = TextRef_t.FromChild(node, "Description", texts);
        }

        public override string ToString() => $"0x{Code:X4} {Name?.Value} ({Type})";
    }

    [Serializable]
    public sealed class EventCollection_t
    {
        public List<Event_t> Events { get; } = new List<Event_t>();
    }

    [Serializable]
    public sealed class ErrorType_t
    {
        public byte Code { get; internal set; }
        public byte AdditionalCode { get; internal set; }
        public TextRef_t Name { get; internal set; }
        public TextRef_t Description { get; internal set; }

        public override string ToString() => $"0x{Code:X2}{AdditionalCode:X2} {Name?.Value}";
    }

    [Serializable]
    public sealed class ErrorCollection_t
    {
        public List<ErrorType_t> ErrorTypes { get; } = new List<ErrorType_t>();
    }

    /// <summary>
    /// Process data of one direction in a layout.
    /// </summary>
    [Serializable]
    public sealed class ProcessDataItem_t
    {
        public string Id { get; internal set; }
        public int BitLength { get; internal set; }
        public Datatype_t Datatype { get; internal set; }
        public TextRef_t Name { get; internal set; }
    }

    /// <summary>
    /// One process data layout; with a Condition it is in force only while the condition
    /// holds.
    /// </summary>
    [Serializable]
    public sealed class ProcessData_t
    {
        public string Id { get; internal set; }
        public Condition_t Condition { get; internal set; }
        public ProcessDataItem_t ProcessDataIn { get; internal set; }
        public ProcessDataItem_t ProcessDataOut { get; internal set; }
    }

    /// <summary>
    /// Display details of a value in a menu or process data reference.
    /// </summary>
    [Serializable]
    public sealed class DisplayInfo_t
    {
        public double Gradient { get; internal set; } = 1;
        public double Offset { get; internal set; }
        public ushort? UnitCode { get; internal set; }

        /// <summary>
        /// Dec, Dec.N (N decimals), Hex or Bin; null for the plain value.
        /// </summary>
        public string DisplayFormat { get; internal set; }

        internal static DisplayInfo_t FromNode(XmlNode node)
        {
            return new DisplayInfo_t
            {
                Gradient = double.TryParse(node.Attr("gradient"), NumberStyles.Float, CultureInfo.InvariantCulture, out var g) ? g : 1,
                Offset = double.TryParse(node.Attr("offset"), NumberStyles.Float, CultureInfo.InvariantCulture, out var o) ? o : 0,
                UnitCode = node.Attr("unitCode") == null ? (ushort?)null : (ushort)node.AttrLong("unitCode"),
                DisplayFormat = node.Attr("displayFormat")
            };
        }
    }

    /// <summary>
    /// A button of a menu's variable reference: writing ButtonValue to the variable.
    /// </summary>
    [Serializable]
    public sealed class Button_t
    {
        public string ButtonValue { get; internal set; }
        public TextRef_t Description { get; internal set; }
        public TextRef_t ActionStartedMessage { get; internal set; }
    }

    /// <summary>
    /// One entry of a menu: a VariableRef, RecordItemRef or MenuRef.
    /// </summary>
    [Serializable]
    public sealed class MenuItem_t
    {
        public string Kind { get; internal set; }
        public string VariableId { get; internal set; }
        public byte Subindex { get; internal set; }
        public string MenuId { get; internal set; }
        public Access? AccessRightRestriction { get; internal set; }
        public DisplayInfo_t DisplayInfo { get; internal set; }
        public Condition_t Condition { get; internal set; }
        public List<Button_t> Buttons { get; } = new List<Button_t>();
    }

    [Serializable]
    public sealed class Menu_t
    {
        public string Id { get; internal set; }

        /// <summary>
        /// Null when the IODD gives the menu no name.
        /// </summary>
        public TextRef_t Name { get; internal set; }
        public List<MenuItem_t> Items { get; } = new List<MenuItem_t>();
    }
}
