/*
 * Turns IODD XML elements into Datatype_t objects. FromParent picks the first child that carries a
 * datatype, and Create builds the concrete type from its xsi:type, calling FromParent again for
 * record items and array elements. A DatatypeRef is looked up through the caller's resolve
 * function and the result is cloned, so each use owns its value. Unknown types and unresolved
 * references come back as null, which drops a record item or a whole array.
 */
namespace SolvoTra.IOLink.IODD.Datatypes
{
    using System;
    using System.Xml;
    using SolvoTra.IOLink.IODD.Extensions;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// Builds datatypes from IODD elements (Datatype, SimpleDatatype with xsi:type, or
    /// DatatypeRef). A reference is resolved by the given lookup and copied.
    /// </summary>
    internal static class DatatypeFactory
    {
        /// <summary>
        /// The datatype held by a Variable, RecordItem, ProcessDataIn or ArrayT element, or null
        /// when it has none or it cannot be resolved.
        /// </summary>
        public static Datatype_t FromParent(XmlNode parent, ExternalTextCollection_t texts, Func<string, Datatype_t> resolve)
        {
            // Children are scanned in order and the first Datatype, SimpleDatatype or DatatypeRef
            // wins; any later one is ignored, and other children such as Name are passed over.
            foreach (var child in parent.Children())
            {
                switch (child.LocalName)
                {
                    case "Datatype":
                    case "SimpleDatatype":
                        return Create(child, texts, resolve);
                    case "DatatypeRef":
                        // A null from resolve, such as for an unknown id, gives null here rather
                        // than an exception.
                        return resolve(child.Attr("datatypeId"))?.Clone();
                }
            }
            return null;
        }

        public static Datatype_t Create(XmlElement node, ExternalTextCollection_t texts, Func<string, Datatype_t> resolve)
        {
            Datatype_t datatype;
            // Both lengths are read for every type, but only the integer types and records use
            // bitLength, and only the string types use fixedLength.
            int bitLength = (int)node.AttrLong("bitLength");
            int fixedLength = (int)node.AttrLong("fixedLength");
            switch (node.XsiType())
            {
                case "BooleanT": datatype = new Boolean_t(); break;
                case "UIntegerT": datatype = new UInteger_t(bitLength); break;
                case "IntegerT": datatype = new Integer_t(bitLength); break;
                case "Float32T": datatype = new Float32_t(); break;
                case "StringT": datatype = new String_t(fixedLength, node.Attr("encoding")); break;
                case "OctetStringT": datatype = new OctetString_t(fixedLength); break;
                case "TimeT": datatype = new Time_t(); break;
                case "TimeSpanT": datatype = new TimeSpan_t(); break;
                case "RecordT":
                    var record = new Record_t(bitLength, node.AttrBool("subindexAccessSupported", true));
                    foreach (var itemNode in node.Children("RecordItem"))
                    {
                        // Items whose type is missing, unresolved or not simple are skipped, so
                        // the record can hold fewer items than the element lists.
                        if (!(FromParent(itemNode, texts, resolve) is SimpleDatatype_t itemType)) continue;
                        // The subindex is cast to byte, so only values 0 to 255 keep their number.
                        record.RecordItems.Add(new RecordItem_t
                        {
                            Subindex = (byte)itemNode.AttrLong("subindex"),
                            BitOffset = (int)itemNode.AttrLong("bitOffset"),
                            SimpleDatatype = itemType,
                            Name = TextRef_t.FromChild(itemNode, "Name", texts),
                            Description = TextRef_t.FromChild(itemNode, "Description", texts),
                            AccessRightRestriction = ParseAccess(itemNode.Attr("accessRightRestriction"))
                        });
                    }
                    datatype = record;
                    break;
                case "ArrayT":
                    // The element type comes from the ArrayT element's own children; without a
                    // simple one the whole array is dropped as null.
                    if (!(FromParent(node, texts, resolve) is SimpleDatatype_t elementType)) return null;
                    datatype = new Array_t((int)node.AttrLong("count"), node.AttrBool("subindexAccessSupported", true), elementType);
                    break;
                default:
                    return null;
            }

            // Id is set on every built type. Only simple types read SingleValue and ValueRange
            // children, so any under a RecordT or ArrayT element are ignored.
            datatype.Id = node.Attr("id");
            if (datatype is SimpleDatatype_t simple) AddValues(simple, node, texts);
            return datatype;
        }

        /// <summary>
        /// Adds the SingleValue and ValueRange children of the element.
        /// </summary>
        public static void AddValues(SimpleDatatype_t datatype, XmlNode node, ExternalTextCollection_t texts)
        {
            foreach (var child in node.Children())
            {
                // XmlElement.GetAttribute returns an empty string for an absent attribute, so a
                // missing value is stored as empty text rather than null.
                if (child.LocalName == "SingleValue")
                    datatype.SingleValues.Add(new SingleValue_t(child.GetAttribute("value"), TextRef_t.FromChild(child, "Name", texts)));
                else if (child.LocalName == "ValueRange")
                    datatype.ValueRanges.Add(new ValueRange_t(child.GetAttribute("lowerValue"), child.GetAttribute("upperValue"), TextRef_t.FromChild(child, "Name", texts)));
            }
        }

        /// <summary>
        /// Only the exact lowercase codes are recognised; an absent or other text gives null,
        /// meaning no restriction.
        /// </summary>
        public static Access? ParseAccess(string text)
        {
            switch (text)
            {
                case "ro": return Access.ReadOnly;
                case "wo": return Access.WriteOnly;
                case "rw": return Access.ReadWrite;
                default: return null;
            }
        }
    }
}
