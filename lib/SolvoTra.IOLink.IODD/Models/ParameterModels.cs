namespace SolvoTra.IOLink.IODD.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolvoTra.IOLink.IODD.Datatypes;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// A variable of the description, as a menu shows it or in the list of all parameters.
    /// A record or array variable expands into its items.
    /// </summary>
    [Serializable]
    public class VariableModel_t : AbstractParameterBase_t
    {
        public VariableModel_t(IOLinkDeviceDescriptionBase_t iodd, Variable_t variable, DisplayInfo_t displayInfo = null, Access? accessRestriction = null)
            : base(iodd, variable, displayInfo, accessRestriction)
        {
        }

        /// <summary>
        /// True when the variable's datatype is not known from the description.
        /// </summary>
        public bool DynamicType => Variable.Datatype == null;

        public override Datatype_t GetDatatype() => Variable.Datatype;

        public override string GetName() => Variable.Name?.Value ?? Variable.Id;

        public bool CanExpand() => Variable.Datatype is Record_t || Variable.Datatype is Array_t;

        public override List<AbstractModelBase_t> Childs()
        {
            var access = GetAccessRights();
            if (Variable.Datatype is Record_t record)
                return record.RecordItems.Select(item => (AbstractModelBase_t)new RecordItemModel_t(Iodd, Variable, item, null, access)).ToList();
            if (Variable.Datatype is Array_t array)
                return Enumerable.Range(1, array.Count).Select(i => (AbstractModelBase_t)new ArrayItemModel_t(Iodd, Variable, (byte)i, null, access)).ToList();
            return base.Childs();
        }
    }

    /// <summary>
    /// One item of a record variable, reached by its subindex.
    /// </summary>
    [Serializable]
    public class RecordItemModel_t : AbstractParameterBase_t
    {
        public RecordItemModel_t(IOLinkDeviceDescriptionBase_t iodd, Variable_t variable, RecordItem_t recordItem, DisplayInfo_t displayInfo = null, Access? accessRestriction = null)
            : base(iodd, variable, displayInfo, accessRestriction)
        {
            RecordItem = recordItem;
        }

        public RecordItem_t RecordItem { get; }
        public override byte Subindex => RecordItem.Subindex;
        public override Datatype_t GetDatatype() => RecordItem.SimpleDatatype;
        public override string GetName() => RecordItem.Name?.Value ?? $"{Variable.Name?.Value} [{Subindex}]";

        /// <summary>
        /// None when the record cannot be accessed by subindex; otherwise the narrowest of the
        /// variable's rights, the menu restriction and the item's own restriction.
        /// </summary>
        public override Access GetAccessRights()
        {
            if (Variable.Datatype is Record_t record && !record.SubindexAccessSupported) return Access.None;
            return Narrow(base.GetAccessRights(), RecordItem.AccessRightRestriction);
        }
    }

    /// <summary>
    /// One element of an array variable; subindex 1 is the first element.
    /// </summary>
    [Serializable]
    public class ArrayItemModel_t : AbstractParameterBase_t
    {
        public ArrayItemModel_t(IOLinkDeviceDescriptionBase_t iodd, Variable_t variable, byte subindex, DisplayInfo_t displayInfo = null, Access? accessRestriction = null)
            : base(iodd, variable, displayInfo, accessRestriction)
        {
            _subindex = subindex;
        }

        readonly byte _subindex;
        public override byte Subindex => _subindex;
        public override Datatype_t GetDatatype() => (Variable.Datatype as Array_t)?.GetItem(_subindex);
        public override string GetName() => $"{Variable.Name?.Value ?? Variable.Id} [{_subindex}]";

        public override Access GetAccessRights()
        {
            if (Variable.Datatype is Array_t array && !array.SubindexAccessSupported) return Access.None;
            return base.GetAccessRights();
        }
    }

    /// <summary>
    /// A button of a menu: writes its value to the variable (e.g. a system command).
    /// </summary>
    [Serializable]
    public class ButtonModel_t : AbstractModelBase_t
    {
        public ButtonModel_t(Variable_t variable, Button_t button)
        {
            Variable = variable;
            Button = button;
        }

        public Variable_t Variable { get; }
        public Button_t Button { get; }
        public ushort Index => Variable.Index;
        public byte Subindex => 0;

        public override string GetName() => Button.Description?.Value ?? Button.ButtonValue;

        /// <summary>
        /// The button value encoded in the variable's datatype, or null when it does not fit;
        /// the variable's own value is left as it is.
        /// </summary>
        public byte[] GetRawData()
        {
            if (!(Variable.Datatype?.Clone() is SimpleDatatype_t datatype)) return null;
            string error = null;
            return datatype.TrySetValue(Button.ButtonValue, ref error) ? datatype.GetRawData() : null;
        }
    }
}
