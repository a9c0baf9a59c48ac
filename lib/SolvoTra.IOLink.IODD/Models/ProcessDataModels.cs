/*
 * Wraps the process data of a loaded device description in parameter models. A layout builds one
 * model for each direction whose item has a datatype. A direction model expands a record into one
 * model per record item, or an array into one model per element. Item models look up their display
 * info in the description's ProcessDataRefs by the direction's id and their own subindex, and take
 * the direction's access restriction. Item models return the raw data of the whole direction
 * rather than their own part.
 */
namespace SolvoTra.IOLink.IODD.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolvoTra.IOLink.IODD.Datatypes;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// A process data layout with the models of its input and output.
    /// </summary>
    [Serializable]
    public class ProcessDataLayoutModel_t
    {
        public ProcessDataLayoutModel_t(IOLinkDeviceDescriptionBase_t iodd, ProcessData_t processData)
        {
            ProcessData = processData;
            // An input model is built as read-only and an output model as read-write. A direction
            // whose item is missing or has no datatype leaves its model null.
            if (processData.ProcessDataIn?.Datatype != null) ProcessDataInModel = new ProcessDataModel_t(iodd, processData.ProcessDataIn, true);
            if (processData.ProcessDataOut?.Datatype != null) ProcessDataOutModel = new ProcessDataModel_t(iodd, processData.ProcessDataOut, false);
        }

        public ProcessData_t ProcessData { get; }

        /// <summary>
        /// Null when the layout has no (readable) input or output.
        /// </summary>
        public ProcessDataModel_t ProcessDataInModel { get; }
        public ProcessDataModel_t ProcessDataOutModel { get; }
    }

    /// <summary>
    /// The process data of one direction: read-only for input, writable for output. A record
    /// or array expands into its items.
    /// </summary>
    [Serializable]
    public class ProcessDataModel_t : AbstractParameterBase_t
    {
        public ProcessDataModel_t(IOLinkDeviceDescriptionBase_t iodd, ProcessDataItem_t processData, bool isInput)
            : base(iodd, null, DisplayOf(iodd, processData, 0), isInput ? Access.ReadOnly : Access.ReadWrite)
        {
            ProcessData = processData;
        }

        public ProcessDataItem_t ProcessData { get; }

        public override Datatype_t GetDatatype() => ProcessData.Datatype;
        public override Access GetAccessRights() => AccessRestriction.Value;
        /// <summary>
        /// Falls back to the item's id when the item has no Name text.
        /// </summary>
        public override string GetName() => ProcessData.Name?.Value ?? ProcessData.Id;

        public bool CanExpand() => ProcessData.Datatype is Record_t || ProcessData.Datatype is Array_t;

        public override List<AbstractModelBase_t> Childs()
        {
            if (ProcessData.Datatype is Record_t record)
                return record.RecordItems.Select(item => (AbstractModelBase_t)new ProcessRecordItemDataModel_t(this, item)).ToList();
            if (ProcessData.Datatype is Array_t array)
                return Enumerable.Range(1, array.Count).Select(i => (AbstractModelBase_t)new ProcessArrayItemDataModel_t(this, (byte)i)).ToList();
            return base.Childs();
        }

        /// <summary>
        /// Looks up the display info by the item's id, then by subindex. The result is null when
        /// iodd or the id is null, or when either lookup misses.
        /// </summary>
        internal static DisplayInfo_t DisplayOf(IOLinkDeviceDescriptionBase_t iodd, ProcessDataItem_t processData, byte subindex)
        {
            if (iodd != null && processData.Id != null && iodd.ProcessDataRefs.TryGetValue(processData.Id, out var infos) && infos.TryGetValue(subindex, out var info))
                return info;
            return null;
        }
    }

    /// <summary>
    /// One item of a process data record, with the display format of its ProcessDataRecordItemInfo.
    /// </summary>
    [Serializable]
    public class ProcessRecordItemDataModel_t : AbstractParameterBase_t
    {
        public ProcessRecordItemDataModel_t(ProcessDataModel_t root, RecordItem_t recordItem)
            : base(root.Iodd, null, ProcessDataModel_t.DisplayOf(root.Iodd, root.ProcessData, recordItem.Subindex), root.AccessRestriction)
        {
            Root = root;
            RecordItem = recordItem;
        }

        public ProcessDataModel_t Root { get; }
        public RecordItem_t RecordItem { get; }
        public override byte Subindex => RecordItem.Subindex;
        public override Datatype_t GetDatatype() => RecordItem.SimpleDatatype;
        /// <summary>
        /// Root.GetAccessRights and the record item's own AccessRightRestriction are both handed to
        /// Narrow.
        /// </summary>
        public override Access GetAccessRights() => Narrow(Root.GetAccessRights(), RecordItem.AccessRightRestriction);
        /// <summary>
        /// An item without a Name text is shown as the parent's name with its subindex, for example
        /// "PD In [2]".
        /// </summary>
        public override string GetName() => RecordItem.Name?.Value ?? $"{Root.GetName()} [{Subindex}]";

        /// <summary>
        /// Process data is sent whole: the octets of the entire record.
        /// </summary>
        public override byte[] GetRawData() => Root.GetRawData();
    }

    /// <summary>
    /// One element of a process data array.
    /// </summary>
    [Serializable]
    public class ProcessArrayItemDataModel_t : AbstractParameterBase_t
    {
        public ProcessArrayItemDataModel_t(ProcessDataModel_t root, byte subindex)
            : base(root.Iodd, null, ProcessDataModel_t.DisplayOf(root.Iodd, root.ProcessData, subindex), root.AccessRestriction)
        {
            Root = root;
            _subindex = subindex;
        }

        readonly byte _subindex;
        public ProcessDataModel_t Root { get; }
        public override byte Subindex => _subindex;
        /// <summary>
        /// Asks the array for the element datatype of this subindex. The result is null if the
        /// parent's datatype is not an array.
        /// </summary>
        public override Datatype_t GetDatatype() => (Root.ProcessData.Datatype as Array_t)?.GetItem(_subindex);
        public override Access GetAccessRights() => Root.GetAccessRights();
        /// <summary>
        /// Elements have no names of their own, so the parent's name plus the subindex is used.
        /// </summary>
        public override string GetName() => $"{Root.GetName()} [{_subindex}]";
        public override byte[] GetRawData() => Root.GetRawData();
    }
}
