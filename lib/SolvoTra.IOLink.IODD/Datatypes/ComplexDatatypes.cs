/*
 * Record_t and Array_t hold composite IODD values by owning simple datatypes and packing each
 * part's field octets into one buffer sized from the total bit length. A record places each item
 * at its own BitOffset, while an array derives the offset from the element's position. Encoding
 * asks each part for GetFieldData and inserts it with BitHelper. Decoding copies short input into
 * a zeroed buffer of full size, extracts each part's bits and passes them to that part's
 * SetRawData. Clone replaces the part list with cloned parts, so a copy's values change on their
 * own.
 */
namespace SolvoTra.IOLink.IODD.Datatypes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolvoTra.IOLink.IODD.Helper;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// RecordT: items packed at their bit offsets into BitLength bits.
    /// </summary>
    [Serializable]
    public sealed class Record_t : Datatype_t
    {
        readonly int _bitLength;

        public Record_t(int bitLength, bool subindexAccessSupported)
        {
            _bitLength = bitLength;
            SubindexAccessSupported = subindexAccessSupported;
        }

        public override int BitLength => _bitLength;
        public bool SubindexAccessSupported { get; }
        public List<RecordItem_t> RecordItems { get; private set; } = new List<RecordItem_t>();
        public override bool HasValue => RecordItems.Any(item => item.SimpleDatatype.HasValue);

        public RecordItem_t GetRecordItem(int subindex) => RecordItems.Find(item => item.Subindex == subindex);

        public override byte[] GetRawData()
        {
            // The buffer starts zero-filled, so an item whose GetFieldData is null leaves its bits
            // at zero, and the record yields octets of full size even when no item has a value.
            var data = new byte[BitHelper.ByteLength(_bitLength)];
            foreach (var item in RecordItems)
            {
                var field = item.SimpleDatatype.GetFieldData();
                if (field != null) BitHelper.Insert(data, item.BitOffset, item.SimpleDatatype.BitLength, field);
            }
            return data;
        }

        /// <summary>
        /// Decodes every item. Fewer octets than the record holds are taken as its leading
        /// octets; more are refused.
        /// </summary>
        public override bool SetRawData(byte[] data)
        {
            int size = BitHelper.ByteLength(_bitLength);
            // Input longer than the record, or null, is refused before any item changes.
            if (data == null || data.Length > size) return false;
            // A record of 5 octets given 3 octets decodes them followed by two zero octets, so
            // items lying in the missing part read as zero.
            var full = new byte[size];
            Array.Copy(data, full, data.Length);
            foreach (var item in RecordItems)
            {
                // The item's own result is not checked: an item that refuses its octets keeps its
                // previous value while the method still returns true.
                item.SimpleDatatype.SetRawData(BitHelper.Extract(full, item.BitOffset, item.SimpleDatatype.BitLength));
            }
            return true;
        }

        public override string GetFormattedValue()
        {
            if (!HasValue) return null;
            // An unnamed item falls back to its subindex, and an item without a value formats as
            // empty text, giving for example "Speed: 12; 3: ".
            return string.Join("; ", RecordItems.Select(item => $"{item.Name?.Value ?? item.Subindex.ToString()}: {item.SimpleDatatype.GetFormattedValue()}"));
        }

        public override void Clear() => RecordItems.ForEach(item => item.SimpleDatatype.Clear());

        public override Datatype_t Clone()
        {
            // Only RecordItems is replaced with cloned items; the bit length and flag copied by
            // MemberwiseClone carry no value.
            var clone = (Record_t)MemberwiseClone();
            clone.RecordItems = RecordItems.Select(item => item.Clone()).ToList();
            return clone;
        }
    }

    /// <summary>
    /// One item of a record: its subindex, bit offset and simple datatype.
    /// </summary>
    [Serializable]
    public sealed class RecordItem_t
    {
        public byte Subindex { get; internal set; }
        public int BitOffset { get; internal set; }
        public SimpleDatatype_t SimpleDatatype { get; internal set; }
        public TextRef_t Name { get; internal set; }
        public TextRef_t Description { get; internal set; }

        /// <summary>
        /// Narrower access than the record's own, or null.
        /// </summary>
        public Access? AccessRightRestriction { get; internal set; }

        public bool SetRawData(byte[] data) => SimpleDatatype.SetRawData(data);

        public RecordItem_t Clone()
        {
            var clone = (RecordItem_t)MemberwiseClone();
            // Name, Description and the restriction stay shared with the original; only the
            // datatype, which holds the value, is cloned.
            clone.SimpleDatatype = (SimpleDatatype_t)SimpleDatatype.Clone();
            return clone;
        }
    }

    /// <summary>
    /// ArrayT: Count elements of one simple type; subindex 1 is the first (most significant)
    /// element.
    /// </summary>
    [Serializable]
    public sealed class Array_t : Datatype_t
    {
        public Array_t(int count, bool subindexAccessSupported, SimpleDatatype_t elementType)
        {
            Count = count;
            SubindexAccessSupported = subindexAccessSupported;
            ElementType = elementType;
            // Each element is its own clone of the template, so setting one element's value leaves
            // the others and the template untouched.
            for (int i = 0; i < count; i++) Items.Add((SimpleDatatype_t)elementType.Clone());
        }

        public int Count { get; }
        public bool SubindexAccessSupported { get; }
        public SimpleDatatype_t ElementType { get; }
        public List<SimpleDatatype_t> Items { get; private set; } = new List<SimpleDatatype_t>();
        public override int BitLength => Count * ElementType.BitLength;
        public override bool HasValue => Items.Any(item => item.HasValue);

        /// <summary>
        /// The element of a subindex (1 to Count), or null.
        /// </summary>
        public SimpleDatatype_t GetItem(int subindex) => subindex >= 1 && subindex <= Count ? Items[subindex - 1] : null;

        /// <summary>
        /// Position 0 takes the highest offset: for 3 elements of 8 bits, positions 0, 1 and 2 sit
        /// at offsets 16, 8 and 0.
        /// </summary>
        int BitOffset(int position) => (Count - 1 - position) * ElementType.BitLength;

        public override byte[] GetRawData()
        {
            var data = new byte[BitHelper.ByteLength(BitLength)];
            for (int i = 0; i < Count; i++)
            {
                var field = Items[i].GetFieldData();
                if (field != null) BitHelper.Insert(data, BitOffset(i), ElementType.BitLength, field);
            }
            return data;
        }

        /// <summary>
        /// Decodes the elements the octets hold; a shorter answer (an array of variable length
        /// such as the profile characteristic) leaves the missing elements without a value.
        /// </summary>
        public override bool SetRawData(byte[] data)
        {
            int size = BitHelper.ByteLength(BitLength);
            if (data == null || data.Length > size) return false;
            // Only whole elements count: 4 elements of 16 bits given 5 octets give 40 / 16 = 2, so
            // positions 2 and 3 are cleared.
            int present = Math.Min(Count, data.Length * 8 / ElementType.BitLength);
            var full = new byte[size];
            Array.Copy(data, full, data.Length);
            for (int i = 0; i < Count; i++)
            {
                if (i < present) Items[i].SetRawData(BitHelper.Extract(full, BitOffset(i), ElementType.BitLength));
                else Items[i].Clear();
            }
            return true;
        }

        /// <summary>
        /// Elements without a value are left out, so positions in the text need not match
        /// subindexes.
        /// </summary>
        public override string GetFormattedValue() => HasValue ? string.Join("; ", Items.Where(i => i.HasValue).Select(i => i.GetFormattedValue())) : null;

        public override void Clear() => Items.ForEach(item => item.Clear());

        public override Datatype_t Clone()
        {
            var clone = (Array_t)MemberwiseClone();
            // ElementType stays shared with the original; after construction it is read only for
            // its bit length.
            clone.Items = Items.Select(item => (SimpleDatatype_t)item.Clone()).ToList();
            return clone;
        }
    }
}
