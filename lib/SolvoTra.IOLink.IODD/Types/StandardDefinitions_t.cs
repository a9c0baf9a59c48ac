/*
 * Builds lookup tables from an XML file of standard definitions and an XML file of units. Read
 * fills the texts first, then indexes datatype elements by id without building them, then builds
 * variables, events and error types. Variable datatypes and default values are resolved through
 * GetDatatype, which builds a datatype on first request and caches it. Because GetDatatype uses
 * Texts, Read must run before any lookup. ReadUnits fills Units on its own, with its own texts.
 */
namespace SolvoTra.IOLink.IODD.Types
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using SolvoTra.IOLink.IODD.Datatypes;
    using SolvoTra.IOLink.IODD.Extensions;
    using SolvoTra.IOLink.IODD.Helper;

    /// <summary>
    /// The standard definitions an IODD refers to (StdVariableRef, StdEventRef,
    /// StdErrorTypeRef, DatatypeRef) and the unit abbreviations of the unit definitions.
    /// </summary>
    [Serializable]
    public sealed class StandardDefinitions_t
    {
        /// <summary>
        /// Datatype elements not yet built, keyed by id; an entry leaves this table when
        /// GetDatatype builds it.
        /// </summary>
        readonly Dictionary<string, XmlElement> _datatypeNodes = new Dictionary<string, XmlElement>();
        /// <summary>
        /// Datatypes already built, returned as the same instance on every later lookup.
        /// </summary>
        readonly Dictionary<string, Datatype_t> _datatypes = new Dictionary<string, Datatype_t>();

        public ExternalTextCollection_t Texts { get; private set; } = new ExternalTextCollection_t();
        public Dictionary<string, Variable_t> Variables { get; } = new Dictionary<string, Variable_t>();
        public Dictionary<ushort, Event_t> Events { get; } = new Dictionary<ushort, Event_t>();
        public List<ErrorType_t> ErrorTypes { get; } = new List<ErrorType_t>();

        /// <summary>
        /// Unit code to abbreviation, e.g. 1001 to "°C".
        /// </summary>
        public Dictionary<ushort, string> Units { get; } = new Dictionary<ushort, string>();

        /// <summary>
        /// Reads the definitions and the unit file. A path that is null or names no file adds
        /// nothing; a file that is not XML throws.
        /// </summary>
        public static StandardDefinitions_t Load(string definitionsPath, string unitDefinitionsPath)
        {
            var definitions = new StandardDefinitions_t();
            if (definitionsPath != null && File.Exists(definitionsPath)) definitions.Read(XmlHelper.LoadXml(definitionsPath));
            if (unitDefinitionsPath != null && File.Exists(unitDefinitionsPath)) definitions.ReadUnits(XmlHelper.LoadXml(unitDefinitionsPath));
            return definitions;
        }

        public void Read(XmlDocument document)
        {
            var root = document.DocumentElement;
            // Replaced first because every text reference and datatype built below resolves text
            // ids against it.
            Texts = new ExternalTextCollection_t(root.Descendant("ExternalTextCollection"), Languages.en);

            foreach (var node in root.Descendant("DatatypeCollection").Children("Datatype"))
            {
                // Elements without an id are skipped; for a duplicate id the later element wins.
                if (node.Attr("id") != null) _datatypeNodes[node.Attr("id")] = node;
            }

            // The datatype index must be filled before this loop, because GetDatatype, handed to
            // the factory here, finds only ids that are already indexed.
            foreach (var node in root.Descendant("VariableCollection").Children("Variable"))
            {
                // A missing or unparsable accessRights falls back to ReadWrite; index is truncated
                // to 16 bits.
                var variable = new Variable_t
                {
                    Id = node.Attr("id"),
                    Index = (ushort)node.AttrLong("index"),
                    AccessRights = DatatypeFactory.ParseAccess(node.Attr("accessRights")) ?? Access.ReadWrite,
                    Dynamic = node.AttrBool("dynamic"),
                    Datatype = DatatypeFactory.FromParent(node, Texts, GetDatatype),
                    Name = TextRef_t.FromChild(node, "Name", Texts),
                    Description = TextRef_t.FromChild(node, "Description", Texts)
                };
                // Runs after Datatype is set, since the defaults are written into that datatype.
                variable.ApplyDefaults(node);
                // Variables without an id are dropped; a duplicate id replaces the earlier
                // variable.
                if (variable.Id != null) Variables[variable.Id] = variable;
            }

            foreach (var node in root.Descendant("EventCollection").Children("Event"))
            {
                var evt = new Event_t(node, Texts);
                // A second event with the same code replaces the first.
                Events[evt.Code] = evt;
            }

            foreach (var node in root.Descendant("ErrorTypeCollection").Children("ErrorType"))
            {
                // Duplicates are kept; GetErrorType returns the first match.
                ErrorTypes.Add(ReadErrorType(node, Texts));
            }
        }

        public void ReadUnits(XmlDocument document)
        {
            // The unit file's own text collection, separate from Texts.
            var texts = new ExternalTextCollection_t(document.DocumentElement.Descendant("ExternalTextCollection"), Languages.en);
            foreach (var node in document.DocumentElement.Descendant("UnitCollection").Children("Unit"))
            {
                // The abbr attribute is preferred, then the text named by textId, otherwise an
                // empty string; a repeated code overwrites the earlier unit.
                Units[(ushort)node.AttrLong("code")] = node.Attr("abbr") ?? texts.GetText(node.Attr("textId")) ?? string.Empty;
            }
        }

        internal static ErrorType_t ReadErrorType(XmlNode node, ExternalTextCollection_t texts)
        {
            // Both codes are truncated to a byte, so 0x180 is stored as 0x80.
            return new ErrorType_t
            {
                Code = (byte)node.AttrLong("code"),
                AdditionalCode = (byte)node.AttrLong("additionalCode"),
                Name = TextRef_t.FromChild(node, "Name", texts),
                Description = TextRef_t.FromChild(node, "Description", texts)
            };
        }

        /// <summary>
        /// The standard datatype of the id (shared instance: callers copy it), or null.
        /// </summary>
        public Datatype_t GetDatatype(string id)
        {
            if (id == null) return null;
            if (_datatypes.TryGetValue(id, out var datatype)) return datatype;
            if (!_datatypeNodes.TryGetValue(id, out var node)) return null;
            // Removed before building, so a datatype that refers to its own id gets null from the
            // nested lookup instead of recursing without end.
            _datatypeNodes.Remove(id);
            datatype = DatatypeFactory.Create(node, Texts, GetDatatype);
            _datatypes[id] = datatype;
            return datatype;
        }

        /// <summary>
        /// The stored codes are bytes, so a code above 255 never matches and the result is null.
        /// </summary>
        public ErrorType_t GetErrorType(ushort code, ushort additionalCode) => ErrorTypes.Find(e => e.Code == code && e.AdditionalCode == additionalCode);
    }
}
