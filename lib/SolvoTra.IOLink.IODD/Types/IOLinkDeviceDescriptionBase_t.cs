/*
 * Loads an IO-Link device description from XML into an object model, and afterwards holds the
 * answers the device gives. Load first checks the root element and reads the profile revision,
 * then loads the standard definitions for that revision, then reads the sections in a fixed order.
 * Variables come before process data and menus because ReadCondition looks variables up. Process
 * data comes before the comm network profile because the basic info's lengths are taken from the
 * layouts. Datatypes are built on demand by ResolveDatatype and cached by id. At run time
 * SetIsduAnswer and SetProcessDataInData write values into the model, and
 * ConditionalVariableChanged tells listeners when a variable that selects menus or the layout has
 * changed.
 */
namespace SolvoTra.IOLink.IODD.Types
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using SolvoTra.IOLink.IODD.Datatypes;
    using SolvoTra.IOLink.IODD.Extensions;
    using SolvoTra.IOLink.IODD.Helper;

    /// <summary>
    /// A loaded IO-Link device description (IODD V1.0.1 or V1.1) merged with the standard
    /// definitions. It holds the values the program last read from or wrote to the device.
    /// </summary>
    [Serializable]
    public partial class IOLinkDeviceDescriptionBase_t
    {
        /// <summary>
        /// Raw Datatype elements waiting to be built. ResolveDatatype moves an entry from here into
        /// _datatypes the first time its id is asked for.
        /// </summary>
        readonly Dictionary<string, XmlElement> _datatypeNodes = new Dictionary<string, XmlElement>();
        /// <summary>
        /// Datatypes already built from this description, by id.
        /// </summary>
        readonly Dictionary<string, Datatype_t> _datatypes = new Dictionary<string, Datatype_t>();

        public string FileName { get; private set; }
        public ExternalTextCollection_t TextCollection { get; private set; }
        public StandardDefinitions_t StandardDefinitions { get; private set; }
        public DocumentInfo_t DocumentInfo { get; } = new DocumentInfo_t();
        public DeviceIdentity_t DeviceIdentity { get; } = new DeviceIdentity_t();
        public DeviceBasicInfoBase_t DeviceBasicInfo { get; private set; }
        public Features_t Features { get; } = new Features_t();
        public GenericCommNetworkProfile_t GenericCommNetworkProfile { get; private set; }
        public VariableCollection_t VariableCollection { get; } = new VariableCollection_t();
        public List<ProcessData_t> ProcessDataCollection { get; } = new List<ProcessData_t>();
        public EventCollection_t EventCollection { get; } = new EventCollection_t();
        public ErrorCollection_t ErrorCollection { get; } = new ErrorCollection_t();
        public Dictionary<string, Menu_t> Menus { get; } = new Dictionary<string, Menu_t>();

        /// <summary>
        /// Per role the top level menus in IODD order: (IdentificationMenu, menu id), ...
        /// </summary>
        public Dictionary<UserRole, List<KeyValuePair<string, string>>> RoleMenuSets { get; } = new Dictionary<UserRole, List<KeyValuePair<string, string>>>();

        /// <summary>
        /// Display details of process data per ProcessDataIn/Out id and subindex (0: whole).
        /// </summary>
        public Dictionary<string, Dictionary<byte, DisplayInfo_t>> ProcessDataRefs { get; } = new Dictionary<string, Dictionary<byte, DisplayInfo_t>>();

        /// <summary>
        /// Raised after SetIsduAnswer changed a variable that a menu condition or the process
        /// data layout depends on.
        /// </summary>
        public event EventHandler ConditionalVariableChanged;

        /// <summary>
        /// Instances come only from Load, which creates either this class or the wireless subclass.
        /// </summary>
        protected IOLinkDeviceDescriptionBase_t()
        {
        }

        /// <summary>
        /// Loads an IODD file with the standard definitions of its version (the settings'
        /// StandardDefinitionV11Path or StandardDefinitionV101Path) and the unit definitions.
        /// A file that is not an IODD throws InvalidDataException.
        /// </summary>
        public static IOLinkDeviceDescriptionBase_t Load(string ioddPath, string standardDefinitionV11Path, string standardDefinitionV101Path, string standardUnitDefinitionV11Path)
        {
            XmlDocument document;
            try
            {
                document = XmlHelper.LoadXml(ioddPath);
            }
            catch (XmlException ex)
            {
                // Wrapping the parser's XmlException lets callers catch one exception type for any
                // file that is not an IODD.
                throw new InvalidDataException($"The file {ioddPath} is not an IODD: {ex.Message}", ex);
            }

            // The revision must be known before reading the body, because it decides which
            // standard definitions file to load.
            var version = ReadVersion(document);
            // The unit definitions are taken from the V1.1 path whichever revision the IODD has.
            var standards = StandardDefinitions_t.Load(version == IODDVersion.IODD_V11 ? standardDefinitionV11Path : standardDefinitionV101Path, standardUnitDefinitionV11Path);
            var iodd = Load(document, version, standards);
            // FileName is set only after a successful read, so Read never sees it.
            iodd.FileName = ioddPath;
            return iodd;
        }

        /// <summary>
        /// Builds the description from a loaded document; wireless devices give an
        /// IOLinkDeviceDescriptionWireless_t.
        /// </summary>
        static IOLinkDeviceDescriptionBase_t Load(XmlDocument document, IODDVersion version, StandardDefinitions_t standards)
        {
            var root = document.DocumentElement;
            var profile = root.Child("CommNetworkProfile");
            var body = root.Child("ProfileBody");
            var function = body?.Child("DeviceFunction");
            // These three elements are required. Without any one of them nothing is read and
            // InvalidDataException is thrown.
            if (body?.Child("DeviceIdentity") == null || function == null || profile == null)
                throw new InvalidDataException("The document is not an IODD: DeviceIdentity, DeviceFunction or CommNetworkProfile is missing.");

            // The concrete class is chosen by the profile's xsi:type. Any type name containing
            // "Wireless" gives the wireless kind.
            var iodd = (profile.XsiType() ?? string.Empty).Contains("Wireless") ? new IOLinkDeviceDescriptionWireless_t() : new IOLinkDeviceDescriptionBase_t();
            iodd.StandardDefinitions = standards;
            // The texts are read before Read because every TextRef_t built during reading resolves
            // against this collection. English is asked for.
            iodd.TextCollection = new ExternalTextCollection_t(root.Child("ExternalTextCollection"), Languages.en);
            try
            {
                iodd.Read(root, body, function, profile, version);
            }
            catch (Exception ex) when (!(ex is InvalidDataException))
            {
                // Any other failure is wrapped in an InvalidDataException. An InvalidDataException
                // passes through unwrapped, so its message is not nested.
                throw new InvalidDataException($"The IODD could not be read: {ex.Message}", ex);
            }
            return iodd;
        }

        static IODDVersion ReadVersion(XmlDocument document)
        {
            var root = document.DocumentElement;
            if (root == null || root.LocalName != "IODevice")
                throw new InvalidDataException($"The document is not an IODD: its root element is {root?.LocalName ?? "missing"}, not IODevice.");
            var revision = root.Child("ProfileHeader")?.Child("ProfileRevision")?.InnerText?.Trim();
            // Only a ProfileRevision of exactly "1.1" reads as V1.1. Any other value, or no value,
            // reads as V1.0.
            return revision == "1.1" ? IODDVersion.IODD_V11 : IODDVersion.IODD_V10;
        }

        void Read(XmlElement root, XmlElement body, XmlElement function, XmlElement profile, IODDVersion version)
        {
            var info = root.Child("DocumentInfo");
            if (info != null)
            {
                DocumentInfo.Version = info.Attr("version") ?? string.Empty;
                DocumentInfo.CopyRight = info.Attr("copyright") ?? string.Empty;
                // An unparseable releaseDate leaves ReleaseDate null instead of failing the load.
                if (DateTime.TryParse(info.Attr("releaseDate"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date))
                    DocumentInfo.ReleaseDate = date;
            }

            ReadIdentity(body.Child("DeviceIdentity"));

            var features = function.Child("Features");
            if (features != null)
            {
                Features.BlockParameter = features.AttrBool("blockParameter");
                Features.DataStorage = features.AttrBool("dataStorage");
                // profileCharacteristic is a space-separated list: "48 49" adds 48 and 49, and
                // tokens that are not ushort numbers are skipped.
                foreach (var id in (features.Attr("profileCharacteristic") ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (ushort.TryParse(id, out var pid)) Features.ProfileCharacteristic.Add(pid);
                }
                var locks = features.Child("SupportedAccessLocks");
                if (locks != null)
                {
                    Features.SupportedAccessLocks = new SupportedAccessLocks_t
                    {
                        Parameter = locks.AttrBool("parameter"),
                        DataStorage = locks.AttrBool("dataStorage"),
                        LocalParametrization = locks.AttrBool("localParameterization"),
                        LocalUserInterface = locks.AttrBool("localUserInterface")
                    };
                }
            }

            // Datatype elements are only registered here, before any variable is read, so
            // ResolveDatatype can find them when it is first asked. A repeated id keeps the last
            // element.
            foreach (var node in function.Child("DatatypeCollection").Children("Datatype"))
            {
                if (node.Attr("id") != null) _datatypeNodes[node.Attr("id")] = node;
            }

            // The order matters: ReadCondition in the process data and menu steps needs the
            // variables, and ReadCommNetworkProfile takes its lengths from ProcessDataCollection.
            ReadVariables(function.Child("VariableCollection"));
            ReadProcessData(function.Child("ProcessDataCollection"));
            ReadEventsAndErrors(function);
            ReadUserInterface(function.Child("UserInterface"));
            ReadCommNetworkProfile(profile, version);
        }

        void ReadIdentity(XmlElement identity)
        {
            var texts = TextCollection;
            // The attribute is read as a long and cast to the field's width.
            DeviceIdentity.VendorId = (ushort)identity.AttrLong("vendorId");
            DeviceIdentity.VendorName = identity.Attr("vendorName") ?? string.Empty;
            DeviceIdentity.DeviceId = (uint)identity.AttrLong("deviceId");
            DeviceIdentity.VendorUrl = TextRef_t.FromChild(identity, "VendorUrl", texts);
            DeviceIdentity.VendorLogo = identity.Child("VendorLogo")?.Attr("name");
            DeviceIdentity.DeviceName = TextRef_t.FromChild(identity, "DeviceName", texts);
            foreach (var node in identity.Child("DeviceVariantCollection").Children("DeviceVariant"))
            {
                DeviceIdentity.DeviceVariants.Add(new DeviceVariant_t
                {
                    ProductId = node.Attr("productId") ?? string.Empty,
                    DeviceSymbol = node.Attr("deviceSymbol"),
                    DeviceIcon = node.Attr("deviceIcon"),
                    Name = TextRef_t.FromChild(node, "Name", texts),
                    Description = TextRef_t.FromChild(node, "Description", texts)
                });
            }
        }

        /// <summary>
        /// The datatype of the id from the IODD's DatatypeCollection, then from the standard
        /// definitions (shared instance: callers copy it).
        /// </summary>
        Datatype_t ResolveDatatype(string id)
        {
            if (id == null) return null;
            // A datatype built earlier is returned as the same instance on every later call.
            if (_datatypes.TryGetValue(id, out var datatype)) return datatype;
            if (_datatypeNodes.TryGetValue(id, out var node))
            {
                // The node is removed before it is built. A datatype that refers to its own id
                // therefore finds neither a cached type nor a node on the inner lookup, and falls
                // to the standard definitions instead of recursing without end.
                _datatypeNodes.Remove(id);
                // ResolveDatatype is passed to the factory so that datatypes this one refers to
                // are resolved the same way, with the same cache.
                datatype = DatatypeFactory.Create(node, TextCollection, ResolveDatatype);
                _datatypes[id] = datatype;
                return datatype;
            }
            // An id that the IODD does not define goes to the standard definitions.
            return StandardDefinitions.GetDatatype(id);
        }

        void ReadVariables(XmlElement collection)
        {
            var texts = TextCollection;
            foreach (var node in collection.Children())
            {
                Variable_t variable;
                if (node.LocalName == "StdVariableRef")
                {
                    // A standard variable is copied, then narrowed by the reference: its fixed
                    // string length, the standard single values it lists, added values, defaults.
                    if (!StandardDefinitions.Variables.TryGetValue(node.Attr("id") ?? string.Empty, out var standard)) continue;
                    // The clone lets the narrowing below change this device's copy without
                    // changing the shared standard variable.
                    variable = standard.Clone();
                    if (variable.Datatype is String_t text && node.Attr("fixedLengthRestriction") != null)
                        text.FixedLength = (int)node.AttrLong("fixedLengthRestriction");
                    if (variable.Datatype is SimpleDatatype_t simple)
                    {
                        var listed = node.Children("StdSingleValueRef").Select(r => r.GetAttribute("value")).ToList();
                        // For example, if the standard variable allows 0, 1 and 2 and the
                        // reference lists only 1, then only 1 is kept. A reference that lists no
                        // single values keeps all of them.
                        if (listed.Count > 0) simple.SingleValues.RemoveAll(sv => !listed.Contains(sv.Value));
                        DatatypeFactory.AddValues(simple, node, texts);
                    }
                }
                else if (node.LocalName == "Variable")
                {
                    variable = new Variable_t
                    {
                        Id = node.Attr("id"),
                        Index = (ushort)node.AttrLong("index"),
                        AccessRights = DatatypeFactory.ParseAccess(node.Attr("accessRights")) ?? Access.ReadWrite,
                        Dynamic = node.AttrBool("dynamic"),
                        Datatype = DatatypeFactory.FromParent(node, texts, ResolveDatatype),
                        Name = TextRef_t.FromChild(node, "Name", texts),
                        Description = TextRef_t.FromChild(node, "Description", texts)
                    };
                }
                else continue;

                // Both kinds of variable take their default values from the element that declared
                // or referenced them.
                variable.ApplyDefaults(node);
                VariableCollection.Variables.Add(variable);
            }

            // V_DirectParameters_1 (index 0) is part of every device even when not referenced.
            if (VariableCollection.GetVariable(0) == null && StandardDefinitions.Variables.TryGetValue("V_DirectParameters_1", out var directParameters))
                VariableCollection.Variables.Insert(0, directParameters.Clone());
        }

        /// <summary>
        /// The condition of a Condition element, or null when it names no known variable.
        /// </summary>
        internal Condition_t ReadCondition(XmlElement node)
        {
            // A missing Condition element and an unknown variableId both give null, so the layout
            // or menu item has no condition.
            var variable = node == null ? null : VariableCollection.GetVariable(node.Attr("variableId") ?? string.Empty);
            if (variable == null) return null;
            // A subindex of 0, which an absent attribute also gives, tests the whole variable, so
            // no record item is looked up.
            var subindex = (ushort)node.AttrLong("subindex");
            return new Condition_t
            {
                Variable = variable,
                Subindex = subindex,
                RecordItem = subindex == 0 ? null : (variable.Datatype as Record_t)?.GetRecordItem(subindex),
                Value = node.GetAttribute("value")
            };
        }

        void ReadProcessData(XmlElement collection)
        {
            foreach (var node in collection.Children("ProcessData"))
            {
                var processData = new ProcessData_t
                {
                    Id = node.Attr("id"),
                    Condition = ReadCondition(node.Child("Condition")),
                    ProcessDataIn = ReadProcessDataItem(node.Child("ProcessDataIn")),
                    ProcessDataOut = ReadProcessDataItem(node.Child("ProcessDataOut"))
                };
                // Only the first layout that has a condition sets ProcessDataCondition.
                // SetIsduAnswer uses this variable to decide when to raise
                // ConditionalVariableChanged.
                if (processData.Condition != null && VariableCollection.ProcessDataCondition == null)
                    VariableCollection.ProcessDataCondition = processData.Condition.Variable;
                ProcessDataCollection.Add(processData);
            }
        }

        ProcessDataItem_t ReadProcessDataItem(XmlElement node)
        {
            // An absent direction stays null, so ProcessDataLayoutModel_t builds no model for it.
            if (node == null) return null;
            return new ProcessDataItem_t
            {
                Id = node.Attr("id"),
                BitLength = (int)node.AttrLong("bitLength"),
                Datatype = DatatypeFactory.FromParent(node, TextCollection, ResolveDatatype),
                Name = TextRef_t.FromChild(node, "Name", TextCollection)
            };
        }

        void ReadEventsAndErrors(XmlElement function)
        {
            foreach (var node in function.Child("EventCollection").Children())
            {
                // The device's own events are kept in document order. A StdEventRef to a code the
                // standard definitions do not know adds nothing.
                if (node.LocalName == "Event") EventCollection.Events.Add(new Event_t(node, TextCollection));
                else if (node.LocalName == "StdEventRef" && StandardDefinitions.Events.TryGetValue((ushort)node.AttrLong("code"), out var standard))
                    EventCollection.Events.Add(standard);
            }
            foreach (var node in function.Child("ErrorTypeCollection").Children())
            {
                if (node.LocalName == "ErrorType") ErrorCollection.ErrorTypes.Add(StandardDefinitions_t.ReadErrorType(node, TextCollection));
                else if (node.LocalName == "StdErrorTypeRef")
                {
                    // A standard error type is found by its code and additional code together. An
                    // unknown pair is skipped.
                    var standard = StandardDefinitions.GetErrorType((ushort)node.AttrLong("code"), (ushort)node.AttrLong("additionalCode"));
                    if (standard != null) ErrorCollection.ErrorTypes.Add(standard);
                }
            }
        }

        void ReadUserInterface(XmlElement userInterface)
        {
            var texts = TextCollection;
            foreach (var node in userInterface.Child("MenuCollection").Children("Menu"))
            {
                var menu = new Menu_t { Id = node.Attr("id"), Name = TextRef_t.FromChild(node, "Name", texts) };
                foreach (var itemNode in node.Children())
                {
                    // Only references become menu items. Other children, such as Name, are
                    // skipped.
                    if (itemNode.LocalName != "VariableRef" && itemNode.LocalName != "RecordItemRef" && itemNode.LocalName != "MenuRef") continue;
                    var item = new MenuItem_t
                    {
                        Kind = itemNode.LocalName,
                        VariableId = itemNode.Attr("variableId"),
                        Subindex = (byte)itemNode.AttrLong("subindex"),
                        MenuId = itemNode.Attr("menuId"),
                        AccessRightRestriction = DatatypeFactory.ParseAccess(itemNode.Attr("accessRightRestriction")),
                        DisplayInfo = DisplayInfo_t.FromNode(itemNode),
                        Condition = ReadCondition(itemNode.Child("Condition"))
                    };
                    // Each Button child adds its value together with its texts.
                    foreach (var button in itemNode.Children("Button"))
                    {
                        item.Buttons.Add(new Button_t
                        {
                            ButtonValue = button.GetAttribute("buttonValue"),
                            Description = TextRef_t.FromChild(button, "Description", texts),
                            ActionStartedMessage = TextRef_t.FromChild(button, "ActionStartedMessage", texts)
                        });
                    }
                    menu.Items.Add(item);
                }
                // A menu without an id is dropped. A repeated id keeps the last menu read.
                if (menu.Id != null) Menus[menu.Id] = menu;
            }

            // Each role set element is mapped to its role, and each of its children becomes a pair
            // of the element name and the menu id. Children without a menuId are skipped.
            var roleSets = new[] { ("ObserverRoleMenuSet", UserRole.Observer), ("MaintenanceRoleMenuSet", UserRole.Maintenance), ("SpecialistRoleMenuSet", UserRole.Specialist) };
            foreach (var (name, role) in roleSets)
            {
                RoleMenuSets[role] = userInterface.Child(name).Children()
                    .Where(m => m.Attr("menuId") != null)
                    .Select(m => new KeyValuePair<string, string>(m.LocalName, m.Attr("menuId"))).ToList();
            }

            foreach (var node in userInterface.Child("ProcessDataRefCollection").Children("ProcessDataRef"))
            {
                // Subindex 0 holds the display info of the ProcessDataRef itself, and each
                // ProcessDataRecordItemInfo adds its own subindex. ProcessDataModel_t.DisplayOf
                // reads this map.
                var infos = new Dictionary<byte, DisplayInfo_t> { [0] = DisplayInfo_t.FromNode(node) };
                foreach (var itemInfo in node.Children("ProcessDataRecordItemInfo")) infos[(byte)itemInfo.AttrLong("subindex")] = DisplayInfo_t.FromNode(itemInfo);
                if (node.Attr("processDataId") != null) ProcessDataRefs[node.Attr("processDataId")] = infos;
            }
        }

        void ReadCommNetworkProfile(XmlElement profile, IODDVersion version)
        {
            var layers = profile.Child("TransportLayers");
            var physical = layers?.Child("PhysicalLayer");
            // The revision comes from the profile's iolinkRevision and may differ from the
            // document revision passed in as version.
            var revision = profile.Attr("iolinkRevision") == "V1.1" ? IODDVersion.IODD_V11 : IODDVersion.IODD_V10;
            // Any compatibleWith attribute counts as true, whatever its value.
            bool compatible = profile.Attr("compatibleWith") != null;

            // The wireless subclass was chosen in Load, so the profile's type decides this branch.
            if (this is IOLinkDeviceDescriptionWireless_t wireless)
            {
                wireless.CommNetworkProfile.IoLinkRevision = revision;
                wireless.CommNetworkProfile.CompatibleWith = compatible;
                var bridge = layers?.Child("BridgeLayer");
                if (bridge != null)
                {
                    var merger = bridge.Child("MergerTool");
                    wireless.CommNetworkProfile.TransportLayers.BridgeLayer = new BridgeLayer_t
                    {
                        DeviceFileName = bridge.Attr("deviceFileName") ?? string.Empty,
                        BridgeFileName = bridge.Attr("bridgeFileName") ?? string.Empty,
                        MergerTool = merger == null ? null : new MergerTool_t
                        {
                            VendorName = merger.Attr("vendorName") ?? string.Empty,
                            Name = merger.Attr("name") ?? string.Empty,
                            Version = merger.Attr("version") ?? string.Empty
                        }
                    };
                }
                // The generic profile and the wireless CommNetworkProfile refer to the same
                // object.
                GenericCommNetworkProfile = wireless.CommNetworkProfile;
                DeviceBasicInfo = new DeviceBasicInfoWireless_t
                {
                    IsBridge = bridge != null || (physical?.AttrBool("isBridge") ?? false),
                    DoubleSlot = physical?.AttrBool("doubleSlot") ?? false,
                    IsduSupported = true
                };
            }
            else
            {
                var wired = new CommNetworkProfile_t { IoLinkRevision = revision, CompatibleWith = compatible };
                var layer = wired.TransportLayers.PhysicalLayer;
                if (physical != null)
                {
                    // An unknown or missing bitrate falls back to COM2.
                    layer.Bitrate = Enum.TryParse<Bitrate>(physical.Attr("bitrate"), out var bitrate) ? bitrate : Bitrate.COM2;
                    layer.MinCycleTime = (uint)physical.AttrLong("minCycleTime");
                    layer.SioSupported = physical.AttrBool("sioSupported");
                    layer.MSequenceCapability = (byte)physical.AttrLong("mSequenceCapability");
                    foreach (var node in physical.Children("Connection")) layer.Connections.Add(ReadConnection(node));
                }
                GenericCommNetworkProfile = wired;
                DeviceBasicInfo = new DeviceBasicInfo_t
                {
                    SioSupported = layer.SioSupported,
                    MSequenceCapability = layer.MSequenceCapability,
                    IsduSupported = (layer.MSequenceCapability & 0x01) != 0
                };
            }

            // The fields shared by both kinds are filled in after the branch, on whichever object
            // was created.
            var basic = DeviceBasicInfo;
            basic.IoddVersion = version;
            basic.VendorId = DeviceIdentity.VendorId;
            basic.DeviceId = DeviceIdentity.DeviceId;
            // Without a physical layer the minimum cycle time stays 0.
            basic.MinCycleTime = physical == null ? 0 : (uint)physical.AttrLong("minCycleTime");
            // Max ignores layouts without that direction, and an empty or direction-less
            // collection gives null, which becomes 0. For example, input bit lengths of 16 and 32
            // pass 32 to BitHelper.ByteLength.
            basic.ProcessDataInLength = (ushort)BitHelper.ByteLength(ProcessDataCollection.Max(pd => pd.ProcessDataIn?.BitLength) ?? 0);
            basic.ProcessDataOutLength = (ushort)BitHelper.ByteLength(ProcessDataCollection.Max(pd => pd.ProcessDataOut?.BitLength) ?? 0);
            basic.DataStorageSupported = Features.DataStorage;
            basic.BlockParameter = Features.BlockParameter;
        }

        Connection_t ReadConnection(XmlElement node)
        {
            // The connector kind is chosen by the prefix of the xsi:type in the order below. An
            // unknown or missing type gives Other.
            var type = node.XsiType() ?? string.Empty;
            var connection = new Connection_t
            {
                ConnectionType = type.StartsWith("M5") ? ConnectionTypes.M5
                    : type.StartsWith("M8") ? ConnectionTypes.M8
                    : type.StartsWith("M12-4") ? ConnectionTypes.M12_4pin
                    : type.StartsWith("M12-5") ? ConnectionTypes.M12_5pin
                    : type.StartsWith("Cable") ? ConnectionTypes.Cable
                    : ConnectionTypes.Other,
                ConnectionSymbol = node.Attr("connectionSymbol")
            };
            foreach (var child in node.Children())
            {
                // Each ProductRef adds its productId. An empty ProductRefs list stands for all
                // variants.
                if (child.LocalName == "ProductRef") connection.ProductRefs.Add(child.Attr("productId"));
                else if (child.LocalName.StartsWith("Wire") && Enum.TryParse<WireName>(child.LocalName, out var wireName))
                {
                    connection.Wires.Add(new Wire_t
                    {
                        WireName = wireName,
                        Function = Enum.TryParse<WireFunction>(child.Attr("function"), out var wireFunction) ? wireFunction : WireFunction.Standard,
                        Color = Enum.TryParse<WireColor>(child.Attr("color"), out var color) ? color : WireColor.Other,
                        Name = TextRef_t.FromChild(child, "Name", TextCollection)
                    });
                }
            }
            return connection;
        }

        /// <summary>
        /// The event of the code from the description, else from the standard definitions;
        /// null when neither knows it.
        /// </summary>
        public Event_t GetEvent(ushort code)
        {
            // A code that the description defines itself wins over the standard event with the
            // same code.
            return EventCollection.Events.Find(e => e.Code == code)
                ?? (StandardDefinitions.Events.TryGetValue(code, out var standard) ? standard : null);
        }

        /// <summary>
        /// The ISDU error type of the codes from the description, else from the standard
        /// definitions; null when neither knows it.
        /// </summary>
        public ErrorType_t GetError(ushort code, ushort additionalCode)
        {
            // Both codes must match. The description's own error types are searched before the
            // standard ones.
            return ErrorCollection.ErrorTypes.Find(e => e.Code == code && e.AdditionalCode == additionalCode)
                ?? StandardDefinitions.GetErrorType(code, additionalCode);
        }

        /// <summary>
        /// The variables the menu conditions depend on.
        /// </summary>
        public List<Variable_t> ConditionalVariables()
        {
            // Each condition variable is listed once, however many menu items test it. The list is
            // rebuilt on every call.
            return Menus.Values.SelectMany(m => m.Items).Where(i => i.Condition != null)
                .Select(i => i.Condition.Variable).Distinct().ToList();
        }

        /// <summary>
        /// The layout whose condition holds (a layout without condition always holds), or null.
        /// </summary>
        public ProcessData_t GetActiveProcessData()
        {
            // Layouts are tested in IODD order and the first one that holds is returned. If no
            // layout holds, the result is null.
            return ProcessDataCollection.Find(pd => pd.Condition == null || pd.Condition.IsConditionMet());
        }

        /// <summary>
        /// Decodes the process data input by the layout in force; its leading octets are used
        /// when the input is longer than the layout.
        /// </summary>
        public void SetProcessDataInData(byte[] data)
        {
            var input = GetActiveProcessData()?.ProcessDataIn;
            // Nothing happens without an active layout, without an input datatype, or with null
            // data.
            if (input?.Datatype == null || data == null) return;
            int length = BitHelper.ByteLength(input.BitLength);
            // Input shorter than the layout is ignored. For example, if the layout needs 4 octets,
            // 6 octets decode their first 4, and 3 octets change nothing.
            if (data.Length < length) return;
            input.Datatype.SetRawData(data.Take(length).ToArray());
        }

        /// <summary>
        /// Stores an ISDU answer in the variable of the index: read or written data becomes its
        /// value and clears its error, an error answer keeps the value and records the codes.
        /// An unknown index is ignored.
        /// </summary>
        public void SetIsduAnswer(ushort index, ushort subindex, IsduResponse response, byte[] data, ushort errorCode, ushort additionalCode)
        {
            var variable = VariableCollection.GetVariable(index);
            if (variable == null) return;

            // An error answer records the codes and leaves the variable's value untouched.
            if (response == IsduResponse.ReadError || response == IsduResponse.WriteError)
            {
                variable.ErrorCode = errorCode;
                variable.AdditionalCode = additionalCode;
                return;
            }

            // An answer with no data, such as a PositiveResponse to a write already held in the
            // model, skips decoding and only clears the error codes. Data that SetRawData rejects
            // throws before the error codes are cleared.
            if (data != null && data.Length > 0 && !variable.SetRawData(subindex, data))
                throw new InvalidDataException($"The answer of index {index} subindex {subindex} ({data.Length} octets) does not fit the variable {variable.Id}.");
            variable.ErrorCode = 0;
            variable.AdditionalCode = 0;

            // Raised after any answer that is not an error and concerns the layout's condition
            // variable or a menu condition variable, even when no data came with it.
            if (variable == VariableCollection.ProcessDataCondition || ConditionalVariables().Contains(variable))
                ConditionalVariableChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A wireless device description: its comm network profile carries the bridge layer.
    /// </summary>
    [Serializable]
    public sealed class IOLinkDeviceDescriptionWireless_t : IOLinkDeviceDescriptionBase_t
    {
        /// <summary>
        /// Created together with the object. ReadCommNetworkProfile fills it and stores the same
        /// instance as GenericCommNetworkProfile.
        /// </summary>
        public WirelessCommNetworkProfile_t CommNetworkProfile { get; } = new WirelessCommNetworkProfile_t();
    }
}
