/*
 * Holds the firmware metadata for an IO-Link device. It is either built empty by the parameterless
 * constructor or read from an XML node. The XML constructor first reads attributes on the node
 * itself, using defaults for the missing ones. It then walks the node's direct children and fills
 * four lists, one per recognised collection element, handing each grandchild node to the entry
 * type's own constructor. Attribute and element names are looked up with the node's namespace
 * prefix put in front, so a prefixed document must use that same prefix on all of them.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SolvoTra.Common.FirmwareDownload
{
    public sealed class IOLMetaInfo
    {
        #region fields

        #region simple fields
        private ushort _vendorID;
        private List<HardwareIdKey> _hardwareIdKeyCollection;
        private bool _fwPasswordRequired;
        private string _fwRevision;
        private string _vendorName;
        private List<FWResource> _additionalResourceCollection;
        private List<InfoMessage> _infoMessageCollection;
        private List<FWDescription> _fwdescriptionCollection;
        /// <summary>
        /// Starts at 3, and the XML constructor sets it to 3 again when the attribute is absent, so
        /// both construction paths give the same default.
        /// </summary>
        private ushort _fwActivationRetryCount = 3;

        #endregion
        #endregion

        #region properties

        /// <summary>
        ///Flag signifying whether or not a password is required to flash the IO-Link device.
        /// </summary>
        public bool FWPasswordRequired
        {
            get { return _fwPasswordRequired; }
            set { _fwPasswordRequired = value; }
        }

        /// <summary>
        /// Gets or sets the string containing the revision of the firmware.
        /// </summary>
        public string FWRevision
        {
            get { return _fwRevision; }
            set { _fwRevision = value; }
        }

        public string VendorName
        {
            get { return _vendorName; }
            set { _vendorName = value; }
        }

        /// <summary>
        /// Gets or sets the collection of translations of the
        /// description of the firmware
        /// </summary>
        public List<FWDescription> FWDescriptionCollection
        {
            get { return _fwdescriptionCollection; }
            set { _fwdescriptionCollection = value; }
        }

        public List<InfoMessage> InfoMessageCollection
        {
            get { return _infoMessageCollection; }
            set { _infoMessageCollection = value; }
        }

        public List<FWResource> AdditionalResourceCollection
        {
            get { return _additionalResourceCollection; }
            set { _additionalResourceCollection = value; }
        }

        /// <summary>
        /// Gets or sets the collection that identifies an IO-Link
        /// device hardware version that the firmware supports.
        /// </summary>
        public List<HardwareIdKey> HardwareIdKeyCollection
        {
            get { return _hardwareIdKeyCollection; }
            set { _hardwareIdKeyCollection = value; }
        }

        /// <summary>
        /// / Vendor ID of the IO-link device
        /// </summary>
        public ushort VendorID
        {
            get { return _vendorID; }
            set { _vendorID = value; }
        }

        /// <summary>
        /// Gets or sets the FW activation retry count.
        /// </summary>
        public ushort FwActivationRetryCount
        {
            get { return _fwActivationRetryCount; }
            set { _fwActivationRetryCount = value; }
        }
        #endregion

        #region initializing

        /// <summary>
        /// Gives all four list fields new empty lists. Both constructors call it before anything is
        /// added, so the collections start non-null and the XML loop can add to them directly.
        /// </summary>
        private void InitializeCollections()
        {
            _additionalResourceCollection = new List<FWResource>();
            _fwdescriptionCollection = new List<FWDescription>();
            _hardwareIdKeyCollection = new List<HardwareIdKey>();
            _infoMessageCollection = new List<InfoMessage>();
        }
        #endregion

        #region ctors

        #region ctors

        public IOLMetaInfo()
        {
            InitializeCollections();
        }

        /// <summary>
        /// Throws ArgumentException when vendorId or fwActivationRetryCount is not a whole number
        /// in 0..65535 (for example "70000" or "-1"). Throws NullReferenceException when the node
        /// is null.
        /// </summary>
        public IOLMetaInfo(XmlNode metaInfoNode)
        {
            // A node with prefix "iol" gives lookups such as "iol:vendorId". An unprefixed node
            // has an empty Prefix, so the result is ":", which is replaced by an empty string so
            // names are looked up bare.
            string prefix = metaInfoNode != null ? metaInfoNode.Prefix + ":" : ":";
            if (prefix.Equals(":"))
                prefix = string.Empty;

            if (metaInfoNode != null)
            {
                InitializeCollections();

                #region read attributes
                // A missing vendorId attribute leaves VendorID at 0.
                if (metaInfoNode.Attributes[prefix + "vendorId"] != null)
                    if (!UInt16.TryParse(metaInfoNode.Attributes[prefix + "vendorId"].Value, out _vendorID))
                        throw new ArgumentException("The vendor id attribute's value can't be converted to a 16bit unsigned integer.");

                // A missing vendorName falls back to "-" rather than null, and fwRevision below
                // does the same.
                if (metaInfoNode.Attributes[prefix + "vendorName"] != null)
                    _vendorName = metaInfoNode.Attributes[prefix + "vendorName"].Value;
                else
                    _vendorName = "-";

                if (metaInfoNode.Attributes[prefix + "fwActivationRetryCount"] != null)
                {
                    if (!UInt16.TryParse(metaInfoNode.Attributes[prefix + "fwActivationRetryCount"].Value, out _fwActivationRetryCount))
                        throw new ArgumentException("The 'fwActivationRetryCount' attribute's value can't be converted to a 16bit unsigned integer.");
                }
                else
                {
                    _fwActivationRetryCount = 3;
                }


                if (metaInfoNode.Attributes[prefix + "fwRevision"] != null)
                    _fwRevision = metaInfoNode.Attributes[prefix + "fwRevision"].Value;
                else
                    _fwRevision = "-";

                // Only a case-insensitive "true" sets the flag. Any other value, or no attribute
                // at all, leaves it false.
                if (metaInfoNode.Attributes[prefix + "fwPasswordRequired"] != null)
                    if (metaInfoNode.Attributes[prefix + "fwPasswordRequired"].Value.Equals("true",
                                                                                            StringComparison.
                                                                                                OrdinalIgnoreCase))
                        _fwPasswordRequired = true;


                #endregion

                // Only direct children are examined, and children with other names are skipped.
                // Every child of a matched collection element becomes one entry, added in document
                // order. Name includes the prefix, and the comparison is ordinal, so element names
                // are case-sensitive.
                foreach (XmlNode childNode in metaInfoNode.ChildNodes)
                {
                    if (childNode.Name == (prefix + "HardwareIdKeyCollection"))
                        foreach (XmlNode hardwareIDChild in childNode.ChildNodes)
                            _hardwareIdKeyCollection.Add(new HardwareIdKey(hardwareIDChild));
                    else if (childNode.Name == (prefix + "FWDescriptionCollection"))
                        foreach (XmlNode descriptionChild in childNode.ChildNodes)
                            _fwdescriptionCollection.Add(new FWDescription(descriptionChild));
                    else if (childNode.Name == (prefix + "AdditionalResourceCollection"))
                        foreach (XmlNode resourceChild in childNode.ChildNodes)
                            _additionalResourceCollection.Add(new FWResource(resourceChild));
                    else if (childNode.Name == (prefix + "InfoMessageCollection"))
                        foreach (XmlNode infoMessageChild in childNode.ChildNodes)
                            _infoMessageCollection.Add(new InfoMessage(infoMessageChild));
                }
            }
            else
                throw new NullReferenceException("Metainfo xml node is null.");
        }
        #endregion
        #endregion
    }
}
